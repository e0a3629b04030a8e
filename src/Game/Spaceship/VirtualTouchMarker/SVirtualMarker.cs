/*
 * Moves a physics body with touch input and links it to a tracked marker's spaceship part. Update
 * reads the pan gesture's active touches and computes a target pose: one finger drags, two fingers
 * drag and rotate. FixedUpdate then applies that pose through the rigidbody. LateUpdate draws a
 * line from the distance joint's connected body to this marker, with width and color set by how
 * far the joint is stretched, and shows and scales a UI element while playing. Game-manager events
 * turn the line on when play starts, link the matching marker, and destroy this object when that
 * marker is removed.
 */
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Helper;
using Assets.Scripts.Game.Spaceship.Player;
using Assets.Scripts.Input;
using TouchScript.Gestures;
using TouchScript.Gestures.Simple;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.VirtualTouchMarker
{
    /// <summary>
    /// Marker to control the virtual spaceship.
    /// </summary>
    public class SVirtualMarker : MonoBehaviourBase
    {
        /// <summary>
        /// Update and LateUpdate do not use this id. OnMarkerAdded and OnMarkerRemoved act only on
        /// a MarkerObject whose CurrentMarkerId equals it, and Start passes it to
        /// VirtualMarkerPhysical.
        /// </summary>
        [SerializeField]
        private int markerId;

        /// <summary>
        /// Its renderer is hidden in Awake and is only shown and scaled by LateUpdate during the
        /// playing phase, once a linked spaceship part has an entity.
        /// </summary>
        [SerializeField]
        private Transform ui;

        private SGameManager gameManager;
        private Camera mainCamera;
        private STouchVirtualMarkerSimulator touchVirtualMarkerSimulator;
        private VirtualMarkerPhysical virtualMarkerPhysical;
        private PanGesture panGesture;
        private RotateGesture rotateGesture;

        private DistanceJoint2D distanceJoint2D;

        private LineRenderer lineToShip;
        /// <summary>
        /// Target pose computed in Update and applied in FixedUpdate; null means the rigidbody is
        /// not driven on that axis.
        /// </summary>
        private Vector2? targetPosition = null;
        private float? targetRotation = null;
        private Vector3 lineOffset;

        private MarkerObject markerObject;
        private SSpaceshipPart spaceshipPart;
        /// <summary>
        /// Touch count from the previous Update, used to notice when a one- or two-finger grip
        /// begins so the offsets are captured again.
        /// </summary>
        private int previousTouchesCount;
        /// <summary>
        /// Both modes use this with different meanings: body minus finger for one finger, and
        /// finger midpoint minus body for two fingers.
        /// </summary>
        private Vector2 touchPositionOffset;
        private float touchAngleOffset;
        private float originalTouchAngle;

        #region main methods

        private void Awake()
        {
            gameManager = SGameManager.Instance;
            mainCamera = Camera.main;
            touchVirtualMarkerSimulator = FindObjectOfType<STouchVirtualMarkerSimulator>();
            virtualMarkerPhysical = GetComponent<VirtualMarkerPhysical>();
            distanceJoint2D = GetComponent<DistanceJoint2D>();
            lineToShip = GetComponent<LineRenderer>();
            panGesture = GetComponentInChildren<PanGesture>();
            rotateGesture = GetComponentInChildren<RotateGesture>();
            // The simulator is dereferenced here, so one must exist in the scene; this offset is
            // added along z to both line points.
            lineOffset = Vector3.forward * touchVirtualMarkerSimulator.SpaceshipConnectionLineOffsetZ;

            if (lineToShip != null)
                lineToShip.enabled = false;

            // These are unsubscribed in OnDestroy, which also runs when OnMarkerRemoved destroys
            // this object.
            gameManager.EventPhaseChanged += OnGamePhaseChanged;
            gameManager.PlayingFieldZone.EventMarkerAdded += OnMarkerAdded;
            gameManager.PlayingFieldZone.EventMarkerRemoved += OnMarkerRemoved;

            ui.renderer.enabled = false;
        }

        private void OnDestroy()
        {
            gameManager.EventPhaseChanged -= OnGamePhaseChanged;
            gameManager.PlayingFieldZone.EventMarkerAdded -= OnMarkerAdded;
            gameManager.PlayingFieldZone.EventMarkerRemoved -= OnMarkerRemoved;
        }

        private void Start()
        {
            virtualMarkerPhysical.Initialize(markerId, touchVirtualMarkerSimulator);
        }

        private void FixedUpdate()
        {
            // The targets persist between physics steps, so the body keeps being driven until
            // Update clears them.
            if (targetPosition != null)
                rigidbody2D.MovePosition(targetPosition.Value);
            if (targetRotation != null)
                rigidbody2D.MoveRotation(targetRotation.Value);
        }
        private void Update()
        {
            // One finger drags without rotating. The first frame only records the grip offset and
            // leaves the target unchanged. Later frames keep that offset: a body at (2,0) touched
            // at (1,0) gives offset (1,0), so moving the finger to (3,1) targets (4,1).
            if (panGesture.ActiveTouches.Count == 1)
            {
                Vector2 currentTouchPosition = mainCamera.ScreenToWorldPoint(panGesture.ActiveTouches[0].Position);
                if (previousTouchesCount != 1)
                {
                    touchPositionOffset = rigidbody2D.position - currentTouchPosition;
                }
                else
                {
                    targetPosition = currentTouchPosition + touchPositionOffset;
                }
                // Clearing the rotation target stops FixedUpdate from turning the body during a
                // one-finger drag.
                targetRotation = null;
            }
            else
            if (panGesture.ActiveTouches.Count > 1)
            {
                // With two or more touches only the first two are used: their midpoint drives
                // position and the angle of the line between them drives rotation.
                Vector2 currentTouchPosition1 = mainCamera.ScreenToWorldPoint(panGesture.ActiveTouches[0].Position);
                Vector2 currentTouchPosition2 = mainCamera.ScreenToWorldPoint(panGesture.ActiveTouches[1].Position);
                Vector2 currentTouchPositionMiddle = (currentTouchPosition1 + currentTouchPosition2) / 2;
                Vector2 currentTouchPositionOffset = currentTouchPositionMiddle - rigidbody2D.position;
                float currentTouchAngle = (currentTouchPosition2 - currentTouchPosition1).GetAngleDeg();
                // The offsets are captured again whenever a two-finger grip begins, including
                // right after a one-finger drag, because the offset means something different in
                // each mode.
                if (previousTouchesCount < 2)
                {
                    touchPositionOffset = currentTouchPositionOffset;
                    touchAngleOffset = rigidbody2D.rotation - currentTouchAngle;
                    originalTouchAngle = currentTouchAngle;
                }
                else
                {
                    // The captured midpoint-to-body offset is turned by the angle the finger line
                    // has rotated since the grip began, so the body orbits the midpoint. With
                    // offset (1,0) and a 90° turn the rotated vector is (0,1), and the target is
                    // the midpoint minus (0,1).
                    float currentDeltaAngle = currentTouchAngle - originalTouchAngle;
                    Vector3 rotationVector = Quaternion.AngleAxis(currentDeltaAngle, Vector3.forward) * touchPositionOffset;
                    targetPosition = currentTouchPositionMiddle - (Vector2)rotationVector;
                    // This keeps the angle difference from the start of the grip: a body at 30 and
                    // fingers at 90 give an offset of -60, so fingers at 120 target 60.
                    targetRotation = currentTouchAngle + touchAngleOffset;
                }
            }
            else
            {
                // With no touches both targets are released, so the rigidbody is no longer driven.
                targetPosition = null;
                targetRotation = null;
            }

            previousTouchesCount = panGesture.ActiveTouches.Count;
        }

        private void LateUpdate()
        {
            UpdateLineToShip();

            // Outside the playing phase, or before a part is linked, the UI keeps its last
            // visibility. During play it follows whether the part currently has an entity.
            if (gameManager.CurrentPhase == SGameManager.Phase.Playing && spaceshipPart != null)
            {
                if (spaceshipPart.SpaceshipPartEntity == null)
                    ui.renderer.enabled = false;
                else
                {
                    ui.renderer.enabled = true;
                    float scale = touchVirtualMarkerSimulator.GetTouchAreaScale(spaceshipPart.SpaceshipPartEntity);
                    // Only x and y are scaled; z keeps its current value.
                    ui.localScale = new Vector3(scale, scale, ui.localScale.z);
                }
            }
        }

        #endregion
        #region private methods

        /// <summary>
        /// Updates the properties of the line which represents the length.
        /// </summary>
        private void UpdateLineToShip()
        {
            if (lineToShip == null || !gameManager.IsPlayingPhase)
                return;

            // The joint must have a connected body. Both line ends are the joint anchors converted
            // to world space.
            Vector3 posConnectedBody = distanceJoint2D.connectedBody.transform.TransformPoint(distanceJoint2D.connectedAnchor);
            Vector3 posAnchored = transform.TransformPoint(distanceJoint2D.anchor);

            // InverseLerp clamps to 0..1. With a minimum of 1, a joint distance of 5 and a current
            // distance of 3, t is 0.5, which picks the thickness and color from the simulator.
            float t = Mathf.InverseLerp(touchVirtualMarkerSimulator.SpaceshipConnectionDistanceMin, distanceJoint2D.distance,
                Vector2.Distance(posConnectedBody, posAnchored));
            float thickness = touchVirtualMarkerSimulator.GetSpaceshipConnectionLineThickness(t);
            Color color = touchVirtualMarkerSimulator.GetSpaceshipConnectionLineColor(t);

            lineToShip.SetPosition(0, posConnectedBody + lineOffset);
            lineToShip.SetPosition(1, posAnchored + lineOffset);
            lineToShip.SetWidth(thickness, thickness);
            lineToShip.SetColors(color, color);
        }

        #endregion
        #region event methods

        /// <summary>
        /// Called if the pan gesture state changed.
        /// </summary>
        private void OnPanGestureStateChanged(object sender, GestureStateChangeEventArgs e)
        {
            switch (e.State)
            {
                case Gesture.GestureState.Began:
                    targetPosition = transform.position + panGesture.WorldDeltaPosition;
                    break;
                case Gesture.GestureState.Changed:
                    targetPosition += panGesture.WorldDeltaPosition;
                    break;
                case Gesture.GestureState.Ended:
                case Gesture.GestureState.Cancelled:
                    targetPosition = null;
                    break;
            }
        }

        /// <summary>
        /// Called if the rotate gesture state changed.
        /// </summary>
        private void OnRotateGestureStateChanged(object sender, GestureStateChangeEventArgs e)
        {
            switch (e.State)
            {
                case Gesture.GestureState.Began:
                    targetRotation = transform.rotation.eulerAngles.z + rotateGesture.DeltaRotation;
                    break;
                case Gesture.GestureState.Changed:
                    targetRotation += rotateGesture.DeltaRotation;
                    break;
                case Gesture.GestureState.Ended:
                case Gesture.GestureState.Cancelled:
                    targetRotation = null;
                    break;
            }
        }

        private void PressGestureOnPressed(object sender, System.EventArgs e)
        {
        }

        private void ReleaseGestureOnReleased(object sender, System.EventArgs e)
        {
        }

        #endregion
        #region event handling

        /// <summary>
        /// Called if the game phase changed.
        /// </summary>
        private void OnGamePhaseChanged(SGameManager.Phase phase)
        {
            // This only switches the line on; nothing here switches it off on a later phase
            // change.
            if (phase == SGameManager.Phase.Playing && lineToShip != null)
                lineToShip.enabled = true;
        }

        /// <summary>
        /// Called for each new marker.
        /// </summary>
        private void OnMarkerAdded(MarkerStartingZone markerStartingZone, MarkerObject markerObject)
        {
            // The zone raises this for every marker, so markers with another id are ignored.
            if (markerObject.CurrentMarkerId != markerId)
                return;

            this.markerObject = markerObject;
            // This stays null if the marker has no SSpaceshipPart child, and LateUpdate then
            // leaves the UI unchanged.
            this.spaceshipPart = markerObject.GetComponentInChildren<SSpaceshipPart>();
        }

        /// <summary>
        /// Called for each removed marker.
        /// </summary>
        private void OnMarkerRemoved(MarkerStartingZone markerStartingZone, MarkerObject markerObject)
        {
            if (markerObject.CurrentMarkerId != markerId)
                return;

            // When the matching marker leaves, the whole virtual marker object is destroyed.
            Destroy(this.gameObject);
        }

        #endregion
    }
}
