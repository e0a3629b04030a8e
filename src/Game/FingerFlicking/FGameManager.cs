/*
 * Runs a two-sided flicking match. Awake builds the players and a mirrored set of randomly placed
 * score areas, and then one coroutine drives the phases Preparing, Starting, Playing and Ended.
 * Players prepare by each placing one token in their starting field, and a countdown then runs; if
 * anyone becomes unprepared, it falls back to Preparing. During play each player is granted one
 * more queued token every timePerToken seconds, and one final period later the highest effective
 * score wins. Every frame the background is tinted toward the trailing player's colour, and the
 * GUI is drawn once per player with that player's rotation sign.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Gui;
using Assets.Scripts.General;
using Assets.Scripts.Input;
using Assets.Scripts.HelperBehaviours;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Helper;
using UnityEngine;

using Random = UnityEngine.Random;

namespace Assets.Scripts.Game.FingerFlicking
{
    public class FGameManager : GameManagerBase<FGameManager>
    {
        /// <summary>
        /// Order matters: FPlayer compares phases with "&lt; Playing" to mean Preparing or
        /// Starting, so a new phase must be inserted in sequence.
        /// </summary>
        public enum Phase
        {
            Preparing,
            Starting,
            Playing,
            Ended
        }

        #region Variables

        #region Serialized

        [SerializeField]
        private FPlayer playerPrefab;

        [SerializeField]
        private FPlayerToken playerTokenPrefab;

        [SerializeField]
        private FScoreArea scoreAreaPrefab;

        /// <summary>
        /// Seconds the Starting countdown runs once every player is prepared, before play begins.
        /// </summary>
        [SerializeField]
        private float startingPhaseTime = 3;

        /// <summary>
        /// Length of each token period: one per queue round plus one final period, so with four
        /// tokens per player a match lasts four periods.
        /// </summary>
        [SerializeField]
        private float timePerToken = 10;

        [SerializeField]
        private BetweenInt scoreAreaCount;

        [SerializeField]
        private BetweenInt scoreAreaScore;

        [SerializeField]
        private BetweenFloat scoreAreaRadius;

        /// <summary>
        /// Probability, rolled again on every placement attempt, that a score area is put on the
        /// centre line x = 0 and left unmirrored.
        /// </summary>
        [SerializeField]
        private float scoreaAreaChanceForCenterArea = 0.1f;

        /// <summary>
        /// Extra horizontal gap added to the starting-field width to keep score areas away from
        /// each field.
        /// </summary>
        [SerializeField]
        private float scoreAreaOffsetFromStartingField = 2;

        [SerializeField]
        private int playerCount = 2;

        /// <summary>
        /// Multiplied by screen height in DrawGUI, so both components are fractions of screen
        /// height.
        /// </summary>
        [SerializeField]
        private Vector2 scoresStartPosition;

        [SerializeField]
        private float instructionsTextSize = 0.05f;

        [SerializeField]
        private float instructionsTextPositionY = 0.3f;

        [SerializeField]
        private float scoreTextSize = 0.05f;

        [SerializeField]
        private float playerInstructionsY = 1;

        /// <summary>
        /// Score gap at which the background reaches the trailing player's full lightest colour;
        /// with 200, a 100-point lead gives a half-way blend.
        /// </summary>
        [SerializeField]
        private float backgroundBalanceMaxValue = 200;

        #endregion

        #region Controllers
        private ScreenManager screenManager;
        private GuiManager guiManager;
        private VisualSettings visualSettings;
        private FSfxManager sfxManager;
        #endregion

        #region References
        private Camera mainCamera;

        private MarkerManager markerManager;
        private SelectiveMarkerManagerFailStateReporter failStateReporter;
        #endregion

        #region Properties
        public FPlayer[] Players { get; private set; }

        public FPlayingFieldZone PlayingFieldZone { get; private set; }
        
        private List<FScoreArea> scoreAreas;

        private Countdown startingCountdown;
        private Countdown tokenCountdown;

        /// <summary>
        /// Stays null on a tie, which DrawGUI shows as "Tie!".
        /// </summary>
        private FPlayer winningPlayer;

        /// <summary>
        /// Set once the last token has been queued; it makes DrawGUI show the end countdown to
        /// every player.
        /// </summary>
        private bool gameEnding;

        private Phase _currentPhase;

        /// <summary>
        /// Queue rounds still to come; DrawGUI multiplies it by timePerToken to estimate the time
        /// until the game ends.
        /// </summary>
        private int tokensToBeQueuedLeft;
        #endregion

        #region Calculated
        /// <summary>
        /// Camera background captured in Awake; it is the colour shown while scores are level.
        /// </summary>
        private Color backgroundBalanceDefaultColor;
        #endregion

        #endregion

        /// <summary>
        /// PlayingFieldZone is found before players are created because each player subscribes to
        /// its marker events when it wakes. Players must exist before CurrentPhase is set, because
        /// the setter refreshes every player's starting field.
        /// </summary>
        private void Awake()
        {
            screenManager = ScreenManager.Instance;
            guiManager = GuiManager.Instance;
            visualSettings = VisualSettings.Instance;
            sfxManager = FSfxManager.Instance;
            markerManager = MarkerManager.Instance;

            PlayingFieldZone = FindObjectOfType<FPlayingFieldZone>();
            
            CreatePlayers();
            CreateScoreAreas();

            CurrentPhase = Phase.Preparing;

            mainCamera = Camera.main;
            backgroundBalanceDefaultColor = mainCamera.backgroundColor;

            startingCountdown = new Countdown(startingPhaseTime);
            // Needs a SelectiveMarkerManagerFailStateReporter on the same object; the subscription
            // is removed in OnDestroy.
            failStateReporter = GetComponent<SelectiveMarkerManagerFailStateReporter>();
            failStateReporter.EventFailStateChanged += OnReportedMarkerManagerFailStateChanged;
        }

        private void OnDestroy()
        {
            failStateReporter.EventFailStateChanged -= OnReportedMarkerManagerFailStateChanged;
        }

        private void Start()
        {
            StartCoroutine(PhaseSwitcherCoroutine());
        }

        private void Update()
        {
            // Players 0 and 1 are indexed directly, so at least two players are needed. A positive
            // difference means player 0 leads, and the tint then comes from player 1.
            float scoreDifference = Players[0].Score - Players[1].Score;
            // At a tie the difference is 0, so the colour is player 0's, but the lerp weight is
            // also 0, so the default colour shows.
            Color loserColor = scoreDifference > 0
                ? Players[1].LightestColor
                : Players[0].LightestColor;

            // Weight from 0 to 1 taken from the absolute gap: with a max of 200, a gap of 50
            // blends a quarter of the way; larger gaps clamp at 1.
            float colorLerpTime = Mathf.InverseLerp(0, backgroundBalanceMaxValue, Mathf.Abs(scoreDifference));

            mainCamera.backgroundColor = Color.Lerp(backgroundBalanceDefaultColor, loserColor, colorLerpTime);
        }

        private void CreatePlayers()
        {
            Players = new FPlayer[playerCount];

            for (int i = 0; i < Players.Length; i++)
            {
                // Init picks side and colour data from the index, so index 0 becomes the left
                // player.
                Players[i] = InstantiatePrefab(playerPrefab);
                Players[i].Init(i);
            }
        }

        private void CreateScoreAreas()
        {
            scoreAreas = new List<FScoreArea>();

            // Caps the number of attempts, because CreateScoreArea may give up without adding
            // anything.
            int loopBreaker = 100;
            int scoreAreaCountRandom = scoreAreaCount.Random;

            // Each call adds either two mirrored areas or one centre area, so the count can
            // overshoot the target by one, e.g. a target of 3 ends at 4.
            while (scoreAreas.Count < scoreAreaCountRandom)
            {
                CreateScoreArea();

                loopBreaker--;
                if (loopBreaker < 0) return;
            }
        }

        private void CreateScoreArea()
        {
            Vector2 position;

            int loopBreaker = 100;
            // The radius is taken at one minus the score's place in its range, so higher-scoring
            // areas get smaller radii.
            int score = scoreAreaScore.LerpRoundToInt(Random.value);
            float radius = scoreAreaRadius.Lerp(1 - scoreAreaScore.InverseLerp(score));

            float distanceBetweenStartingFields = playerPrefab.ZoneWidth + scoreAreaOffsetFromStartingField;
            // Areas are spawned on the left side only. With HalfWidth 8, ZoneWidth 2, offset 2 and
            // radius 1, maxX is 3 and the rect spans x from -4 to -1, keeping every centre at
            // least one radius from x = 0.
            float maxX = screenManager.HalfWidth - distanceBetweenStartingFields - radius;
            // The vertical range is the height minus one diameter, centred on zero, so the whole
            // circle fits within the screen height.
            float maxY = screenManager.Height - radius * 2;
            Rect spawnArea = new Rect(-maxX - radius, -maxY / 2, maxX, maxY);

            bool createCenterArea;

            // Retries while the candidate overlaps an existing area. Touching counts as overlap
            // because the test uses <= the sum of radii, and only the left-side position is
            // tested.
            do
            {
                position = new Vector2(
                    Random.Range(spawnArea.xMin, spawnArea.xMax),
                    Random.Range(spawnArea.yMin, spawnArea.yMax)
                );

                createCenterArea = Random.value <= scoreaAreaChanceForCenterArea;
                if (createCenterArea) position.x = 0;

                // After a hundred overlapping attempts the method returns without creating any
                // area.
                loopBreaker--;
                if (loopBreaker < 0) return;
            } while (
                scoreAreas.Any(existingArea => Vector2.Distance(existingArea.transform.position, position) <= existingArea.Radius + radius)
            );

            CreateArea(position, radius, score);

            if (createCenterArea) return;

            // The area is mirrored across the centre line so both players face the same layout.
            position.x *= -1;
            CreateArea(position, radius, score);
        }

        private void CreateArea(Vector3 position, float radius, int scorePerSecond)
        {
            var scoreArea = InstantiatePrefab(scoreAreaPrefab, position, new Quaternion());
            scoreArea.Init(radius, scorePerSecond);
            scoreAreas.Add(scoreArea);
        }

        private IEnumerator PhaseSwitcherCoroutine()
        {
            // Set only when the Starting countdown expires; this ends the Preparing/Starting loop
            // for good.
            bool waitOverManually = false;

            while (!waitOverManually)
            {
                // Phase: Preparing
                CurrentPhase = Phase.Preparing;
                sfxManager.PlayPreparationStarting();

                while (!AllPlayersPreparationsComplete)
                    yield return null;

                // Phase: Starting
                CurrentPhase = Phase.Starting;
                startingCountdown.Reset();
                sfxManager.PlayPreparationsComplete();
                while (AllPlayersPreparationsComplete) // If a player becomes unprepared while the countdown is running, the preparation starts again
                {
                    if (startingCountdown.Update(IngameDeltaTime))
                    {
                        waitOverManually = true;
                        break;
                    }

                    yield return null;
                }
            }

            sfxManager.PlayGameStarting();

            // Phase: Playing
            CurrentPhase = Phase.Playing;
            tokensToBeQueuedLeft = playerPrefab.TokenCountPerPlayer - 1; // The tokens that are already available are the final ones

            // Records the tokens already on the table as used and active, so they count against
            // each player's token total.
            foreach (var player in Players)
                player.MarkAllTokensActive();

            tokenCountdown = new Countdown(timePerToken);
            // One round per remaining token: with four tokens and 10-second periods, tokens are
            // queued at 10, 20 and 30 seconds of in-game time.
            for (int i = 0; i < playerPrefab.TokenCountPerPlayer - 1; i++)
            {
                while (!tokenCountdown.Update(IngameDeltaTime))
                    yield return null;

                tokenCountdown.Reset();

                // The setter caps each increment at the player's unused tokens, so a player who
                // has placed everything gains nothing.
                foreach (var player in Players)
                    player.TokensQueued++;

                tokensToBeQueuedLeft--;

                // The sound plays if any player holds a queued token, including tokens left over
                // from earlier rounds.
                if (Players.Any(player => player.TokensQueued > 0))
                    sfxManager.PlayNewTokenAvailable();
            }

            gameEnding = true;
            sfxManager.PlayGameEndsSoon();
            tokenCountdown.Reset();
            while (!tokenCountdown.Update(IngameDeltaTime)) yield return null;

            // Phase: Ended
            CurrentPhase = Phase.Ended;
            sfxManager.PlayGameOver();
            // The winner is decided on the rounded-up ScoreEffective. Equal top scores leave
            // winningPlayer null, which DrawGUI reports as a tie.
            var winningPlayers = Players.HighestElements(player => player.ScoreEffective).ToList();
            if (winningPlayers.Count == 1)
                winningPlayer = winningPlayers[0];

            Overlay.Instance.Activations++;
        }

        private void OnGUI()
        {
            foreach (var player in Players)
            {
                // A per-iteration copy, so each lambda captures its own player however the foreach
                // variable is captured.
                FPlayer lambdaPlayer = player;
                guiManager.DrawRotated(() => DrawGUI(lambdaPlayer), player.RotationSign);
            }
        }

        /// <summary>
        /// Runs once per player inside that player's rotated GUI. The instruction text belongs to
        /// that player, while the score list shows every player.
        /// </summary>
        private void DrawGUI(FPlayer player)
        {
            string instructions = null;
            Color instructionsColor = player.PrimaryColor;
            switch (CurrentPhase)
            {
                case Phase.Preparing:
                    if (!player.PreparationsComplete)
                        instructions = "Place your first token\ninside your starting field!";
                    break;
                case Phase.Starting:
                    instructions = string.Format(
                        "Get ready!\nFlicking allowed in {0} seconds...",
                        Mathf.CeilToInt(startingCountdown.TimeLeft));
                    break;
                case Phase.Playing:
                    // Null until the Playing phase creates the token countdown.
                    if (tokenCountdown != null)
                    {
                        float timeLeft = tokenCountdown.TimeLeft;

                        // A player with no unqueued tokens left already gets the end countdown,
                        // even while others are still receiving tokens.
                        if (gameEnding || !player.HasUnqueuedTokensLeft)
                        {
                            // Adds the remaining queue periods: with 4 s left and two rounds still
                            // to queue at 10 s each, the text reads 24 seconds. Once gameEnding is
                            // set the count is zero, and only the final period remains.
                            timeLeft += tokensToBeQueuedLeft*timePerToken;
                            instructions = string.Format("Game ends in {0} seconds...", Mathf.CeilToInt(timeLeft));
                        }
                        else
                        {
                            instructions = string.Format("Next token in {0} seconds...", Mathf.CeilToInt(timeLeft));
                        }
                    }
                    break;
                case Phase.Ended:
                    if (winningPlayer == null)
                    {
                        instructions = "Tie!";
                        instructionsColor = Color.black;
                    }
                    else
                    {
                        instructions = winningPlayer.PlayerName + " wins!";
                        instructionsColor = winningPlayer.PrimaryColor;
                    }
                    break;
            }

            if (instructions!= null)
            {
                visualSettings.FontDefault.SetFont(instructionsTextSize);
                UnityHelper.ShowText(instructions,
                    new Vector2(guiManager.HalfScreenWidth, guiManager.ScreenHeight*instructionsTextPositionY),
                    UnityHelper.AnchorLowerCenter,
                    instructionsColor,
                    TextAlignment.Center);
            }

            visualSettings.FontDefault.SetFont(scoreTextSize);
            // Score lines stack downward from the scaled start position, each advanced by the
            // height of the text drawn before it.
            var textPosition = scoresStartPosition*guiManager.ScreenHeight;
            foreach (var pl in Players)
            {
                string penalities = string.Empty;
                if (pl.PenalityCount == 1)
                    penalities = ", 1 penalty";
                else if (pl.PenalityCount > 1)
                    penalities = ", " + pl.PenalityCount + " penalties";
                // Negative gains already carry a minus sign, so only non-negative ones get a "+",
                // e.g. "Name: 120 (+15/s, 1 penalty)".
                string score = string.Format("{0}: {1} ({2}{3}/s{4})",
                    pl.PlayerName,
                    pl.ScoreEffective,
                    pl.ScoreGainPerSecond >= 0 ? "+" : string.Empty,
                    pl.ScoreGainPerSecond,
                    penalities);
                textPosition.y += UnityHelper.ShowText(score,
                    textPosition,
                    UnityHelper.AnchorUpperLeft,
                    pl.PrimaryColor).height;
            }

            // Shown only in the GUI of the player it concerns, at playerInstructionsY times the
            // screen height.
            if (CurrentPhase == Phase.Playing && player.TokensQueued > 0)
            {
                visualSettings.FontDefault.SetFont(instructionsTextSize);
                string newTokenText = string.Format(
                    "You can place {0} new tokens here!",
                    player.TokensQueued);
                UnityHelper.ShowText(newTokenText,
                    new Vector2(guiManager.HalfScreenWidth, guiManager.ScreenHeight * playerInstructionsY),
                    UnityHelper.AnchorLowerCenter,
                    player.PrimaryColor);
            }
        }

        /// <summary>
        /// Preparation also counts as incomplete while the reporter has recognised a fail state.
        /// That holds the coroutine in Preparing or ends a running Starting countdown.
        /// </summary>
        public bool AllPlayersPreparationsComplete
        {
            get
            {
                return Players.All(player => player.PreparationsComplete)
                       && !failStateReporter.FailStateRecognized;
            }
        }

        /// <summary>
        /// Returns null when the id falls outside every player's range.
        /// </summary>
        public FPlayer GetPlayerFromMarkerId(int markerId)
        {
            return Players.FirstOrDefault(player => player.OwnsMarkerId(markerId));
        }

        private void OnReportedMarkerManagerFailStateChanged(bool failState)
        {
            // Only the Playing phase pauses; earlier phases react through
            // AllPlayersPreparationsComplete instead.
            if (CurrentPhase != Phase.Playing) return;

            if (failState)
                PauseGame();
            else
                ResumeGame();
        }

        protected override void PauseGame()
        {
            // Sound is paused only if the base call actually left the game paused.
            base.PauseGame();
            if (GamePaused)
                sfxManager.Pause();
        }

        protected override void ResumeGame()
        {
            base.ResumeGame();
            if (!GamePaused)
                sfxManager.Resume();
        }

        /// <summary>
        /// Every phase change refreshes each player's starting-field colour, which depends on the
        /// phase, so Players must already be created.
        /// </summary>
        public Phase CurrentPhase
        {
            get { return _currentPhase; }
            private set
            {
                _currentPhase = value;

                foreach (var player in Players)
                    player.UpdateStartingFieldColor();
            }
        }

        #region Getter / Setter / Properties

        // serialized

        public float InstructionsTextPositionY { get { return instructionsTextPositionY; } set { instructionsTextPositionY = value; } }

        public Vector2 ScoresStartPosition { get { return scoresStartPosition; } set { scoresStartPosition = value; } }

        public float PlayerInstructionsY { get { return playerInstructionsY; } set { playerInstructionsY = value; } }

        public int PlayerCount
        {
            get { return playerCount; }
        }

        /// <summary>
        /// Read from the token prefab, not from a spawned token.
        /// </summary>
        public float PlayerTokenRadius
        {
            get { return playerTokenPrefab.Radius; }
        }

        #endregion
    }
}
