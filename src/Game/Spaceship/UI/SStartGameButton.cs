/*
 * Places a timed touch button near the edge at the positive-x side of the screen and moves it
 * again whenever the aspect ratio changes. When the button fires, it starts the game. The button's
 * timer is driven by in-game delta time instead of real frame time.
 */
using Assets.Scripts.General;
using Assets.Scripts.Gui;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.UI
{
    public class SStartGameButton : MonoBehaviourBase
    {
        [SerializeField] private float distanceFromBorder = 1.0f;

        private SGameManager gameManager;
        private ScreenManager screenManager;
        private TimedTouchButton timedTouchButton;


        private void Awake()
        {
            gameManager = SGameManager.Instance;
            screenManager = ScreenManager.Instance;
            timedTouchButton = GetComponent<TimedTouchButton>();
            // The button's hold timing follows game time through this delegate.
            timedTouchButton.DeltaTimeFunction = GetIngameDeltaTime;
            Reposition();
        }

        private void OnEnable()
        {
            screenManager.EventAspectRatioChanged += OnAspectRatioChanged;
            timedTouchButton.EventExecute += OnExecute;
        }

        private void OnDisable()
        {
            screenManager.EventAspectRatioChanged -= OnAspectRatioChanged;
            timedTouchButton.EventExecute-= OnExecute;
        }

        private void OnAspectRatioChanged()
        {
            Reposition();
        }

        private void Reposition()
        {
            // x = HalfWidth - distanceFromBorder, e.g. 8 - 1 = 7, with y and z at zero.
            transform.position = new Vector3(screenManager.HalfWidth - distanceFromBorder, 0.0f);
        }

        private void OnExecute(TimedTouchButton timedTouchButton)
        {
            gameManager.StartGame();
        }

        protected float GetIngameDeltaTime()
        {
            return gameManager.IngameDeltaTime;
        }
    }
}
