/*
 * Runs one player's control panel in a duel. Each LateUpdate it rewrites the phase title, the
 * description and the done-button label from the game manager's phase and the player's state. The
 * done button shows only when an action is both needed and possible. Pressing it calls the player
 * or game-manager step for that phase. The panel also keeps a short log in which damage to enemy
 * tokens shows as a range, and it owns a one-time ninja switch offer that the drag-drop switcher
 * completes through NinjaSwitch.
 */
using System.Linq;
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.Gui;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Helper;

namespace Assets.Scripts.Game.Duel.UI
{
    public class DPlayerControlCenter : MonoBehaviourBase
    {
        [SerializeField]
        private TextMesh playerName;

        [SerializeField]
        private TextMesh phaseName;

        [SerializeField]
        private TextMesh phaseDescription;

        /// <summary>
        /// Shown during placement when it is not this player's turn, and during play when the
        /// player has no current play action.
        /// </summary>
        [SerializeField]
        private string waitForOtherPlayer = "Wait for the other\nplayer to finish.";

        [SerializeField]
        private string preparationPhase = "Preparation";

        [SerializeField, Multiline]
        private string preparationPhaseTokensDescription = "Place all your pawns\nin your starting zone.";

        [SerializeField, Multiline]
        private string preparationPhasePowersDescription = "Assign power tokens\nto your pawns.";

        [SerializeField, Multiline]
        private string preparationPhaseWaitDescription = "Wait for the other\nplayer to finish.";

        [SerializeField, Multiline]
        private string preparationPhaseDone = "Preparation\ncomplete";

        [SerializeField]
        private string placementPhase = "Placement";

        [SerializeField, Multiline]
        private string placementPhaseDescription = "Place your pawns.";

        [SerializeField, Multiline]
        private string placementPhaseDone = "Placement\ncomplete";

        [SerializeField]
        private string playPhaseThisPlayersTurn = "Your turn";

        [SerializeField]
        private string playPhaseOtherPlayersTurn = "Other player's turn";

        /// <summary>
        /// Its visibility is recomputed every LateUpdate, so hiding it in the press handler lasts
        /// only until the next refresh.
        /// </summary>
        [SerializeField]
        private Gui.TimedTouchButton buttonDone;

        [SerializeField]
        private TextMesh logText;

        [SerializeField]
        private int touchModeLogTextSize = 19;
        
        [SerializeField]
        private float touchModeQuadScaleX = 4.125f;

        [SerializeField]
        private int touchModeLogTextMaxLines = 10;

        /// <summary>
        /// Cap on kept log lines, counted after entries are split on newlines; SwitchToTouchMode
        /// replaces it with touchModeLogTextMaxLines.
        /// </summary>
        [SerializeField]
        private int logTextMaxLines = 5;

        [SerializeField]
        private Transform intelQuad;

        [SerializeField]
        private DEnemyIntelLine[] enemyIntelLines;

        /// <summary>
        /// One-shot flag: ShowNinjaSwitcher and NinjaSwitch can clear it, and nothing in this class
        /// sets it again, so once cleared the switcher is never shown again.
        /// </summary>
        [SerializeField]
        private bool ninjaSwitchAvailable = false;
        [SerializeField]
        private GameObject ninjaSwitcher;

        private DGameManager gameManager;

        private DPlayer player;

        private TextMesh buttonDoneText;

        private bool preparationPhaseAllTokensPrepared;

        private List<string> logLines;

        void Awake()
        {
            gameManager = DGameManager.Instance;
            buttonDoneText = buttonDone.GetComponentInChildren<TextMesh>();
            logLines = new List<string>();
            logText.text = string.Empty;

            // The switcher starts hidden and is revealed only through ShowNinjaSwitcher.
            ninjaSwitcher.SetActive(false);
        }

        void OnEnable()
        {
            // Subscribed on each enable and removed in OnDisable, so a disabled panel ignores
            // presses and the handler is never attached twice.
            buttonDone.EventExecute += OnButtonDonePressed;
        }

        void OnDisable()
        {
            buttonDone.EventExecute -= OnButtonDonePressed;
        }

        /// <summary>
        /// Must run before the first LateUpdate, because RefreshPhaseText reads player every frame.
        /// </summary>
        public void Initialize(DPlayer player)
        {
            this.player = player;
            playerName.text = player.PlayerName;
            playerName.renderer.material.color = player.PrimaryColor;
        }

