/*
 * Represents a player spaceship and the parts attached to it. Parts register and unregister
 * themselves through AddPart and RemovePart. When the ship's child entity is destroyed, each
 * registered part's entity is destroyed too, the game manager is told, and the ship's GameObject
 * and marker are removed. FinalizePreparation makes the marker persistent at the end of setup.
 */
using Assets.Scripts.Game.Spaceship.Movement;
using Assets.Scripts.Helper;
using Assets.Scripts.Input;
using Assets.Scripts.HelperBehaviours;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Player
{
    public class SSpaceship: MonoBehaviourBase
    {
        private SGameManager gameManager;
        private MarkerObject markerObject;
        private SEntity entity;
        private List<SSpaceshipPart> parts;
        
        // Properties

        public IEnumerable<SSpaceshipPart> Parts { get { return parts; } }

        public int PartCount { get { return parts.Count; } }

        public bool PreparationsComplete { get; private set; }

        private void Awake()
        {
            gameManager = SGameManager.Instance;
            markerObject = GetComponent<MarkerObject>();
            entity = GetComponentInChildren<SEntity>();
            parts = new List<SSpaceshipPart>();
        }

        private void OnEnable()
        {
            entity.EventDestroyed += OnEntityDestroyed;
        }

        private void OnDisable()
        {
            // The child entity may already be destroyed when this runs, so the unsubscribe is
            // guarded.
            if (entity != null)
            {
                entity.EventDestroyed -= OnEntityDestroyed;
            }
        }

        private void OnEntityDestroyed(SEntity entity)
        {
            foreach (SSpaceshipPart part in parts)
            {
                part.SpaceshipPartEntity.DestroyEntity();
            }
            gameManager.SpaceshipDestroyed(this);
            // Unity defers Destroy to the end of the frame, so the marker object is still usable
            // on the next line.
            Destroy(gameObject);

            markerObject.RemoveAndBlockMarkerId();
        }

        public void FinalizePreparation()
        {
            markerObject.Persistent = true;
            PreparationsComplete = true;
        }

        public void AddPart(SSpaceshipPart part)
        {
            parts.Add(part);
        }

        public void RemovePart(SSpaceshipPart part)
        {
            parts.Remove(part);
        }

        public Collider2D PrimaryRepresentationCollider2D { get { return entity.RepresentationCollider2D; } }
    }
}
