/*
 * When the TimedTouchButton on the same object executes, this records whether the touch-screen
 * version was chosen and loads the configured scene.
 */
using Assets.Scripts.Gui;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.General
{
    /// <summary>
    /// Class to establish and handle behaviour of the menu marker.
    /// </summary>
    public class MainMenuMarkerButton : MonoBehaviourBase
    {
        [SerializeField]
        private string sceneName;

        [SerializeField]
        private bool touchVersion;

        private TimedTouchButton timedTouchButton;
        
        private void Awake()
        {
            // The button must sit on this same object, since OnEnable subscribes to it without a
            // null check.
            timedTouchButton = GetComponent<TimedTouchButton>();
        }

        private void OnEnable()
        {
            timedTouchButton.EventExecute += OnExecute;
        }

        private void OnDisable()
        {
            timedTouchButton.EventExecute -= OnExecute;
        }

        #region event handling

        private void OnExecute(TimedTouchButton timedTouchButton)
        {
            // The flag is written before the load so that the next scene can read it from
            // GeneralGameSettings.
            GeneralGameSettings.Instance.TouchScreenVersion = touchVersion;
            Application.LoadLevel(sceneName);
        }

        #endregion
    }
}
