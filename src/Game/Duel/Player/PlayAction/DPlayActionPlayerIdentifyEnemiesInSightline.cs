/*
 * At the start or end of a turn, marks as spy-identified the enemy token that each qualifying
 * token's ranged control currently targets. A token qualifies through its class flag for the phase
 * that beginning selects.
 */
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    /// <summary>
    /// Players whose token classes allow it identify their "ranged sight" enemy tokens via spies.
    /// </summary>
    public class DPlayActionPlayerIdentifyEnemiesInSightline : DPlayActionPlayerNonContinuous
    {
        private bool beginning;

        public DPlayActionPlayerIdentifyEnemiesInSightline(DPlayer player, bool beginning)
            : base(player)
        {
            this.beginning = beginning;
        }

        protected override void Execute()
        {
            foreach (var token in player.Tokens)
            {
                // Example: a class with only the beginning flag set acts in the instance built
                // with beginning true and is skipped in the one built with false.
                if ((token.PlayerClass.IdentifyEnemyOnRangedSightAtBeginning && beginning) || (token.PlayerClass.IdentifyEnemyOnRangedSightAtEnd && !beginning))
                {
                    var target = token.RangedAttackControl.GetTargetEnemyToken();
                    if (target != null)
                    {
                        target.IntelIdentifiedByEnemySpy();
                    }
                }
            }
        }
    }
}
