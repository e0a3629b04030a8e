/*
 * Turns a scene object into a simulated TUIO object sent through a VirtualMarkerSimulatorBase.
 * Initialize builds the TuioObject from the transform's converted position and rotation and
 * publishes Added, LateUpdate publishes it as Updated with speeds each frame, and OnDestroy
 * publishes Removed. Nothing is published before Initialize. One static counter supplies the
 * session ids, so each virtual marker gets its own id.
 */
using Assets.Scripts.HelperBehaviours;
using TUIO;
using UnityEngine;

namespace Assets.Scripts.Input
{
    /// <summary>
    /// Publishes its object's place and turn as a TUIO object, each frame, like a marker the
    /// tracker sees.
    /// </summary>
    public class VirtualMarker : MonoBehaviourBase
    {
        /// <summary>
        /// Virtual sessions count from here, apart from the tracker's.
        /// </summary>
        private static long nextSessionId = 1000000;

        private VirtualMarkerSimulatorBase simulator;
        private MarkerManager markerManager;

        public TuioObject TuioObject { get; private set; }

        public void Initialize(int markerId, VirtualMarkerSimulatorBase simulator)
        {
            this.simulator = simulator;
            markerManager = MarkerManager.Instance;
            Vector2 position = markerManager.ConvertWorldToTuioObjectPosition(transform.position);
            TuioObject = new TuioObject(nextSessionId++, markerId, position.x, position.y,
                markerManager.ConvertQuaternionToTuioObjectRotation(transform.rotation));
            simulator.Publish(TuioObjectEventType.Added, TuioObject);
        }

        private void LateUpdate()
        {
            // Skips markers not yet initialized, and frames with no elapsed time, such as a paused
            // game, whose speeds would divide by zero.
            if (TuioObject == null || Time.deltaTime <= 0)
            {
                return;
            }
            Vector2 position = markerManager.ConvertWorldToTuioObjectPosition(transform.position);
            float angle = markerManager.ConvertQuaternionToTuioObjectRotation(transform.rotation);
            // DeltaAngle takes the short way across the wrap: from 350° to 10° gives 20°, or
            // 0.0556 turns, and dividing by deltaTime makes turns per second. The old angle and
            // position must be read before Update overwrites them.
            float turn = Mathf.DeltaAngle(TuioObject.getAngle() * Mathf.Rad2Deg, angle * Mathf.Rad2Deg) / 360f;
            TuioObject.Update(position.x, position.y, angle, (position.x - TuioObject.getX()) / Time.deltaTime,
                (position.y - TuioObject.getY()) / Time.deltaTime, turn / Time.deltaTime);
            simulator.Publish(TuioObjectEventType.Updated, TuioObject);
        }

        private void OnDestroy()
        {
            if (TuioObject != null && simulator != null)
            {
                simulator.Publish(TuioObjectEventType.Removed, TuioObject);
            }
        }
    }
}
