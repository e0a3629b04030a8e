// Small working replacement for the TouchScript library's gestures: Press, Release, Tap, LongPress, Pan, Rotate and
// Flick, fed with touches by TouchManager, with StateChanged and their own events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TouchScript.Gestures
{
    public class GestureStateChangeEventArgs : EventArgs
    {
        public GestureStateChangeEventArgs(Gesture.GestureState state, Gesture.GestureState previousState)
        {
            State = state;
            PreviousState = previousState;
        }

        public Gesture.GestureState State { get; private set; }
        public Gesture.GestureState PreviousState { get; private set; }
    }

    /// <summary>
    /// No friendly gestures and no gestures required to fail exist here: every gesture on an object
    /// takes each touch and can recognise alongside the others, while TouchScript lets a recognised
    /// gesture keep the others from recognising unless they are made friends.
    /// </summary>
    public abstract class Gesture : MonoBehaviour
    {
        public enum GestureState
        {
            Possible,
            Began,
            Changed,
            Ended,
            Cancelled,
            Failed,
            Recognized = Ended
        }

        private readonly List<TouchPoint> activeTouches = new List<TouchPoint>();
        [NonSerialized]
        private Vector2 lastScreenPosition;

        public event EventHandler<GestureStateChangeEventArgs> StateChanged;

        [field: NonSerialized]
        public GestureState State { get; private set; }

        public IList<TouchPoint> ActiveTouches
        {
            get { return activeTouches; }
        }

        /// <summary>
        /// The centre of the active touches, or where the last one was lifted.
        /// </summary>
        public Vector2 ScreenPosition
        {
            get
            {
                if (activeTouches.Count == 0)
                {
                    return lastScreenPosition;
                }
                Vector2 sum = Vector2.zero;
                foreach (TouchPoint touch in activeTouches)
                {
                    sum += touch.Position;
                }
                return sum / activeTouches.Count;
            }
        }

        public Vector2 NormalizedScreenPosition
        {
            get { return new Vector2(ScreenPosition.x / Screen.width, ScreenPosition.y / Screen.height); }
        }

        /// <summary>
        /// A gesture that is switched off lets go of its touches.
        /// </summary>
        private void OnDisable()
        {
            activeTouches.Clear();
            if (State == GestureState.Began || State == GestureState.Changed)
            {
                SetState(GestureState.Cancelled);
            }
            State = GestureState.Possible;
        }

        protected void SetState(GestureState state)
        {
            GestureState previous = State;
            State = state;
            if (StateChanged != null)
            {
                StateChanged(this, new GestureStateChangeEventArgs(state, previous));
            }
        }

        internal void AddTouch(TouchPoint touch)
        {
            activeTouches.Add(touch);
            TouchBegan(touch);
        }

        internal void MoveTouch(TouchPoint touch)
        {
            if (activeTouches.Contains(touch))
            {
                TouchMoved(touch);
            }
        }

        internal void RemoveTouch(TouchPoint touch)
        {
            if (activeTouches.Remove(touch))
            {
                lastScreenPosition = touch.Position;
                TouchEnded(touch);
            }
        }

        protected virtual void TouchBegan(TouchPoint touch)
        {
        }

        protected virtual void TouchMoved(TouchPoint touch)
        {
        }

        protected virtual void TouchEnded(TouchPoint touch)
        {
        }

        protected static void Raise(EventHandler<EventArgs> handler, object sender)
        {
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }
    }

    public class PressGesture : Gesture
    {
        public event EventHandler<EventArgs> Pressed;

        protected override void TouchBegan(TouchPoint touch)
        {
            if (ActiveTouches.Count == 1)
            {
                SetState(GestureState.Recognized);
                Raise(Pressed, this);
                SetState(GestureState.Possible);
            }
        }
    }

    public class ReleaseGesture : Gesture
    {
        public event EventHandler<EventArgs> Released;

        protected override void TouchEnded(TouchPoint touch)
        {
            if (ActiveTouches.Count == 0)
            {
                SetState(GestureState.Recognized);
                Raise(Released, this);
                SetState(GestureState.Possible);
            }
        }
    }

    /// <summary>
    /// A touch lifted within half a second and 30 pixels of where it began.
    /// </summary>
    public class TapGesture : Gesture
    {
        [NonSerialized]
        private float beganAt;
        [NonSerialized]
        private Vector2 beganAtPosition;

        public event EventHandler<EventArgs> Tapped;

        protected override void TouchBegan(TouchPoint touch)
        {
            if (ActiveTouches.Count == 1)
            {
                beganAt = Time.time;
                beganAtPosition = touch.Position;
            }
        }

        protected override void TouchEnded(TouchPoint touch)
        {
            // The limits are fixed at half a second, 30 pixels and one tap; TouchScript's
            // TapGesture has settable time and distance limits and a number of taps.
            if (ActiveTouches.Count == 0 && Time.time - beganAt <= 0.5f && Vector2.Distance(touch.Position, beganAtPosition) <= 30)
            {
                SetState(GestureState.Recognized);
                Raise(Tapped, this);
                SetState(GestureState.Possible);
            }
        }
    }

    /// <summary>
    /// This stub's long press is empty: it never changes state and has no LongPressed event, unlike
    /// TouchScript's, which recognises a touch held in place for its set time.
    /// </summary>
    public class LongPressGesture : Gesture
    {
    }

    /// <summary>
    /// Begins once the touches' centre has moved 20 pixels; reports each move as deltas.
    /// </summary>
    public class PanGesture : Gesture
    {
        /// <summary>
        /// Fixed at 20 screen pixels here; in TouchScript the pan's movement threshold is a
        /// setting.
        /// </summary>
        private const float MovementThreshold = 20;

        [NonSerialized]
        private Vector2 startPosition;
        [NonSerialized]
        private Vector2 previousPosition;

        [field: NonSerialized]
        public Vector3 WorldDeltaPosition { get; private set; }
        [field: NonSerialized]
        public Vector3 LocalDeltaPosition { get; private set; }

        protected override void TouchBegan(TouchPoint touch)
        {
            previousPosition = ScreenPosition;
            if (ActiveTouches.Count == 1)
            {
                startPosition = previousPosition;
            }
        }

        protected override void TouchMoved(TouchPoint touch)
        {
            Vector2 current = ScreenPosition;
            if (State != GestureState.Began && State != GestureState.Changed && Vector2.Distance(current, startPosition) < MovementThreshold)
            {
                return;
            }
            Camera camera = Camera.main;
            Vector3 from = camera.ScreenToWorldPoint(previousPosition);
            Vector3 to = camera.ScreenToWorldPoint(current);
            previousPosition = current;
            WorldDeltaPosition = to - from;
            Transform parent = transform.parent;
            LocalDeltaPosition = parent != null ? parent.InverseTransformPoint(to) - parent.InverseTransformPoint(from) : WorldDeltaPosition;
            SetState(State == GestureState.Began || State == GestureState.Changed ? GestureState.Changed : GestureState.Began);
        }

        protected override void TouchEnded(TouchPoint touch)
        {
            previousPosition = ScreenPosition;
            if (ActiveTouches.Count == 0)
            {
                WorldDeltaPosition = Vector3.zero;
                LocalDeltaPosition = Vector3.zero;
                if (State == GestureState.Began || State == GestureState.Changed)
                {
                    SetState(GestureState.Ended);
                }
                SetState(GestureState.Possible);
            }
        }
    }

    /// <summary>
    /// Two touches turning about each other; DeltaRotation is the turn since the last change, in degrees.
    /// </summary>
    public class RotateGesture : Gesture
    {
        [NonSerialized]
        private float previousAngle;

        [field: NonSerialized]
        public float DeltaRotation { get; private set; }

        private float Angle
        {
            get
            {
                Vector2 between = ActiveTouches[1].Position - ActiveTouches[0].Position;
                return Mathf.Atan2(between.y, between.x) * Mathf.Rad2Deg;
            }
        }

        protected override void TouchBegan(TouchPoint touch)
        {
            if (ActiveTouches.Count >= 2)
            {
                previousAngle = Angle;
            }
        }

        protected override void TouchMoved(TouchPoint touch)
        {
            if (ActiveTouches.Count < 2)
            {
                return;
            }
            float angle = Angle;
            DeltaRotation = Mathf.DeltaAngle(previousAngle, angle);
            previousAngle = angle;
            SetState(State == GestureState.Began || State == GestureState.Changed ? GestureState.Changed : GestureState.Began);
        }

        protected override void TouchEnded(TouchPoint touch)
        {
            if (ActiveTouches.Count >= 2)
            {
                previousAngle = Angle;
                return;
            }
            DeltaRotation = 0;
            if (State == GestureState.Began || State == GestureState.Changed)
            {
                SetState(GestureState.Ended);
            }
            SetState(GestureState.Possible);
        }
    }

    /// <summary>
    /// A touch lifted after moving at least 40 pixels within its last 0.2 seconds.
    /// </summary>
    public class FlickGesture : Gesture
    {
        /// <summary>
        /// Both values are fixed here; TouchScript's FlickGesture has settable flick time, minimum
        /// distance and movement threshold.
        /// </summary>
        private const float FlickTime = 0.2f;
        private const float MinDistance = 40;

        private readonly List<KeyValuePair<float, Vector2>> samples = new List<KeyValuePair<float, Vector2>>();

        public event EventHandler<EventArgs> Flicked;

        [field: NonSerialized]
        public Vector2 ScreenFlickVector { get; private set; }

        protected override void TouchBegan(TouchPoint touch)
        {
            samples.Clear();
            samples.Add(new KeyValuePair<float, Vector2>(Time.time, ScreenPosition));
        }

        protected override void TouchMoved(TouchPoint touch)
        {
            samples.Add(new KeyValuePair<float, Vector2>(Time.time, ScreenPosition));
        }

        protected override void TouchEnded(TouchPoint touch)
        {
            if (ActiveTouches.Count > 0)
            {
                return;
            }
            samples.Add(new KeyValuePair<float, Vector2>(Time.time, touch.Position));
            Vector2 from = samples.First(s => s.Key >= Time.time - FlickTime).Value;
            ScreenFlickVector = touch.Position - from;
            if (ScreenFlickVector.magnitude >= MinDistance)
            {
                SetState(GestureState.Recognized);
                Raise(Flicked, this);
                SetState(GestureState.Possible);
            }
        }
    }
}

namespace TouchScript.Gestures.Simple
{
    /// <summary>
    /// The library's simple gestures live in this namespace; the project imports it but uses none of them.
    /// </summary>
    internal static class SimpleGestures
    {
    }
}
