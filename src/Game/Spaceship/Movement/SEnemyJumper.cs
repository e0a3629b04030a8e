/*
 * Drives an enemy that flies onto the screen, waits, and then dashes in straight lines across the
 * visible play area. FixedUpdate picks one of three modes in order. After the game ends, the enemy
 * flies forward off screen. Until it first gets inside the visible rect, it flies forward to get
 * there. After that, it alternates between waiting on turnCountdown and jumping. The Jumping
 * property links the modes: while waiting, STurnTowardsPlayer is enabled so the ship aims, and
 * while jumping it is disabled so the heading stays fixed.
 */
using Assets.Scripts.Data;
using Assets.Scripts.General;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using System;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Movement
{
    public class SEnemyJumper : MonoBehaviourBase
    {
        [SerializeField]
        private float speed = 10f;

        [SerializeField]
        private BetweenFloat initialTurnTime = new BetweenFloat();

        [SerializeField]
        private float turnTime = 3f;

        [SerializeField]
        private float startBorderWidth = 0.5f;

        [SerializeField]
        private float stoppingBorderWidth = 3f;

        [SerializeField]
        private float stopWhenBorderDistanceSmallerThan = 0.1f;

        [SerializeField]
        private bool flyThrough = true;

        [SerializeField]
        private EaseType towardsBorderEase;

        private SGameManager gameManager;
        private ScreenManager screenManager;
        private STurnTowardsPlayer turnTowardsPlayer;
        private SEntity entity;
        private bool _jumping;
        private bool assumedInitialPosition;
        private int directionSign;
        private Countdown turnCountdown;

        private void Awake()
        {
            gameManager = SGameManager.Instance;
            screenManager = ScreenManager.Instance;
            turnTowardsPlayer = GetComponent<STurnTowardsPlayer>();
            // The first wait is turnTime plus a value drawn from initialTurnTime; later waits
            // restart at plain turnTime when a jump ends.
            turnCountdown = new Countdown(turnTime + initialTurnTime.Random);
            entity = GetComponent<SEntity>();
            entity.EventDamageTaken += OnDamageTaken;
            directionSign = 1;
        }

        private void OnDestroy()
        {
            entity.EventDamageTaken -= OnDamageTaken;
        }

        private void FixedUpdate()
        {
            // If game has ended, just fly out of screen
            if (gameManager.CurrentPhase == SGameManager.Phase.Ended)
            {
                transform.position += transform.right * speed * gameManager.IngameDeltaTime;
                return;
            }

            if (!assumedInitialPosition)
            {
                transform.position += transform.right * speed * gameManager.IngameDeltaTime;
                // Entry ends once the position is inside the visible rect with a startBorderWidth
                // margin; until then the countdown does not run.
                if (screenManager.VisibleIngameRect.Contains(transform.position, startBorderWidth))
                {
                    assumedInitialPosition = true;
                }
                return;
            }

            if (Jumping)
            {
                Vector3 direction = transform.right * directionSign;
                // Proximity is clamped to 0..1 and measured toward the border ahead in the jump
                // direction; below 1 the speed is scaled by the eased factor, so the ship slows as
                // it nears that border.
                float borderProximity = Mathf.Clamp01(screenManager.VisibleIngameRect.GetBorderProximity(
                    stoppingBorderWidth, transform.position, direction));
                float fac = speed;
                if (borderProximity < 1f)
                {
                    fac *= Ease.ChangeFloat(towardsBorderEase, borderProximity, 0f, 1f, 1f);
                }

                transform.position += direction * fac * gameManager.IngameDeltaTime;
                // The jump ends when proximity falls under stopWhenBorderDistanceSmallerThan (for
                // example 0.05 against the default 0.1) or when the step left the rect; the
                // position is then clamped back inside, so the next wait starts on screen.
                if (borderProximity < stopWhenBorderDistanceSmallerThan
                    || !screenManager.VisibleIngameRect.Contains(transform.position))
                {
                    transform.position = screenManager.VisibleIngameRect.Clamp3(transform.position, 0f);
                    Jumping = false;
                }
            }
            else
            {
                if (turnCountdown.Update(gameManager.IngameDeltaTime))
                {
                    // Each new jump starts forward again, undoing any reversal that damage caused
                    // in the previous jump.
                    directionSign = 1;
                    Jumping = true;
                }
            }
        }

        private void OnDamageTaken(SEntity sEntity)
        {
            // With flyThrough off, a hit sends the rest of the current jump backwards along the
            // ship's right axis.
            if (!flyThrough)
            {
                directionSign = -1;
            }
        }

        private bool Jumping
        {
            get { return _jumping; }
            set
            {
                // Repeated assignments are ignored, so the countdown is reset only on a real
                // change from jumping to waiting.
                if (_jumping == value)
                {
                    return;
                }

                _jumping = value;
                turnTowardsPlayer.enabled = !_jumping;
                if (!_jumping)
                {
                    turnCountdown.Reset(turnTime);
                }
            }
        }
    }
}
