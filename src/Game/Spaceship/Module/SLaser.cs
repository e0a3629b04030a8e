using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Helper;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Module
{

	public class SLaser : SModuleBase
	{
		[SerializeField]
		private Transform muzzle = null;

		// Geht an und aus. Zeigt an wo der Laser grade zielt!!
		// Damit man mehr Zeit hat zu reagieren.
		[SerializeField]
		private LineRenderer targetLine = null;

		[SerializeField]
		private LineRenderer laserLine = null;

		[SerializeField]
		private BetweenFloat extraInitialDelay = null;

		[SerializeField]
		private float chargingTime = 3.0f;

		[SerializeField]
		private float lightUpTime = 1.0f;

		[SerializeField]
		private float fullLightTime = 1.0f;

		[SerializeField]
		private float lightDownTime = 1.0f;

		[SerializeField]
		private EaseType lightUpEase;

		[SerializeField]
		private EaseType lightDownEase;

		[SerializeField]
		private LayerMask hitMask = new LayerMask();

		[SerializeField]
		private float minimalTimeForDamage = 0.5f;

		[SerializeField]
		private float timePerDamagePoint = 0.5f;

		[SerializeField]
		private float timeToDestroyProjectile = 0.5f;

		[SerializeField]
		private float laserLineOffsetZ = 1.0f;

		[SerializeField]
		private float fullLaserLineWidth;

		[SerializeField]
		private ParticleSystem particleSystemTarget = null;

		[SerializeField]
		private float maxParticleSystemDistancePerSecond = 1.0f;


		private float _laserActivePercent;

		// SEntites, die von dem Laser getroffen werden und Schaden nehmen.
		// Wer noch keinen Schaden genommen hat, ist erstmal 0.
		private Dictionary<SEntity, float> accumulatedHitTimePerEntity;

		private Dictionary<SProjectile, float> accumulatedHitTimePerProjectile;


		float LaserActivePercent
		{
			get
			{
				return _laserActivePercent;
			}
			set
			{
				// Skips SetWidth calls when the value has not changed, for example on every frame
				// at full power.
				if(_laserActivePercent == value)
				{
					return;
				}

				_laserActivePercent = value;
				float laserWidth = fullLaserLineWidth * _laserActivePercent;
				laserLine.SetWidth(laserWidth, laserWidth);
			}
		}


		bool LaserDamaging
		{
			// The laser does damage whenever it is visible at all, including during the ramp up
			// and the ramp down.
			get { return LaserActivePercent > 0.0f; }
		}


		protected override void Awake()
		{
			base.Awake();

			accumulatedHitTimePerEntity = new Dictionary<SEntity, float>();
			accumulatedHitTimePerProjectile = new Dictionary<SProjectile, float>();

			laserLine.gameObject.SetActive(false);

			if(targetLine != null)
			{
				targetLine.gameObject.SetActive(false);
			}
		}


		void Start()
		{
			StartCoroutine(Loop());
		}


		void LateUpdate()
		{
			if(!gameManager.IsPlayingPhase)
			{
				return;
			}

			UpdateLaser();
		}


		IEnumerator Loop()
		{
			// Only the first charge adds the random extra delay, so lasers start out of step.
			// Later cycles wait chargingTime only.
			var countdown = new Countdown(chargingTime + extraInitialDelay.Random);

			// Waits for the play phase. The outer loop ends for good once the phase is left, and
			// the coroutine is not restarted here.
			while(!gameManager.IsPlayingPhase)
			{
				yield return null;
			}

			while(gameManager.IsPlayingPhase)
			{
				if(countdown.TimeLeft > 0.0f)
				{
					while(!countdown.Update(gameManager.IngameDeltaTime))
					{
						yield return null;
					}
				}

				// Laser lädt sich hoch.
				countdown.Reset(lightUpTime);

				while(!countdown.Update(gameManager.IngameDeltaTime))
				{
					LaserActivePercent = Ease.ChangeFloat(lightUpEase, countdown.Percent, 0.0f, 1.0f, 1.0f);
					yield return null;
				}

				LaserActivePercent = 1.0f;
				countdown.Reset(fullLightTime);

				// Laser ist voll aufgeladen.
				while(!countdown.Update(gameManager.IngameDeltaTime))
				{
					yield return null;
				}

				countdown.Reset(lightDownTime);

				// Laser entlädt sich wieder.
				while(!countdown.Update(gameManager.IngameDeltaTime))
				{
					LaserActivePercent = Ease.ChangeFloat(lightDownEase, countdown.Percent, 1.0f, -1.0f, 1.0f);
					yield return null;
				}

				LaserActivePercent = 0.0f;

				// Getroffene Sachen vergessen.
				accumulatedHitTimePerEntity.Clear();
				accumulatedHitTimePerProjectile.Clear();

				// Laser lädt sich neu auf.
				countdown.Reset(chargingTime);
			}
		}


		void UpdateLaser()
		{
			if(LaserDamaging)
			{
				sfxManager.PlayLaserFiring(Faction);
			}

			bool laserVisible = LaserActivePercent > 0.0f;
			laserLine.gameObject.SetActive(laserVisible);

			if(targetLine != null)
			{
				targetLine.gameObject.SetActive(!laserVisible);
			}

			Vector3 lineOffset = laserLineOffsetZ * Vector3.forward;

			if(particleSystemTarget != null && !LaserDamaging)
			{
				particleSystemTarget.Stop(true);
			}

			if(laserVisible || targetLine != null)
			{
				laserLine.SetPosition(0, muzzle.position + lineOffset);

				if(targetLine != null)
				{
					targetLine.SetPosition(0, muzzle.position + lineOffset);
				}

				// Laser rayt.
				Vector2 hitPoint;
				RaycastHit2D raycastHit2D = Physics2D.Raycast(muzzle.transform.position, muzzle.transform.right, Mathf.Infinity, hitMask);

				if(raycastHit2D.collider != null)
				{
					hitPoint = raycastHit2D.point;

					if(LaserDamaging)
					{
						SEntity sEntity = raycastHit2D.transform.GetComponentInParent<SEntity>();

						if(sEntity != null)
						{
							// The first hit needs minimalTimeForDamage + timePerDamagePoint, 1.0 s
							// with the defaults. After that, subtracting timePerDamagePoint means
							// one more point every 0.5 s.
							if(ProcessTimeReached(sEntity, accumulatedHitTimePerEntity, minimalTimeForDamage + timePerDamagePoint) && !sEntity.IsInvincible)
							{
								sEntity.TakeDamage();
								accumulatedHitTimePerEntity[sEntity] -= timePerDamagePoint;
							}
						}
						else
						{
							// Projektile abschließen.
							// Um es schwerer zu machen ihn nur zu streifen.
							SProjectile sProjectile = raycastHit2D.transform.GetComponentInParent<SProjectile>();

							// When the hit object has no SEntity, it is taken to be a projectile.
							// If it has no SProjectile either, this throws.
							if(ProcessTimeReached(sProjectile, accumulatedHitTimePerProjectile, timeToDestroyProjectile))
							{
								sProjectile.Implode();
							}
						}
					}
				}
				else
				{
					// Without a hit, the end point lies 100 units out from the muzzle.
					hitPoint = muzzle.position + muzzle.right * 100.0f;
				}

				laserLine.SetPosition(1, (Vector3)hitPoint + lineOffset);

				if(targetLine != null)
				{
					targetLine.SetPosition(1, (Vector3)hitPoint + lineOffset);
				}

				// Wenn die Distanz zwischen dem Particle Target und dem Punkt, bei dem der Laser einschlägt, so groß ist, dass die
				// Particle innerhalb eines Frames nicht schnell genug auf den neuen Laserpunkt kommt...
				if(particleSystemTarget != null && LaserDamaging)
				{
					// When the hit point jumps further than the allowed speed in one frame, the
					// particles restart at the new point instead of being moved there.
					if(Vector2.Distance(hitPoint, particleSystemTarget.transform.position) > maxParticleSystemDistancePerSecond *
							Time.deltaTime)
					{
						UnityHelper.PlayParticleSystem(particleSystemTarget, hitPoint);
					}
					else
					{
						particleSystemTarget.transform.position = hitPoint;

						if(particleSystemTarget.isStopped)
						{
							particleSystemTarget.Play();
						}
					}
				}
			}
		}


		bool ProcessTimeReached<T>(T component, Dictionary<T, float> accumulatedTimePerComponent, float timeNeeded)
		{
			// A zero or negative threshold is always reached, and then no time is stored.
			if(timeNeeded <= 0.0f)
			{
				return true;
			}

			// Adds one frame of time per frame in which this component is hit. The time does not
			// go down while it is not hit.
			float accumulatedTime = gameManager.IngameDeltaTime;

			// Von ganz vorn erstmal Laser abkriegen, um besser zu reagieren zu können. Ganz zum Schluss kann er sofort zerstört werden.
			if(accumulatedTimePerComponent.ContainsKey(component))
			{
				accumulatedTime += accumulatedTimePerComponent[component];
			}

			accumulatedTimePerComponent[component] = accumulatedTime;

			return accumulatedTime >= timeNeeded;
		}
	}
}