        public void LateUpdate()
        {
            RefreshPhaseText();
        }

        void RefreshPhaseText()
        {
            // Evaluated before the phase switch, so the button is shown or hidden in every phase,
            // Ended included.
            buttonDone.gameObject.SetActive(player.ControlCenterActionNeeded && player.ControlCenterActionPossible);

            switch (gameManager.CurrentPhase)
            {
                case DGameManager.Phase.Preparation:
                    preparationPhaseAllTokensPrepared = player.AllTokensPrepared;
                    phaseName.text = preparationPhase;
                    // Before all pawns are placed the text asks for placement; afterwards it asks
                    // for power tokens, and once this player is done it asks to wait.
                    phaseDescription.text = player.DoneWithCurrentPhase ? preparationPhaseWaitDescription
                        : player.AllTokensPrepared ? preparationPhasePowersDescription : preparationPhaseTokensDescription;
                    buttonDoneText.text = preparationPhaseDone;
                    break;
                case DGameManager.Phase.Placement:
                    phaseName.text = placementPhase;
                    phaseDescription.text = player.ThisPlayersTurn ? placementPhaseDescription : waitForOtherPlayer;
                    buttonDoneText.text = placementPhaseDone;
                    break;
                case DGameManager.Phase.Play:
                    phaseName.text = player.ThisPlayersTurn ? playPhaseThisPlayersTurn : playPhaseOtherPlayersTurn;
                    // With no current action the button label keeps whatever text it was given
                    // before.
                    if (player.CurrentPlayAction == null)
                    {
                        phaseDescription.text = waitForOtherPlayer;
                    }
                    else
                    {
                        phaseDescription.text = player.CurrentPlayAction.ControlCenterActionDescription;
                        buttonDoneText.text = player.CurrentPlayAction.ControlCenterActionButtonLabel;
                    }
                    break;
                case DGameManager.Phase.Ended:
                    phaseName.text = string.Empty;
                    phaseDescription.text = string.Empty;
                    buttonDoneText.text = string.Empty;
                    break;
                default:
                    // Any phase without a case throws here every frame, so adding a phase means
                    // adding a case.
                    throw new System.NotImplementedException();
            }
        }

        void OnButtonDonePressed(Gui.TimedTouchButton button)
        {
            // Checked again because the button may still be visible from the previous frame's
            // refresh.
            if (!player.ControlCenterActionPossible)
            {
                return;
            }

            buttonDone.gameObject.SetActive(false);

            switch (gameManager.CurrentPhase)
            {
                case DGameManager.Phase.Preparation:
                    player.DoneWithPreparation();
                    break;
                case DGameManager.Phase.Placement:
                    player.DoneWithPlacement();
                    break;
                case DGameManager.Phase.Play:
                    gameManager.NextAction();
                    break;
                default:
                    // Ended has no case and throws here, with the phase name as the message.
                    throw new System.NotImplementedException(gameManager.CurrentPhase.ToString());
            }
        }

        public void TurnStarted()
        {
            // The empty entry becomes a blank separator line above the turn header.
            AddLogEntry(string.Empty);
            AddLogEntry(string.Format("--- {0} turn starts. ---", player.ThisPlayersTurn ? "Your" : "Other player's"));
        }

        public void LogMeleeAttack(DPlayerToken attacker, DPlayerToken target, int damage, BetweenInt attackDamageRange, bool isCounterattack)
        {
            // The counterattack wording leaves out {1}, and string.Format ignores unused
            // arguments.
            string format = isCounterattack ? "{0} counterattacked for {2} damage" : "{0} attacked {1} for {2} damage";
            // Exact damage is logged only when the hit token belongs to this panel's player; for
            // an enemy target the attack's damage-range text is logged instead, so a 7-damage hit
            // on an enemy never prints 7.
            string damageText = target.Player == player ? damage.ToString() : attackDamageRange.GetRangeOrSingleString();
            AddLogEntry(string.Format(format,
                attacker.GetPublicName(player),
                target.GetPublicName(player),
                damageText));
        }

        public void LogRangedAttack(DPlayerToken attacker, DPlayerToken target, int damage, BetweenInt attackDamageRange)
        {
            string format = "{0} shot at {1} for {2} damage";
            string damageText = target.Player == player ? damage.ToString() : attackDamageRange.GetRangeOrSingleString();
            AddLogEntry(string.Format(format,
                attacker.GetPublicName(player),
                target.GetPublicName(player),
                damageText));
        }

