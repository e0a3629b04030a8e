/*
 * Turns TUIO object events pulled from a feed into MarkerObject instances, and keeps every TUIO
 * session that could not get a marker in an unused set, each with a reason and an optional
 * on-screen error object. Each frame, Update drains the feed through ProcessEvent, retries unused
 * detections on a timer, hands lost persistent markers to nearby unused detections of other IDs,
 * and then rebuilds a flag set of fail states. Markers report being lost, recovered and removed
 * through events, and those handlers keep the lost and kept-alive sets in step with the session
 * map. Starting zones, held in priority order, decide where a brand new marker may be created.
 */
namespace Assets.Scripts.Input
{
    using Assets.Scripts.Data;
    using Assets.Scripts.HelperBehaviours;
    using Assets.Scripts.Helper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TUIO;
    using UnityEngine;

    public class MarkerManager : SingletonMonoBehaviour<MarkerManager>
    {
        #region Editor Fields:

        /// <summary>
        /// Source of TUIO events; when it is null, Update skips event handling but still runs
        /// retries, recovery and fail-state evaluation.
        /// </summary>
        [SerializeField] private MarkerManagerFeed feed;
        /// <summary>
        /// Each prefab lists the marker IDs it serves, and Awake indexes them by ID; if two prefabs
        /// list the same ID, the later one in this array wins.
        /// </summary>
        [SerializeField] private MarkerObject[] markerPrefabs;
        [SerializeField] private GameObject persistentMarkerContinuouslyNotRecognizedPrefab;
        /// <summary>
        /// One error prefab per unused reason; a null prefab means no error object is created for
        /// that reason.
        /// </summary>
        [SerializeField] private MarkerErrorObject unknownMarkerIdErrorObjectPrefab;
        [SerializeField] private MarkerErrorObject duplicateUniqueMarkerErrorObjectPrefab;
        [SerializeField] private MarkerErrorObject notAcceptedMarkerErrorObjectPrefab;

        /// <summary>
        /// Maximum world distance at which a new detection of a non-unique ID reclaims a lost
        /// persistent marker with the same ID before the zones are asked.
        /// </summary>
        [SerializeField] private float nonUniquePersistentMarkerRecoveryDistance = 1f;
        /// <summary>
        /// Each of these format strings receives the marker ID as argument {0}.
        /// </summary>
        [SerializeField] private string errorStringNotAccepted = "Marker #{0} currently\nnot accepted here";
        [SerializeField] private string errorStringUnknownMarkerId = "Unknown Marker with ID #{0}";
        [SerializeField] private string errorStringDuplicateUnique = "Unique Marker with ID #{0}\nalready created.";
        [SerializeField] private float defaultPersistentMarkerContinuouslyLostThreshold = 2f;
        /// <summary>
        /// Compared with the TUIO speeds in IsMoving and IsRotating; both thresholds can be changed
        /// at runtime through the properties below.
        /// </summary>
        [SerializeField] private float markerMovingThreshold = 0.01f;
        [SerializeField] private float markerRotatingThreshold = 0.01f;
        [SerializeField] private float defaultNonPersistentMarkerKeepAliveTime = 0.5f;
        /// <summary>
        /// Distance within which a new detection of the same ID reclaims a kept-alive marker; zero
        /// or less skips that recovery step entirely.
        /// </summary>
        [SerializeField] private float recoverKeptAliveMarkerMaxDistance = 0.5f;

        /// <summary>
        /// Seconds between retries of all unused detections, so a detection can still become a
        /// marker once a zone starts accepting it. The value is read once in Awake.
        /// </summary>
        [SerializeField] private float unusuedObjectsReevaluationInterval = 0.5f;

        /// <summary>
        /// Enables handing lost persistent markers to unused detections with a different ID, but
        /// only when the distance is strictly less than persistentMarkerRecoveryMaxDistance.
        /// </summary>
        [SerializeField] private bool persistentMarkersRecoveryFromOtherIds = true;
        [SerializeField] private float persistentMarkerRecoveryMaxDistance = 2f;

        /// <summary>
        /// These display values are only exposed through the read-only properties; no logic in this
        /// class uses them.
        /// </summary>
        [SerializeField] private Vector2 debugInformationOffset = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// When false, LogRecovery writes nothing.
        /// </summary>
        [SerializeField] private bool debugLogRecoveries = true;
        [SerializeField] private float debugTextFontSize = 0.05f;
        [SerializeField] private Color debugTextColor = Color.white;

        #endregion

        #region Public Fields and Events:

        /// <summary>
        /// Raised only when the combined flag value actually changes, after UpdateFailState has
        /// rebuilt it.
        /// </summary>
        public event Action<MarkerManagerFailState> EventFailStateChanged;
        /// <summary>
        /// Raised from CreateMarker for new markers only; a recovery reuses an existing object and
        /// doesn't raise it.
        /// </summary>
        public event Action<MarkerObject> EventMarkerObjectAdded;
        public event Action<MarkerObject> EventMarkerObjectRemoved;

        #endregion

        public float DefaultNonPersistentMarkerKeepAliveTime
        {
            get
            {
                return this.defaultNonPersistentMarkerKeepAliveTime;
            }
        }

