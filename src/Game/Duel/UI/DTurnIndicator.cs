/*
 * Moves a coloured turn marker toward the side of the player whose turn it is, and cross-fades the
 * per-player texts. Awake grows the marker's Y scale and hides the turn texts. Start fades in the
 * placement texts after that growth unless SkipStartTweenText is set. The first Animate fades the
 * placement texts out. AnimateToCenter and AnimateGameOver reuse the same renderers for a neutral
 * position and for the final result.
 */
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using DG.Tweening;
using System;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.UI {
    public class DTurnIndicator : MonoBehaviourBase {
        #region Fields

        #region Inspector fields

        [SerializeField]
        private Renderer colorRenderer;
        /// <summary>
        /// Distance from the centre along world Y, multiplied by the player's side sign in Animate.
        /// </summary>
        [SerializeField]
        private float yBorder;
        [SerializeField]
        private TextMesh[] placementTexts;
        /// <summary>
        /// One text per player, indexed by DPlayer.Index.
        /// </summary>
        [SerializeField]
        private TextMesh[] texts;

        [SerializeField]
        private Ease movementEase;
        [SerializeField]
        private float hidePlacementTextsTime = .5f;
        [SerializeField]
        private float tweenTime = .5f;
        [SerializeField]
        private float startTweenTime = 1f;
        [SerializeField]
        private Ease startTweenEase = Ease.OutQuad;
        [SerializeField]
        private float startTweenTextTime = 1f;

        [SerializeField]
        private Color centerColor = Color.white;

        #endregion Inspector fields

        /// <summary>
        /// Makes only the first Animate call fade out the placement texts.
        /// </summary>
        private bool firstTime = true;

        #endregion Fields

        #region Properties

        // Wether the text displayed with the start tween animation should not be tweened on the first turn
        public bool SkipStartTweenText { get; set; }

        #endregion Properties

        #region MonoBehaviourBase overrides

        /// <summary>
        /// Makes the turn texts transparent, then grows the Y scale to 1 over startTweenTime.
        /// </summary>
        private void Awake() {
            Color noColor = Color.white.ChangeAlpha(0);
            foreach (TextMesh txt in texts) {
                txt.renderer.material.color = noColor;
            }

            base.transform.DOScaleY(1f, startTweenTime)
                .SetEase(startTweenEase)
                .Play();
        }

        private void Start() {
            Color noColor = Color.white.ChangeAlpha(0);
            foreach (TextMesh ptxt in placementTexts) {
                ptxt.renderer.material.color = noColor;
                if (!SkipStartTweenText) {
                    // The delay equals the scale tween's length, so the text appears after the
                    // indicator has grown.
                    ptxt.renderer.material.DOFade(1, startTweenTextTime)
                        .SetDelay(startTweenTime)
                        .Play();
                }
            }
        }

        #endregion MonoBehaviourBase overrides

        #region Methods

        /// <summary>
        /// The callback runs when the movement tween completes.
        /// </summary>
        public void Animate(DPlayer player, TweenCallback callback = null) {
            TextMesh textNow = texts[player.Index];
            // Wraps around, so with 2 texts player 1's "next" text is index 0. That text is faded
            // out while the current player's text fades in.
            TextMesh textNext = texts[(player.Index + 1) % texts.Length];

            if (firstTime) {
                foreach (TextMesh ptxt in placementTexts) {
                    ptxt.renderer.material.DOFade(0, hidePlacementTextsTime)
                        .Play();
                }
                firstTime = false;
            }

            colorRenderer.material.DOColor(player.LightestColor, tweenTime)
                .Play();
            textNow.renderer.material.DOFade(1, tweenTime)
                .Play();
            textNext.renderer.material.DOFade(0, tweenTime)
                .Play();

            // With a positive yBorder and a side sign of -1, the marker moves to -yBorder.
            var tween = transform.DOMoveY(yBorder * player.SideSign, tweenTime)
                .SetEase(movementEase);
            if (callback != null) {
                tween.OnComplete(callback);
            }
            tween.Play();
        }

        /// <summary>
        /// Blends to centerColor, hides every turn text, and moves back to y = 0. The callback is
        /// attached without a null check.
        /// </summary>
        public void AnimateToCenter(TweenCallback callback) {
            colorRenderer.material.DOColor(centerColor, tweenTime)
                .Play();
            foreach (TextMesh text in texts) {
                text.renderer.material.DOFade(0, tweenTime)
                    .Play();
            }
            transform.DOMoveY(0, tweenTime)
                .SetEase(movementEase)
                .OnComplete(callback)
                .Play();
        }

        /// <summary>
        /// Puts the game-over text into the placement texts and fades them in. The turn texts are
        /// left as they are.
        /// </summary>
        public void AnimateGameOver(Color color, string gameOverText) {
            colorRenderer.material.DOColor(color, tweenTime)
                .Play();
            foreach (TextMesh ptxt in placementTexts) {
                ptxt.text = gameOverText;
                ptxt.renderer.material.DOFade(1, tweenTime)
                    .Play();
            }
        }

        #endregion Methods
    }
}
