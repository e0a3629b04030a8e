/*
 * Interactive step that lets a ranged attack's target move before the shot; it is owned by the
 * target's player. While it lasts, the attacker's shown target follows whatever its ranged control
 * would now pick. On End the attack is re-initiated rather than sent to the original target.
 */
using Assets.Scripts.HelperBehaviours;

namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    public class DPlayActionPlayerJumpAwayBeforeRangedAttack : DPlayActionPlayer
    {
        private DPlayerToken attacker;
        private DPlayerToken target;

        public DPlayActionPlayerJumpAwayBeforeRangedAttack(DPlayerToken attacker, DPlayerToken target)
            : base(target.Player)
        {
            this.attacker = attacker;
            this.target = target;
        }

        public override void Start()
        {
            base.Start();
            DSfxManager.Instance.PlayNinjaJumpAwayPrompt();
            player.TokenMovement.StartJumpAwayMovement(target);
            target.IdentifiedBySelf();
        }

        public override void Update()
        {
            base.Update();

            // The target is re-resolved every frame, so the display can switch to another enemy
            // token, or to none, as the jumping token moves.
            var newTarget = attacker.RangedAttackControl.GetTargetEnemyToken();
            attacker.RangedAttackControl.ShownAttackTarget = newTarget;
        }

        public override void End()
        {
            base.End();

            attacker.RangedAttackControl.ShownAttackTarget = null;
            player.TokenMovement.EndMovement();

            // Passing false keeps the re-issued attack from offering a second jump away.
            gameManager.InsertNextPlayActions(new DPlayAction[]
            {
                new DPlayActionPlayerInitiateRangedAttack(attacker, false)
            });
        }

        public override bool ControlCenterActionNeeded { get { return true; } }
        public override string ControlCenterActionDescription { get { return "Ranged Attack!\nJump away!"; } }
        public override string ControlCenterActionButtonLabel { get { return "Done"; } }
        public override bool IsSatisfied { get { return player.TokenMovement.StatusOkay; } }
    }
}