        public float DefaultPersistentMarkerContinuouslyLostThreshold
        {
            get
            {
                return this.defaultPersistentMarkerContinuouslyLostThreshold;
            }
        }

        public Vector2 DebugInformationOffset
        {
            get
            {
                return this.debugInformationOffset;
            }
        }

        public float DebugTextFontSize
        {
            get
            {
                return this.debugTextFontSize;
            }
        }

        public Color DebugTextColor
        {
            get
            {
                return this.debugTextColor;
            }
        }

        public bool AlwaysMoveTokensWithoutCheckingMarkerMovement { get; set; }

        public float MarkerMovingThreshold
        {
            get
            {
                return this.markerMovingThreshold;
            }
            set
            {
                this.markerMovingThreshold = value;
            }
        }

        public float MarkerRotatingThreshold
        {
            get
            {
                return this.markerRotatingThreshold;
            }
            set
            {
                this.markerRotatingThreshold = value;
            }
        }

        #region Private Fields:

        /// <summary>
        /// Cached in Awake; every coordinate conversion goes through this camera.
        /// </summary>
        private Camera mainCamera;

        /// <summary>
        /// Built once in Awake; an ID missing from it makes a detection unused with
        /// UnknownMarkerId.
        /// </summary>
        private Dictionary<int, MarkerObject> markerPrefabsByMarkerId;
        /// <summary>
        /// Sessions currently driving a marker, keyed by the SessionId the marker reports after
        /// UpdateObject has handed it the detection.
        /// </summary>
        private Dictionary<long, MarkerObject> activeMarkersBySessionId;
        /// <summary>
        /// Markers that raised EventLost; filled by OnMarkerLost and emptied by OnMarkerRecovered
        /// and OnMarkerRemoved.
        /// </summary>
        private HashSet<MarkerObject> lostPersistentMarkers;
        /// <summary>
        /// Filled through MarkMarkerAsKeptAlive; a nearby new detection of the same ID reclaims
        /// one, and a new unique detection of that ID removes any that was not close enough.
        /// </summary>
        private HashSet<MarkerObject> keptAliveMarkers;

        /// <summary>
        /// Sessions without a marker, each with its reason and optional error object;
        /// CheckErrorState scans these reasons to build the fail state.
        /// </summary>
        private Dictionary<long, UnusedTuioObjectData> unusedTuioObjectsDataBySessionId;
        /// <summary>
        /// Unused detections that recovered a unique marker under a different ID. They are kept so
        /// that, if the marker's own ID reappears, the borrowed detection can go back to the unused
        /// set with its old reason.
        /// </summary>
        private Dictionary<long, UnusedTuioObjectData> previouslyUnusedTuioObjectsUsedToRecoverUniquePersistentMarkersBySessionId;

        /// <summary>
        /// Events for these sessions are dropped by ProcessEvent before any handling.
        /// </summary>
        private HashSet<long> blockedSessions;
        /// <summary>
        /// Detections of these IDs are parked as unused with BlockedByMarkerId instead of getting a
        /// marker.
        /// </summary>
        private HashSet<int> blockedMarkerIds;

        /// <summary>
        /// Kept sorted by ascending Priority in RegisterZone; the first zone that accepts a
        /// detection wins.
        /// </summary>
        private List<MarkerStartingZone> zones;

        /// <summary>
        /// Fires every unusuedObjectsReevaluationInterval seconds to retry all unused detections.
        /// </summary>
        private Countdown unusedObjectsReevaluationCountdown;

        private MarkerManagerFailState _failState;

        #endregion

        #region Lifecycle Methods:

        /// <summary>
        /// Builds the ID-to-prefab map and every collection before any Update, so none of them is
        /// null when events arrive.
        /// </summary>
        private void Awake()
        {
            this.mainCamera = Camera.main;
            this.markerPrefabsByMarkerId = new Dictionary<int, MarkerObject>();
            foreach (MarkerObject markerPrefab in this.markerPrefabs)
            {
                foreach (int markerId in markerPrefab.PossibleMarkerIds)
                {
                    this.markerPrefabsByMarkerId[markerId] = markerPrefab;
                }
            }

            this.activeMarkersBySessionId = new Dictionary<long, MarkerObject>();
            this.unusedTuioObjectsDataBySessionId = new Dictionary<long, UnusedTuioObjectData>();
            this.previouslyUnusedTuioObjectsUsedToRecoverUniquePersistentMarkersBySessionId = new Dictionary<long, UnusedTuioObjectData>();
            this.blockedSessions = new HashSet<long>();
            this.blockedMarkerIds = new HashSet<int>();

            this.lostPersistentMarkers = new HashSet<MarkerObject>();
            this.keptAliveMarkers = new HashSet<MarkerObject>();

            this.zones = new List<MarkerStartingZone>();

            // The interval is passed by value here, so later edits to the field don't change the
            // retry period.
            this.unusedObjectsReevaluationCountdown = new Countdown(this.unusuedObjectsReevaluationInterval);
        }

