/*
 * Resolves one ranged shot for the attacker's player. Start may queue a counterattack and starts
 * the shot animation, whose completion calls NextAction. End rolls and applies damage, records
 * intel and logs the shot for every player.
 */
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Data;

namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    public class DPlayActionPlayerRangedAttack : DPlayActionPlayer
    {
        private DPlayerToken attacker;
        private DPlayerToken target;

        public DPlayActionPlayerRangedAttack(DPlayerToken attacker, DPlayerToken target)
            : base(attacker.Player)
        {
            this.attacker = attacker;
            this.target = target;
        }

        public override void Start()
        {
            base.Start();
            DSfxManager.Instance.PlayRangedAttack();

            // Should the target counterattack?
            var inRange = UnityEngine.Vector2.Distance(attacker.transform.position, target.transform.position) <= (target.MeleeAttackControl.MeleeAttackRange + attacker.Radius);
            // Counter reach is the target's melee range plus the attacker's radius. With range 1.5
            // and radius 0.5, a shooter 1.8 away is countered and one 2.1 away is not.
            if (inRange && target.HasCounterAttack)
            {
                // The counter goes through InitiateMeleeAttack, so the shooter's own class may
                // still let it jump away first.
                gameManager.InsertNextPlayActions(new DPlayAction[]
                {
                    new DPlayActionPlayerInitiateMeleeAttack(target, attacker, true)
                });
            }

            attacker.RangedAttackControl.ShowAttackAnimation(target, () =>
            {
                gameManager.NextAction();
            });
        }

        public override void End()
        {
            base.End();

            // Clears the target that InitiateRangedAttack made visible.
            attacker.RangedAttackControl.ShownAttackTarget = null;
            var damage = attacker.RangeAttackValue;
            var actualDamage = damage.Random;

            target.TakeDamage(actualDamage, attacker);
            attacker.IntelDamageDealtRanged(actualDamage);
            target.IntelDamageTaken(damage);

            foreach (var player in gameManager.Players)
            {
                player.ControlCenter.LogRangedAttack(attacker, target, actualDamage, damage);
            }
        }

        public override bool ControlCenterActionNeeded { get { return false; } }
        public override string ControlCenterActionDescription { get { return string.Empty; } }
        public override string ControlCenterActionButtonLabel { get { return string.Empty; } }
        public override bool IsSatisfied { get { return true; } }
    }
}
