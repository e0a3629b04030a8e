namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    /// <summary>
    /// A non-continuous play action "fires" once. After execution it automatically switches to the next play step.
    /// </summary>
    public abstract class DPlayActionNonContinuous : DPlayAction
    {
        /// <summary>
        /// Base for steps without a player that act once in Start and at once advance the queue.
        /// </summary>
        protected DPlayActionNonContinuous()
        {
        }

        public override void Start()
        {
            Execute();
            // Execute runs first so actions it inserts are queued before the manager moves on.
            gameManager.NextAction();
        }

        public override void Update()
        {
        }

        public override void End()
        {
        }
        
        protected abstract void Execute();

        public override bool ControlCenterActionNeeded { get { return false; } }

        public override string ControlCenterActionDescription { get { return string.Empty; } }

        public override string ControlCenterActionButtonLabel { get { return string.Empty; } }

        public override bool IsSatisfied { get { return true; } }
    }
}