        /// <summary>
        /// The order matters: events are applied first, so the retry and cross-ID recovery steps
        /// see this frame's detections, and the fail state is computed last from the resulting
        /// sets.
        /// </summary>
        private void Update()
        {
            if (this.feed != null)
            {
                this.feed.Consume(this.ProcessEvent);
            }

            if (this.unusedObjectsReevaluationCountdown.Update())
            {
                this.TryToAddOrRecoverUnusedTuioObjects();
            }

            if (this.persistentMarkersRecoveryFromOtherIds && this.lostPersistentMarkers.Count > 0)
            {
                this.TryToRecoverLostPersistentMarkersFromOtherIds();
            }

            this.UpdateFailState();
        }

        #endregion

        #region Update Logic:

        /// <summary>
        /// An Updated event for a session without a marker is handled like Added, so an unused
        /// detection is re-evaluated, and its error object moved, on every movement update.
        /// </summary>
        private void ProcessEvent(TuioObjectEvent e)
        {
            long sessionId = e.Object.getSessionID();
            if (blockedSessions.Contains(sessionId))
            {
                return;
            }
            switch (e.Type)
            {
                case TuioObjectEventType.Added:
                    this.TryToAddOrRecoverMarkerObject(e.Object);
                    break;
                case TuioObjectEventType.Updated:
                    if (this.activeMarkersBySessionId.ContainsKey(sessionId))
                    {
                        this.activeMarkersBySessionId[sessionId].UpdateObject(e.Object);
                    }
                    else
                    {
                        this.TryToAddOrRecoverMarkerObject(e.Object);
                    }
                    break;
                case TuioObjectEventType.Removed:
                    // The session has ended, so it can no longer be handed back to the unused set
                    // if a unique marker's own ID later reclaims the marker it recovered.
                    this.previouslyUnusedTuioObjectsUsedToRecoverUniquePersistentMarkersBySessionId.Remove(sessionId);
                    if (this.activeMarkersBySessionId.ContainsKey(sessionId))
                    {
                        // The map entry is removed first, then UpdateObject(null) tells the marker
                        // that its detection is gone.
                        this.RemoveMarkerObjectBySessionId(sessionId);
                    }
                    else
                    {
                        this.RemoveUnusedTuioObject(sessionId);
                    }
                    break;
            }
        }

