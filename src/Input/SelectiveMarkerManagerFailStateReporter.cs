/*
 * Turns MarkerManager's fail state changes into one on/off flag. On each change it asks the
 * manager about its chosen states again, and it raises its own event only when the answer flips.
 */
using System;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Input
{
    /// <summary>
    /// Reports as one flag whether any of the chosen marker fail states is set.
    /// </summary>
    public class SelectiveMarkerManagerFailStateReporter : MonoBehaviourBase
    {
        /// <summary>
        /// Defaults to every non-zero flag, so all fail states count unless the inspector narrows
        /// the mask.
        /// </summary>
        [SerializeField]
        private MarkerManagerFailState reportedFailStates = MarkerManagerFailState.UnknownMarkerId | MarkerManagerFailState.NotAccepted
            | MarkerManagerFailState.DuplicateUnique | MarkerManagerFailState.PersistentMarkerContinuouslyLost;

        private MarkerManager markerManager;

        public event Action<bool> EventFailStateChanged;

        public bool FailStateRecognized { get; private set; }

        private void Awake()
        {
            markerManager = MarkerManager.Instance;
        }

        /// <summary>
        /// A disabled reporter hears no changes, so FailStateRecognized keeps its old value until a
        /// change arrives after it is enabled again.
        /// </summary>
        private void OnEnable()
        {
            markerManager.EventFailStateChanged += OnFailStateChanged;
        }

        private void OnDisable()
        {
            // Skips unsubscribing when Instance found no manager or the manager is already
            // destroyed.
            if (markerManager != null)
            {
                markerManager.EventFailStateChanged -= OnFailStateChanged;
            }
        }

        private void OnFailStateChanged(MarkerManagerFailState failState)
        {
            // The passed state is ignored, and the manager is queried with this reporter's mask
            // instead.
            bool recognized = markerManager.IsFailStateSet(reportedFailStates);
            // Listeners hear only flips, such as false to true, and never a repeat of the same
            // answer.
            if (recognized == FailStateRecognized)
            {
                return;
            }
            FailStateRecognized = recognized;
            if (EventFailStateChanged != null)
            {
                EventFailStateChanged(recognized);
            }
        }
    }
}
