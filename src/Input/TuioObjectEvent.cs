using TUIO;

namespace Assets.Scripts.Input
{
    public enum TuioObjectEventType
    {
        Added,
        Updated,
        Removed
    }

    /// <summary>
    /// A change of a TUIO object, as a feed hands it to MarkerManager.
    /// </summary>
    public class TuioObjectEvent
    {
        public TuioObjectEvent(TuioObjectEventType type, TuioObject tuioObject)
        {
            Type = type;
            Object = tuioObject;
        }

        public TuioObjectEventType Type { get; private set; }

        public TuioObject Object { get; private set; }
    }
}