        /// <summary>
        /// Decides what a detection becomes. The checks run in order, and the first match returns:
        /// unknown ID, blocked ID, a nearby kept-alive marker with the same ID, unique-ID conflicts
        /// and lost markers, accepting starting zones, and finally the nearest lost non-unique
        /// marker with the same ID at any distance. If none matches, the detection is recorded as
        /// NotAccepted.
        /// </summary>
        private void TryToAddOrRecoverMarkerObject(TuioObject tuioObject)
        {
            int markerId = tuioObject.getSymbolID();
            if (!this.markerPrefabsByMarkerId.ContainsKey(markerId))
            {
                this.SetTuioObjectUnused(tuioObject, UnusedReason.UnknownMarkerId);
                return;
            }
            if (this.blockedMarkerIds.Contains(markerId))
            {
                this.SetTuioObjectUnused(tuioObject, UnusedReason.BlockedByMarkerId);
                return;
            }

            MarkerObject markerPrefab = this.markerPrefabsByMarkerId[tuioObject.getSymbolID()];
            Vector2 tuioObjectPosition = this.GetObjectWorldPosition(tuioObject);

            if (this.recoverKeptAliveMarkerMaxDistance > 0)
            { 
                // The distance predicate limits matches to recoverKeptAliveMarkerMaxDistance. For
                // example, with 0.5 and kept-alive markers of this ID at 0.3 and 0.8, the one at
                // 0.3 is recovered; with both beyond 0.5, none is.
                MarkerObject nearestKeptAliveMarkerWithSameId = this.keptAliveMarkers
                    .Where(marker => marker.CurrentMarkerId == markerId)
                    .Nearest(tuioObjectPosition, (float distance) => { return distance <= this.recoverKeptAliveMarkerMaxDistance; });
                if (nearestKeptAliveMarkerWithSameId != null)
                {
                    this.RecoverMarker(nearestKeptAliveMarkerWithSameId, tuioObject);
                    return;
                }
            }

            // A unique ID allows only one marker, so a kept-alive marker of this ID that was too
            // far to be reclaimed is removed before the steps below place this detection.
            if (markerPrefab.Unique)
            {
                MarkerObject keptAliveMarkerWithSameId = this.keptAliveMarkers.FirstOrDefault(marker => marker.CurrentMarkerId == markerId);
                if (keptAliveMarkerWithSameId != null)
                {
                    keptAliveMarkerWithSameId.Remove();
                    this.keptAliveMarkers.Remove(keptAliveMarkerWithSameId);
                }
            }

            if (markerPrefab.Unique)
            {
                MarkerObject activeMarkerWithSameId = this.activeMarkersBySessionId.Values.FirstOrDefault(markerObject => markerObject.CurrentMarkerId == markerId);
                if (activeMarkerWithSameId != null)
                {
                    // If the existing marker holds this ID only because it was recovered from a
                    // different ID, its own ID takes it back. The borrowed detection returns to
                    // the unused set with its old reason, which also drops that session's entry
                    // from activeMarkersBySessionId, and the marker is then bound to this
                    // detection. Otherwise the new detection is a duplicate.
                    if (activeMarkerWithSameId.IsRecoveredFromDifferentId)
                    {
                        if (this.previouslyUnusedTuioObjectsUsedToRecoverUniquePersistentMarkersBySessionId.ContainsKey(activeMarkerWithSameId.SessionId))
                        {
                            UnusedTuioObjectData unusedTuioObjectData = this.previouslyUnusedTuioObjectsUsedToRecoverUniquePersistentMarkersBySessionId[activeMarkerWithSameId.SessionId];
                            this.previouslyUnusedTuioObjectsUsedToRecoverUniquePersistentMarkersBySessionId.Remove(activeMarkerWithSameId.SessionId);
                            this.SetTuioObjectUnused(unusedTuioObjectData.TuioObject, unusedTuioObjectData.UnusedReason);
                        }
                        this.LogRecovery("'{0}' was before recovered to a marker with ID#{1}, but its real unique marker reclaimed it.",
                            activeMarkerWithSameId, activeMarkerWithSameId.RecoveredById);
                        this.RecoverMarker(activeMarkerWithSameId, tuioObject);
                    }
                    else
                    {
                        this.SetTuioObjectUnused(tuioObject, UnusedReason.DuplicateUnique);
                    }
                    return;
                }

                // For a unique ID, a lost marker with that ID is recovered at any distance, since
                // no other marker can own the ID.
                MarkerObject lostPersistentMarkerWithSameId = this.lostPersistentMarkers.FirstOrDefault(marker => marker.CurrentMarkerId == markerId);
                if (lostPersistentMarkerWithSameId != null)
                {
                    this.LogRecovery("'{0}' was lost and recovered by a unique marker with the same ID.", lostPersistentMarkerWithSameId);
                    this.RecoverMarker(lostPersistentMarkerWithSameId, tuioObject);
                    return;
                }
            }
            else
            {
                // A non-unique ID only reclaims a lost marker within
                // nonUniquePersistentMarkerRecoveryDistance; a detection farther away goes on to
                // the zones instead.
                MarkerObject nearestLostPersistentMarkerWithSameId = this.lostPersistentMarkers
                    .Where(markerObject => markerObject.CurrentMarkerId == markerId)
                    .Nearest(this.GetObjectWorldPosition(tuioObject), (float distance) => { return distance <= this.nonUniquePersistentMarkerRecoveryDistance; });

                if (nearestLostPersistentMarkerWithSameId != null)
                {
                    this.LogRecovery("'{0}' was lost and recovered by a non-unique marker with the same ID because they were close.", nearestLostPersistentMarkerWithSameId);
                    this.RecoverMarker(nearestLostPersistentMarkerWithSameId, tuioObject);
                    return;
                }
            }

            // Zones are asked in ascending Priority order, and the first one that accepts gets the
            // new marker.
            foreach (MarkerStartingZone startingZone in this.zones)
            {
                if (startingZone.CheckMarkerAcceptance(markerPrefab, tuioObject, tuioObjectPosition))
                {
                    this.CreateMarker(tuioObject, startingZone);
                    return;
                }
            }

            // Fallback with no distance limit (null predicate): a non-unique detection that no
            // zone accepts still reclaims the nearest lost marker with its ID.
            if (!markerPrefab.Unique)
            {
                MarkerObject nearestLostPersistentMarkerWithSameId = this.lostPersistentMarkers
                .Where(markerObject => markerObject.CurrentMarkerId == markerId)
                .Nearest(this.GetObjectWorldPosition(tuioObject), null);
                if (nearestLostPersistentMarkerWithSameId != null)
                {
                    this.LogRecovery("'{0}' was lost and recovered by a non-unique marker with the same ID because the marker wasn't accepted anywhere else.", nearestLostPersistentMarkerWithSameId);
                    this.RecoverMarker(nearestLostPersistentMarkerWithSameId, tuioObject);
                    return;
                }
            }

            this.SetTuioObjectUnused(tuioObject, MarkerManager.UnusedReason.NotAccepted);
        }

        /// <summary>
        /// Prefixes the message with the current local time; format and args follow string.Format
        /// rules.
        /// </summary>
        private void LogRecovery(string format, params object[] args)
        {
            if (!this.debugLogRecoveries)
            {
                return;
            }
            Debug.Log(string.Format("[Recovery] {0}: {1}", DateTime.Now.ToShortTimeString(), string.Format(format, args)));
        }

