/*
 * Loads a scene when the TimedTouchButton on the same object finishes its hold. The handler is
 * attached while this component is enabled and detached when it is disabled.
 */
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Gui
{
    public class TouchButtonSceneChange : MonoBehaviourBase
    {
        [SerializeField]
        private string targetScene;

        private TimedTouchButton timedTouchButton;

        private void Awake()
        {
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

        private void OnExecute(TimedTouchButton timedTouchButton)
        {
            // An empty targetScene reloads the level that is currently loaded, using its index.
            if (targetScene.Length > 0)
            {
                Application.LoadLevel(targetScene);
            }
            else
            {
                Application.LoadLevel(Application.loadedLevel);
            }
        }
    }
}
