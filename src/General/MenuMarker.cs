/*
 * Hides a set of objects until the MarkerObject on the same GameObject has been lying still longer
 * than the threshold in GeneralConstants. They are hidden in Awake, and Update re-evaluates their
 * visibility every frame.
 */
using Assets.Scripts.HelperBehaviours;
using UnityEngine;
using Assets.Scripts.Input;
using Assets.Scripts.Helper;

namespace Assets.Scripts.General
{
    /// <summary>
    /// Class to establish and handle behaviour of the menu marker.
    /// </summary>
    public class MenuMarker : MonoBehaviourBase
    {
        [SerializeField]
        private GameObject[] visibleObjectsWhenLyingStill;

        private GeneralConstants constants;
        private MarkerObject markerObject;
        
        #region Awake, Update

        private void Awake()
        {
            constants = GeneralConstants.Instance;
            markerObject = GetComponent<MarkerObject>();
            SetVisibility(false);
        }

        private void Update()
        {
            // The comparison is strict: with a threshold of 0.25, a lying-still time of exactly
            // 0.25 keeps the objects hidden and 0.3 shows them.
            SetVisibility(markerObject.LyingStillTime > constants.MenuMarkerLyingStillTimeNeeded);
        }

        #endregion
        #region private methods

        /// <summary>
        /// Sets the visibility of the specified visible objects.
        /// </summary>
        private void SetVisibility(bool visibility)
        {
            foreach (GameObject go in visibleObjectsWhenLyingStill)
            {
                go.SetActive(visibility);
            }
        }

        #endregion
    }
}