        /// <summary>
        /// Requires the detection's ID to be in markerPrefabsByMarkerId, which
        /// TryToAddOrRecoverMarkerObject has already checked. The method instantiates the prefab,
        /// applying the TUIO rotation only when the prefab is Rotatable. It then subscribes to the
        /// marker's lifecycle events, registers the marker and clears any unused entry for the
        /// session, destroying that entry's error object.
        /// </summary>
        private void CreateMarker(TuioObject tuioObject, MarkerStartingZone startingZone)
        {
            MarkerObject prefab = this.markerPrefabsByMarkerId[tuioObject.getSymbolID()];
            Vector2 position = this.GetObjectWorldPosition(tuioObject);
            Quaternion rotation = prefab.Rotatable ? this.GetObjectRotation(tuioObject) : Quaternion.identity;
            var markerObject = MonoBehaviourBase.InstantiatePrefab<MarkerObject>(prefab, position, rotation);

            markerObject.StartingZone = startingZone;
            // The map key below is read from markerObject.SessionId after this call has handed the
            // detection to the marker.
            markerObject.UpdateObject(tuioObject);
            markerObject.EventLost += this.OnMarkerLost;
            markerObject.EventRecovered += this.OnMarkerRecovered;
            markerObject.EventRemoved += this.OnMarkerRemoved;
            this.activeMarkersBySessionId[markerObject.SessionId] = markerObject;
            this.RemoveUnusedTuioObject(markerObject.SessionId);
            if (this.EventMarkerObjectAdded != null)
            {
                this.EventMarkerObjectAdded(markerObject);
            }
        }

        /// <summary>
        /// Rebinds an existing marker to a new detection without instantiating anything or raising
        /// EventMarkerObjectAdded; lostPersistentMarkers is not changed here.
        /// </summary>
        private void RecoverMarker(MarkerObject markerObject, TuioObject tuioObject)
        {
            markerObject.UpdateObject(tuioObject);
            this.activeMarkersBySessionId[markerObject.SessionId] = markerObject;
            this.keptAliveMarkers.Remove(markerObject);
            this.RemoveUnusedTuioObject(markerObject.SessionId);
        }

        private void RemoveMarkerObjectBySessionId(long sessionId)
        {
            MarkerObject markerObject = this.activeMarkersBySessionId[sessionId];
            this.activeMarkersBySessionId.Remove(sessionId);
            markerObject.UpdateObject(null);
        }

        /// <summary>
        /// Pairs unused detections of any ID, except those blocked by ID, with lost persistent
        /// markers closer than persistentMarkerRecoveryMaxDistance. Pairs are taken greedily,
        /// closest first, and each detection and each marker is used at most once. For example,
        /// with pairs (A,M1,0.4), (A,M2,0.6) and (B,M1,0.7), A recovers M1; both other pairs are
        /// discarded, so B stays unused.
        /// </summary>
        private void TryToRecoverLostPersistentMarkersFromOtherIds()
        {
            var candidates = new List<LostPersistentMarkerRecoveryCandidate>();
            // Detections of a blocked ID stay unused and recover nothing.
            foreach (UnusedTuioObjectData unusedTuioObjectData in this.unusedTuioObjectsDataBySessionId.Values.Where(data => data.UnusedReason != UnusedReason.BlockedByMarkerId))
            {
                TuioObject tuioObject = unusedTuioObjectData.TuioObject;
                Vector2 tuioObjectPosition = this.GetObjectWorldPosition(tuioObject);
                foreach (MarkerObject lostPersistentMarker in this.lostPersistentMarkers)
                {
                    // A detection that became unused no later than the marker was last recognized
                    // is skipped unless it carries the marker's own session. For example, with the
                    // marker last seen at 10.0 s, a detection created at 9.5 s is skipped and one
                    // created at 10.2 s is considered.
                    if (unusedTuioObjectData.CreationTime <= lostPersistentMarker.LastRecognitionTime &&
                        (unusedTuioObjectData.TuioObject.getSessionID() != lostPersistentMarker.SessionId))
                    {
                        continue;
                    }
                    float distance = Vector2.Distance(lostPersistentMarker.transform.position, tuioObjectPosition);
                    if (distance < this.persistentMarkerRecoveryMaxDistance)
                    {
                        candidates.Add(new LostPersistentMarkerRecoveryCandidate(unusedTuioObjectData, lostPersistentMarker, distance));
                    }
                }
            }

            if (candidates.Count == 0)
            {
                return;
            }
            // Sorts by ascending Distance through CompareTo.
            candidates.Sort();
            while (candidates.Count > 0)
            {
                LostPersistentMarkerRecoveryCandidate closestCandidate = candidates[0];
                // This also removes closestCandidate itself, so the loop ends once every remaining
                // pair conflicts with an earlier choice.
                candidates.RemoveAll(candidate => (candidate.TuioObject == closestCandidate.TuioObject || candidate.LostPersistentMarker == closestCandidate.LostPersistentMarker));
                this.LogRecovery("'{0}' was lost and recovered from a marker with a different ID: #{1}.", closestCandidate.LostPersistentMarker, closestCandidate.TuioObject.getSymbolID());
                this.RecoverMarker(closestCandidate.LostPersistentMarker, closestCandidate.TuioObject);
                // RecoverMarker has just removed the detection from the unused set; for a unique
                // marker its data is kept here so TryToAddOrRecoverMarkerObject can restore it.
                if (closestCandidate.LostPersistentMarker.Unique)
                {
                    long sessionId = closestCandidate.TuioObject.getSessionID();
                    this.previouslyUnusedTuioObjectsUsedToRecoverUniquePersistentMarkersBySessionId[sessionId] = closestCandidate.UnusedTuioObjectData;
                }
            }
        }

