using System;

namespace Assets.Scripts.Input
{
    /// <summary>
    /// What keeps the markers on the table from being used; several can hold at once.
    /// </summary>
    [Flags]
    public enum MarkerManagerFailState
    {
        None = 0,
        UnknownMarkerId = 1,
        NotAccepted = 2,
        DuplicateUnique = 4,
        PersistentMarkerContinuouslyLost = 8
    }
}
