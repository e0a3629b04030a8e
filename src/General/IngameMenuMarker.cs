/*
 * Connects two timed touch buttons to scene loads: restart reloads the current level and menu
 * loads the scene named in sceneMenu. Handlers are added in OnEnable and removed in OnDisable, so
 * they fire only while the component is enabled.
 */
using Assets.Scripts.Gui;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.General
{
    /// <summary>
    /// Class to establish and handle behaviour of the ingame menu marker.
    /// </summary>
    public class IngameMenuMarker : MonoBehaviourBase
    {
        [SerializeField]
        private TimedTouchButton restartButton;

        [SerializeField]
        private TimedTouchButton menuButton;

        [SerializeField]
        private string sceneMenu = "Menu";
        
        private void OnEnable()
        {
            restartButton.EventExecute += OnRestartExecute;
            menuButton.EventExecute += OnMenuExecute;
        }

        private void OnDisable()
        {
            restartButton.EventExecute -= OnRestartExecute;
            menuButton.EventExecute -= OnMenuExecute;
        }

        #region event handling

        private void OnRestartExecute(TimedTouchButton timedTouchButton)
        {
            // Loading by the current level index starts the same scene again from scratch.
            Application.LoadLevel(Application.loadedLevel);
        }

        private void OnMenuExecute(TimedTouchButton timedTouchButton)
        {
            Application.LoadLevel(sceneMenu);
        }
        
        #endregion
    }
}