        /// <summary>
        /// Records a new unused entry or refreshes an existing one. A new entry or a changed reason
        /// triggers creating or retitling the error object, and a new entry also removes the
        /// session from the active map. The fail state is recomputed at once.
        /// </summary>
        private void SetTuioObjectUnused(TuioObject tuioObject, UnusedReason unusedReason)
        {
            bool unusedReasonUpdated = false;
            UnusedTuioObjectData unusedTuioObjectData;
            long sessionId = tuioObject.getSessionID();
            if (this.unusedTuioObjectsDataBySessionId.ContainsKey(sessionId))
            {
                unusedTuioObjectData = this.unusedTuioObjectsDataBySessionId[sessionId];
                // Stores the latest TuioObject so that retries and the error object's position use
                // current values; CreationTime keeps the first time the session became unused.
                unusedTuioObjectData.TuioObject = tuioObject;
                if (unusedTuioObjectData.UnusedReason != unusedReason)
                {
                    unusedTuioObjectData.UnusedReason = unusedReason;
                    unusedReasonUpdated = true;
                }
            }
            else
            {
                unusedTuioObjectData = new UnusedTuioObjectData(tuioObject, unusedReason);
                this.unusedTuioObjectsDataBySessionId[sessionId] = unusedTuioObjectData;
                unusedReasonUpdated = true;
                this.activeMarkersBySessionId.Remove(sessionId);
            }
            this.CreateOrUpdateErrorMarkerObject(unusedTuioObjectData, unusedReasonUpdated);
            this.UpdateFailState();
        }

        /// <summary>
        /// Does nothing for a session that has no unused entry; otherwise it destroys the entry's
        /// error object before dropping the entry.
        /// </summary>
        private void RemoveUnusedTuioObject(long sessionId)
        {
            if (!this.unusedTuioObjectsDataBySessionId.ContainsKey(sessionId))
            {
                return;
            }
            UnusedTuioObjectData unusedTuioObjectData = this.unusedTuioObjectsDataBySessionId[sessionId];
            if (unusedTuioObjectData.MarkerErrorObject != null)
            {
                Destroy(unusedTuioObjectData.MarkerErrorObject.gameObject);
            }
            this.unusedTuioObjectsDataBySessionId.Remove(sessionId);
            this.UpdateFailState();
        }

        /// <summary>
        /// Text and prefab are chosen only when the reason changed. BlockedByMarkerId takes the
        /// default branch and returns, so no error object is created or retitled for it.
        /// </summary>
        private void CreateOrUpdateErrorMarkerObject(UnusedTuioObjectData data, bool unusedReasonUpdated)
        {
            if (unusedReasonUpdated)
            {
                int markerId = data.TuioObject.getSymbolID();
                string text;
                MarkerErrorObject errorObjectPrefab;
                switch (data.UnusedReason)
                {
                    case UnusedReason.NotAccepted:
                        text = string.Format(this.errorStringNotAccepted, markerId);
                        errorObjectPrefab = this.notAcceptedMarkerErrorObjectPrefab;
                        break;
                    case UnusedReason.UnknownMarkerId:
                        text = string.Format(this.errorStringUnknownMarkerId, markerId);
                        errorObjectPrefab = this.unknownMarkerIdErrorObjectPrefab;
                        break;
                    case UnusedReason.DuplicateUnique:
                        text = string.Format(this.errorStringDuplicateUnique, markerId);
                        errorObjectPrefab = this.duplicateUniqueMarkerErrorObjectPrefab;
                        break;
                    default:
                        return;
                }
                if (data.MarkerErrorObject != null)
                {
                    data.MarkerErrorObject.ErrorText = text;
                }
                else if (errorObjectPrefab != null)
                {
                    data.MarkerErrorObject = this.CreateErrorMarkerObject(data.TuioObject, errorObjectPrefab, text);
                }
            }
            // Runs on every call, whether or not the reason changed, so an existing error object
            // follows the detection.
            if (data.MarkerErrorObject != null)
            {
                data.MarkerErrorObject.UpdateObject(data.TuioObject);
            }
        }

        /// <summary>
        /// Unlike markers, error objects always take the detection's rotation.
        /// </summary>
        private MarkerErrorObject CreateErrorMarkerObject(TuioObject tuioObject, MarkerErrorObject prefab, string text)
        {
            Vector2 position = this.GetObjectWorldPosition(tuioObject);
            Quaternion rotation = this.GetObjectRotation(tuioObject);
            var errorObject = MonoBehaviourBase.InstantiatePrefab<MarkerErrorObject>(prefab, position, rotation);
            errorObject.ErrorText = text;
            errorObject.UpdateObject(tuioObject);
            return errorObject;
        }

        #endregion

        #region MarkerObject Lifetimes:

        /// <summary>
        /// After adding the marker to the lost set, all unused detections are retried at once, so
        /// one waiting with this marker's ID can reclaim it immediately.
        /// </summary>
        private void OnMarkerLost(MarkerObject markerObject)
        {
            this.LogRecovery("'{0}' lost", markerObject);
            this.lostPersistentMarkers.Add(markerObject);
            this.TryToAddOrRecoverUnusedTuioObjects();
        }

