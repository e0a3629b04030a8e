/*
 * Draws aim lines for a token's ranged attack and finds the enemy it would hit. Outside the
 * Preparation phase, LateUpdate picks the nearest token, preferring tokens on the enemy side by
 * height. It turns a shown angle toward that token at a speed that grows with the gap and draws
 * the short lines and the optional long line along that angle. The exact direction is stored in
 * targetDirection, which GetTargetEnemyToken raycasts along. ShownAttackTarget, set from outside,
 * adds a lock-on line. ShowAttackAnimation tweens a projectile to the target.
 */
using System;
using UnityEngine;
using System.Linq;
using Assets.Scripts.Game.Duel.Player.PlayAction;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Helper;
using DG.Tweening;

namespace Assets.Scripts.Game.Duel.Player
{
    public partial class DTokenRangedAttackControl : MonoBehaviourBase
    {
        [SerializeField]
        private LineRenderer[] targetLines;
        [SerializeField]
        private LineRenderer targetLine2;
        [SerializeField]
        private LineRenderer attackTargetLine;
        [SerializeField]
        private Transform attackAnimationObject;

        /// <summary>
        /// Applied in Start to the token colour, for the short lines and the long line
        /// respectively.
        /// </summary>
        [SerializeField]
        private float targetLineAlpha = 1;
        [SerializeField]
        private float targetLine2Alpha = 0.2f;

        [SerializeField]
        private float targetLineLength = 1;
        [SerializeField]
        private float targetLineTurnSpeedDeltaMultiplier = 1;
        [SerializeField]
        private float targetLineTurnSpeedBase = 45;
        /// <summary>
        /// Tokens whose height differs by less than this are left out of the preferred set, which
        /// excludes the token itself.
        /// </summary>
        [SerializeField]
        private float targetLineDeadzoneY = 0.1f;
        [SerializeField]
        private float targetLineOffsetZ = 1;
        [SerializeField]
        private float targetLine2OffsetZ = 1.1f;
        [SerializeField]
        private float attackTargetLineOffsetZ = -1.5f;

        [SerializeField]
        private float attackAnimationTime = 1;
        [SerializeField]
        private Ease attackAnimationEase = Ease.InCubic;
        [SerializeField]
        private float attackAnimationOffset = 1;

        private DGameManager gameManager;
        private DPlayerToken playerToken;

        /// <summary>
        /// A zero vector means no token was found. It makes the next found target snap the shown
        /// angle, and it makes GetTargetEnemyToken return null.
        /// </summary>
        private Vector2 targetDirection;
        /// <summary>
        /// The drawn angle in degrees, which lags behind targetDirection while turning.
        /// </summary>
        private float shownTargetDirectionAngle;

        public DPlayerToken ShownAttackTarget { get; set; }

        private void Awake()
        {
            gameManager = DGameManager.Instance;
            playerToken = GetComponent<DPlayerToken>();

            foreach (LineRenderer targetLine in targetLines)
            {
                targetLine.gameObject.SetActive(false);
            }
            if (targetLine2 != null)
            {
                targetLine2.gameObject.SetActive(false);
            }
            attackAnimationObject.gameObject.SetActive(false);
            attackTargetLine.enabled = false;
        }

        public void Start()
        {
            Color color = playerToken.TokenColor;

            var targetColor = color.ChangeAlpha(targetLineAlpha);
            foreach (LineRenderer targetLine in targetLines)
            {
                targetLine.SetColors(targetColor, targetColor);
            }

            targetColor = color.ChangeAlpha(targetLine2Alpha);
            if (targetLine2 != null)
            {
                targetLine2.SetColors(targetColor, targetColor);
            }
        }

        private void LateUpdate()
        {
            if (gameManager.CurrentPhase == DGameManager.Phase.Preparation)
            {
                return;
            }

            // Render range attack target lines.
            var enemyToken = GetNearestTokenPreferableInEnemyDirection();
            if (enemyToken == null)
            {
                foreach (var targetLine in targetLines)
                {
                    targetLine.gameObject.SetActive(false);
                }
                if (targetLine2 != null)
                {
                    targetLine2.gameObject.SetActive(false);
                }
                targetDirection.Set(0, 0);
            }
            else
            {
                // A zero previous direction means no earlier target, so the angle is snapped
                // rather than turned.
                bool shownTargetDirectionAngleInitialized = targetDirection.sqrMagnitude == 0;

                targetDirection = (enemyToken.transform.position - transform.position).normalized;

                if (shownTargetDirectionAngleInitialized)
                {
                    shownTargetDirectionAngle = targetDirection.GetAngleDeg();
                }
                else
                {
                    // Example: a 90 degree gap with multiplier 1 and base 45 turns at 135 degrees
                    // per second, about 2.25 degrees per frame at 60 fps. MoveTowardsAngle does
                    // not overshoot.
                    float angleDelta = Mathf.Abs(Mathf.DeltaAngle(shownTargetDirectionAngle, targetDirection.GetAngleDeg()));
                    float turnSpeed = angleDelta * targetLineTurnSpeedDeltaMultiplier + targetLineTurnSpeedBase;
                    shownTargetDirectionAngle = Mathf.MoveTowardsAngle(shownTargetDirectionAngle, targetDirection.GetAngleDeg(), turnSpeed * Time.deltaTime);
                }

                // The lines follow the shown angle, not the exact direction.
                float angleRad = shownTargetDirectionAngle * Mathf.Deg2Rad;
                var targetDirectionForward = new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad));

