/*
 * Pulse module that fires a projectile from the muzzle on each beat and shows its aiming line only
 * during play.
 */
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Module
{

	public class SShooter : SPulseModuleBase
	{
		[SerializeField]
		private SProjectile projectilePrefab = null;

		[SerializeField]
		private Transform muzzle = null;

		[SerializeField]
		private GameObject targetLine = null;


		protected override void Awake()
		{
			base.Awake();

			if(targetLine != null)
			{
				targetLine.SetActive(false);
			}
		}


		protected override void Update()
		{
			base.Update();

			if(targetLine != null)
			{
				targetLine.SetActive(gameManager.IsPlayingPhase);
			}
		}


		protected override void Pulse()
		{
			SProjectile sProjectile = InstantiatePrefab(projectilePrefab, muzzle.position, new Quaternion());
			// Setting right points the projectile's local x axis along the muzzle's direction.
			sProjectile.transform.right = muzzle.right;
			sfxManager.PlayProjectileFired(Faction, projectilePrefab.SfxIndex);
		}
	}
}
