/*
 * Binds a marker-tracked part to a spaceship and to the entity placed on it. Before the game
 * starts, a child SUnassignedSpaceshipPart reports which spaceships overlap the part; Ready is
 * true when exactly one does and an entity is set. FinalizePreparation then attaches the part to
 * that spaceship, removes the helper, and listens for the entity's destruction, which destroys the
 * part and blocks its marker. The Spaceship setter keeps the spaceship's part list in step with
 * this part.
 */
using Assets.Scripts.Game.Spaceship.Movement;
using Assets.Scripts.Helper;
using Assets.Scripts.Input;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Player
{
    public class SSpaceshipPart: MonoBehaviourBase
    {
        private SUnassignedSpaceshipPart unassignedSpaceshipPart;
        private SEntity _spaceshipPartEntity;
        private SSpaceship _spaceship;
        private SGameSettings gameSettings;
        
        // Properties

        public MarkerObject MarkerObject { get; private set; }

        private void Awake()
        {
            gameSettings = SGameSettings.Instance;
            MarkerObject = GetComponent<MarkerObject>();
            unassignedSpaceshipPart = GetComponentInChildren<SUnassignedSpaceshipPart>();
        }

        private void OnDestroy()
        {
            // Clearing the spaceship here takes the part out of its spaceship's list when the part
            // is destroyed.
            Spaceship = null;
        }

        private void OnEntityDestroyed(SEntity entity)
        {
            Destroy(gameObject);

            SpaceshipPartEntity.EventDestroyed -= OnEntityDestroyed;

            MarkerObject.RemoveAndBlockMarkerId();
        }

        public void FinalizePreparation()
        {
            Spaceship = unassignedSpaceshipPart.FirstConnectedSpaceship;
            MarkerObject.Persistent = true;
            // The connection helper is only needed before the game starts; Ready must not be read
            // after this, so the helper is switched off before its LateUpdate this frame.
            unassignedSpaceshipPart.enabled = false;
            Destroy(unassignedSpaceshipPart.gameObject);
            unassignedSpaceshipPart = null;

            // The entity must be set before this call, because subscribing dereferences it.
            SpaceshipPartEntity.EventDestroyed += OnEntityDestroyed;
        }

        public SEntity SpaceshipPartEntity
        {
            get { return _spaceshipPartEntity; }
            set
            {
                if (_spaceshipPartEntity == value)
                {
                    return;
                }

                // Replacing the entity destroys the old entity's GameObject, and the new choice,
                // or null, is saved under the marker's current id.
                if (_spaceshipPartEntity != null)
                {
                    Destroy(_spaceshipPartEntity.gameObject);
                }
                _spaceshipPartEntity = value;
                gameSettings.SaveSpaceshipPartEntityName(MarkerObject.CurrentMarkerId, _spaceshipPartEntity);

                if (_spaceshipPartEntity != null)
                {
                    // The entity is parented under the part with zeroed local position and
                    // rotation, so it follows the part exactly.
                    _spaceshipPartEntity.transform.parent = transform;
                    _spaceshipPartEntity.transform.localPosition = Vector3.zero;
                    _spaceshipPartEntity.transform.localRotation = Quaternion.identity;
                    _spaceshipPartEntity.enabled = true;
                }
            }
        }

        public SSpaceship Spaceship
        {
            get { return _spaceship; }
            private set
            {
                if (_spaceship == value)
                {
                    return;
                }

                // Moving between spaceships unregisters from the old one before registering with
                // the new one, so a part is never listed by two ships.
                if (_spaceship != null)
                {
                    _spaceship.RemovePart(this);
                }
                _spaceship = value;
                if (_spaceship != null)
                {
                    _spaceship.AddPart(this);
                }
            }
        }

        public bool Ready
        {
            get { return unassignedSpaceshipPart.ConnectedToExactlyOneSpaceship && SpaceshipPartEntity != null; }
        }
    }
}
