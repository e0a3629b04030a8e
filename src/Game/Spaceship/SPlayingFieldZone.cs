/*
 * Narrows the marker starting zone to this game: markers are accepted only while the manager is
 * preparing. Only prefabs carrying SSpaceship or SSpaceshipPart are let in.
 */
using Assets.Scripts.Game.Spaceship.Player;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship
{
	public class SPlayingFieldZone : MarkerStartingZone
	{
		private SGameManager gameManager;

		#region Setup

		protected override void Awake()
		{
			base.Awake();

			gameManager = SGameManager.Instance;
		}

		#endregion

		public override bool CheckMarkerAcceptance(MarkerObject prefab, TUIO.TuioObject tuioObject, Vector2 worldPosition)
		{
			if (gameManager.CurrentPhase != SGameManager.Phase.Preparing)
			{
				return false;
			}

			return prefab.GetComponent<SSpaceship>() != null || prefab.GetComponent<SSpaceshipPart>() != null;
		}
	}
}
