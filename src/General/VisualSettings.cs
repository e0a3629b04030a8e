using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.General
{
    /// <summary>
    /// Handles general game settings which could be changed manually in the inspector of the unity editor.
    /// </summary>
    public class VisualSettings : SingletonMonoBehaviour<VisualSettings>
    {
        /// <summary>
        /// Assigned in the inspector; GuiManager's debug pattern draws with it.
        /// </summary>
        [SerializeField]
        private Font fontDefault;

        /// <summary>
        /// Common font to be used in the whole game.
        /// </summary>
        public Font FontDefault
        {
            get { return fontDefault; }
        }
    }
}
