/*
 * Fixes the multi-target line and button renderer to player-token targets.
 */
using Assets.Scripts.Game.Duel.Other;

namespace Assets.Scripts.Game.Duel.UI
{
    public class DMultiTargetRendererPlayerToken : DMultiTargetRenderer<DTargetPlayerToken>
    {
    }
}
