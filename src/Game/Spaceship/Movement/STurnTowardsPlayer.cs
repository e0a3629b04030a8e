/*
 * Turns the object toward the nearest player spaceship at no more than turnSpeed degrees per
 * in-game second. The target is chosen in Awake, where the rotation also snaps straight to it. It
 * is chosen again every refreshInterval, or whenever it is gone, and nothing happens while the
 * game is paused. SEnemyJumper switches this component off during its jumps.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Game.Spaceship.Player;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Movement
{
    public class STurnTowardsPlayer: MonoBehaviourBase
    {
        [SerializeField]
        private float turnSpeed = 360f;

        [SerializeField]
        private float refreshInterval = 1f;

        [SerializeField]
        private float angleOffset;

        private SGameManager gameManager;
        private Transform target;
        private Countdown refreshCountdown; 

        private void Awake()
        {
            gameManager = SGameManager.Instance;
            refreshCountdown = new Countdown(refreshInterval);
            AcquireTarget();
            transform.eulerAngles = new Vector3(0f, 0f, AngleTowardsTarget);
        }

        private void Update()
        {
            if (gameManager.GamePaused) return;
        
            if (refreshCountdown.Update(gameManager.IngameDeltaTime) || target == null)
            {
                AcquireTarget();
                // Reset restarts the countdown after every refresh, including one forced early by
                // a missing target.
                refreshCountdown.Reset();
            }

            if (target == null) return;

            float newAngle = Mathf.MoveTowardsAngle(transform.eulerAngles.z, AngleTowardsTarget,
                    turnSpeed * gameManager.IngameDeltaTime);
            transform.eulerAngles = new Vector3(0f, 0f, newAngle);
        }

        private void AcquireTarget()
        {
            // Find nearest spaceship
            SSpaceship spaceship = gameManager.Spaceships.Nearest(transform.position);
            // If no spaceship is found, the old target is kept, which may be a destroyed one that
            // compares equal to null.
            if (spaceship != null)
            {
                target = spaceship.transform;
            }
        }

        public float AngleTowardsTarget
        {
            get
            {
                if (target != null)
                {
                    Vector3 distance = target.position - transform.position;
                    if (distance.sqrMagnitude > 0f)
                    {
                        // Example: a target straight above gives 90 degrees plus angleOffset; with
                        // no target or a zero distance, the current z angle is returned, so
                        // turning toward it does nothing.
                        return Mathf.Atan2(distance.y, distance.x) * Mathf.Rad2Deg + angleOffset;
                    }
                }
                return transform.eulerAngles.z;
            }
        }
    }
}
