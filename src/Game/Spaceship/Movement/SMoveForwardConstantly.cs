/*
 * Moves the object along its right axis at a fixed speed every frame, scaled by the game manager's
 * in-game delta time.
 */
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Movement
{
    public class SMoveForwardConstantly : MonoBehaviourBase
    {
        [SerializeField]
        private float speed = 3f;
        
        private SGameManager gameManager;

        private void Awake()
        {
            gameManager = SGameManager.Instance;
        }

        private void Update()
        {
            transform.position += transform.right * speed * gameManager.IngameDeltaTime;
        }
    }
}
