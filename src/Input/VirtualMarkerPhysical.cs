namespace Assets.Scripts.Input
{
    /// <summary>
    /// The virtual marker of a physics body; the touch token that the marker object follows
    /// shares its TUIO object.
    /// </summary>
    public class VirtualMarkerPhysical : VirtualMarker
    {
    }
}
