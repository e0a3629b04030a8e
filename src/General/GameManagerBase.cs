using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using Assets.Scripts.Gui;
using TUIO;
using UnityEngine;

namespace Assets.Scripts.General
{
	/// <summary>
    /// Common base of all game managers.
    /// </summary>
    public class GameManagerBase<T> : SingletonMonoBehaviour<T> where T : GameManagerBase<T>
    {
		#region public properties

		/// <summary>
		/// <c>true</c>, if the game is currently paused.
		/// </summary>
		public bool GamePaused
		{
			// GamePausedLevel counts pauses: two menu markers added give level 2, and the game
			// runs again only after both are removed.
			get { return GamePausedLevel > 0; }
		}

        #endregion
        #region editor fields

        [SerializeField]
        private MarkerStartingZone menuMarkerZone;

        #endregion
        #region private properties

        private int GamePausedLevel { get; set; }

        #endregion
        #region MonoBehaviour methods

        /// <summary>
        /// Register for events.
        /// </summary>
        protected virtual void OnEnable()
        {
            // Subscribed in OnEnable and removed in OnDisable, so a disabled manager neither
            // pauses nor resumes.
            menuMarkerZone.EventMarkerAdded += OnMenuMarkerAdded;
            menuMarkerZone.EventMarkerRemoved += OnMenuMarkerRemoved;
        }

        /// <summary>
        /// Unregister for events.
        /// </summary>
        protected virtual void OnDisable()
        {
            menuMarkerZone.EventMarkerAdded -= OnMenuMarkerAdded;
            menuMarkerZone.EventMarkerRemoved -= OnMenuMarkerRemoved;
        }

        #endregion
        #region event handling

        /// <summary>
        /// A marker was added to the menu zone.
        /// </summary>
        private void OnMenuMarkerAdded(MarkerStartingZone markerStartingZone, MarkerObject markerObject)
        {
            PauseGame();
        }

        /// <summary>
        /// A marker was removed from the menu zone.
        /// </summary>
        private void OnMenuMarkerRemoved(MarkerStartingZone markerStartingZone, MarkerObject markerObject)
        {
            ResumeGame();
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Pause the game.
        /// </summary>
        protected virtual void PauseGame()
        {
            ++GamePausedLevel;
            // The overlay counter moves in step with the pause level, so every PauseGame needs
            // exactly one matching ResumeGame.
            ++Overlay.Instance.Activations;
        }

        /// <summary>
        /// Resume the game.
        /// </summary>
        protected virtual void ResumeGame()
        {
            --GamePausedLevel;
            --Overlay.Instance.Activations;
        }

        #endregion
        #region public methods

        /// <summary>
        /// Return delta time while game is running.
        /// </summary>
        public float IngameDeltaTime
        {
            // Zero while paused; Time.deltaTime itself keeps running, so only code reading this
            // property stops.
            get { return GamePaused ? 0.0f : Time.deltaTime; }
        }

        #endregion
    }
}
