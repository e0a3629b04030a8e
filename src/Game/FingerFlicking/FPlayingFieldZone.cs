/*
 * Accepts a marker placed on the playing field only when some player owns its symbol ID and that
 * player's AcceptsToken approves the world position; IDs owned by no player are rejected.
 */
using System.Linq;
using Assets.Scripts.Input;
using TUIO;
using UnityEngine;

namespace Assets.Scripts.Game.FingerFlicking
{
    public class FPlayingFieldZone : MarkerStartingZone
    {
        private FGameManager gameManager;

        protected override void Awake()
        {
            base.Awake();

            gameManager = FGameManager.Instance;
        }

        public override bool CheckMarkerAcceptance(MarkerObject prefab, TuioObject tuioObject, Vector2 worldPosition)
        {
            var player = gameManager.Players.FirstOrDefault(p => p.OwnsMarkerId(tuioObject.getSymbolID()));
            return player != null && player.AcceptsToken(tuioObject.getSymbolID(), worldPosition);
        }
    }
}
