/*
 * A timed touch button that accepts a gesture only when its owning player judges it on that
 * player's side. The owner is the first DPlayer found on this object or its parents, or else the
 * player of the first such DPlayerToken. An error is logged if neither exists.
 */
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.Gui;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Touch
{
    public class DTimedTouchButtonForPlayer : TimedTouchButton
    {
        private DPlayer player;

        private void Start()
        {
            player = GetComponentInParent<DPlayer>();
            if (player == null)
            {
                var token = GetComponentInParent<DPlayerToken>();
                if (token != null)
                {
                    player = token.Player;
                }
            }
            if (player == null)
            {
                Debug.LogError("Timed Touch Button without player.", gameObject);
            }
        }

        protected override bool IsGestureAccepted(TouchScript.Gestures.Gesture sender)
        {
            return player.IsGestureOnCorrectSide(sender);
        }
    }
}
