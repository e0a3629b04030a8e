/*
 * Application-wide input handling: the cursor is shown only when running in the editor, Escape
 * quits, and F9 replaces the scene's TouchManager with a fresh instance of the prefab.
 */
using Assets.Scripts.HelperBehaviours;
using TouchScript;
using UnityEngine;

namespace Assets.Scripts.General
{
    /// <summary>
    /// Handles the common aspects of the application.
    /// </summary>
    public class ApplicationManager : PersistentSingletonMonoBehaviour<ApplicationManager>
    {
        [SerializeField]
        private TouchManager touchManagerPrefab;

        protected override void OnFirstLoad()
        {
            base.OnFirstLoad();

            Screen.showCursor = Application.isEditor;
        }

        private void Update()
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                Application.Quit();

            // Restart touch manager.
            if (UnityEngine.Input.GetKeyDown(KeyCode.F9))
            {
                // A TouchManager must exist, or the call on the found object fails. Unity's
                // Destroy takes effect at the end of the frame, so the old and new managers
                // coexist briefly.
                Destroy(FindObjectOfType<TouchManager>().gameObject);
                InstantiatePrefab(touchManagerPrefab);
            }
        }
    }
}
