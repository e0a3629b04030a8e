/*
 * Closes a turn. After the turn indicator reaches the center, it removes dead tokens and shows
 * every ninja switcher. It advances only once a countdown has run out and no switcher is in use,
 * and End hides the switchers again. It is not tied to a player, so it sets no CurrentPlayAction.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Game.Duel.UI;
using Assets.Scripts.HelperBehaviours;
using DG.Tweening;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
    public class DPlayActionRemoveDead : DPlayAction
    {
        private Countdown countdown;
        private DNinjaSwitcherDragDrop[] ninjaSwitchers;
        /// <summary>
        /// Set by the indicator callback. Until then Update does nothing, which also keeps
        /// ninjaSwitchers from being read before it is assigned.
        /// </summary>
        private bool indicatorReachedCenter;

        public DPlayActionRemoveDead()
        {
        }

        public override void Start()
        {
            gameManager.AnimateTurnIndicatorToCenter(OnIndicatorReachedCenter);
        }

        private void OnIndicatorReachedCenter()
        {
            indicatorReachedCenter = true;

            countdown = new Countdown(2);

            if (gameManager.RemoveDeadTokens())
            {
                DSfxManager.Instance.PlayTokenDies();
            }

            foreach (var player in gameManager.Players)
            {
                player.ControlCenter.ShowNinjaSwitcher();
            }

            // Collects the switchers present in the scene at this moment, so ones created later
            // are not waited on.
            ninjaSwitchers = GameObject.FindObjectsOfType<DNinjaSwitcherDragDrop>();
        }

        public override void Update()
        {
            if (!indicatorReachedCenter)
            {
                return;
            }

            if (countdown != null && countdown.Update())
            {
                countdown = null;
            }

            // All is true for an empty array, so with no switchers the step advances as soon as
            // the countdown ends.
            if (countdown == null)
            {
                // Wait until all ninja switchers are unused.
                if (ninjaSwitchers.All(ninjaSwitcher => !ninjaSwitcher.InUse))
                {
                    gameManager.NextAction();
                }
            }
        }

        public override void End()
        {
            foreach (var player in gameManager.Players)
            {
                player.ControlCenter.HideNinjaSwitcher();
            }
        }

        public override bool ControlCenterActionNeeded { get { return false; } }
        public override string ControlCenterActionDescription { get { return string.Empty; } }
        public override string ControlCenterActionButtonLabel { get { return string.Empty; } }
        public override bool IsSatisfied { get { return true; } }
    }
}