                var offsetZ = targetLineOffsetZ * Vector3.forward;
                foreach (var targetLine in targetLines)
                {
                    targetLine.gameObject.SetActive(true);
                    targetLine.SetPosition(0, transform.position + offsetZ);
                    targetLine.SetPosition(1, transform.position + (Vector3)(targetDirectionForward * targetLineLength) + offsetZ);
                }

                if (targetLine2 != null)
                {
                    offsetZ = targetLine2OffsetZ * Vector3.forward;
                    targetLine2.gameObject.SetActive(true);
                    targetLine2.SetPosition(0, transform.position + offsetZ);
                    // The long line is a fixed 100 units in length.
                    targetLine2.SetPosition(1, transform.position + (Vector3)(targetDirectionForward * 100) + offsetZ);
                }
            }

            // "Lock in" for attack option.
            attackTargetLine.enabled = ShownAttackTarget != null;
            // The lock-on line runs from the token to ShownAttackTarget and is drawn whenever that
            // target is set.
            if (attackTargetLine.enabled)
            {
                var offsetZ = attackTargetLineOffsetZ * Vector3.forward;
                attackTargetLine.SetPosition(0, transform.position + offsetZ);
                attackTargetLine.SetPosition(1, ShownAttackTarget.transform.position + offsetZ);
            }
        }

        private DPlayerToken GetNearestTokenPreferableInEnemyDirection()
        {
            // Preferred tokens lie on the side given by Player.SideSign, judged by the sign of own
            // y minus their y, and beyond the deadzone. If none qualify, the nearest token other
            // than this one is used, own side included.
            var resultPreferred = gameManager.Tokens
                .Where(token => Mathf.Sign((transform.position.y - token.transform.position.y)) == playerToken.Player.SideSign && Mathf.Abs(transform.position.y - token.transform.position.y) >= targetLineDeadzoneY)
                .Nearest(transform.position);
            if (resultPreferred != null)
            {
                return resultPreferred;
            }
            else
            {
                return gameManager.Tokens
                    .Where(token => token != playerToken)
                    .Nearest(transform.position);
            }
        }

        public DPlayerToken GetTargetEnemyToken()
        {
            // Returns null when there is no aim direction.
            if (targetDirection.sqrMagnitude == 0)
            {
                return null;
            }

            // Casts from the token's centre along the exact direction with no distance limit. Hits
            // are sorted by the distance of each hit's transform from this token, nearest first.
            // The first token of another player is returned, so own tokens, including this one,
            // are skipped.
            var hits = Physics2D.RaycastAll(transform.position, targetDirection);

            Array.Sort(hits, (a, b) => Vector2.Distance(a.transform.position, transform.position).CompareTo(Vector2.Distance(b.transform.position, transform.position)));

            foreach (var hit in hits)
            {
                var otherToken = hit.collider.GetComponent<DPlayerToken>();
                if (otherToken != null)
                {
                    if (otherToken.Player != playerToken.Player)
                    {
                        return otherToken;
                    }
                }
            }

            return null;
        }

        public void ShowAttackAnimation(DPlayerToken target, Action attackAnimationDoneCallback)
        {
            // Follows the same path as the melee animation: it starts one offset from the attacker
            // and ends one offset short of the target, turned 90 degrees from the direction angle.
            var direction = (Vector2)(target.transform.position - transform.position).normalized;

            attackAnimationObject.gameObject.SetActive(true);
            attackAnimationObject.transform.position = transform.position + (Vector3)(direction * attackAnimationOffset);
            attackAnimationObject.transform.eulerAngles = new Vector3(0, 0, direction.GetAngleDeg() - 90);
            attackAnimationObject.DOMove(target.transform.position - (Vector3)(direction * attackAnimationOffset), attackAnimationTime)
                .SetEase(attackAnimationEase)
                .OnComplete(() =>
                {
                    // Hidden once the tween completes, before the optional callback runs.
                    attackAnimationObject.gameObject.SetActive(false);
                    if (attackAnimationDoneCallback != null)
                    {
                        attackAnimationDoneCallback();
                    }
                })
                .Play();
        }
    }
}
