/*
 * Picks the ranged attacker's current target and shows it, then queues either a jump-away step for
 * that target or the ranged attack. With no target the step ends without queuing anything.
 */
namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    public class DPlayActionPlayerInitiateRangedAttack : DPlayActionPlayerNonContinuous
    {
        private DPlayerToken attacker;
        private bool jumpAwayPossible;

        public DPlayActionPlayerInitiateRangedAttack(DPlayerToken attacker, bool jumpAwayPossible)
            : base(attacker.Player)
        {
            this.attacker = attacker;
            this.jumpAwayPossible = jumpAwayPossible;
        }

        protected override void Execute()
        {
            var target = attacker.RangedAttackControl.GetTargetEnemyToken();
            attacker.RangedAttackControl.ShownAttackTarget = target;

            if (target == null)
            {
                return;
            }

            attacker.IdentifiedBySelf();

            var jumpBefore = target.PlayerClass.JumpAwayBeforeAttack;
            // jumpAwayPossible is true when the turn start issues the attack and false when it is
            // re-issued after a jump. A target therefore gets at most one jump before the shot
            // goes to whoever is targeted then.
            if (jumpBefore && jumpAwayPossible)
            {
                gameManager.InsertNextPlayActions(new DPlayAction[]
                {
                    new DPlayActionPlayerJumpAwayBeforeRangedAttack(attacker, target)
                });
            }
            else
            {
                gameManager.InsertNextPlayActions(new DPlayAction[]
                {
                    new DPlayActionPlayerRangedAttack(attacker, target)
                });
            }
        }
    }
}
