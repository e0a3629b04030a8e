using System;
using System.Collections.Generic;
using Assets.Scripts.General;
using TUIO;

namespace Assets.Scripts.Input
{
    /// <summary>
    /// Feeds MarkerManager with virtual markers moved by touch instead of the tracker's markers.
    /// It exists only in the touch screen version; otherwise it destroys itself in Awake.
    /// </summary>
    public abstract class VirtualMarkerSimulatorBase : MarkerManagerFeed
    {
        private readonly List<TuioObjectEvent> events = new List<TuioObjectEvent>();

        private void Awake()
        {
            if (!GeneralGameSettings.Instance.TouchScreenVersion)
            {
                Destroy(gameObject);
                return;
            }
            MarkerManager.Instance.Feed = this;
            AwakeInitializeIfNotDestroyed();
        }

        /// <summary>
        /// The subclasses' Awake, run only in the touch screen version.
        /// </summary>
        protected virtual void AwakeInitializeIfNotDestroyed()
        {
        }

        /// <summary>
        /// Hands on the changes of the virtual markers since the last call.
        /// </summary>
        public override void Consume(Action<TuioObjectEvent> action)
        {
            List<TuioObjectEvent> pending = new List<TuioObjectEvent>(events);
            events.Clear();
            foreach (TuioObjectEvent e in pending)
            {
                action(e);
            }
        }

        public void Publish(TuioObjectEventType type, TuioObject tuioObject)
        {
            events.Add(new TuioObjectEvent(type, tuioObject));
        }
    }
}
