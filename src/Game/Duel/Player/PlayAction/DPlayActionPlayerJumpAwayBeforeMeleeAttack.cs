/*
 * Interactive step in which the defending token may move away from an announced melee attack. It
 * belongs to the target's player, so that player's movement control drives the jump. Each frame it
 * checks whether the attacker still reaches, and on End it queues the melee attack only if it did.
 */
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    public class DPlayActionPlayerJumpAwayBeforeMeleeAttack : DPlayActionPlayer
    {
        private bool inRange;

        private DPlayerToken attacker;
        private DPlayerToken target;
        private float maxRange;
        private bool isCounterattack;

        public DPlayActionPlayerJumpAwayBeforeMeleeAttack(DPlayerToken attacker, DPlayerToken target, float maxRange, bool isCounterattack)
            : base(target.Player)
        {
            this.attacker = attacker;
            this.target = target;
            this.maxRange = maxRange;
            this.isCounterattack = isCounterattack;
        }

        public override void Start()
        {
            base.Start();
            DSfxManager.Instance.PlayNinjaJumpAwayPrompt();
            player.TokenMovement.StartJumpAwayMovement(target);
            attacker.ShowAttackCircle = true;
            target.IdentifiedBySelf();
            if (attacker.PlayerClass.IdentifyEnemyOnMeleeAttack)
            {
                target.IntelIdentifiedByEnemySpy();
            }
        }

        public override void Update()
        {
            base.Update();

            // Reach is the attacker's melee range plus the target's radius. With range 2 and
            // radius 0.5, a distance of 2.4 still hits and 2.6 escapes.
            inRange = Vector2.Distance(attacker.transform.position, target.transform.position) <= (maxRange + target.Radius);

            attacker.ShowAttackCircleTarget = inRange;
        }

        public override void End()
        {
            base.End();

            attacker.ShowAttackCircle = false;
            player.TokenMovement.EndMovement();

            // inRange holds the last value computed in Update and starts false, so if End runs
            // before any Update, no attack follows.
            if (inRange)
            {
                gameManager.InsertNextPlayActions(new DPlayAction[]
                {
                    new DPlayActionPlayerMeleeAttack(attacker, target, isCounterattack)
                });
            }
        }

        public override bool ControlCenterActionNeeded { get { return true; } }
        public override string ControlCenterActionDescription { get { return "Melee Attack!\nJump away!"; } }
        public override string ControlCenterActionButtonLabel { get { return "Done"; } }
        public override bool IsSatisfied { get { return player.TokenMovement.StatusOkay; } }
    }
}
