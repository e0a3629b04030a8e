/*
 * Handles touch input on a token that is still in its start zone. The token starts in flick mode,
 * and a tap toggles it into move mode, where flicking is off and the moveable indicator shows. In
 * move mode, panning drags the token within the zone's start rectangle, and after a pan ends a
 * countdown of movementDeactivationDelay switches back to flick mode. A flick toward the field
 * centre during the Playing phase pushes the physical token with an impulse, marks it Flicked and
 * destroys this interactive object.
 */
using Assets.Scripts.Data;
using Assets.Scripts.General;
using Assets.Scripts.HelperBehaviours;
using TouchScript.Gestures;
using UnityEngine;

namespace Assets.Scripts.Game.FingerFlicking
{
    public class FTouchTokenInteractiveFlick : MonoBehaviourBase
    {
        [SerializeField]
        private float forceMultiplier = 1;
        [SerializeField]
        private float movementDeactivationDelay = 0.3f;
        [SerializeField]
        private GameObject moveableIndicator;

        private FGameManager gameManager;
        private Camera mainCamera;
        private ScreenManager screenManager;
        private FSfxManager sfxManager;
        private FTouchTokenInteractive touchTokenInteractive;

        private FlickGesture flickGesture;
        private PanGesture panGesture;
        private LongPressGesture longPressGesture;
        private TapGesture tapGesture;
        private ReleaseGesture releaseGesture;
        /// <summary>
        /// Time left after a pan ends before flick mode returns; zero means no countdown is
        /// running.
        /// </summary>
        private Countdown movementDeactivationCountdown;

        private FTouchPlayerZone TouchPlayerZone
        {
            get { return touchTokenInteractive.TouchPlayerZone; }
        }

        private FTouchTokenPhysical TouchTokenPhysical
        {
            get { return touchTokenInteractive.TouchTokenPhysical; }
        }

        private void Awake()
        {
            gameManager = FGameManager.Instance;
            mainCamera = Camera.main;
            screenManager = ScreenManager.Instance;
            sfxManager = FSfxManager.Instance;
            movementDeactivationCountdown = new Countdown(movementDeactivationDelay);
            // Starts idle so flick mode is not re-enabled before the first pan has ended.
            movementDeactivationCountdown.TimeLeft = 0;

            touchTokenInteractive = GetComponent<FTouchTokenInteractive>();
            flickGesture = GetComponent<FlickGesture>();
            panGesture = GetComponent<PanGesture>();
            longPressGesture = GetComponent<LongPressGesture>();
            tapGesture = GetComponent<TapGesture>();
            releaseGesture = GetComponent<ReleaseGesture>();
        }

        private void OnEnable()
        {
            // Every enable starts in flick mode.
            flickGesture.enabled = true;
            flickGesture.Flicked += OnFlicked;
            panGesture.StateChanged += OnPanStageChanged;
            tapGesture.Tapped += OnTapped;
        }

        private void OnDisable()
        {
            moveableIndicator.SetActive(false);
            flickGesture.Flicked -= OnFlicked;
            panGesture.StateChanged -= OnPanStageChanged;
            tapGesture.Tapped -= OnTapped;
        }

        private void Update()
        {
            if (!flickGesture.enabled)
            {
                // Only a running countdown is advanced; pans set TimeLeft to 0, so dragging keeps
                // the token in move mode.
                if (movementDeactivationCountdown.TimeLeft > 0 && movementDeactivationCountdown.Update())
                {
                    flickGesture.enabled = true;
                    moveableIndicator.SetActive(false);
                }
            }
        }

        private void OnFlicked(object sender, System.EventArgs eventArgs)
        {
            if (gameManager.CurrentPhase != FGameManager.Phase.Playing)
            {
                sfxManager.PlayError();
                return;
            }

            var flickVector = flickGesture.ScreenFlickVector;
            // A flick whose horizontal sign matches the token's position points away from the
            // centre and is ignored: at x -5, a flick with x +3 launches and one with x -3 does
            // nothing.
            if (Mathf.Sign(flickVector.x) == Mathf.Sign(transform.position.x))
                return;

            TouchTokenPhysical.Flicked = true;
            var body = TouchTokenPhysical.GetComponent<Rigidbody2D>();
            // The screen-space flick vector is converted to world units, scaled by forceMultiplier
            // and applied as a single impulse.
            body.AddForce(flickVector * screenManager.ScreenToWorldDistance * forceMultiplier, ForceMode2D.Impulse);
            // Removing the interactive object leaves the Flicked physical token behind, and
            // FTouchPlayerZone watches it until it leaves the zone or stalls.
            Destroy(gameObject);
        }

        private void OnPanStageChanged(object sender, GestureStateChangeEventArgs e)
        {
            // Pans move the token only in move mode, when flicking is disabled.
            if (flickGesture.enabled)
                return;

            switch (e.State)
            {
                case Gesture.GestureState.Began:
                case Gesture.GestureState.Changed:
                    // The new position is clamped into the start rectangle, and the physical token
                    // is snapped to it.
                    transform.position = TouchPlayerZone.ClosestPointInsideZone(transform.position + panGesture.WorldDeltaPosition);
                    TouchTokenPhysical.transform.position = transform.position;
                    movementDeactivationCountdown.TimeLeft = 0;
                    break;
                case Gesture.GestureState.Ended:
                    // Restarts the countdown once dragging stops.
                    movementDeactivationCountdown.Reset();
                    break;
            }
        }

        private void OnTapped(object sender, System.EventArgs eventArgs)
        {
            // Flick mode and the indicator are toggled together; OnDisable hides the indicator and
            // OnEnable enables flicking, which keeps the two states in step.
            flickGesture.enabled = !flickGesture.enabled;
            moveableIndicator.SetActive(!moveableIndicator.activeSelf);
        }
    }
}
