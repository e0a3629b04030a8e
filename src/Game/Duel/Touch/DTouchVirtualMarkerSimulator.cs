/*
 * Prepares the duel for touch input in place of physical markers. During wake-up it keeps token
 * info visible while a token moves, stops the main camera rendering any layer and activates the
 * configured objects. Start then gives each player a gesture band and switches them to touch mode,
 * and Consume passes marker events on only until the game has ended.
 */
using System;
using Assets.Scripts.Data;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Touch
{
    public class DTouchVirtualMarkerSimulator : VirtualMarkerSimulatorBase
    {
        [SerializeField]
        private GameObject[] activate;

        private DGameManager gameManager;

        protected override void AwakeInitializeIfNotDestroyed()
        {
            base.AwakeInitializeIfNotDestroyed();
            gameManager = DGameManager.Instance;

            gameManager.HideTokenInfoWhenMoving = false;

            // Main camera renders no layers
            Camera.main.cullingMask = 0;

            // Activate GameObjects
            foreach (GameObject go in activate)
            {
                go.SetActive(true);
            }
        }

        private void Start()
        {
            for (int i = 0; i < gameManager.Players.Length; i++)
            {
                var player = gameManager.Players[i];
                // Each player gets an equal half-width band of normalized X, so player 0 covers 0
                // to 0.5 and player 1 covers 0.5 to 1.
                player.GesturePositionRangeX = new BetweenFloat(0.5f * i, 0.5f * (i + 1));
                player.ControlCenter.SwitchToTouchMode();
            }
        }

        public override void Consume(Action<TuioObjectEvent> action)
        {
            if (gameManager.CurrentPhase == DGameManager.Phase.Ended)
            {
                return;
            }

            base.Consume(action);
        }
    }
}
