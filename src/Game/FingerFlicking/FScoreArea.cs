/*
 * Runs one circular scoring zone. Its 2D trigger records the overlapping player tokens, grouped by
 * player. During the Playing phase, each Update ranks players by their still, Active tokens
 * inside, and the area gets a winner only when that ranking yields exactly one player. The winner
 * receives the area through FPlayer.AddScoreArea and its lighter colour is shown. Each touching
 * token also keeps this area in its own list, and FPlayerToken reads ScorePerSecond and
 * GetCountingScoreTokensCount to work out its share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using UnityEngine;

namespace Assets.Scripts.Game.FingerFlicking
{
    public class FScoreArea : MonoBehaviourBase
    {
        [SerializeField]
        private Transform representation;
        [SerializeField]
        private Renderer[] coloredRenderers;
        [SerializeField]
        private TextMesh[] textMeshes;

        public int ScorePerSecond { get; private set; }
        public float Radius { get; private set; }
        private Color defaultColor;

        private FGameManager gameManager;
        /// <summary>
        /// Holds one list per player known at Awake; a token whose Player is not a key here makes
        /// the dictionary lookups in AddToken, RemoveToken and OnTriggerExit2D throw.
        /// </summary>
        private Dictionary<FPlayer, List<FPlayerToken>> touchingTokensByPlayer;

        private void Awake()
        {
            gameManager = FGameManager.Instance;

            // The first renderer's starting colour is the colour the area returns to when no
            // player wins it.
            defaultColor = coloredRenderers[0].material.color;

            touchingTokensByPlayer = new Dictionary<FPlayer, List<FPlayerToken>>();
            foreach (var player in gameManager.Players)
                touchingTokensByPlayer[player] = new List<FPlayerToken>();
        }

        public void Init(float radius, int scorePerSecond)
        {
            Radius = radius;
            ScorePerSecond = scorePerSecond;

            // Text mesh i is coloured for Players[i], so there must be at least as many players as
            // text meshes.
            for (var i = 0; i < textMeshes.Length; ++i)
            {
                var tm = textMeshes[i];
                tm.text = scorePerSecond.ToString();
                tm.renderer.material.color = gameManager.Players[i].PrimaryColor;
            }

            // Both the visual and the collider are sized from the same radius: a radius of 1.5
            // gives a 3 by 3 visual and a collider radius of 1.5.
            representation.localScale = new Vector3(radius*2, radius*2, 0.1f);
            var collider = GetComponent<CircleCollider2D>();
            collider.radius = radius;
        }

        private void Update()
        {
            if (gameManager.GamePaused)
                return;

            if (gameManager.CurrentPhase != FGameManager.Phase.Playing)
                return;

            // Any result other than exactly one top player, such as a tie, clears the winner.
            var winningPlayers = gameManager.Players.HighestElements(p => GetCountingScoreTokensCount(p)).ToList();
            CurrentWinningPlayer = winningPlayers.Count() == 1 ? winningPlayers[0] : null;
        }

        private FPlayer _currentWinningPlayer;
        public FPlayer CurrentWinningPlayer
        {
            get { return _currentWinningPlayer; }
            set
            {
                // Returning early keeps the winner's registration from being removed and re-added
                // on every frame that the winner stays the same.
                if (_currentWinningPlayer == value)
                    return;

                // The previous winner is unregistered before the new one is registered, so through
                // this setter only one player holds the area at a time.
                if (_currentWinningPlayer != null)
                    _currentWinningPlayer.RemoveScoreArea(this);

                _currentWinningPlayer = value;

                if (_currentWinningPlayer != null)
                    _currentWinningPlayer.AddScoreArea(this);

                var newColor = _currentWinningPlayer != null ? _currentWinningPlayer.LighterColor : defaultColor;
                foreach (var r in coloredRenderers)
                    r.material.color = newColor;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            var token = other.GetComponent<FPlayerToken>();
            if (token != null)
                AddToken(token);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            var token = other.GetComponent<FPlayerToken>();
            // The Contains check skips tokens that were already removed, for example by
            // OnMarkerRemoved.
            if (token != null && touchingTokensByPlayer[token.Player].Contains(token))
                RemoveToken(token);
        }

        private void OnMarkerRemoved(MarkerObject markerObject)
        {
            var token = markerObject.GetComponent<FPlayerToken>();
            RemoveToken(token);
        }

        private void AddToken(FPlayerToken playerToken)
        {
            touchingTokensByPlayer[playerToken.Player].Add(playerToken);

            // Subscribing here means a token whose marker is removed is taken out of the area
            // through OnMarkerRemoved.
            playerToken.MarkerObject.EventRemoved += OnMarkerRemoved;
            playerToken.AddScoreArea(this);
        }

        public void RemoveToken(FPlayerToken playerToken)
        {
            // Returns early for tokens that are not recorded, so OnDestroy, OnTriggerExit2D and
            // OnMarkerRemoved can all call this without removing a token twice.
            if (!touchingTokensByPlayer[playerToken.Player].Contains(playerToken))
                return;

            touchingTokensByPlayer[playerToken.Player].Remove(playerToken);

            playerToken.MarkerObject.EventRemoved -= OnMarkerRemoved;
            playerToken.RemoveScoreArea(this);
        }

        public int GetCountingScoreTokensCount(FPlayer player)
        {
            // Counts only tokens whose ScoreCounting is true, meaning they are lying still and
            // Active.
            return touchingTokensByPlayer[player].Count(token => token.ScoreCounting);
        }

    }
}
