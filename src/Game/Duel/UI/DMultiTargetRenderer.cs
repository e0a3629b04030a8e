/*
 * Draws a line from this object to each target of type T. When ShowButtons is set, it also places
 * a button partway along each line, and pressing a button raises EventTargetChosen with that
 * line's target. Callers add entries to Targets, and each LateUpdate drops targets that no longer
 * exist, clones the hidden prototypes until there is one line and button per target, and then
 * repositions them. After Refresh, line and button i belong to Targets[i], and surplus ones are
 * hidden rather than destroyed.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Game.Duel.Other;
using Assets.Scripts.Gui;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.UI
{
    public class DMultiTargetRenderer<T> : MonoBehaviourBase where T : DTarget
    {
        [SerializeField]
        private LineRenderer linePrototype;
        [SerializeField]
        private float lineOffsetZ;
        [SerializeField]
        private float buttonDistanceFromStart = 1f;
        [SerializeField]
        private TimedTouchButton buttonPrototype;
        [SerializeField]
        private float buttonOffsetZ;

        private List<LineRenderer> lineRenderers;
        private List<TimedTouchButton> buttons;

        public event Action<T> EventTargetChosen;

        public List<T> Targets { get; private set; }

        public bool ShowButtons { get; set; }

        private void Awake()
        {
            linePrototype.enabled = false;
            buttonPrototype.gameObject.SetActive(false);
            Targets = new List<T>();
            lineRenderers = new List<LineRenderer>();
            buttons = new List<TimedTouchButton>();
        }

        private void LateUpdate()
        {
            Refresh();
        }

        public void Refresh()
        {
            // Remove non existing targets
            Targets.RemoveAll(target => !target.Exists);

            // Create new renderers and buttons if required
            while (lineRenderers.Count < Targets.Count)
            {
                // Clones keep the prototype's parent, position and rotation. The pool only grows,
                // and each new button is wired to the handler once.
                var lineRenderer = InstantiatePrefab(linePrototype, linePrototype.transform.position,
                    linePrototype.transform.rotation);
                lineRenderer.transform.parent = linePrototype.transform.parent;
                lineRenderers.Add(lineRenderer);

                var button = InstantiatePrefab(buttonPrototype);
                button.transform.parent = buttonPrototype.transform.parent;
                buttons.Add(button);
                button.EventExecute += ButtonOnEventExecute;
            }

            // Update the renderers by the current positions
            Vector3 zOffset = Vector3.forward * lineOffsetZ;
            for (int i = 0; i < lineRenderers.Count; i++)
            {
                var lineRenderer = lineRenderers[i];
                // Pooled lines past the target count are disabled and reused later when the list
                // grows again.
                lineRenderer.enabled = i < Targets.Count;
                if (lineRenderer.enabled)
                {
                    lineRenderer.SetPosition(0, transform.position + zOffset);
                    lineRenderer.SetPosition(1, Targets[i].Position + zOffset);
                }

                var button = buttons[i];
                bool showButton = lineRenderer.enabled && ShowButtons;
                button.gameObject.SetActive(showButton);
                if (showButton)
                {
                    // The button sits a fixed distance from this object toward its target. With
                    // distance 1 and a target at (4,3,0) seen from the origin, it lands at
                    // (0.8,0.6,0) plus the Z offset.
                    Vector3 direction = (Targets[i].Position - transform.position).normalized;
                    button.transform.position = transform.position + direction * buttonDistanceFromStart +
                                                buttonOffsetZ * Vector3.forward;
                }
            }
        }

        private void ButtonOnEventExecute(TimedTouchButton timedTouchButton)
        {
            if (!ShowButtons)
            {
                return;
            }

            if (EventTargetChosen == null)
            {
                return;
            }

            // The button's index in the pool picks the target at the same index, matching the
            // pairing set in Refresh.
            int targetIndex = buttons.IndexOf(timedTouchButton);
            EventTargetChosen.Invoke(Targets[targetIndex]);
        }
    }
}
