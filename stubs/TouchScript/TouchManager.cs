// Small working replacement for the TouchScript library's touch manager: takes TUIO cursors as touches (in screen
// pixels), hit-tests them against the 2D colliders under the main camera and hands each touch to the gestures of the
// object hit and of its parents.
using System.Collections.Generic;
using System.Linq;
using TouchScript.Gestures;
using TUIO;
using UnityEngine;

namespace TouchScript
{
    public class TouchPoint
    {
        public Vector2 Position { get; internal set; }
        internal List<Gesture> Gestures = new List<Gesture>();
    }

    /// <summary>
    /// Here the manager itself listens for TUIO and turns cursors into touches, whereas TouchScript
    /// takes touches from separate input source components, its TUIO input among them.
    /// </summary>
    public class TouchManager : MonoBehaviour, TuioListener
    {
        private enum Change
        {
            Began,
            Moved,
            Ended
        }

        [SerializeField]
        private int tuioPort = 3333;

        /// <summary>
        /// The layers whose colliders take touches.
        /// </summary>
        [SerializeField]
        private LayerMask layerMask = -1;

        private TuioClient client;
        private readonly List<KeyValuePair<Change, TuioCursor>> queue = new List<KeyValuePair<Change, TuioCursor>>();
        private readonly Dictionary<long, TouchPoint> touches = new Dictionary<long, TouchPoint>();

        private void OnEnable()
        {
            client = new TuioClient(tuioPort);
            client.addTuioListener(this);
            client.connect();
        }

        private void OnDisable()
        {
            client.disconnect();
            foreach (TouchPoint touch in touches.Values)
            {
                Dispatch(touch, Change.Ended);
            }
            touches.Clear();
        }

        private void Update()
        {
            List<KeyValuePair<Change, TuioCursor>> changes;
            lock (queue)
            {
                changes = queue.ToList();
                queue.Clear();
            }
            foreach (KeyValuePair<Change, TuioCursor> change in changes)
            {
                Vector2 position = new Vector2(change.Value.getX() * Screen.width, (1 - change.Value.getY()) * Screen.height);
                long session = change.Value.getSessionID();
                TouchPoint touch;
                if (change.Key == Change.Began && !touches.ContainsKey(session))
                {
                    touch = new TouchPoint { Position = position };
                    touch.Gestures = HitGestures(position);
                    touches[session] = touch;
                }
                else if (!touches.TryGetValue(session, out touch))
                {
                    continue;
                }
                touch.Position = position;
                if (change.Key == Change.Ended)
                {
                    touches.Remove(session);
                }
                Dispatch(touch, change.Key);
            }
        }

        private static void Dispatch(TouchPoint touch, Change change)
        {
            foreach (Gesture gesture in touch.Gestures.ToList())
            {
                if (gesture == null || !gesture.enabled || !gesture.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (change == Change.Began)
                {
                    gesture.AddTouch(touch);
                }
                else if (change == Change.Moved)
                {
                    gesture.MoveTouch(touch);
                }
                else
                {
                    gesture.RemoveTouch(touch);
                }
            }
        }

        /// <summary>
        /// The gestures of the collider nearest the camera under the point, the newest among equals,
        /// and of its parents.
        /// </summary>
        private List<Gesture> HitGestures(Vector2 screenPosition)
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return new List<Gesture>();
            }
            Vector2 world = camera.ScreenToWorldPoint(screenPosition);
            // Hit testing here looks only at enabled 2D colliders and ranks them by z, without
            // TouchScript's camera layers or hit test components.
            Collider2D hit = FindObjectsOfType<Collider2D>()
                .Select((collider, index) => new { collider, index })
                .Where(c => c.collider.enabled && (layerMask & (1 << c.collider.gameObject.layer)) != 0 && c.collider.OverlapPoint(world))
                .OrderBy(c => c.collider.transform.position.z).ThenByDescending(c => c.index)
                .Select(c => c.collider).FirstOrDefault();
            List<Gesture> gestures = new List<Gesture>();
            for (Transform t = hit != null ? hit.transform : null; t != null; t = t.parent)
            {
                gestures.AddRange(t.gameObject.components.OfType<Gesture>());
            }
            return gestures;
        }

        private void Enqueue(Change change, TuioCursor cursor)
        {
            lock (queue)
            {
                queue.Add(new KeyValuePair<Change, TuioCursor>(change, cursor));
            }
        }

        public void addTuioCursor(TuioCursor tuioCursor) { Enqueue(Change.Began, tuioCursor); }
        public void updateTuioCursor(TuioCursor tuioCursor) { Enqueue(Change.Moved, tuioCursor); }
        public void removeTuioCursor(TuioCursor tuioCursor) { Enqueue(Change.Ended, tuioCursor); }
        public void addTuioObject(TuioObject tuioObject) { }
        public void updateTuioObject(TuioObject tuioObject) { }
        public void removeTuioObject(TuioObject tuioObject) { }
    }
}
