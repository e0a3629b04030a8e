/*
 * Carries out one melee hit or counterattack for the attacker's player. Start plays the sound, may
 * queue the target's counterattack and starts the animation, whose completion calls NextAction.
 * The damage roll, intel updates and combat log happen in End, once the action is left.
 */
using Assets.Scripts.Data;
using Assets.Scripts.HelperBehaviours;

namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    public class DPlayActionPlayerMeleeAttack : DPlayActionPlayer
    {
        private DPlayerToken attacker;
        private DPlayerToken target;
        private bool isCounterattack;

        public DPlayActionPlayerMeleeAttack(DPlayerToken attacker, DPlayerToken target, bool isCounterattack)
            : base(attacker.Player)
        {
            this.attacker = attacker;
            this.target = target;
            this.isCounterattack = isCounterattack;
        }

        public override void Start()
        {
            base.Start();

            if (isCounterattack)
            {
                DSfxManager.Instance.PlayCounterAttack();
            }
            else
            {
                DSfxManager.Instance.PlayMeleeAttack();
            }

            attacker.ShowAttackCircleTarget = false;

            // Only a normal attack can provoke a counter, and the counter is created with
            // isCounterattack true, so counters never chain.
            if (!isCounterattack && target.HasCounterAttack)
            {
                gameManager.InsertNextPlayActions(new DPlayAction[]
                {
                    new DPlayActionPlayerInitiateMeleeAttack(target, attacker, true)
                });
            }

            attacker.MeleeAttackControl.ShowAttackAnimation(target, () =>
            {
                gameManager.NextAction();
            });
        }

        public override void End()
        {
            base.End();

            // Random yields the rolled amount from the chosen value. That amount is applied and
            // credited to the attacker, while the target's intel and the log also receive the
            // unrolled value.
            var damage = isCounterattack ? attacker.CounterAttackValue : attacker.MeleeAttackValue;
            var actualDamage = damage.Random;

            target.TakeDamage(actualDamage, attacker);
            if (isCounterattack)
            {
                attacker.IntelDamageDealtCounter(actualDamage);
            }
            else
            {
                attacker.IntelDamageDealtMelee(actualDamage);
            }
            target.IntelDamageTaken(damage);

            // The loop variable hides the player field; every player's control center logs the
            // hit.
            foreach (var player in gameManager.Players)
            {
                player.ControlCenter.LogMeleeAttack(attacker, target, actualDamage, damage, isCounterattack);
            }
        }

        public override bool ControlCenterActionNeeded { get { return false; } }
        public override string ControlCenterActionDescription { get { return string.Empty; } }
        public override string ControlCenterActionButtonLabel { get { return string.Empty; } }
        public override bool IsSatisfied { get { return true; } }
    }
}
