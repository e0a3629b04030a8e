using Assets.Scripts.HelperBehaviours;

namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    /// <summary>
    /// A non-continuous play action "fires" once. After execution it automatically switches to the next play step. (Play action with a lifetime of one game loop tick.)
    /// </summary>
    public abstract class DPlayActionPlayerNonContinuous : DPlayActionPlayer
    {
        /// <summary>
        /// Player-owned counterpart: registers as current, executes once, then advances.
        /// </summary>
        protected DPlayActionPlayerNonContinuous(DPlayer player)
            : base(player)
        {
        }

        public override void Start()
        {
            base.Start();
            Execute();
            // End runs when the manager moves on, so CurrentPlayAction is cleared again within the
            // same Start.
            gameManager.NextAction();
        }

        protected abstract void Execute();

        public override bool ControlCenterActionNeeded { get { return false; } }
        public override string ControlCenterActionDescription { get { return string.Empty; } }
        public override string ControlCenterActionButtonLabel { get { return string.Empty; } }
        public override bool IsSatisfied { get { return true; } }
    }
}
