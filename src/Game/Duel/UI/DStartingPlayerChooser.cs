/*
 * Lets players choose who starts a duel, from a pop-up that scales in and out. Show tints and
 * labels one button per player, then subscribes the button handlers. Hide unsubscribes them and
 * deactivates the object when its shrink tween completes. Both handlers pass a player index to the
 * game manager.
 */
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.Gui;
using Assets.Scripts.HelperBehaviours;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.UI {
    public class DStartingPlayerChooser : MonoBehaviourBase {
        #region Fields

        [SerializeField]
        private float showTime = 1f;
        [SerializeField]
        private Ease showEase = Ease.OutQuad;
        [SerializeField]
        private float hideTime = 1f;
        [SerializeField]
        private Ease hideEase = Ease.InQuad;

        [Multiline]
        [SerializeField]
        private string playerButtonText = "{0}\nstarts";

        /// <summary>
        /// Button order must match gameManager.Players, because a button's array index becomes the
        /// starting player's index.
        /// </summary>
        [SerializeField]
        private TimedTouchButton[] buttonPlayers;
        [SerializeField]
        private Renderer[] playerButtonColoredRenderers;
        [SerializeField]
        private TextMesh[] playerButtonTextFields;
        [SerializeField]
        private TimedTouchButton buttonRandom;

        private DGameManager gameManager;

        #endregion Fields

        #region MonoBehaviourBase overrides

        private void Awake() {
            gameManager = DGameManager.Instance;
            // Starts at zero scale and inactive, so the first Show grows it from nothing.
            transform.localScale = Vector3.zero;
            gameObject.SetActive(false);
        }

        #endregion MonoBehaviourBase overrides

        #region Methods

        /// <summary>
        /// Calls must alternate with Hide. A second Show without a Hide in between would add each
        /// handler twice.
        /// </summary>
        public void Show() {
            gameObject.SetActive(true);

            transform.DOScale(Vector3.one, showTime)
                .SetEase(showEase)
                .Play();

            // The colour and text arrays are indexed by player, so each needs at least
            // Players.Length entries.
            for (int i = 0; i < gameManager.Players.Length; i++) {
                DPlayer player = gameManager.Players[i];
                playerButtonColoredRenderers[i].material.color = player.LighterColor;
                playerButtonTextFields[i].text = string.Format(playerButtonText, player.PlayerName);
            }

            foreach (TimedTouchButton b in buttonPlayers) {
                b.EventExecute += OnPlayerButtonExecute;
            }
            buttonRandom.EventExecute += OnRandomButtonExecute;
        }

        public void Hide() {
            transform.DOScale(Vector3.zero, hideTime)
                .SetEase(hideEase)
                .OnComplete(OnHideComplete)
                .Play();

            foreach (TimedTouchButton b in buttonPlayers) {
                b.EventExecute -= OnPlayerButtonExecute;
            }
            buttonRandom.EventExecute -= OnRandomButtonExecute;
        }

        /// <summary>
        /// Deactivates only after the shrink tween finishes, so the shrink animation is still
        /// visible.
        /// </summary>
        private void OnHideComplete() {
            gameObject.SetActive(false);
        }

        private void OnPlayerButtonExecute(TimedTouchButton timedTouchButton) {
            // A button that is not in buttonPlayers gives -1.
            int index = System.Array.IndexOf(buttonPlayers, timedTouchButton);
            gameManager.SetStartingPlayer(index);
        }

        private void OnRandomButtonExecute(TimedTouchButton timedTouchButton) {
            // The integer Random.Range excludes its upper bound, so with 2 players this yields 0
            // or 1.
            int index = Random.Range(0, gameManager.Players.Length);
            gameManager.SetStartingPlayer(index);
        }

        #endregion Methods
    }
}
