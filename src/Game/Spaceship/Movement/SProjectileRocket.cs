/*
 * Steers a homing rocket toward the nearest entity inside a range trigger. The trigger container's
 * enter and exit events keep entitiesInRange current. Each FixedUpdate drops destroyed entries,
 * picks the nearest one, turns toward it by at most turnSpeed times the in-game delta, and then
 * moves forward along the right axis whether or not there is a target.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Movement
{
    public class SProjectileRocket: MonoBehaviourBase
    {
        [SerializeField]
        private TriggerContainer2D rangeTriggerContainer;
        [SerializeField]
        private float speed;
        [SerializeField]
        private float turnSpeed;
        [SerializeField]
        private bool keepTarget;

        private SGameManager gameManager;
        private List<SEntity> entitiesInRange;
        private SEntity currentTarget;

        private void Awake()
        {
            gameManager = SGameManager.Instance;
        }

        private void OnEnable()
        {
            // A fresh list on each enable means entities seen before a disable are forgotten.
            entitiesInRange = new List<SEntity>();
            rangeTriggerContainer.EventTriggerEnter += OnRangeTriggerEnter;
            rangeTriggerContainer.EventTriggerExit += OnRangeTriggerExit;
        }
        
        private void OnDisable()
        {
            rangeTriggerContainer.EventTriggerEnter -= OnRangeTriggerEnter;
            rangeTriggerContainer.EventTriggerExit -= OnRangeTriggerExit;
        }

        private void FixedUpdate()
        {
            entitiesInRange.RemoveAll(entity => entity == null);
            SEntity closestEntity = entitiesInRange.Nearest(transform.position);

            // With keepTarget set, an empty range leaves the previous target in place; otherwise
            // the target is cleared and the rocket flies straight.
            if (closestEntity != null || !keepTarget)
            {
                currentTarget = closestEntity;
            }

            // A kept target that has since been destroyed compares equal to null here, so the
            // rocket stops turning and just flies forward.
            if (currentTarget != null)
            {
                Vector2 direction = currentTarget.transform.position - transform.position;
                transform.rotation = Quaternion.Euler(0f, 0f, Mathf.MoveTowardsAngle(
                        transform.eulerAngles.z, direction.GetAngleDeg(),
                        turnSpeed * gameManager.IngameDeltaTime));
            }

            transform.position += transform.right * speed * gameManager.IngameDeltaTime;
        }

        private void OnRangeTriggerEnter(TriggerContainer2D triggerContainer, Collider2D other)
        {
            // A collider with no SEntity parent adds null, which the next FixedUpdate purge
            // removes; each exit removes one matching occurrence.
            entitiesInRange.Add(other.GetComponentInParent<SEntity>());
        }

        private void OnRangeTriggerExit(TriggerContainer2D triggerContainer, Collider2D other)
        {
            entitiesInRange.Remove(other.GetComponentInParent<SEntity>());
        }
    }
}
