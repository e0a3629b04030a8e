/*
 * A touch button that must be held for a set time before it fires EventExecute. Press and release
 * gestures on the same object update a press counter. While that counter is nonzero, Update
 * advances a countdown and fades every child renderer's alpha as the hold progresses. A release
 * restores full alpha, and enabling the component clears any pending hold.
 */
using System;
using Assets.Scripts.Data;
using Assets.Scripts.General;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using TouchScript.Gestures;
using UnityEngine;

namespace Assets.Scripts.Gui
{
    public class TimedTouchButton : MonoBehaviourBase
    {
        public event Action<TimedTouchButton> EventExecute;

        private PressGesture pressGesture;
        private ReleaseGesture releaseGesture;
        private Countdown pressCountdown;
        private int pressCount;
        private Renderer[] renderers;

        public Func<float> DeltaTimeFunction;

        [SerializeField]
        private float pressTimeOverride = -1f;

        [SerializeField]
        private float startAlpha = 1f;

        protected virtual void Awake()
        {
            pressGesture = GetComponent<PressGesture>();
            releaseGesture = GetComponent<ReleaseGesture>();

            float pressTime = GeneralConstants.Instance.TimedTouchButtonPressTimeDefault;
            // A negative override means the global default is used. Zero is a valid override.
            if (pressTimeOverride >= 0f)
                pressTime = pressTimeOverride;

            pressCountdown = new Countdown(pressTime);
            renderers = GetComponentsInChildren<Renderer>(true);

            // Unscaled time keeps the hold duration independent of Time.timeScale. The field is
            // public so another time source can replace it.
            DeltaTimeFunction = () => Time.unscaledDeltaTime;
        }

        protected virtual void OnEnable()
        {
            pressGesture.Pressed += PressGestureOnPressed;
            releaseGesture.Released += ReleaseGestureOnReleased;

            // Clearing the count here prevents a hold that was in progress before the component
            // was disabled from resuming.
            pressCount = 0;
            SetPercent(1f);
        }

        protected virtual void OnDisable()
        {
            pressGesture.Pressed -= PressGestureOnPressed;
            releaseGesture.Released -= ReleaseGestureOnReleased;
        }

        private void Update()
        {
            if (pressCount >= 1)
            {
                // Until the countdown reports completion, alpha shrinks with progress. For
                // example, with startAlpha 1 and Percent 0.25, alpha becomes 0.75.
                if (pressCountdown.Update(DeltaTimeFunction()))
                {
                    if (EventExecute != null)
                        EventExecute(this);
                }
                else
                {
                    SetPercent(1f - pressCountdown.Percent);
                }
            }
        }

        private void PressGestureOnPressed(object sender, EventArgs eventArgs)
        {
            if (!IsGestureAccepted((Gesture)sender))
                return;

            pressCount++;

            // Only the first concurrent press restarts the countdown. Extra touches just raise the
            // count.
            if (pressCount == 1)
                pressCountdown.Reset();
        }

        private void ReleaseGestureOnReleased(object sender, EventArgs eventArgs)
        {
            if (!IsGestureAccepted((Gesture)sender))
                return;

            // Any accepted release cancels the whole hold, even when several touches were down.
            pressCount = 0;

            if (pressCount <= 0)
                SetPercent(1f);
        }

        /// <summary>
        /// Subclasses can override this to ignore certain gestures. The base class accepts all of
        /// them.
        /// </summary>
        protected virtual bool IsGestureAccepted(Gesture sender)
        {
            return true;
        }

        private void SetPercent(float percent)
        {
            foreach (Renderer r in renderers)
                r.material.color = UnityHelper.ChangeAlpha(r.material.color, startAlpha * percent);
        }
    }
}
