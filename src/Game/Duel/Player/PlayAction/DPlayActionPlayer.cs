/*
 * Ties a play step to one player. Start registers it as that player's CurrentPlayAction and End
 * clears it, so overrides must call the base versions to keep that link.
 */
namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    /// <summary>
    /// A specific play action for a player.
    /// </summary>
    public abstract class DPlayActionPlayer : DPlayAction
    {
        protected DPlayer player;

        protected DPlayActionPlayer(DPlayer player)
        {
            this.player = player;
        }

        public override void Start()
        {
            player.CurrentPlayAction = this;
        }

        public override void Update()
        {
        }

        public override void End()
        {
            player.CurrentPlayAction = null;
        }
    }
}
