using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using TouchScript.Gestures;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Touch
{
    public class DVirtualMarker : MonoBehaviourBase
    {
        [SerializeField]
        private int markerId;

        private MarkerManager markerManager;
        private DTouchVirtualMarkerSimulator touchVirtualMarkerSimulator;
        private VirtualMarker virtualMarker;
        private PanGesture panGesture;
        private DPlayerToken token;
        private DTokenMovement tokenMovement;

        private void Awake()
        {
            markerManager = MarkerManager.Instance;
            touchVirtualMarkerSimulator = FindObjectOfType<DTouchVirtualMarkerSimulator>();
            virtualMarker = GetComponent<VirtualMarker>();
            panGesture = GetComponentInChildren<PanGesture>();
        }

        private void Start()
        {
            // Start runs after every Awake in the scene, so the objects looked up in Awake are set
            // up before Initialize uses them.
            virtualMarker.Initialize(markerId, touchVirtualMarkerSimulator);
        }

        private void OnEnable()
        {
            markerManager.EventMarkerObjectAdded += OnMarkerObjectAdded;
            markerManager.EventMarkerObjectRemoved += OnMarkerObjectRemoved;
            panGesture.StateChanged += PanGestureStateChanged;
        }

        private void OnDisable()
        {
            markerManager.EventMarkerObjectAdded -= OnMarkerObjectAdded;
            markerManager.EventMarkerObjectRemoved -= OnMarkerObjectRemoved;
            panGesture.StateChanged -= PanGestureStateChanged;
        }

        private void PanGestureStateChanged(object sender, GestureStateChangeEventArgs e)
        {
            // Gestures rejected by the owning player's side check are ignored. Only Began and
            // Changed move the marker, so ending or cancelling a pan leaves it where it is.
            if (!token.Player.IsGestureOnCorrectSide((Gesture) sender))
            {
                return;
            }

            switch (e.State)
            {
                case Gesture.GestureState.Began:
                case Gesture.GestureState.Changed:
                    UpdatePosition(panGesture);
                    break;
            }
        }

        private void UpdatePosition(PanGesture gesture)
        {
            // Movement is allowed when token movement is enabled with no token currently selected,
            // or whenever the bound token reports itself as moveable.
            if ((tokenMovement.enabled && tokenMovement.CurrentToken == null) || token.Moveable)
            {
                // The local pan delta is rotated by the marker's rotation into world space so a
                // turned marker still follows the finger, e.g. at 180 degrees about Z a delta of
                // (1,0,0) becomes (-1,0,0).
                Vector3 positionShift = transform.rotation * gesture.LocalDeltaPosition;
                transform.position += positionShift;
            }
        }

        private void OnMarkerObjectAdded(MarkerObject markerObject)
        {
            if (markerObject.CurrentMarkerId == markerId)
            {
                token = markerObject.GetComponent<DPlayerToken>();
                token.InfoDisplay.SwitchToTouchMode();
                tokenMovement = token.Player.TokenMovement;
            }
        }

        private void OnMarkerObjectRemoved(MarkerObject markerObject)
        {
            if (markerObject.CurrentMarkerId == markerId)
            {
                token = null;
                // Destroying the object also runs OnDisable, which unsubscribes all three
                // handlers.
                Destroy(gameObject);
            }
        }
    }
}