        public void LogDied(DPlayerToken token)
        {
            AddLogEntry(token.GetPublicName(player) + " died.");
        }

        public void LogIdentifiedBySpy(DPlayerToken target)
        {
            AddLogEntry(string.Format("Spy says:\"{0} is a level {1} {2}\".", target.GetPublicName(player), target.Level, target.PlayerClass.ClassName));
        }

        public void LogFriendlyNinjaSwitch(DPlayerToken ninja, DPlayerToken target)
        {
            AddLogEntry(string.Format("{0} switched classes with {1}.", ninja.GetPublicName(player), target.GetPublicName(player)));
        }

        public void LogEnemyNinjaSwitchBothPartiesRecognizedAndSwapped(DPlayerToken tokenA, DPlayerToken tokenB)
        {
            AddLogEntry(string.Format("Ninja switch: {0} and {1} swapped classes; their intel was swapped.", tokenA.GetPublicName(player), tokenB.GetPublicName(player)));
        }

        public void LogEnemyNinjaSwitchRecognizedElsewhere(DPlayerToken newLocation, DPlayerToken oldLocation)
        {
            // The placeholders are reversed relative to the parameters: {1} is the old location
            // and {0} the new one.
            AddLogEntry(string.Format("Ninja switch: {1}'s class is now at {0}; the intel moved with it.", newLocation.GetPublicName(player), oldLocation.GetPublicName(player)));
        }

        public void LogEnemyNinjaSwitchClassChanged(DPlayerToken token, DPlayerClass previousClass)
        {
            AddLogEntry(string.Format("Ninja switch: {0} is no longer a {1}.", token.GetPublicName(player), previousClass.ClassName));
        }

        void AddLogEntry(string entry)
        {
            // Does nothing when no log text is assigned.
            if (logText == null)
            {
                return;
            }

            // Splitting makes the cap count displayed lines rather than entries, and an empty
            // entry adds one blank line.
            logLines.AddRange(entry.Split('\n'));
            // The oldest lines are dropped first. For example, with a cap of 5 and 4 lines held, a
            // two-line entry makes 6, and the first line is removed to leave 5.
            while (logLines.Count > logTextMaxLines)
            {
                logLines.RemoveAt(0);
            }
            // The whole text is rebuilt each time, and every line, the last one included, ends
            // with a newline.
            logText.text = logLines.Aggregate(string.Empty, (result, line) => result + line + "\n");
        }

        public DEnemyIntelLine GetEnemyIntelLine(int index)
        {
            // There is no bounds check here; an index outside the serialized array throws
            // IndexOutOfRangeException.
            return enemyIntelLines[index];
        }

        public void ShowNinjaSwitcher()
        {
            if (!ninjaSwitchAvailable)
            {
                return;
            }

            //Don't show anything if:
            //a) Players don't have enough tokens or
            //b) There's no Ninja in play.
            if (player.Tokens.Count() < 2 || !player.Tokens.Any(token => token.PlayerClass.ClassType == DPlayerClass.Type.Ninja))
            {
                //This is a one time opportunity, disable permanently.
                ninjaSwitchAvailable = false;
                return;
            }

            // Reached only while the offer is still open and the player has at least two tokens,
            // one of them a Ninja.
            ninjaSwitcher.gameObject.SetActive(true);
        }

        public void HideNinjaSwitcher()
        {
            ninjaSwitcher.gameObject.SetActive(false);
        }

        public void NinjaSwitch(DPlayerToken ninjaToken, DPlayerToken targetToken)
        {
            // Called from the drag-drop switcher with the dragged piece's token first; the log
            // entry is written before SwitchClasses runs.
            LogFriendlyNinjaSwitch(ninjaToken, targetToken);
            ninjaToken.SwitchClasses(targetToken);

            //This is a one time opportunity, disable permanently.
            ninjaSwitchAvailable = false;
            HideNinjaSwitcher();
        }

        public void SwitchToTouchMode()
        {
            logText.fontSize = touchModeLogTextSize;
            // Raising the cap drops no lines; the displayed text changes only when AddLogEntry
            // rebuilds it.
            logTextMaxLines = touchModeLogTextMaxLines;
            intelQuad.SetLocalScale(touchModeQuadScaleX);
        }
    }
}
