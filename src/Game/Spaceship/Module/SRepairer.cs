/*
 * Repair module that tracks every GameObject entering its range trigger. On each pulse it heals
 * each distinct SEntity in range, other than its own, whose shield is not full. Every pulse also
 * flashes the range renderer in healingColor, and Update fades it back to the original color over
 * healingColorDisplayTime. The repair sound plays only if something was healed.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Marker;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Module
{

	public class SRepairer : SPulseModuleBase
	{
		[SerializeField]
		private Color healingColor = Color.green;


		[SerializeField]
		private float healingColorDisplayTime = 0.5f;


		[SerializeField]
		private TriggerContainer2D rangeTriggerContainer = null;

		[SerializeField]
		private Renderer distanceRenderer = null;


		private List<GameObject> entityGameObjectsInRange;

		Color normalColor;

		Countdown colorCountdown;


		void Start()
		{
			normalColor = distanceRenderer.material.color;
			colorCountdown = new Countdown(healingColorDisplayTime);
			// Starting at zero keeps Update from fading the color before the first pulse.
			colorCountdown.TimeLeft = 0.0f;
		}


		void OnEnable()
		{
			// The list is rebuilt on enable, so objects tracked before a disable are forgotten.
			entityGameObjectsInRange = new List<GameObject>();
			rangeTriggerContainer.EventTriggerEnter += OnRangeTriggerEnter;
			rangeTriggerContainer.EventTriggerExit += OnRangeTriggerExit;
		}


		void OnDisable()
		{
			rangeTriggerContainer.EventTriggerEnter -= OnRangeTriggerEnter;
			rangeTriggerContainer.EventTriggerExit -= OnRangeTriggerExit;
		}


		protected override void Update()
		{
			base.Update();

			if(colorCountdown.TimeLeft > 0.0f)
			{
				colorCountdown.Update(gameManager.IngameDeltaTime);
				distanceRenderer.material.color = Color.Lerp(healingColor, normalColor, colorCountdown.Percent);
			}
		}


		protected override void Pulse()
		{
			bool repaired = false;

			// Die GameObjects zerstören, die mittlerweile null oder inaktiv geworden sind.
			entityGameObjectsInRange.RemoveAll(gameObject => gameObject == null || !gameObject.activeInHierarchy);

			// SEntities, die Reparaturstrahl abkriegen.
			IEnumerable<SEntity> sEntitiesToRepair = entityGameObjectsInRange.Select(gameObject => gameObject.GetComponentInParent<SEntity>()).Distinct();

			// Distinct gives an entity with several colliders in range only one heal per pulse.
			foreach(SEntity sEntityToRepair in sEntitiesToRepair)
			{
				// The repairer never heals the ship it is mounted on.
				if(sEntityToRepair == entity)
				{
					continue;
				}

				if(!sEntityToRepair.HasMaxShield)
				{
					sEntityToRepair.Heal();
					repaired = true;
				}
			}

			colorCountdown.Reset();
			distanceRenderer.material.color = healingColor;

			if(repaired)
			{
				sfxManager.PlayRepairerRepairs(Faction);
			}
		}


		void OnRangeTriggerEnter(TriggerContainer2D triggerContainer, Collider2D other)
		{
			entityGameObjectsInRange.Add(other.gameObject);
		}


		void OnRangeTriggerExit(TriggerContainer2D triggerContainer, Collider2D other)
		{
			// Remove drops only one matching entry, so an object that entered twice stays listed
			// once.
			entityGameObjectsInRange.Remove(other.gameObject);
		}
	}
}
