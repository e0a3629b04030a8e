/*
 * Gives an enemy a radius and a score value: when its entity is destroyed while this component is
 * enabled, score is added to the game manager's total. SEnemySwarmer uses Radius as its on-screen
 * margin.
 */
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship
{
    public class SEnemy: MonoBehaviourBase
    {
        [SerializeField]
        private float radius;
        [SerializeField]
        private int score;

        private SEntity entity;
        
        public float Radius { get { return radius; } }

        private void Awake()
        {
            entity = GetComponent<SEntity>();
        }

        private void OnEnable()
        {
            entity.EventDestroyed += OnEntityDestroyed;
        }

        private void OnDisable()
        {
            entity.EventDestroyed -= OnEntityDestroyed;
        }

        private void OnEntityDestroyed(SEntity sEntity)
        {
            SGameManager.Instance.Score += score;
        }
    }
}
