/*
 * Scene singleton that exposes two inspector-tuned timing values read-only. MenuMarker compares a
 * marker's lying-still time against MenuMarkerLyingStillTimeNeeded.
 */
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.General
{
    /// <summary>
    /// Provides general constants.
    /// </summary>
    public class GeneralConstants : SingletonMonoBehaviour<GeneralConstants>
    {
        [SerializeField]
        private float timedTouchButtonPressTimeDefault = 1.0f;

        [SerializeField]
        private float menuMarkerLyingStillTimeNeeded = 0.25f;

        public float TimedTouchButtonPressTimeDefault
        {
            get { return timedTouchButtonPressTimeDefault; }
        }

        public float MenuMarkerLyingStillTimeNeeded
        {
            get { return menuMarkerLyingStillTimeNeeded; }
        }
    }
}
