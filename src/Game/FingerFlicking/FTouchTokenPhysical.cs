/*
 * Physical half of a touch token: it plays a collision sound on hitting another such token during
 * play, and once LeftStartingZone has been called, entering any trigger makes it vanish by
 * dropping its collider and fading out the on-screen marker that shares its TUIO symbol id.
 */
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using System.Linq;
using Assets.Scripts.Marker;
using UnityEngine;

namespace Assets.Scripts.Game.FingerFlicking
{

	public class FTouchTokenPhysical : MonoBehaviourBase
	{
		private FGameManager gameManager;
		private FSfxManager sfxManager;

		/// <summary>
		/// Stays false until LeftStartingZone runs, and until then OnTriggerEnter2D ignores every
		/// trigger.
		/// </summary>
		private bool startingZoneLeft;

		private bool vanishing;


		public bool Flicked
		{
			get;
			set;
		}


		void Awake()
		{
			sfxManager = FSfxManager.Instance;
			gameManager = FGameManager.Instance;
		}


		void OnCollisionEnter2D(Collision2D collision)
		{
			if(collision.gameObject.GetComponent<FTouchTokenPhysical>() != null && gameManager.CurrentPhase == FGameManager.Phase.Playing)
			{
				sfxManager.PlayTouchVersionCollision();
			}
		}


		void OnTriggerEnter2D(Collider2D collider)
		{
			if(!startingZoneLeft)
			{
				return;
			}

			Vanish();
		}


		public void Vanish()
		{
			// Nicht 2 Mal ausführen.
			if(vanishing)
			{
				return;
			}

			vanishing = true;

			// Removing the collider first stops this token from raising further collision and
			// trigger events.
			Destroy(collider2D);

			// Token sich unsichtbar machen.
			int markerId = GetComponent<VirtualMarkerPhysical>().TuioObject.getSymbolID();

			// Marker auf dem Screen finden.
			MarkerObject markerObject = FindObjectsOfType<MarkerObject>().First(marker => marker.CurrentMarkerId == markerId);

			// PlayerToken entfernen.
			Destroy(markerObject.GetComponent<FPlayerToken>());

			// The matching marker keeps its GameObject and only fades out over one second.
			Vanish vanish = markerObject.gameObject.AddComponent<Vanish>();
			vanish.VanishTime = 1.0f;
			vanish.DestroyAfterwards = false;
			vanish.StartVanishing();
		}


		public void LeftStartingZone()
		{
			startingZoneLeft = true;
		}
	}
}
