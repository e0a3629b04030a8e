/*
 * Spins the object about its z axis at a rate picked once in Awake from the rotationSpeed range,
 * with a random sign when canMirror is set; for example, a pick of 45 becomes 45 or -45 degrees
 * per in-game second.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using System;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Movement
{
    public class SRotateConstantly: MonoBehaviourBase
    {
        [SerializeField]
        private BetweenFloat rotationSpeed;
        [SerializeField]
        private bool canMirror;
        
        private SGameManager gameManager;
        private float chosenRotationSpeed;

        private void Awake()
        {
            gameManager = SGameManager.Instance;
            chosenRotationSpeed = rotationSpeed.Random;
            if (canMirror)
            {
                chosenRotationSpeed *= UnityHelper.RandomSign;
            }
        }

        private void Update()
        {
            transform.Rotate(0f, 0f, chosenRotationSpeed * gameManager.IngameDeltaTime);
        }
    }
}
