/*
 * Shows, before the game starts, which spaceships a part is touching and whether that link is
 * valid. Trigger enter and exit events keep connectedSpaceships current, counting a spaceship only
 * through its primary representation collider. ConnectedSpaceshipCountUpdated grows a pool of line
 * renderers and colors them. LateUpdate drops destroyed spaceships, places one line from the part
 * to each connected spaceship, and toggles the empty and not-finished visuals.
 */
using Assets.Scripts.HelperBehaviours;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.Player
{
    public class SUnassignedSpaceshipPart: MonoBehaviourBase
    {
        [SerializeField]
        private LineRenderer lineRendererPrototype;
        [SerializeField]
        private GameObject representationEmpty;
        [SerializeField]
        private GameObject representationNotFinished;
        [SerializeField]
        private float lineRendererOffsetZ = 0.1f;
        
        private SConstants constants;
        private SSpaceshipPart spaceshipPart;
        private List<SSpaceship> connectedSpaceships;
        private List<LineRenderer> lineRenderers;
        
        // Properties

        public SSpaceship FirstConnectedSpaceship { get { return connectedSpaceships.FirstOrDefault(); } }
        
        public bool ConnectedToExactlyOneSpaceship { get { return connectedSpaceships.Count == 1; } }

        private void Awake()
        {
            constants = SConstants.Instance;
            spaceshipPart = GetComponentInParent<SSpaceshipPart>();
            connectedSpaceships = new List<SSpaceship>();
            lineRenderers = new List<LineRenderer>();
            
            // The prototype is hidden so it is never drawn itself; clones of it start inactive
            // until ConnectedSpaceshipCountUpdated activates the ones in use.
            lineRendererPrototype.gameObject.SetActive(false);
        }

        private void LateUpdate()
        {
            // Destroyed spaceships compare equal to null and are pruned here, and the line colors
            // and visibility are then refreshed for the new count.
            if (connectedSpaceships.RemoveAll(spaceship => spaceship == null) > 0)
            {
                ConnectedSpaceshipCountUpdated();
            }

            Vector3 zOffset = lineRendererOffsetZ * Vector3.forward;
            for (int i = 0; i < connectedSpaceships.Count; i++)
            {
                SSpaceship spaceship = connectedSpaceships[i];
                // Line i belongs to spaceship i; the pool is never smaller than the list, because
                // every add goes through ConnectedSpaceshipCountUpdated.
                LineRenderer lineRenderer = lineRenderers[i];
                lineRenderer.SetPosition(0, transform.position + zOffset);
                lineRenderer.SetPosition(1, spaceship.transform.position + zOffset);
            }

            representationEmpty.SetActive(spaceshipPart.SpaceshipPartEntity == null);
            representationNotFinished.SetActive(!spaceshipPart.Ready);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            SSpaceship spaceship = other.GetComponentInParent<SSpaceship>();
            if (spaceship != null && other == spaceship.PrimaryRepresentationCollider2D)
            {
                connectedSpaceships.Add(spaceship);
                ConnectedSpaceshipCountUpdated();
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            SSpaceship spaceship = other.GetComponentInParent<SSpaceship>();
            if (spaceship != null && other == spaceship.PrimaryRepresentationCollider2D)
            {
                connectedSpaceships.Remove(spaceship);
                ConnectedSpaceshipCountUpdated();
            }
        }

        private void ConnectedSpaceshipCountUpdated()
        {
            // The pool only grows: after three connections drop to one, three renderers remain and
            // the two extra ones are deactivated.
            while (lineRenderers.Count < connectedSpaceships.Count)
            {
                LineRenderer lineRenderer = InstantiatePrefab<LineRenderer>(lineRendererPrototype);
                lineRenderer.transform.parent = transform;
                
                lineRenderers.Add(lineRenderer);
            }

            // All lines share one color: ColorCorrect for exactly one connection, ColorIncorrect
            // for two or more.
            Color color = ConnectedToExactlyOneSpaceship ? constants.ColorCorrect : constants.ColorIncorrect;
            for (int i = 0; i < lineRenderers.Count; i++)
            {
                LineRenderer lineRenderer = lineRenderers[i];
                lineRenderer.gameObject.SetActive(i < connectedSpaceships.Count);
                lineRenderer.SetColors(color, color);
            }
        }
    }
}
