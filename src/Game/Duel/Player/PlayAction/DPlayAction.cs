/*
 * Base for each duel play step. It caches the DGameManager singleton when built, so steps can
 * queue follow-up steps and advance, and it exposes Start, Update and End hooks plus
 * control-center prompt properties.
 */
using Assets.Scripts.HelperBehaviours;

namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    public abstract class DPlayAction
    {
        protected DGameManager gameManager;

        protected DPlayAction()
        {
            gameManager = DGameManager.Instance;
        }

        public abstract void Start();
        public abstract void Update();
        public abstract void End();

        public abstract bool ControlCenterActionNeeded { get; }
        public abstract string ControlCenterActionDescription { get; }
        public abstract string ControlCenterActionButtonLabel { get; }
        public abstract bool IsSatisfied { get; }
    }
}
