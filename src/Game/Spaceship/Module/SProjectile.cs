/*
 * Projectile that removes itself once its position falls outside the visible in-game rect,
 * adjusted by removalBorderOffset, and damages any SEntity found on or above a collider it enters.
 * Hitting an entity and Implode both destroy it and spawn an explosion at its position.
 */
using Assets.Scripts.General;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Helper;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Module
{

	public class SProjectile : MonoBehaviourBase
	{
		[SerializeField]
		private float removalBorderOffset = 0.0f;


		[SerializeField]
		private ParticleSystem particleSystemExplosionPrefab = null;


		[SerializeField]
		private int sfxIndex = 0;

		public int SfxIndex
		{
			get { return sfxIndex; }
		}


		ScreenManager screenManager;

		Rect removalRect;


		void Awake()
		{
			screenManager = ScreenManager.Instance;
		}


		void Update()
		{
			if(!UnityHelper.Contains(screenManager.VisibleIngameRect, transform.position, -removalBorderOffset))
			{
				Destroy(gameObject);
			}
		}


		void OnTriggerEnter2D(Collider2D other)
		{
			SEntity sEntity = other.GetComponentInParent<SEntity>();

			if(sEntity != null)
			{
				Attack(sEntity);
			}
		}


		void Attack(SEntity entity)
		{
			entity.TakeDamage();

			// Destroy takes effect at the end of the frame, so transform.position is still valid
			// for the explosion spawned next.
			Destroy(gameObject);

			UnityHelper.SpawnParticleSystem(particleSystemExplosionPrefab, transform.position);
		}


		public void Implode()
		{
			Destroy(gameObject);

			UnityHelper.SpawnParticleSystem(particleSystemExplosionPrefab, transform.position);
		}
	}
}
