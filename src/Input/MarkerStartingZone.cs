using System;
using Assets.Scripts.HelperBehaviours;
using TUIO;
using UnityEngine;

namespace Assets.Scripts.Input
{
    /// <summary>
    /// A zone where markers may be put down to create their marker objects. MarkerManager asks
    /// the zones by ascending Priority; the first that accepts a marker creates it.
    /// </summary>
    public abstract class MarkerStartingZone : MonoBehaviourBase
    {
        [SerializeField]
        private int priority;

        private MarkerManager markerManager;

        /// <summary>
        /// Raised for the marker objects this zone created.
        /// </summary>
        public event Action<MarkerStartingZone, MarkerObject> EventMarkerAdded;
        public event Action<MarkerStartingZone, MarkerObject> EventMarkerRemoved;

        public int Priority
        {
            get { return priority; }
        }

        /// <summary>
        /// Listens from Awake, so that the zone's owners hear of a new marker before later listeners do.
        /// </summary>
        protected virtual void Awake()
        {
            markerManager = MarkerManager.Instance;
            markerManager.EventMarkerObjectAdded += OnMarkerObjectAdded;
            markerManager.EventMarkerObjectRemoved += OnMarkerObjectRemoved;
        }

        /// <summary>
        /// Registers in Start, after MarkerManager has set itself up in its Awake.
        /// </summary>
        private void Start()
        {
            markerManager.RegisterZone(this);
        }

        private void OnDestroy()
        {
            if (markerManager != null)
            {
                markerManager.UnregisterZone(this);
                markerManager.EventMarkerObjectAdded -= OnMarkerObjectAdded;
                markerManager.EventMarkerObjectRemoved -= OnMarkerObjectRemoved;
            }
        }

        public abstract bool CheckMarkerAcceptance(MarkerObject markerPrefab, TuioObject tuioObject, Vector2 worldPosition);

        private void OnMarkerObjectAdded(MarkerObject markerObject)
        {
            if (markerObject.StartingZone == this && EventMarkerAdded != null)
            {
                EventMarkerAdded(this, markerObject);
            }
        }

        private void OnMarkerObjectRemoved(MarkerObject markerObject)
        {
            if (markerObject.StartingZone == this && EventMarkerRemoved != null)
            {
                EventMarkerRemoved(this, markerObject);
            }
        }
    }
}
