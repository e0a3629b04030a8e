/*
 * Restricts a marker starting zone so a marker is accepted only when the base zone check passes
 * and the owning player accepts the marker's symbol ID at that position. Init binds the player and
 * tints the zone's renderers, and it must run before any acceptance check.
 */
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.Input;
using TUIO;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.UI {
    public class DPreparationStartZone : MarkerStartingZoneCollider2D {
        #region Fields

        [SerializeField]
        private Renderer[] coloredRenderers;

        private DPlayer player;

        #endregion Fields

        #region Methods

        public void Init(DPlayer player) {
            this.player = player;

            foreach (Renderer r in coloredRenderers) {
                r.material.color = player.LightestColor;
            }
        }

        public override bool CheckMarkerAcceptance(MarkerObject prefab, TuioObject tuioObject, Vector2 worldPosition) {
            // The && stops evaluation early, so the player is asked only after the base zone check
            // has passed.
            return base.CheckMarkerAcceptance(prefab, tuioObject, worldPosition) && player.AcceptsToken(tuioObject.getSymbolID(), worldPosition);
        }

        #endregion Methods
    }
}
