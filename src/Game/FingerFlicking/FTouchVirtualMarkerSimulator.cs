/*
 * Touch-driven marker simulator for the finger-flicking game. At start it places one
 * FTouchPlayerZone on each player's start field. On request, CreateToken builds a linked pair: a
 * physical token registered with this simulator under a marker id, and an interactive token that
 * receives the zone and that physical token. While the game phase is Ended, incoming TUIO object
 * events are dropped instead of being passed to the base simulator.
 */
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using System;
using UnityEngine;

namespace Assets.Scripts.Game.FingerFlicking
{
	public class FTouchVirtualMarkerSimulator : VirtualMarkerSimulatorBase
	{
		[SerializeField]
		private FTouchPlayerZone touchPlayerZonePrefab = null;

		[SerializeField]
		private FTouchTokenInteractive touchTokenInteractivePrefab = null;

		[SerializeField]
		private FTouchTokenPhysical touchTokenPhysicalPrefab = null;

		[SerializeField]
		private float extraSpaceY = 0.11f;


		private FGameManager gameManager;


		protected override void AwakeInitializeIfNotDestroyed()
		{
			base.AwakeInitializeIfNotDestroyed();

			gameManager = FGameManager.Instance;

			// Extra Platz für Touch Ready Indicator..
			gameManager.InstructionsTextPositionY -= extraSpaceY;
			// With the default extraSpaceY of 0.11, the instructions, the scores and the player
			// instructions each sit 0.11 lower.
			gameManager.ScoresStartPosition -= Vector2.up * extraSpaceY;
			gameManager.PlayerInstructionsY -= extraSpaceY;
		}


		void Start()
		{
			foreach(FPlayer player in gameManager.Players)
			{
				FPlayerStartField playerStartField = player.StartField;
				FTouchPlayerZone touchPlayerZone = InstantiatePrefab(touchPlayerZonePrefab, playerStartField.transform.position,
						playerStartField.transform.rotation);
				// Parenting the zone to the start field makes it follow that field's transform.
				touchPlayerZone.transform.parent = playerStartField.transform;
				touchPlayerZone.Initialize(this, player);
			}
		}


		public override void Consume(Action<TuioObjectEvent> action)
		{
			if(gameManager.CurrentPhase == FGameManager.Phase.Ended)
			{
				return;
			}

			base.Consume(action);
		}


		/// <summary>
		/// Erstellt zwei gleichzeitige Objekte physische und UI, die verbunden werden sollen.
		/// </summary>
		/// <param name="touchPlayerZone"></param>
		/// <param name="markerId"></param>
		/// <param name="position"></param>
		public void CreateToken(FTouchPlayerZone touchPlayerZone, int markerId, Vector3 position)
		{
			// The physical token is created first because the interactive token is initialized
			// with it.
			var touchTokenPhysical = InstantiatePrefab(touchTokenPhysicalPrefab, position, new Quaternion());
			// VirtualMarkerObjectPhysical muss gleiche TuioObject sharen mit FTouchTokenPhysical.
			touchTokenPhysical.GetComponent<VirtualMarkerPhysical>().Initialize(markerId, this);

			var touchTokenInteractive = InstantiatePrefab(touchTokenInteractivePrefab, position, new Quaternion());
			touchTokenInteractive.Initialize(touchPlayerZone, touchTokenPhysical);
		}
	}
}
