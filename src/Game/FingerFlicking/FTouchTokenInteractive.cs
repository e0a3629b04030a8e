/*
 * Links a touch token's interactive part to its zone and physical body; Initialize stores both and
 * registers the physical token with the zone through TokenAdded.
 */
namespace Assets.Scripts.Game.FingerFlicking
{
    public class FTouchTokenInteractive : Assets.Scripts.HelperBehaviours.MonoBehaviourBase
    {
        public FTouchPlayerZone TouchPlayerZone { get; private set; }
        public FTouchTokenPhysical TouchTokenPhysical { get; private set; }

        public void Initialize(FTouchPlayerZone touchPlayerZone, FTouchTokenPhysical touchTokenPhysical)
        {
            TouchPlayerZone = touchPlayerZone;
            TouchTokenPhysical = touchTokenPhysical;
            touchPlayerZone.TokenAdded(touchTokenPhysical);
        }
    }
}
