using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.General
{
    /// <summary>
    /// Application wide switches set in the inspector.
    /// </summary>
    public class Settings : SingletonMonoBehaviour<Settings>
    {
        /// <summary>
        /// Shows the debug texts of markers and marker errors.
        /// </summary>
        [SerializeField]
        private bool debug;

        public bool Debug
        {
            get { return debug; }
        }
    }
}
