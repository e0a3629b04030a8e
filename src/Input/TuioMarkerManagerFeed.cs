using System;
using System.Collections.Generic;
using TUIO;
using UnityEngine;

namespace Assets.Scripts.Input
{
    /// <summary>
    /// Feeds MarkerManager with the objects the TUIO tracker reports. The client calls back on
    /// its own thread, so the events are queued and handed on once a frame.
    /// </summary>
    public class TuioMarkerManagerFeed : MarkerManagerFeed, TuioListener
    {
        [SerializeField]
        private int port = 3333;

        private readonly List<TuioObjectEvent> events = new List<TuioObjectEvent>();
        private TuioClient client;

        private void OnEnable()
        {
            client = new TuioClient(port);
            client.addTuioListener(this);
            client.connect();
        }

        private void OnDisable()
        {
            client.disconnect();
        }

        private void Update()
        {
            // A touch version's simulator takes this feed's place; this one then stands down.
            if (MarkerManager.Instance.Feed != this)
            {
                enabled = false;
            }
        }

        public override void Consume(Action<TuioObjectEvent> action)
        {
            List<TuioObjectEvent> pending;
            lock (events)
            {
                pending = new List<TuioObjectEvent>(events);
                events.Clear();
            }
            foreach (TuioObjectEvent e in pending)
            {
                action(e);
            }
        }

        private void Enqueue(TuioObjectEventType type, TuioObject tuioObject)
        {
            lock (events)
            {
                events.Add(new TuioObjectEvent(type, tuioObject));
            }
        }

        public void addTuioObject(TuioObject tuioObject)
        {
            Enqueue(TuioObjectEventType.Added, tuioObject);
        }

        public void updateTuioObject(TuioObject tuioObject)
        {
            Enqueue(TuioObjectEventType.Updated, tuioObject);
        }

        public void removeTuioObject(TuioObject tuioObject)
        {
            Enqueue(TuioObjectEventType.Removed, tuioObject);
        }

        public void addTuioCursor(TuioCursor tuioCursor)
        {
        }

        public void updateTuioCursor(TuioCursor tuioCursor)
        {
        }

        public void removeTuioCursor(TuioCursor tuioCursor)
        {
        }
    }
}
