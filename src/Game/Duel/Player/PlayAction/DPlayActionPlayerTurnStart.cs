/*
 * Opens a player's turn by calling TurnStarting and queuing the turn's steps in one batch. The
 * steps run as start-of-turn identification, one ranged attack per ranged token, movement and
 * target choice, end-of-turn identification, and then dead-token removal.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    public class DPlayActionPlayerTurnStart : DPlayActionPlayerNonContinuous
    {
        public DPlayActionPlayerTurnStart(DPlayer player)
            : base(player)
        {
        }

        protected override void Execute()
        {
            player.TurnStarting();

            var playActions = new List<DPlayAction>();

            playActions.Add(new DPlayActionPlayerIdentifyEnemiesInSightline(player, true));

            foreach (var token in player.Tokens)
            {
                if (token.HasRangedAttack)
                {
                    playActions.Add(new DPlayActionPlayerInitiateRangedAttack(token, true));
                }
            }

            playActions.Add(new DPlayActionPlayerMovementAndAttackChoosing(player));

            playActions.Add(new DPlayActionPlayerIdentifyEnemiesInSightline(player, false));

            playActions.Add(new DPlayActionRemoveDead());

            // With three tokens of which two shoot, the batch holds six actions.
            gameManager.InsertNextPlayActions(playActions.ToArray());
        }
    }
}
