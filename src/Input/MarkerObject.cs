using System;
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.General;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using TUIO;
using UnityEngine;

namespace Assets.Scripts.Input
{
    /// <summary>
    /// A marker on the table, created by MarkerManager from a TUIO object. It follows its
    /// detection, and when the detection is gone a non-persistent marker is kept alive for a while
    /// and then removed, while a persistent one is lost until a detection recovers it.
    /// </summary>
    public class MarkerObject : MonoBehaviourBase
    {
        #region Editor Fields:

        [SerializeField] private int[] possibleMarkerIds = new int[0];
        [SerializeField] private bool unique;
        [SerializeField] private bool rotatable = true;
        [SerializeField] private bool persistent;
        [SerializeField] private bool movable = true;

        #endregion

        #region Events:

        public event Action<MarkerObject> EventRecognized;
        public event Action<MarkerObject> EventLost;
        public event Action<MarkerObject> EventRecovered;
        public event Action<MarkerObject> EventRemoved;

        #endregion

        private MarkerManager markerManager;
        private TuioObject tuioObject;
        private bool created;
        private bool removed;
        private float lyingStillSince;
        private Countdown keepAliveCountdown;
        private Countdown continuouslyLostCountdown;
        private GameObject notRecognizedIndicator;

        #region Prefab Settings:

        public IEnumerable<int> PossibleMarkerIds
        {
            get { return possibleMarkerIds; }
        }

        /// <summary>
        /// Only one marker object may carry one of these ids.
        /// </summary>
        public bool Unique
        {
            get { return unique; }
        }

        public bool Rotatable
        {
            get { return rotatable; }
        }

        /// <summary>
        /// Persistent markers survive brief tracking loss: they are lost instead of removed.
        /// </summary>
        public bool Persistent
        {
            get { return persistent; }
            set { persistent = value; }
        }

        /// <summary>
        /// Whether the object follows its detection; MarkerPosition follows it always.
        /// </summary>
        public bool Movable
        {
            get { return movable; }
            set { movable = value; }
        }

        #endregion

        #region State:

        public int CurrentMarkerId { get; private set; }
        public long SessionId { get; private set; }
        public MarkerStartingZone StartingZone { get; set; }

        /// <summary>
        /// Set while the detection that follows this marker carries another id than its own.
        /// </summary>
        public bool IsRecoveredFromDifferentId { get; private set; }
        public int RecoveredById { get; private set; }

        public bool CurrentlyRecognized
        {
            get { return tuioObject != null; }
        }

        public float LastRecognitionTime { get; private set; }
        public bool ContinuouslyLost { get; private set; }
        public bool IsMoving { get; private set; }
        public Vector3 MarkerPosition { get; private set; }

        /// <summary>
        /// Seconds since the marker last moved or turned; zero while it moves or is not recognized.
        /// </summary>
        public float LyingStillTime
        {
            get { return CurrentlyRecognized && !IsMoving ? Time.time - lyingStillSince : 0f; }
        }

        #endregion

        private void Awake()
        {
            markerManager = MarkerManager.Instance;
        }

        /// <summary>
        /// Takes the marker's current detection, or null when the detection is gone.
        /// </summary>
        public void UpdateObject(TuioObject tuioObject)
        {
            if (tuioObject == null)
            {
                LoseDetection();
                return;
            }
            bool wasRecognized = CurrentlyRecognized;
            bool recovered = created && !wasRecognized;
            if (!created)
            {
                CurrentMarkerId = tuioObject.getSymbolID();
                created = true;
            }
            IsRecoveredFromDifferentId = tuioObject.getSymbolID() != CurrentMarkerId;
            RecoveredById = tuioObject.getSymbolID();
            SessionId = tuioObject.getSessionID();
            this.tuioObject = tuioObject;
            LastRecognitionTime = Time.time;

            Vector2 position = markerManager.GetObjectWorldPosition(tuioObject);
            MarkerPosition = new Vector3(position.x, position.y, transform.position.z);
            bool moving = markerManager.IsMoving(tuioObject) || (rotatable && markerManager.IsRotating(tuioObject));
            if (moving || !wasRecognized)
            {
                lyingStillSince = Time.time;
            }
            IsMoving = moving;
            if (movable)
            {
                transform.position = MarkerPosition;
                if (rotatable)
                {
                    transform.rotation = markerManager.GetObjectRotation(tuioObject);
                }
            }

            if (wasRecognized)
            {
                return;
            }
            keepAliveCountdown = null;
            continuouslyLostCountdown = null;
            ContinuouslyLost = false;
            if (notRecognizedIndicator != null)
            {
                Destroy(notRecognizedIndicator);
            }
            if (recovered && EventRecovered != null)
            {
                EventRecovered(this);
            }
            if (EventRecognized != null)
            {
                EventRecognized(this);
            }
        }

        private void LoseDetection()
        {
            if (!CurrentlyRecognized)
            {
                return;
            }
            tuioObject = null;
            IsMoving = false;
            if (persistent)
            {
                continuouslyLostCountdown = new Countdown(markerManager.DefaultPersistentMarkerContinuouslyLostThreshold);
                if (EventLost != null)
                {
                    EventLost(this);
                }
            }
            else
            {
                keepAliveCountdown = new Countdown(markerManager.DefaultNonPersistentMarkerKeepAliveTime);
                markerManager.MarkMarkerAsKeptAlive(this);
            }
        }

        private void Update()
        {
            if (CurrentlyRecognized)
            {
                return;
            }
            if (keepAliveCountdown != null && keepAliveCountdown.Update())
            {
                Remove();
            }
            if (continuouslyLostCountdown != null && !ContinuouslyLost && continuouslyLostCountdown.Update())
            {
                ContinuouslyLost = true;
                notRecognizedIndicator = markerManager.CreatePersistentMarkerNotRecognizedObject(transform);
            }
        }

        /// <summary>
        /// Removes the marker object; its detection, if any, becomes free again.
        /// </summary>
        public void Remove()
        {
            if (removed)
            {
                return;
            }
            removed = true;
            if (EventRemoved != null)
            {
                EventRemoved(this);
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Removes the marker object for good: neither its id nor its detection makes a marker
        /// again until the application restarts.
        /// </summary>
        public void RemoveAndBlockMarkerId()
        {
            markerManager.BlockMarkerId(CurrentMarkerId);
            if (CurrentlyRecognized)
            {
                markerManager.BlockSession(SessionId);
            }
            Remove();
        }

        private void OnDestroy()
        {
            if (markerManager != null)
            {
                markerManager.MarkerWasDestroyed(SessionId);
            }
        }

        private void OnGUI()
        {
            Settings settings = Settings.Instance;
            if (settings == null || !settings.Debug)
            {
                return;
            }
            Vector3 position = Camera.main.WorldToScreenPoint((Vector2)transform.position + markerManager.DebugInformationOffset);
            // Screen coordinates start at the bottom, but GUI coordinates start at the top.
            position.y = Screen.height - position.y;
            UnityHelper.SetFont(VisualSettings.Instance.FontDefault, markerManager.DebugTextFontSize);
            UnityHelper.ShowText(ToString(), position, UnityHelper.AnchorUpperLeft, markerManager.DebugTextColor);
        }

        public override string ToString()
        {
            string state = CurrentlyRecognized ? "recognized" : ContinuouslyLost ? "continuously lost" : "lost";
            return string.Format("Marker #{0} (session {1}, {2})", CurrentMarkerId, SessionId, state);
        }
    }
}
