/*
 * Gives a ship or ship part a layered shield and handles its damage, healing and destruction.
 * Start builds one hidden, enlarged copy of the representation per shield point. Each LateUpdate
 * eases a displayed value toward the real shield count, fades layers to match, then runs the
 * post-hit invincibility timer that flickers every renderer. TakeDamage and Heal change the shield
 * only through the CurrentShieldPower setter, which raises EventDamageTaken and calls
 * DestroyEntity once the value drops below zero.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship
{
	public class SEntity : MonoBehaviourBase
	{
		// Inspector fields:

		[SerializeField] private Transform representation;
		[SerializeField] private Transform shieldPrefab;
		[SerializeField] private Transform shieldPosition;
		[SerializeField] private Vector2 shieldSize = Vector2.one;
		/// <summary>
		/// Sets both the number of shield layers and the number of points; the entity dies only
		/// below zero, so with 3 it survives three hits and is destroyed by the fourth (3, 2, 1, 0,
		/// then -1).
		/// </summary>
		[SerializeField] private int maxShield = 3;
		[SerializeField] private SEntityFaction faction;
		[SerializeField] private ParticleSystem particleSystemExplosionPrefab;
		[SerializeField] private int sfxSizeIndex;

		// Fields independent of setup:

		private List<Transform> shieldRepresentations;
		private SGameManager gameManager;
		private SSfxManager sfxManager;
		private SConstants constants;
		/// <summary>
		/// Starts at 0, so after Start the layers fade in from nothing up to maxShield.
		/// </summary>
		private float displayedShieldPower;
		private int currentShieldPower;
		/// <summary>
		/// Both stay null when the faction's invincibility time is 0 or less; IsInvincible and
		/// TakeDamage check for that.
		/// </summary>
		private Countdown invincibilityCountdown;
		private Countdown invincibilityFlickeringCountdown;
		private bool _renderVisibility;
		private Renderer[] renderers;

		// Properties:

		public bool Alive { get; private set; }

		public event Action<SEntity> EventDamageTaken;
		public event Action<SEntity> EventDestroyed;

		public Transform Representation
		{
			get { return representation; }
		}

		public Collider2D RepresentationCollider2D
		{
			get { return representation.collider2D; }
		}

		public SEntityFaction Faction
		{
			get { return faction; }
		}

		#region Setup

		private void Awake()
		{
			gameManager = SGameManager.Instance;
			sfxManager = SSfxManager.Instance;
			constants = SConstants.Instance;
			_renderVisibility = true;
		}

		private void Start()
		{
			float invincibilityAfterHit = faction == SEntityFaction.Player ? constants.PlayerInvincibilityAfterHit : constants.EnemyInvincibilityAfterHit;
			if (invincibilityAfterHit > 0)
			{
				invincibilityCountdown = new Countdown(invincibilityAfterHit);
				invincibilityFlickeringCountdown = new Countdown(constants.InvincibilityFlickeringFrequency);
				invincibilityCountdown.TimeLeft = 0; // hack to make IsInvincible initially false
			}

			// Alive must be set before the shield because the CurrentShieldPower setter ignores
			// writes while Alive is false; going from 0 to maxShield is a gain, so no damage event
			// fires.
			Alive = true;
			CurrentShieldPower = maxShield;

			float extraScalePerRepresentation = constants.RepresentationShieldExtraScale;

			shieldRepresentations = new List<Transform>();
			for (int i = 0; i < maxShield; i++)
			{
				// Each further layer sits one more step along the forward axis and is scaled one
				// more step larger in x and y than the base representation.
				Transform representation = InstantiatePrefab(this.representation, transform.position + Vector3.forward * constants.RepresentationShieldExtraY * (i + 1), transform.rotation);
				representation.transform.parent = transform;
				representation.localScale = this.representation.localScale + new Vector3(extraScalePerRepresentation * (i + 1), extraScalePerRepresentation * (i + 1), 0);

				// Spreads layers over the gradient from 0 to 1; with maxShield 3 the layers sample
				// 0, 0.5 and 1; a single layer samples 0.
				float gradient = Mathf.InverseLerp(0, maxShield - 1, i);
				Color color = constants.RepresentationShieldColorGradient.Evaluate(gradient);

				foreach (var rend in representation.GetComponentsInChildren<Renderer>())
				{
					rend.material.color = color.ChangeAlpha(0);
				}

				shieldRepresentations.Add(representation);

				representation.gameObject.SetActive(false);
			}

			// Gathered after the layers are parented and including inactive objects, so flickering
			// also toggles the shield layers.
			renderers = GetComponentsInChildren<Renderer>(true);
		}

		#endregion

		private void LateUpdate()
		{
			UpdateDisplayedShieldPower();
			UpdateInvincibility();
		}

		private void UpdateDisplayedShieldPower()
		{
			if (displayedShieldPower == CurrentShieldPower)
			{
				return;
			}

			// The step is delta time divided by RepresentationShieldAppearTime, so one whole layer
			// fades in or out over that many in-game seconds.
			displayedShieldPower = Mathf.MoveTowards(displayedShieldPower, CurrentShieldPower, gameManager.IngameDeltaTime / constants.RepresentationShieldAppearTime);

			int startingDisplayShieldsCount = Mathf.CeilToInt(displayedShieldPower);
			// For a displayed value of 2.3 the ceiling is 3 and the fraction is 1 - (3 - 2.3) =
			// 0.3. Layers 0 and 1 show at full alpha, layer 2 at 0.3, and the rest are
			// deactivated.
			float partialVisibilityFactorOfLast = 1 - (startingDisplayShieldsCount - displayedShieldPower);

			for (int i = 0; i < shieldRepresentations.Count; i++)
			{
				Transform representation = shieldRepresentations[i];
				bool isActive = i < startingDisplayShieldsCount;
				representation.gameObject.SetActive(isActive);
				if (!isActive)
				{
					continue;
				}

				float alpha = i < startingDisplayShieldsCount - 1 ? 1 : partialVisibilityFactorOfLast;
				float rendererAlpha = alpha * constants.RepresentationShieldAlpha;
				foreach (var rend in representation.GetComponentsInChildren<Renderer>())
				{
					rend.material.color = rend.material.color.ChangeAlpha(rendererAlpha);
				}
			}
		}

		private void UpdateInvincibility()
		{
			if (!IsInvincible)
			{
				return;
			}

			// When the main countdown's Update returns true, visibility is forced back on so the
			// entity is never left hidden. Otherwise each true from the flicker countdown toggles
			// visibility.
			if (invincibilityCountdown.Update(gameManager.IngameDeltaTime))
			{
				RenderVisibility = true;
			}
			else if (invincibilityFlickeringCountdown.Update(gameManager.IngameDeltaTime))
			{
				RenderVisibility = !RenderVisibility;
			}
		}

		public int CurrentShieldPower
		{
			get { return currentShieldPower; }
			private set
			{
				// After destruction, shield writes are dropped, so no further damage events or
				// repeated destruction happen.
				if (!Alive)
				{
					return;
				}

				if (currentShieldPower == value)
				{
					return;
				}

				int powerChange = value - currentShieldPower;
				currentShieldPower = value;

				if (powerChange < 0)
				{
					if (EventDamageTaken != null)
					{
						EventDamageTaken(this);
					}
				}

				if (currentShieldPower < 0)
				{
					DestroyEntity();
				}
			}
		}

		public void TakeDamage()
		{
			if (IsInvincible)
			{
				return;
			}

			CurrentShieldPower--;

			// A killing hit returns here, skipping the hit sound and invincibility; DestroyEntity
			// plays the destruction sound instead.
			if (!Alive)
			{
				return;
			}

			sfxManager.PlayEntityHit(Faction, sfxSizeIndex);

			if (invincibilityCountdown != null)
			{
				invincibilityCountdown.Reset();
				invincibilityFlickeringCountdown.Reset();
				// Restarting both countdowns gives every accepted hit a full window, and the
				// flicker starts from hidden.
				RenderVisibility = false;
			}
		}

		public void Heal()
		{
			if (HasMaxShield)
			{
				return;
			}

			CurrentShieldPower++;
		}

		public bool HasMaxShield
		{
			get { return CurrentShieldPower == maxShield; }
		}

		public void DestroyEntity()
		{
			if (!Alive)
			{
				return;
			}

			// Cleared first so that re-entrant calls, including the one from the child loop below,
			// return at once.
			Alive = false;

			if (EventDestroyed != null)
			{
				EventDestroyed(this);
			}

			// Spawn particle system:
			Helper.UnityHelper.SpawnParticleSystem(particleSystemExplosionPrefab, transform.position);

			// Unity defers Destroy to the end of the frame, so the search below still finds the
			// children. It also returns this component, which exits early because Alive is already
			// false.
			Destroy(gameObject);

			foreach (var child in GetComponentsInChildren<SEntity>())
			{
				child.DestroyEntity();
			}

			sfxManager.PlayEntityDestroyed(Faction, sfxSizeIndex);
		}

		private bool RenderVisibility
		{
			get { return _renderVisibility; }
			set
			{
				if (_renderVisibility == value)
				{
					return;
				}

				_renderVisibility = value;

				foreach (var r in renderers)
				{
					// Renderers whose objects were destroyed since Start compare equal to null in
					// Unity and are skipped.
					if (r == null)
					{
						continue;
					}

					r.enabled = _renderVisibility;
				}
			}
		}

		public bool IsInvincible
		{
			get { return invincibilityCountdown != null && invincibilityCountdown.TimeLeft > 0; }
		}

		/// <summary>
		/// Runs every physics step while triggers overlap, so both sides lose a point per step
		/// unless invincible. GetComponentInParent lets a child collider count for its owning
		/// entity.
		/// </summary>
		private void OnTriggerStay2D(Collider2D other)
		{
			var entity = other.GetComponentInParent<SEntity>();
			if (entity != null && Faction != entity.Faction)
			{
				entity.TakeDamage();
				TakeDamage();
			}
		}
	}
}
