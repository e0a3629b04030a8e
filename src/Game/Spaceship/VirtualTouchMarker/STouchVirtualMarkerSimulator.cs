/*
 * Extends the virtual marker simulator with spaceship settings. Once the game phase is Ended,
 * incoming marker events are no longer consumed. It also exposes tuning values that other code
 * reads for connection lines and touch areas. Line thickness and color are eased from a
 * percentage, and rotatable parts, matched by name, get their own touch area scale.
 */
using Assets.Scripts.Helper;
using Assets.Scripts.Input;
using System;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship.VirtualTouchMarker
{
    public class STouchVirtualMarkerSimulator : VirtualMarkerSimulatorBase
    {
        [SerializeField]
        private float spaceshipConnectionDistanceMin = 1.0f;
        [SerializeField]
        private float spaceshipConnectionLineOffsetZ = -1.0f;
        [SerializeField]
        private EaseType spaceshipConnectionLineThicknessEase;
        [SerializeField]
        private float spaceshipConnectionLineThicknessMin = 0.2f;
        [SerializeField]
        private float spaceshipConnectionLineThicknessMax = 0.2f;
        [SerializeField]
        private Gradient spaceshipConnectionLineColor = null;
        [SerializeField]
        private EaseType spaceshipConnectionLineColorEase;
        [SerializeField]
        private float unrotatablePartScale = 1.0f;
        [SerializeField]
        private float rotatablePartScale = 2.0f;
        [SerializeField]
        private SEntity[] rotatableSpaceshipParts = null;

        private SGameManager gameManager;

        protected override void AwakeInitializeIfNotDestroyed()
        {
            base.AwakeInitializeIfNotDestroyed();
            gameManager = SGameManager.Instance;
        }

        /// <summary>
        /// In the Ended phase, the action is never invoked and the event is not passed to the base
        /// simulator.
        /// </summary>
        public override void Consume(Action<TuioObjectEvent> action)
        {
            if (gameManager.CurrentPhase == SGameManager.Phase.Ended)
            {
                return;
            }
            base.Consume(action);
        }

        public float SpaceshipConnectionDistanceMin
        {
            get { return spaceshipConnectionDistanceMin; }
        }

        public float SpaceshipConnectionLineOffsetZ
        {
            get { return spaceshipConnectionLineOffsetZ; }
        }

        /// <summary>
        /// Eases the percentage, then lerps between the minimum and maximum thickness; Mathf.Lerp
        /// clamps its factor to [0, 1], and with the defaults of 0.2 for both, every percentage
        /// gives 0.2.
        /// </summary>
        public float GetSpaceshipConnectionLineThickness(float percent)
        {
            return Mathf.Lerp(spaceshipConnectionLineThicknessMin, spaceshipConnectionLineThicknessMax, Ease.ChangeFloat(spaceshipConnectionLineThicknessEase, percent, 0.0f, 1.0f, 1.0f));
        }

        /// <summary>
        /// The eased percentage picks the position on the gradient, so the line color shifts from
        /// start to end as the percentage grows.
        /// </summary>
        public Color GetSpaceshipConnectionLineColor(float percent)
        {
            return spaceshipConnectionLineColor.Evaluate(Ease.ChangeFloat(spaceshipConnectionLineColorEase, percent, 0.0f, 1.0f, 1.0f));
        }

        /// <summary>
        /// Matches by GameObject name rather than by reference: any entity named like a listed part
        /// gets rotatablePartScale (default 2), and all others get unrotatablePartScale (default
        /// 1).
        /// </summary>
        public float GetTouchAreaScale(SEntity spaceshipPartRole)
        {
            return rotatableSpaceshipParts.Any(rotatablePartRole => rotatablePartRole.name.Equals(spaceshipPartRole.name)) ? rotatablePartScale : unrotatablePartScale;
        }
    }
}
