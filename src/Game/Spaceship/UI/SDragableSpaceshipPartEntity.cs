/*
 * Provides a draggable item for fitting a part onto the spaceship. When a pan starts on an idle
 * item, it spawns a copy of itself and becomes the dragged instance, moving with the gesture.
 * While dragged, trigger contacts collect nearby spaceship parts, and a line is drawn to the
 * nearest one. On release, the nearest part receives the held entity and this object is destroyed;
 * if no part is near, a timeout starts, and the object is destroyed when it runs out unless a new
 * pan begins first.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Game.Spaceship.Player;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using System.Collections.Generic;
using System.Linq;
using TouchScript.Gestures;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.UI
{
    public class SDragableSpaceshipPartEntity : MonoBehaviourBase
    {
        [SerializeField]
        private LineRenderer connectionLine = null;
        [SerializeField]
        private float connectionLineOffsetZ = 0.2f;
        [SerializeField]
        private float touchEndedTimeout = 0.5f;

        /// <summary>
        /// Set by the first pan start; an instance that is already dragged spawns no further
        /// copies.
        /// </summary>
        private bool isDragged;
        private PanGesture panGesture;
        private SEntity entity;
        private List<SSpaceshipPart> allNearSpaceshipParts;
        /// <summary>
        /// A positive TimeLeft on a dragged instance marks a release waiting to expire; Copy zeroes
        /// it when a pan begins again.
        /// </summary>
        private Countdown touchEndedTimeoutCountdown;


        private void Awake()
        {
            panGesture = GetComponent<PanGesture>();
            UnityHelper.StripCloneFromName(gameObject);
            allNearSpaceshipParts = new List<SSpaceshipPart>();
            entity = GetComponentInChildren<SEntity>();
            connectionLine.enabled = false;
            touchEndedTimeoutCountdown = new Countdown(touchEndedTimeout);
        }

        
        /// <summary>
        /// Replaces the entity found in Awake with a disabled child instance of the prefab, which
        /// is what a spaceship part later receives; a null prefab keeps the existing entity.
        /// </summary>
        public void Initialize(SEntity entityPrefab)
        {
            if (entityPrefab == null)
            {
                return;
            }
            entity = InstantiatePrefab<SEntity>(entityPrefab, transform.position, transform.rotation);
            UnityHelper.StripCloneFromName(entity.gameObject);
            entity.enabled = false;
            entity.transform.parent = transform;
        }


        private void OnEnable()
        {
            panGesture.StateChanged += PanGestureStateChanged;
        }

		private void OnDisable()
        {
            panGesture.StateChanged -= PanGestureStateChanged;
        }

        private void LateUpdate()
        {
            if (!isDragged)
            {
                return;
            }
            // While a release timeout runs, the connection line is not updated, and the object is
            // destroyed once the countdown reports expiry.
            if (touchEndedTimeoutCountdown.TimeLeft > 0.0f)
            {
                if (touchEndedTimeoutCountdown.Update())
                {
                    Destroy(gameObject);
                }
                return;
            }
            SSpaceshipPart nearestSpaceshipPart = NearestSpaceshipPart;
            connectionLine.enabled = nearestSpaceshipPart != null;
            if (nearestSpaceshipPart != null)
            {
                // Both ends get the same z offset, so the line sits at a fixed depth relative to
                // the two positions.
                Vector3 zOffset = connectionLineOffsetZ * Vector3.forward;
                connectionLine.SetPosition(0, transform.position + zOffset);
                connectionLine.SetPosition(1, nearestSpaceshipPart.transform.position + zOffset);
            }
        }

        private void PanGestureStateChanged(object sender, GestureStateChangeEventArgs e)
        {
            PanGesture gesture = (PanGesture)sender;
            switch (e.State)
            {
                case Gesture.GestureState.Began:
                    // clone
                    Copy();
                    UpdatePosition(gesture);
                    break;
                case Gesture.GestureState.Changed:
                    UpdatePosition(gesture);
                    break;
                // A cancelled gesture is handled exactly like a release.
                case Gesture.GestureState.Ended:
                case Gesture.GestureState.Cancelled:
                    Ended();
                    break;
            }
        }

        private void Copy()
        {
            // Cancels any pending release timeout, so an item grabbed again before it expires is
            // not destroyed.
            touchEndedTimeoutCountdown.TimeLeft = 0.0f;
            if (isDragged)
            {
                return;
            }
            isDragged = true;
            InstantiatePrefab(this);
        }

        private void UpdatePosition(PanGesture gesture)
        {
            Vector3 gestureDelta = gesture.LocalDeltaPosition;
            // Applies only the gesture's delta for this change, so the item keeps its offset from
            // the finger.
            transform.position += gestureDelta;
        }

        private void Ended()
        {
            SSpaceshipPart nearestSpaceshipPart = NearestSpaceshipPart;
            if (nearestSpaceshipPart != null)
            {
                // Assigns the held entity to the part in range; with no part in range, the item
                // waits out the timeout instead.
                nearestSpaceshipPart.SpaceshipPartEntity = entity;
                // draggable object won't be needed anymore
                Destroy(gameObject);
            }
            else
            {
                touchEndedTimeoutCountdown.Reset();
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            SSpaceshipPart spaceshipPart = other.GetComponentInParent<SSpaceshipPart>();
            if (spaceshipPart != null)
            {
                // A part is added once for each of its colliders that enters, and each exit
                // removes one matching entry.
                allNearSpaceshipParts.Add(spaceshipPart);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            SSpaceshipPart spaceshipPart = other.GetComponentInParent<SSpaceshipPart>();
            if (spaceshipPart != null)
            {
                allNearSpaceshipParts.Remove(spaceshipPart);
            }
        }

        private SSpaceshipPart NearestSpaceshipPart
        {
            get
            {
                // Destroyed parts compare equal to null in Unity and are filtered out first; a
                // null result means no part is in range.
                return allNearSpaceshipParts.Where(spaceshipPart => spaceshipPart != null).Nearest(transform.position);
            }
        }
    }
}