        private void OnMarkerRecovered(MarkerObject markerObject)
        {
            this.lostPersistentMarkers.Remove(markerObject);
        }

        private void OnMarkerRemoved(MarkerObject markerObject)
        {
            this.lostPersistentMarkers.Remove(markerObject);
            this.keptAliveMarkers.Remove(markerObject);
            if (this.activeMarkersBySessionId.ContainsValue(markerObject))
            {
                // A reverse lookup by value, because the handler receives only the marker and not
                // its session key.
                long sessionId = this.activeMarkersBySessionId.First(pair => pair.Value == markerObject).Key;
                this.activeMarkersBySessionId.Remove(sessionId);
            }
            if (this.EventMarkerObjectRemoved != null)
            {
                this.EventMarkerObjectRemoved(markerObject);
            }
        }

        /// <summary>
        /// Only the session's map entry is dropped; the lost and kept-alive sets are left as they
        /// are.
        /// </summary>
        public void MarkerWasDestroyed(long sessionId)
        {
            this.activeMarkersBySessionId.Remove(sessionId);
        }

        #endregion

        /// <summary>
        /// Iterates a snapshot, because TryToAddOrRecoverMarkerObject adds to and removes from this
        /// dictionary while the loop runs.
        /// </summary>
        private void TryToAddOrRecoverUnusedTuioObjects()
        {
            foreach (UnusedTuioObjectData data in this.unusedTuioObjectsDataBySessionId.Values.ToList())
            {
                this.TryToAddOrRecoverMarkerObject(data.TuioObject);
            }
        }

        /// <summary>
        /// The list is re-sorted on every registration with lower Priority values first; List.Sort
        /// is not stable, so zones with equal priority may come in any order.
        /// </summary>
        public void RegisterZone(MarkerStartingZone startingZone)
        {
            this.zones.Add(startingZone);
            this.zones.Sort((MarkerStartingZone a, MarkerStartingZone b) => a.Priority.CompareTo(b.Priority));
        }

        public void UnregisterZone(MarkerStartingZone startingZone)
        {
            this.zones.Remove(startingZone);
        }

        /// <summary>
        /// TUIO coordinates are normalized with y pointing down, so y is flipped before scaling to
        /// screen pixels. For example, (0.25, 0.1) on a 1920x1080 screen becomes screen (480, 972),
        /// which the camera then maps to world space.
        /// </summary>
        public Vector2 GetObjectWorldPosition(TuioObject tuioObject)
        {
            var screenPos = new Vector3(tuioObject.getX() * Screen.width, (1 - tuioObject.getY()) * Screen.height, 0f);
            return this.mainCamera.ScreenToWorldPoint(screenPos);
        }

        /// <summary>
        /// Negates the TUIO angle, which is given in degrees, around Z.
        /// </summary>
        public Quaternion GetObjectRotation(TuioObject tuioObject)
        {
            return Quaternion.Euler(0, 0, -tuioObject.getAngleDegrees());
        }

        /// <summary>
        /// Inverse of GetObjectWorldPosition: screen (480, 972) on 1920x1080 gives back (0.25,
        /// 0.1).
        /// </summary>
        public Vector2 ConvertWorldToTuioObjectPosition(Vector2 worldPosition)
        {
            Vector3 screenPos = this.mainCamera.WorldToScreenPoint(worldPosition);
            return new Vector2(screenPos.x / Screen.width, 1 - (screenPos.y / Screen.height));
        }

        /// <summary>
        /// Returns radians, while GetObjectRotation consumes degrees. eulerAngles.z lies in [0,
        /// 360), so for example 90 gives -π/2 ≈ -1.571, and results fall in (-2π, 0].
        /// </summary>
        public float ConvertQuaternionToTuioObjectRotation(Quaternion quaternion)
        {
            return -quaternion.eulerAngles.z * Mathf.Deg2Rad;
        }

        /// <summary>
        /// Makes the MarkerManager ignore the raised TUIO events of a specific session entirely until the app is started again.
        /// </summary>
        public void BlockSession(long sessionId)
        {
            this.blockedSessions.Add(sessionId);
        }

        /// <summary>
        /// Makes the MarkerManager no longer create or recover markers for a specific marker ID until the app is started again.
        /// </summary>
        public void BlockMarkerId(int markerId)
        {
            this.blockedMarkerIds.Add(markerId);
        }

        public void MarkMarkerAsKeptAlive(MarkerObject markerObject)
        {
            this.keptAliveMarkers.Add(markerObject);
        }

        public GameObject CreatePersistentMarkerNotRecognizedObject(Transform parent)
        {
            if (this.persistentMarkerContinuouslyNotRecognizedPrefab == null)
            {
                return null;
            }
            var obj = MonoBehaviourBase.InstantiatePrefabGameObject(this.persistentMarkerContinuouslyNotRecognizedPrefab, parent.transform.position, parent.transform.rotation);
            obj.transform.parent = parent;
            return obj;
        }

