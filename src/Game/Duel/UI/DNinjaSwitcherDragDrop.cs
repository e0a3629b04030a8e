/*
 * Lets the player drag a ninja switcher piece onto a target marker and, after release, either
 * perform a class switch or send the piece back home. Press, pan and release gestures drive the
 * state, and each is ignored unless the owning player's side check passes. A press shows the
 * targets and sets touched, a pan moves the piece, and a release clears touched and restarts a
 * short countdown. While touched, Update highlights the nearest active target within range. When
 * the countdown runs out, Update either passes both tokens to DPlayerControlCenter.NinjaSwitch or
 * tweens the piece home and hides the targets.
 */
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.UI
{
    public class DNinjaSwitcherDragDrop : MonoBehaviourBase
    {
        [SerializeField]
        private float notTouchedResetDelay = 0.2f;

        [SerializeField]
        private float resetTweenTime = 0.5f;

        [SerializeField]
        private Ease resetTweenEase = Ease.InQuad;

        /// <summary>
        /// Parent of the DNinjaSwitcherTarget markers; it is shown on press and hidden on enable
        /// and on reset.
        /// </summary>
        [SerializeField]
        private GameObject targetContainer;

        /// <summary>
        /// World-space radius around this piece within which a target counts as hovered; if no
        /// target is that close, CurrentTarget is set from a search that finds none in range.
        /// </summary>
        [SerializeField]
        private float minTargetDistance = 0.25f;

        private DNinjaSwitcherTarget _currentTarget;

        private TouchScript.Gestures.PanGesture panGesture;

        private TouchScript.Gestures.PressGesture pressGesture;

        private TouchScript.Gestures.ReleaseGesture releaseGesture;

        private bool touched;

        private Countdown notTouchedCountdown;

        private Vector3 defaultLocalPosition;

        private DNinjaSwitcherTarget[] targets;

        private DPlayer player;

        void Awake()
        {
            // Captured before any drag so that OnEnable and Reset can return the piece to its
            // starting spot.
            defaultLocalPosition = transform.localPosition;
            panGesture = GetComponent<TouchScript.Gestures.PanGesture>();
            pressGesture = GetComponent<TouchScript.Gestures.PressGesture>();
            releaseGesture = GetComponent<TouchScript.Gestures.ReleaseGesture>();
            notTouchedCountdown = new Countdown(notTouchedResetDelay);
            // Zeroed so that Update's countdown branch does nothing and InUse stays false until
            // the first release.
            notTouchedCountdown.TimeLeft = 0;
            // Inactive children are included because the container is hidden until a press.
            targets = targetContainer.GetComponentsInChildren<DNinjaSwitcherTarget>(true);
            player = GetComponentInParent<DPlayer>();
        }

        private void OnEnable()
        {
            // Each enable starts from the home position with no highlight and hidden targets, even
            // if the piece was disabled mid-drag.
            transform.localPosition = defaultLocalPosition;
            CurrentTarget = null;
            targetContainer.SetActive(false);
            panGesture.StateChanged += PanGestureStateChanged;
            pressGesture.Pressed += OnPressed;
            releaseGesture.Released += OnReleased;
        }

        private void OnDisable()
        {
            CurrentTarget = null;
            panGesture.StateChanged -= PanGestureStateChanged;
            pressGesture.Pressed -= OnPressed;
            releaseGesture.Released -= OnReleased;
        }

        void Update()
        {
            if (touched)
            {
                // Recomputed every frame of a drag, and only targets active in the hierarchy are
                // candidates; the last value before release is the one acted on later.
                CurrentTarget = targets.Where(target => target.gameObject.activeInHierarchy).Nearest(transform.position,
                    distance => distance <= minTargetDistance);
            }
            else if (notTouchedCountdown.TimeLeft > 0 && notTouchedCountdown.Update())
            {
                // With a target in range at release, a switch happens once the delay ends;
                // otherwise the piece goes home. For example, releasing 0.1 units from an active
                // marker selects it after the 0.2 second delay.
                if (CurrentTarget != null)
                {
                    SelectCurrentTarget();
                }
                else
                {
                    Reset();
                }
            }
        }

        void PanGestureStateChanged(object sender, TouchScript.Gestures.GestureStateChangeEventArgs e)
        {
            // Pans coming from the other player's side return early, so only touches on the
            // owner's side move this piece.
            if (!player.IsGestureOnCorrectSide((TouchScript.Gestures.Gesture)sender))
            {
                return;
            }

            switch (e.State)
            {
                case TouchScript.Gestures.Gesture.GestureState.Began:
                case TouchScript.Gestures.Gesture.GestureState.Changed:
                    UpdatePosition(panGesture);
                    break;
            }
        }

        void OnPressed(object sender, System.EventArgs eventArgs)
        {
            if (!player.IsGestureOnCorrectSide((TouchScript.Gestures.Gesture)sender))
            {
                return;
            }

            Started();
        }

        void OnReleased(object sender, System.EventArgs eventArgs)
        {
            if (!player.IsGestureOnCorrectSide((TouchScript.Gestures.Gesture)sender))
            {
                return;
            }

            Ended();
        }

        void Started()
        {
            targetContainer.SetActive(true);
            // Zeroing the countdown means Update's countdown branch does nothing while TimeLeft
            // stays zero, so a quick re-grab keeps a pending select or reset from firing.
            notTouchedCountdown.TimeLeft = 0;
            touched = true;
        }

        void UpdatePosition(TouchScript.Gestures.PanGesture gesture)
        {
            // The gesture's delta is local, so it is rotated by the object's world rotation before
            // being added to the world position.
            Vector3 delta = transform.rotation * gesture.LocalDeltaPosition;
            transform.position += delta;
        }

        void Ended()
        {
            // Update acts on the target chosen during the drag only after this countdown runs out,
            // and a press before then cancels it.
            notTouchedCountdown.Reset();
            touched = false;
        }

        void SelectCurrentTarget()
        {
            var playerControlCenter = GetComponentInParent<DPlayerControlCenter>();
            var sourceToken = GetComponent<DNinjaSwitcherClass>().Token;
            var targetToken = CurrentTarget.GetComponent<DNinjaSwitcherClass>().Token;
            playerControlCenter.NinjaSwitch(sourceToken, targetToken);
        }

        void Reset()
        {
            transform.DOLocalMove(defaultLocalPosition, resetTweenTime).SetEase(resetTweenEase).Play();
            targetContainer.SetActive(false);
        }

        private DNinjaSwitcherTarget CurrentTarget
        {
            get
            {
                return _currentTarget;
            }
            // Deselecting the old value before selecting the new one keeps at most one target
            // highlighted by this switcher; assigning the same value does nothing.
            set
            {
                if (_currentTarget == value)
                {
                    return;
                }

                if (_currentTarget != null)
                {
                    _currentTarget.Selected = false;
                }

                _currentTarget = value;
                if (_currentTarget != null)
                {
                    _currentTarget.Selected = true;
                }
            }
        }

        public bool InUse
        {
            get
            {
                // True while a drag is live or a release is still waiting on its countdown; false
                // whenever the object is inactive.
                return gameObject.activeInHierarchy && (touched || notTouchedCountdown.TimeLeft > 0);
            }
        }
    }
}
