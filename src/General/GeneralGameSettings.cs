using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.General
{
    /// <summary>
    /// Handles general game settings which could be changed manually in the inspector of the unity editor.
    /// </summary>
    public class GeneralGameSettings : PersistentSingletonMonoBehaviour<GeneralGameSettings>
    {
        /// <summary>
        /// Written by MainMenuMarkerButton just before it loads a scene, so the loaded scene sees
        /// the chosen mode.
        /// </summary>
        [SerializeField]
        private bool touchScreenVersion;

        /// <summary>
        /// Wheather the touch screen version should be played.
        /// </summary>
        public bool TouchScreenVersion
        {
            get { return touchScreenVersion; }
            set { touchScreenVersion = value; }
        }
    }
}
