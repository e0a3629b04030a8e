/*
 * A draggable label that shows one player's power value. Initialize sets the owner and the number,
 * pan gestures on that player's side move it, and each LateUpdate redraws a line to the token it
 * is currently paired with. The pairing is set from outside through NearestPlayerToken, and
 * Refresh both redraws the line and writes the power into the paired token's level.
 */
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Helper;
using TouchScript.Gestures;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.UI
{
    public class DDragablePower : MonoBehaviourBase
    {
        [SerializeField]
        private TextMesh powerDisplay;
        [SerializeField]
        private LineRenderer connectionLine;
        [SerializeField]
        private float connectionLineOffsetZ = 0.2f;

        private PanGesture panGesture;

        public DPlayer Player { get; private set; }
        public int Power { get; private set; }
        public DPlayerToken NearestPlayerToken { get; set; }

        private void Awake()
        {
            panGesture = GetComponent<PanGesture>();
            UnityHelper.StripCloneFromName(gameObject);
        }

        public void Initialize(DPlayer player, int power)
        {
            Player = player;
            Power = power;
            powerDisplay.text = power.ToString();
        }

        private void OnEnable()
        {
            panGesture.StateChanged += PanGestureStateChanged;
        }

        private void OnDisable()
        {
            panGesture.StateChanged -= PanGestureStateChanged;
        }

        private void LateUpdate()
        {
            RefreshLine();
        }

        private void PanGestureStateChanged(object sender, GestureStateChangeEventArgs e)
        {
            if (!Player.IsGestureOnCorrectSide((Gesture) sender))
            {
                return;
            }

            switch (e.State)
            {
                case Gesture.GestureState.Began:
                case Gesture.GestureState.Changed:
                    UpdatePosition(panGesture);
                    break;
            }
        }

        private void UpdatePosition(PanGesture gesture)
        {
            // The delta is applied as is, without rotation, so the label moves along the world
            // axes.
            Vector3 positionShift = gesture.LocalDeltaPosition;
            transform.position += positionShift;
        }

        public void Refresh()
        {
            RefreshLine();

            if (NearestPlayerToken != null)
            {
                // This assignment is what gives the paired token this label's power; with no
                // pairing, nothing is written.
                NearestPlayerToken.Level = Power;
            }
        }

        public void RefreshLine()
        {
            // The line is hidden while no token is paired. Both ends get the same Z offset, so
            // with offset 0.2 and a label at z 0 the start point sits at z 0.2.
            connectionLine.enabled = NearestPlayerToken != null;
            if (NearestPlayerToken != null)
            {
                Vector3 lineOffset = connectionLineOffsetZ * Vector3.forward;
                connectionLine.SetPosition(0, transform.position + lineOffset);
                connectionLine.SetPosition(1, NearestPlayerToken.transform.position + lineOffset);
            }
        }
    }
}