        /// <summary>
        /// Compares the squared speed with the squared threshold, which avoids a square root. With
        /// threshold 0.01 and speeds (0.006, 0.008), the result is 0.0001 &gt;= 0.0001, so the
        /// object counts as moving.
        /// </summary>
        public bool IsMoving(TuioObject tuioObject)
        {
            float xSpeed = tuioObject.getXSpeed();
            float ySpeed = tuioObject.getYSpeed();
            return ((xSpeed * xSpeed) + (ySpeed * ySpeed)) >= this.markerMovingThreshold * this.markerMovingThreshold;
        }

        /// <summary>
        /// Uses the absolute speed, so rotation in either direction counts.
        /// </summary>
        public bool IsRotating(TuioObject tuioObject)
        {
            return Mathf.Abs(tuioObject.getRotationSpeed()) >= this.markerRotatingThreshold;
        }

        public MarkerManagerFailState FailState
        {
            get
            {
                return this._failState;
            }
            private set
            {
                if (this._failState == value)
                {
                    return;
                }
                var oldFailState = this._failState;
                this._failState = value;
                if (oldFailState != this._failState && this.EventFailStateChanged != null)
                {
                    this.EventFailStateChanged(this._failState);
                }
            }
        }

        public bool FailStateAny
        {
            get
            {
                return this.FailState != MarkerManagerFailState.None;
            }
        }

        /// <summary>
        /// True when any bit of state is set, so a combined mask asks whether any of those states
        /// is active.
        /// </summary>
        public bool IsFailStateSet(MarkerManagerFailState state)
        {
            return (this.FailState & state) != MarkerManagerFailState.None;
        }

        /// <summary>
        /// Rebuilt from scratch on every call from the reasons of unused detections plus any lost
        /// marker that is ContinuouslyLost; BlockedByMarkerId adds no flag.
        /// </summary>
        private void UpdateFailState()
        {
            MarkerManagerFailState newFailState = MarkerManagerFailState.None;
            if (this.CheckErrorState(UnusedReason.UnknownMarkerId))
            {
                newFailState = newFailState | MarkerManagerFailState.UnknownMarkerId;
            }
            if (this.CheckErrorState(UnusedReason.NotAccepted))
            {
                newFailState = newFailState | MarkerManagerFailState.NotAccepted;
            }
            if (this.CheckErrorState(UnusedReason.DuplicateUnique))
            {
                newFailState = newFailState | MarkerManagerFailState.DuplicateUnique;
            }
            if (this.lostPersistentMarkers.Any(marker => marker.ContinuouslyLost))
            {
                newFailState = newFailState | MarkerManagerFailState.PersistentMarkerContinuouslyLost;
            }
            this.FailState = newFailState;
        }

        private bool CheckErrorState(UnusedReason reason)
        {
            return this.unusedTuioObjectsDataBySessionId.Any(pair => pair.Value.UnusedReason == reason);
        }

        public MarkerManagerFeed Feed
        {
            get
            {
                return this.feed;
            }
            set
            {
                this.feed = value;
            }
        }

        #region Private Types:

        /// <summary>
        /// Only the first three reasons map to fail-state flags and error prefabs.
        /// </summary>
        private enum UnusedReason
        {
            UnknownMarkerId,
            DuplicateUnique,
            NotAccepted,
            BlockedByMarkerId
        }

        /// <summary>
        /// CreationTime is taken from Time.time when the entry is created and is not refreshed when
        /// the TuioObject is replaced.
        /// </summary>
        private class UnusedTuioObjectData
        {
            public UnusedTuioObjectData(TuioObject tuioObject, UnusedReason unusedReason)
            {
                this.TuioObject = tuioObject;
                this.UnusedReason = unusedReason;
                this.CreationTime = Time.time;
            }

            public TuioObject TuioObject { get; set; }
            public UnusedReason UnusedReason { get; set; }
            public MarkerErrorObject MarkerErrorObject { get; set; }
            public float CreationTime { get; private set; }
        }

        /// <summary>
        /// Candidates are ordered by distance alone; the greedy loop in
        /// TryToRecoverLostPersistentMarkersFromOtherIds relies on this order.
        /// </summary>
        private class LostPersistentMarkerRecoveryCandidate : IComparable<LostPersistentMarkerRecoveryCandidate>
        {
            public LostPersistentMarkerRecoveryCandidate(UnusedTuioObjectData unusedTuioObjectData, MarkerObject lostPersistentMarker, float distance)
            {
                this.UnusedTuioObjectData = unusedTuioObjectData;
                this.LostPersistentMarker = lostPersistentMarker;
                this.Distance = distance;
            }

            public UnusedTuioObjectData UnusedTuioObjectData { get; private set; }
            public TuioObject TuioObject { get { return this.UnusedTuioObjectData.TuioObject; } }
            public MarkerObject LostPersistentMarker { get; private set; }
            public float Distance { get; private set; }

            public int CompareTo(LostPersistentMarkerRecoveryCandidate other)
            {
                return this.Distance.CompareTo(other.Distance);
            }
        }

        #endregion
    }
}
