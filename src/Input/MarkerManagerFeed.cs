/*
 * Abstract source whose Consume passes pending TUIO object events to a handler.
 */
namespace Assets.Scripts.Input
{
    using Assets.Scripts.HelperBehaviours;
    using System;

    public abstract class MarkerManagerFeed : MonoBehaviourBase
    {
        public abstract void Consume(Action<TuioObjectEvent> action);
    }
}
