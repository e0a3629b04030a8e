/*
 * Shows a duel token's class and its status, and briefly flashes event messages beside it, in both
 * the normal layout and a larger touch-mode layout. Awake builds the event flash from the
 * status-line prefab and subscribes to phase changes. Each phase change calls RefreshStatus, which
 * fills status lines through SetStatusLine and GetStatusLine, creating lines on demand and
 * stacking them upward by statusLineOffsetY. The flash is kept out of statusLines and is parked in
 * the slot just above the last used line. SwitchToTouchMode scales fonts and spacing, lays the
 * existing lines out again, and swaps which elements are visible.
 */
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.UI {
    public class DPlayerTokenInfoDisplay : MonoBehaviourBase {

        #region Nested types

        /// <summary>
        /// Selects the flash colour in ShowEventFlash.
        /// </summary>
        public enum EventFlashType {
            Damaged,
            Action
        }

        #endregion Nested types

        #region Fields

        /// <summary>
        /// Vertical distance between stacked status lines, in the prefab parent's local space;
        /// SwitchToTouchMode multiplies it.
        /// </summary>
        [SerializeField]
        private float statusLineOffsetY = .25f;
        [SerializeField]
        private int statusLineFontSize = 10;
        [SerializeField]
        private float touchModeTextContainerOffsetY = .5f;
        /// <summary>
        /// Factor that SwitchToTouchMode applies to both the line spacing and the font size. Each
        /// call multiplies again.
        /// </summary>
        [SerializeField]
        private float statusLineTouchModeMultiplier = 3f;
        [SerializeField]
        private float eventFlashVanishDelay = 1f;
        [SerializeField]
        private float eventFlashVanishTime = 1f;
        [SerializeField]
        private Color eventFlashColorDamaged = Color.red;
        [SerializeField]
        private Color eventFlashColorAction = Color.green;
        [SerializeField]
        private Color colorHealth = Color.black;
        [SerializeField]
        private Color colorAttackMelee = Color.black;
        [SerializeField]
        private Color colorCounterAttack = Color.black;
        [SerializeField]
        private Color colorAttackRange = Color.black;
        [SerializeField]
        private SpriteRenderer classSymbol;
        [SerializeField]
        private TextMesh className;
        [SerializeField]
        private TextMesh classDescription;
        [SerializeField]
        private TextMesh statusLinePrefab;
        [SerializeField]
        private Transform touchModeTextContainer;
        [SerializeField]
        private SpriteRenderer touchModeClassSymbol;
        [SerializeField]
        private TextMesh touchModeTokenNumberFriendly;
        [SerializeField]
        private TextMesh touchModeTokenNumberEnemy;
        [SerializeField]
        private Renderer touchModeCircleFriendly;
        [SerializeField]
        private LineRenderer nonTouchModeTargetLineEnemy;
        [SerializeField]
        private LineRenderer touchModeTargetLineEnemy;
        [SerializeField]
        private LineRenderer touchModeTargetLineFriendly;
        /// <summary>
        /// Objects that SwitchToTouchMode deactivates.
        /// </summary>
        [SerializeField]
        private GameObject[] touchModeHide;

        /// <summary>
        /// Found on a parent object; Start and RefreshStatus rely on it being present.
        /// </summary>
        private DPlayerToken token;
        private DGameManager gameManager;
        /// <summary>
        /// Made from the same prefab as the status lines but never added to statusLines, so
        /// RefreshStatus never overwrites it.
        /// </summary>
        private TextMesh eventFlash;
        private List<TextMesh> statusLines;
        /// <summary>
        /// Local position where the next created line will sit. It always stays one slot above the
        /// newest line in statusLines.
        /// </summary>
        private Vector2 nextStatusLineLocalPosition;
        private bool touchMode = false;

        #endregion Fields

        #region MonoBehaviourBase overrides

        /// <summary>
        /// Must run before RefreshStatus or ShowEventFlash, because they use statusLines and
        /// eventFlash.
        /// </summary>
        public void Awake() {
            token = GetComponentInParent<DPlayerToken>();
            gameManager = DGameManager.Instance;

            // Clears the prefab's text, so lines cloned from it start empty.
            statusLinePrefab.text = string.Empty;

            nextStatusLineLocalPosition = statusLinePrefab.transform.localPosition;
            statusLines = new List<TextMesh>();

            eventFlash = CreateNewStatusLine();
            // Fully transparent until ShowEventFlash gives it a colour.
            eventFlash.renderer.material.color = new Color(0, 0, 0, 0);

            touchModeClassSymbol.gameObject.SetActive(false);
            touchModeTokenNumberFriendly.gameObject.SetActive(false);
            touchModeTargetLineFriendly.enabled = false;
            gameManager.EventPhaseChanged += OnGamePhaseChanged;
        }

        private void Start() {
            // The whole hierarchy gets this player's layer first, so the individual assignments
            // below are kept.
            UnityHelper.AssignLayerToHierarchy(gameObject, token.Player.PlayerLayer);
            touchModeClassSymbol.gameObject.layer = token.Player.PlayerLayer;
            touchModeTokenNumberFriendly.gameObject.layer = token.Player.PlayerLayer;
            touchModeTokenNumberEnemy.gameObject.layer = token.Player.OtherPlayer.PlayerLayer;
            if (touchModeCircleFriendly != null) {
                touchModeCircleFriendly.gameObject.layer = token.Player.PlayerLayer;
            }
            touchModeTargetLineEnemy.gameObject.layer = token.Player.OtherPlayer.PlayerLayer;
            touchModeTargetLineFriendly.gameObject.layer = token.Player.PlayerLayer;
        }

        private void OnDestroy() {
            gameManager.EventPhaseChanged -= OnGamePhaseChanged;
        }

        #endregion MonoBehaviourBase overrides

        #region Methods

        /// <summary>
        /// The classSymbol, className and classDescription references may already have been
        /// destroyed by a phase change or by touch mode, hence the null checks.
        /// </summary>
        public void RefreshClass(DPlayerClass playerClass) {
            if (classSymbol != null) {
                classSymbol.sprite = playerClass.ClassSymbol;
                // Keeps the renderer's current alpha as a factor. For example, a class colour
                // alpha of 0.8 and a current alpha of 0.5 give 0.4.
                classSymbol.color = playerClass.ClassColor.ChangeAlpha(playerClass.ClassColor.a * classSymbol.color.a);
            }
            touchModeClassSymbol.sprite = playerClass.ClassSymbol;
            touchModeClassSymbol.color = playerClass.ClassColor;
            if (touchModeCircleFriendly != null) {
                touchModeCircleFriendly.renderer.material.color = playerClass.BackgroundColor;
            }
            touchModeTargetLineFriendly.SetColors(playerClass.BackgroundColor, playerClass.BackgroundColor);

            if (className != null) {
                className.text = playerClass.ClassName;
            }
            if (classDescription != null) {
                classDescription.text = playerClass.Description;
            }
        }

        /// <summary>
        /// Fills lines from index 0 in a fixed order: health, then melee, range and counter. A slot
        /// is used only when that stat's upper bound is positive, except in the Preparation phase,
        /// when all four are shown.
        /// </summary>
        public void RefreshStatus() {
            bool inPreparation = gameManager.CurrentPhase == DGameManager.Phase.Preparation;

            int index = 0;

            // A health of zero or below shows "Dead." in place of current/max.
            if (token.HealthValue > 0) {
                SetStatusLine(index++, string.Format("{0}/{1}", token.HealthValue, token.MaxHealthValue), colorHealth);
            } else {
                SetStatusLine(index++, "Dead.", colorHealth);
            }

            if (token.MeleeAttackValue.To > 0 || inPreparation) {
                SetStatusLine(index++, "Atk: " + token.MeleeAttackValue.GetRangeOrSingleString(), colorAttackMelee);
            }

            if (token.RangeAttackValue.To > 0 || inPreparation) {
                SetStatusLine(index++, "Rng: " + token.RangeAttackValue.GetRangeOrSingleString(), colorAttackRange);
            }

            if (token.CounterAttackValue.To > 0 || inPreparation) {
                SetStatusLine(index++, "Ctr: " + token.CounterAttackValue.GetRangeOrSingleString(), colorCounterAttack);
            }

            // index is one past the last filled line here, so index - 1 is the last used slot.
            SetLastStatusLine(index - 1);
        }

        /// <summary>
        /// Reapplies the friendly line colour every frame in touch mode, using the token's current
        /// class.
        /// </summary>
        private void LateUpdate() {
            if (touchMode) {
                touchModeTargetLineFriendly.SetColors(token.PlayerClass.BackgroundColor, token.PlayerClass.BackgroundColor);
            }
        }

        /// <summary>
        /// Runs on every phase change. In the editor, outside touch mode, the class symbol, name
        /// and description are kept. Everywhere else they are destroyed and nulled, which the null
        /// checks in RefreshClass depend on.
        /// </summary>
        private void OnGamePhaseChanged() {
            RefreshStatus();
            if (Application.isEditor && !touchMode) {
                return;
            }
            if (classSymbol != null) {
                Destroy(classSymbol.gameObject);
            }
            classSymbol = null;
            if (className != null) {
                Destroy(className.gameObject);
            }
            className = null;
            if (classDescription != null) {
                Destroy(classDescription.gameObject);
            }
            classDescription = null;
        }

        /// <summary>
        /// Shows an event flash with the given text and color.
        /// </summary>
        /// <param name="args">Additional parameters for formatting that are passed to String.Format</param>
        public void ShowEventFlash(EventFlashType type, string text, params object[] args) {
            // Formatting runs only when arguments are given, so text without arguments is shown
            // literally, braces included.
            if (args.Length > 0) {
                text = string.Format(text, args);
            }

            Color color;
            switch (type) {
                case EventFlashType.Damaged:
                    color = eventFlashColorDamaged;
                    break;
                case EventFlashType.Action:
                    color = eventFlashColorAction;
                    break;
                default:
                    // Any enum value without a colour here throws.
                    throw new NotImplementedException(type.ToString());
            }

            eventFlash.text = text;
            // An earlier flash's fade would otherwise keep driving the alpha of this one.
            eventFlash.renderer.material.DOKill();
            // Resets to full opacity before fading, so every flash restarts from visible.
            eventFlash.renderer.material.color = color;
            // The flash stays for eventFlashVanishDelay seconds, then fades to transparent over
            // eventFlashVanishTime.
            eventFlash.renderer.material.DOFade(0, eventFlashVanishTime)
                .SetDelay(eventFlashVanishDelay)
                .Play();
        }

        public void SwitchToTouchMode() {
            touchMode = true;
            // With the defaults, the spacing becomes 0.25 × 3 = 0.75 and the font size becomes
            // round(10 × 3) = 30.
            statusLineOffsetY *= statusLineTouchModeMultiplier;
            statusLineFontSize = Mathf.RoundToInt(statusLineFontSize * statusLineTouchModeMultiplier);

            // statusLines is null until Awake has run. In that case only the scaled values are
            // stored, and CreateNewStatusLine applies them later.
            if (statusLines != null) {
                eventFlash.fontSize = statusLineFontSize;
                // Restarts the layout at the prefab position and steps up by the new spacing for
                // each existing line.
                nextStatusLineLocalPosition = statusLinePrefab.transform.localPosition;
                foreach (TextMesh statusLine in statusLines) {
                    statusLine.fontSize = statusLineFontSize;
                    statusLine.transform.localPosition = nextStatusLineLocalPosition;
                    nextStatusLineLocalPosition.y += statusLineOffsetY;

                    // The flash ends one slot above the last non-empty line, matching where
                    // SetLastStatusLine would place it.
                    if (statusLine.text.Length > 0) {
                        eventFlash.transform.localPosition = nextStatusLineLocalPosition;
                    }
                }
            }

            if (nonTouchModeTargetLineEnemy != null) {
                nonTouchModeTargetLineEnemy.gameObject.SetActive(false);
            }

            touchModeClassSymbol.gameObject.SetActive(true);
            touchModeTokenNumberFriendly.gameObject.SetActive(true);
            touchModeTargetLineFriendly.enabled = true;
            foreach (GameObject go in touchModeHide) {
                go.gameObject.SetActive(false);
            }
            if (touchModeCircleFriendly != null) {
                touchModeCircleFriendly.enabled = true;
            }

            if (classSymbol != null) {
                Destroy(classSymbol.gameObject);
            }
            classSymbol = null;

            // Only the container's local y is changed.
            touchModeTextContainer.SetLocalPosition(y: touchModeTextContainerOffsetY);
        }

        /// <summary>
        /// Returns an existing line, or appends exactly one new line. Callers ask for indices in
        /// order starting at 0, so i is never more than one past the end.
        /// </summary>
        private TextMesh GetStatusLine(int i) {
            if (statusLines.Count > i) {
                return statusLines[i];
            }

            var newStatusLine = CreateNewStatusLine();
            statusLines.Add(newStatusLine);
            nextStatusLineLocalPosition.y += statusLineOffsetY;
            // Keeps the flash directly above the newest line.
            eventFlash.transform.localPosition = nextStatusLineLocalPosition;

            return newStatusLine;
        }

        /// <summary>
        /// The new line shares the prefab's parent, so all positions are in that parent's local
        /// space.
        /// </summary>
        private TextMesh CreateNewStatusLine() {
            var newStatusLine = InstantiatePrefab(statusLinePrefab);
            newStatusLine.transform.parent = statusLinePrefab.transform.parent;
            newStatusLine.transform.localPosition = nextStatusLineLocalPosition;
            newStatusLine.transform.localRotation = Quaternion.identity;
            newStatusLine.fontSize = statusLineFontSize;

            return newStatusLine;
        }

        private void SetStatusLine(int i, string text, Color color) {
            var textMesh = GetStatusLine(i);
            textMesh.text = text;
            textMesh.renderer.material.color = color;
        }

        /// <summary>
        /// Blanks every line after lastIndex and moves the flash into the first blanked slot. When
        /// no line is left over, the flash keeps the position GetStatusLine gave it.
        /// </summary>
        private void SetLastStatusLine(int lastIndex) {
            int index = lastIndex + 1;
            if (index >= statusLines.Count) {
                return;
            }
            for (int i = index; i < statusLines.Count; i++) {
                statusLines[i].text = string.Empty;
            }
            eventFlash.transform.localPosition = statusLines[index].transform.localPosition;
        }

        #endregion Methods
    }
}
