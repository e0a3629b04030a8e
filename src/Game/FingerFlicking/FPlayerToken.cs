/*
 * Drives a physical marker token. When its marker is recognised, the token takes the owning
 * player's colours, and its Status toggles the disabled and penalized indicators. It keeps a list
 * of the score areas it currently touches, which FScoreArea fills through AddScoreArea and
 * RemoveScoreArea. Each LateUpdate, if the token lies still and is Active, it sums its share of
 * every touched area its player is winning. That rate is fed to the pulse particle system, whose
 * lifetime, size and emission rate grow with it.
 */
using System.Collections.Generic;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using UnityEngine;

namespace Assets.Scripts.Game.FingerFlicking
{
    public class FPlayerToken : MonoBehaviourBase
    {
        [SerializeField]
        private float radius;
        [SerializeField]
        private Renderer[] coloredRenderers;
        [SerializeField]
        private GameObject lyingStillIndicator;
        [SerializeField]
        private GameObject disabledIndicator;
        [SerializeField]
        private GameObject penalizedIndicator;
        [SerializeField]
        private ParticleSystem pulseParticleSystem;
        [SerializeField]
        private float pulseLifetimeBase = 1f;
        [SerializeField]
        private float pulseLifetimeByScore;
        [SerializeField]
        private float pulseRateBase = 1f;
        [SerializeField]
        private float pulseRateByScore;
        [SerializeField]
        private float pulseSizeBase = 1f;
        [SerializeField]
        private float pulseSizeByScore;

        public MarkerObject MarkerObject { get; private set; }
        public float Radius { get { return radius; } }
        public FPlayer Player { get; set; }

        private FTokenStatus _status;
        /// <summary>
        /// Score areas this token currently overlaps, maintained by FScoreArea.AddToken and
        /// FScoreArea.RemoveToken.
        /// </summary>
        private List<FScoreArea> scoreAreas;
        private void Awake()
        {
            MarkerObject = GetComponent<MarkerObject>();

            scoreAreas = new List<FScoreArea>();

            disabledIndicator.SetActive(false);
            penalizedIndicator.SetActive(false);

            // Emission starts off but the system keeps playing, so the ScorePerSecond setter only
            // has to toggle emission to show or hide pulses.
            pulseParticleSystem.enableEmission = false;
            pulseParticleSystem.Play();
        }

        private void OnDestroy()
        {
            // Iterates a copy because RemoveToken calls back into RemoveScoreArea, which removes
            // from scoreAreas while the loop is running.
            foreach (var scoreArea in new List<FScoreArea>(scoreAreas))
                scoreArea.RemoveToken(this);
        }

        private void OnEnable()
        {
            MarkerObject.EventRecognized += OnMarkerRecognized;
        }

        private void OnDisable()
        {
            MarkerObject.EventRecognized -= OnMarkerRecognized;
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the CurrentWinningPlayer values set in
        /// FScoreArea.Update this frame are already current here.
        /// </summary>
        private void LateUpdate()
        {
            lyingStillIndicator.SetActive(ScoreCounting);

            var scorePerSecond = 0;
            if (ScoreCounting)
            {
                foreach (var scoreArea in scoreAreas)
                {
                    if (scoreArea.CurrentWinningPlayer == Player)
                        scorePerSecond += scoreArea.ScorePerSecond / scoreArea.GetCountingScoreTokensCount(Player);
                }
            }

            ScorePerSecond = scorePerSecond;
        }

        private void OnMarkerRecognized(MarkerObject markerObject)
        {
            var gameManager = FGameManager.Instance;
            Player = gameManager.GetPlayerFromMarkerId(markerObject.CurrentMarkerId);

            foreach (var r in coloredRenderers)
                r.material.color = Player.PrimaryColor;

            pulseParticleSystem.startColor = Player.PrimaryColor;
        }

        public FTokenStatus Status
        {
            get { return _status; }
            set
            {
                if (_status == value)
                    return;

                _status = value;
                // The Active status shows neither indicator.
                disabledIndicator.SetActive(_status == FTokenStatus.Disabled);
                penalizedIndicator.SetActive(_status == FTokenStatus.Penalized);
            }
        }

        public bool ScoreCounting
        {
            // A token scores only while its marker is not moving and its status is Active; the
            // same test drives the lying-still indicator.
            get { return !MarkerObject.IsMoving && Status == FTokenStatus.Active; }
        }

        public void AddScoreArea(FScoreArea scoreArea)
        {
            scoreAreas.Add(scoreArea);
        }

        public void RemoveScoreArea(FScoreArea scoreArea)
        {
            scoreAreas.Remove(scoreArea);
        }

        private float _scorePerSecond;
        private float ScorePerSecond
        {
            get { return _scorePerSecond; }
            set
            {
                _scorePerSecond = value;
                // Any positive rate turns emission on, and zero turns it off while leaving the
                // last lifetime, size and rate in place.
                pulseParticleSystem.enableEmission = _scorePerSecond > 0;
                if (_scorePerSecond > 0)
                {
                    // Example with a lifetime base of 1, a by-score factor of 0.2 and a rate of 5:
                    // the start lifetime is 1 + 5 * 0.2 = 2.
                    pulseParticleSystem.startLifetime = pulseLifetimeBase + _scorePerSecond*pulseLifetimeByScore;
                    pulseParticleSystem.startSize = pulseSizeBase + _scorePerSecond * pulseSizeByScore;
                    pulseParticleSystem.emissionRate = pulseRateBase + _scorePerSecond * pulseRateByScore;
                }
            }
        }
    }
}
