/*
 * Moves a swarming enemy through three stages run by the StateSwitcher coroutine, while Update
 * only applies the direction the coroutine last set, scaled by speed and in-game delta time. The
 * enemy first flies along its right axis until it is inside the visible rect by its own radius. It
 * then stands still for timeWaiting. Finally it drifts up or down, with the sign chosen once in
 * Awake, blended with forward motion.
 */
using Assets.Scripts.Data;
using Assets.Scripts.General;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Movement
{
    public class SEnemySwarmer : MonoBehaviourBase
    {
        [SerializeField]
        private float speed = 3f;

        [SerializeField]
        private float timeWaiting = 3f;

        [SerializeField]
        private float directPercent = 0.3f;

        [SerializeField]
        private float proximityBorder = 1f;

        private SGameManager gameManager;
        private ScreenManager screenManager;
        private SEnemy enemy;
        private int directionSign;
        private Vector3 direction;

        private void Awake()
        {
            gameManager = SGameManager.Instance;
            screenManager = ScreenManager.Instance;
            enemy = GetComponent<SEnemy>();
            directionSign = UnityHelper.RandomSign;
        }

        private void Start()
        {
            StartCoroutine(StateSwitcher());
        }

        private void Update()
        {
            if (direction.sqrMagnitude > 0f)
            {
                transform.position += direction * speed * gameManager.IngameDeltaTime;
            }
        }

        private System.Collections.IEnumerator StateSwitcher()
        {
            // Move until I'm visible on screen

            while (!screenManager.VisibleIngameRect.Contains(transform.position, enemy.Radius))
            {
                direction = transform.right;
                yield return null;
            }

            direction = Vector3.zero;

            // Wait for a bit of time

            Countdown countdown = new Countdown(timeWaiting);
            while (!countdown.Update(gameManager.IngameDeltaTime))
            {
                yield return null;
            }

            // When the phase leaves Playing, the loop ends without clearing direction, so the
            // enemy keeps moving on its last heading.
            while (gameManager.CurrentPhase == SGameManager.Phase.Playing)
            {
                float borderProximity = Mathf.Clamp01(screenManager.VisibleIngameRect.GetBorderProximity(
                        proximityBorder, transform.position));

                // The forward share grows from directPercent toward 1 as border proximity falls:
                // with directPercent 0.3, proximity 1 gives 0.3 and proximity 0 gives 1. The
                // lerped vector is not normalized, so at 0.3 it is 0.7 up plus 0.3 right, with a
                // length of about 0.76, and the enemy moves more slowly.
                float currentDirectPercent = Mathf.Lerp(directPercent, 1f, 1f - borderProximity);

                direction = Vector3.Lerp(transform.up * directionSign, transform.right, currentDirectPercent);
                yield return null;
            }
        }
        
    }
}
