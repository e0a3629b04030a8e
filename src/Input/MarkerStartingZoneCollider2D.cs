/*
 * Accepts a marker only when its world position lies inside the 2D collider on this game object;
 * the prefab and detection are not looked at.
 */
using TUIO;
using UnityEngine;

namespace Assets.Scripts.Input
{
    /// <summary>
    /// Accepts markers put down inside its collider.
    /// </summary>
    public class MarkerStartingZoneCollider2D : MarkerStartingZone
    {
        private Collider2D zoneCollider;

        protected override void Awake()
        {
            base.Awake();
            zoneCollider = GetComponent<Collider2D>();
        }

        public override bool CheckMarkerAcceptance(MarkerObject markerPrefab, TuioObject tuioObject, Vector2 worldPosition)
        {
            // A game object without a Collider2D leaves zoneCollider null, so this call throws.
            return zoneCollider.OverlapPoint(worldPosition);
        }
    }
}
