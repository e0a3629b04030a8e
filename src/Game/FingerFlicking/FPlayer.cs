/*
 * Represents one player: its side, colours and name, the start field it spawns, its own tokens on
 * the table, and its running score. Marker ids are divided among players by integer division, and
 * the playing-field zone's add and remove events keep the token list in step. Before play, the
 * per-frame update tracks preparation and plays sounds when it changes. During Playing, score
 * accumulates from the gain per second of the added score areas minus penalties, never dropping
 * below zero. Each marker id gets a recorded status on first use in play, which limits how many
 * more tokens may be queued and placed.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Gui;
using Assets.Scripts.General;
using Assets.Scripts.Input;
using Assets.Scripts.HelperBehaviours;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Game.FingerFlicking
{
    public class FPlayer : MonoBehaviourBase
    {
        /// <summary>
        /// Per-player name and colours; Init indexes the array by player index, so it needs one
        /// entry per player.
        /// </summary>
        [Serializable]
        public class Data
        {
            [SerializeField]
            private string playerName;

            [SerializeField]
            private Color primaryColor = Color.white;

            [SerializeField]
            private Color lighterColor = Color.white;

            [SerializeField]
            private Color lightestColor = Color.white;

            public Color PrimaryColor
            {
                get { return primaryColor; }
            }

            public Color LighterColor
            {
                get { return lighterColor; }
            }

            public Color LightestColor
            {
                get { return lightestColor; }
            }

            public string PlayerName
            {
                get { return playerName; }
            }
        }

        #region Variables

        #region Serialized

        /// <summary>
        /// Total marker tokens a player may use, including the first one placed during preparation.
        /// </summary>
        [SerializeField]
        private int tokenCountPerPlayer = 4;

        /// <summary>
        /// A marker id divided by this gives the owning player index: with 10, ids 0–9 belong to
        /// player 0 and ids 10–19 to player 1.
        /// </summary>
        [SerializeField]
        private int markerIdToPlayerIndexDivisor = 10;

        /// <summary>
        /// Width of the starting field; FGameManager also uses it to keep score areas clear of the
        /// fields.
        /// </summary>
        [SerializeField]
        private float zoneWidth = 2;

        /// <summary>
        /// Subtracted from the gain per second once for each penalty.
        /// </summary>
        [SerializeField]
        private int scoreLossPerBlacklistedTokenPerSecond = 5;

        [SerializeField]
        private FPlayerStartField startFieldPrefab;

        [SerializeField]
        private Data[] playerData;

        /// <summary>
        /// When set, a token may be added while any token id is still unused, regardless of the
        /// queue.
        /// </summary>
        [SerializeField]
        private bool useGreyMarkers = false;

        #endregion

        #region Controllers
        private ScreenManager screenManager;
        private FGameManager gameManager;
        private FSfxManager sfxManager;
        #endregion

        #region References
        private List<FPlayerToken> tokens;
        private List<FScoreArea> scoreAreas;
        #endregion

        #region Properties
        public int Index { get; private set; }

        public int SideSign { get; private set; } // -1 for left, 1 for right

        /// <summary>
        /// Status recorded for each marker id once it is used in play; the count of entries is
        /// UsedTokensCount. Entries are kept after a token is removed, so a re-placed marker gets
        /// its old status back.
        /// </summary>
        private Dictionary<int, FTokenStatus> tokenStatusByMarkerId;
        #endregion

        #region Calculated
        private Data currentPlayerData;

        private int _tokensQueued;

        /// <summary>
        /// Previous frame's preparation values, compared in Update to detect changes.
        /// </summary>
        private bool preparationATokenIsInsideCorrectZone;
        private bool preparationHasMissplacedTokens;
        private bool preparationComplete;
        #endregion

        #endregion

        #region Unity Callbacks
        private void Awake()
        {
            screenManager = ScreenManager.Instance;
            gameManager = FGameManager.Instance;
            sfxManager = FSfxManager.Instance;
            
            tokens = new List<FPlayerToken>();
            scoreAreas = new List<FScoreArea>();
            tokenStatusByMarkerId = new Dictionary<int, FTokenStatus>();

            // Relies on FGameManager having found PlayingFieldZone before it creates players.
            gameManager.PlayingFieldZone.EventMarkerAdded += OnPlayingFieldZoneMarkerAdded;
            gameManager.PlayingFieldZone.EventMarkerRemoved += OnPlayingFieldZoneMarkerRemoved;
        }

        private void OnDestroy()
        {
            gameManager.PlayingFieldZone.EventMarkerAdded -= OnPlayingFieldZoneMarkerAdded;
            gameManager.PlayingFieldZone.EventMarkerRemoved -= OnPlayingFieldZoneMarkerRemoved;
        }

        private void Update()
        {
            // Because of the phase order, this covers Preparing and Starting.
            if (gameManager.CurrentPhase < FGameManager.Phase.Playing)
            {
                bool preparationATokenIsInsideCorrectZone = tokens.Any(token => StartField.IsTokenCompletelyInsideZone(token.transform.position));
                bool preparationHasMissplacedTokens = tokens.Count > 1 || !preparationATokenIsInsideCorrectZone;
                bool preparationComplete = PreparationsComplete;

                // Sound plays only on the frame a token first lies completely inside the start
                // field.
                if (preparationATokenIsInsideCorrectZone && !this.preparationATokenIsInsideCorrectZone)
                    sfxManager.PlayPreparationTokenCorrectlyPlaced();

                // Plays when preparation goes from complete to incomplete, e.g. a second token is
                // placed or the only token moves out.
                if (!preparationComplete && this.preparationComplete)
                    sfxManager.PlayPreparationMissplacedToken();

                this.preparationATokenIsInsideCorrectZone = preparationATokenIsInsideCorrectZone;
                this.preparationHasMissplacedTokens = preparationHasMissplacedTokens;
                this.preparationComplete = preparationComplete;

                UpdateStartingFieldColor();
            }
            else if (gameManager.CurrentPhase == FGameManager.Phase.Playing)
            {
                // Integrates the gain per second over in-game time, clamped at zero so penalties
                // cannot push the score negative; in Ended the score stops changing.
                Score = Mathf.Max(
                    Score + ScoreGainPerSecond*gameManager.IngameDeltaTime,
                    0
                );
            }
        }
        #endregion

        #region Initialization
        public void Init(int index)
        {
            Index = index;
            // Index 0 is on the left; every other index is on the right.
            SideSign = index == 0 ? -1 : 1;
            currentPlayerData = playerData[index];
            
            CreateStartField();
        }

        private void CreateStartField()
        {
            // Places the field against the screen edge: with HalfWidth 8 and zoneWidth 2, its
            // centre is at x = ±7, spanning 6 to 8 on that side.
            Vector3 fieldPosition = new Vector3(
                SideSign * (screenManager.HalfWidth - zoneWidth / 2),
                0);
            Vector3 fieldSize = new Vector3(
                zoneWidth,
                screenManager.Height
                );

            StartField = InstantiatePrefab(startFieldPrefab, fieldPosition, new Quaternion());
            StartField.Init(this, fieldSize);
        }
        #endregion

        #region Tokens

        private void OnPlayingFieldZoneMarkerAdded(MarkerStartingZone markerStartingZone, MarkerObject markerObject)
        {
            // Markers of other players are ignored; every own marker is tracked, whatever its
            // status.
            if (!OwnsMarkerId(markerObject.CurrentMarkerId)) return;

            var token = markerObject.GetComponent<FPlayerToken>();
            tokens.Add(token);

            // No status is recorded before play, so preparation tokens do not use up the total
            // until MarkAllTokensActive.
            if (gameManager.CurrentPhase < FGameManager.Phase.Playing) return;

            var markerId = markerObject.CurrentMarkerId;

            // A marker seen before keeps its old status and takes no queued slot.
            if (tokenStatusByMarkerId.ContainsKey(markerId))
            {
                token.Status = tokenStatusByMarkerId[markerId];
            }
            else
            {
                // A new marker is active only if a queued token pays for it. Otherwise it stays on
                // the table disabled, but it still counts as used.
                if (TokensQueued >= 1)
                {
                    token.Status = FTokenStatus.Active;
                    TokensQueued--;
                }
                else
                {
                    token.Status = FTokenStatus.Disabled;
                }

                sfxManager.PlayNewToken(token);

                tokenStatusByMarkerId[markerId] = token.Status;
                // Recording the id lowered TokensLeft, so the queue is capped again; the earlier
                // decrement was capped against the count from before recording.
                TokensQueued = Mathf.Min(TokensQueued, TokensLeft);
            }
        }

        public bool AcceptsToken(int markerId, Vector3 position)
        {
            // "&&" binds tighter than "||": known ids are always accepted, and new ones only when
            // completely inside the start field and CanAddToken holds.
            return tokenStatusByMarkerId.ContainsKey(markerId)
                   || StartField.IsTokenCompletelyInsideZone(position)
                   && CanAddToken;
        }

        public bool CanAddToken
        {
            get
            {
                if (useGreyMarkers)
                    return UsedTokensCount < tokenCountPerPlayer;

                // Before play any number of tokens can be added; PreparationsComplete still
                // requires exactly one.
                return TokensQueued > 0 || gameManager.CurrentPhase < FGameManager.Phase.Playing;
            }
        }

        public void MarkAllTokensActive()
        {
            foreach (var token in tokens)
            {
                // Only the recorded status changes; this makes tokens placed during preparation
                // count as used.
                tokenStatusByMarkerId[token.MarkerObject.CurrentMarkerId] = FTokenStatus.Active;
            }
        }

        private void OnPlayingFieldZoneMarkerRemoved(MarkerStartingZone markerStartingZone, MarkerObject markerObject)
        {
            if (!OwnsMarkerId(markerObject.CurrentMarkerId)) return;

            // The id's recorded status is kept, so a re-placed marker restores it.
            tokens.Remove(markerObject.GetComponent<FPlayerToken>());

            if (gameManager.CurrentPhase < FGameManager.Phase.Playing)
                UpdateStartingFieldColor();
        }

        public bool PreparationsComplete
        {
            // Exactly one token, lying completely inside the start field; two tokens, or one that
            // is partly outside, fail.
            get { return tokens.Count == 1 && StartField.IsTokenCompletelyInsideZone(tokens[0].transform.position); }
        }


        #endregion

        #region Score

        public void AddScoreArea(FScoreArea scoreArea)
        {
            scoreAreas.Add(scoreArea);
            UpdateGainPerSecond();
        }

        public void RemoveScoreArea(FScoreArea scoreArea)
        {
            scoreAreas.Remove(scoreArea);
            UpdateGainPerSecond();
        }

        private void UpdateGainPerSecond()
        {
            // E.g. areas worth 10 and 5, one penalty and a loss of 5 give 10 per second; the
            // result can be negative.
            ScoreGainPerSecond = scoreAreas.Sum(scoreArea => scoreArea.ScorePerSecond) - PenalityCount*scoreLossPerBlacklistedTokenPerSecond;
        }

        public bool OwnsMarkerId(int markerId)
        {
            // Integer division: id 13 with divisor 10 belongs to index 1.
            return markerId/markerIdToPlayerIndexDivisor == Index;
        }

        public int TokensQueued
        {
            get { return _tokensQueued; }
            set
            {
                // Never more queued tokens than unused tokens; the colour is refreshed only on a
                // real change.
                value = Mathf.Min(value, TokensLeft);
                if (_tokensQueued == value) return;

                _tokensQueued = value;
                UpdateStartingFieldColor();
            }
        }
        
        public void UpdateStartingFieldColor()
        {
            // Grey-out overrides the colour in every phase.
            if (GreyOutStartingField)
            {
                StartField.Colored = false;
            }
            else
            {
                switch (gameManager.CurrentPhase)
                {
                    case FGameManager.Phase.Preparing:
                        // Coloured while no token is completely inside the field, prompting
                        // placement.
                        StartField.Colored = !tokens.Any(token => StartField.IsTokenCompletelyInsideZone(token.transform.position));
                        break;
                    case FGameManager.Phase.Playing:
                        // Coloured while the player has queued tokens left to place.
                        StartField.Colored = TokensQueued > 0;
                        break;
                    default:
                        StartField.Colored = false;
                        break;
                }
            }
        }

        public IEnumerable<int> TokenIds
        {
            get
            {
                // E.g. divisor 10, index 1 and four tokens yield 10, 11, 12 and 13.
                for (int i = 0; i < TokenCountPerPlayer; i++)
                    yield return i + markerIdToPlayerIndexDivisor*Index;
            }
        }

        public bool GreyOutStartingField
        {
            get { return _greyOutStartingField; }
            set
            {
                if (_greyOutStartingField == value) return;

                _greyOutStartingField = value;
                UpdateStartingFieldColor();
            }
        }

        #endregion

        #region Properties / Getters / Setters

        public FPlayerStartField StartField { get; private set; }

        public float Score { get; private set; }

        /// <summary>
        /// Rounded up, so 12.1 shows and compares as 13; used for the display and for deciding the
        /// winner.
        /// </summary>
        public int ScoreEffective { get { return Mathf.CeilToInt(Score); } }

        public int ScoreGainPerSecond { get; private set; }

        public IEnumerable<FPlayerToken> Tokens
        {
            get { return tokens; }
        }

        public int TokensCount { get { return tokens.Count; } }

        public float ZoneWidth
        {
            get { return zoneWidth; }
        }

        public int RotationSign
        {
            // The left player gets 1 and the right player -1.
            get { return -SideSign; }
        }

        public int PenalityCount { get; private set; }

        private bool _greyOutStartingField;

        public Color PrimaryColor
        {
            get { return currentPlayerData.PrimaryColor; }
        }

        public Color LighterColor
        {
            get { return currentPlayerData.LighterColor; }
        }

        public Color LightestColor
        {
            get { return currentPlayerData.LightestColor; }
        }

        public string PlayerName
        {
            get { return currentPlayerData.PlayerName; }
        }

        public int TokenCountPerPlayer
        {
            get { return tokenCountPerPlayer; }
        }

        public int UsedTokensCount { get { return tokenStatusByMarkerId.Count; } }

        public int TokensLeft { get { return tokenCountPerPlayer - UsedTokensCount; } }

        /// <summary>
        /// False once used plus queued tokens reach the total, e.g. four tokens with two used and
        /// two queued; FGameManager then shows the end countdown.
        /// </summary>
        public bool HasUnqueuedTokensLeft { get { return tokenCountPerPlayer - UsedTokensCount - TokensQueued > 0; } }

        #endregion
    }
}
