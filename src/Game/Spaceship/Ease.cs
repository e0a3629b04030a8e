/*
 * Maps elapsed time onto an easing curve. ChangeFloat divides t by the duration and clamps the
 * result to 0..1. It then shapes that fraction with the chosen EaseType and returns b plus c times
 * the shaped fraction.
 */
using UnityEngine;

namespace Assets.Scripts.Game.Spaceship
{
    /// <summary>
    /// Easing curves, chosen in the inspector.
    /// </summary>
    public enum EaseType
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InSine,
        OutSine,
        InOutSine
    }

    /// <summary>
    /// Easing functions in Penner's form: time, begin value, change of value, duration.
    /// </summary>
    public static class Ease
    {
        public static float ChangeFloat(EaseType type, float t, float b, float c, float d)
        {
            // Clamping holds the result at b before the start and at b plus c after the end; for
            // example, t 1.5 with d 3 gives 0.5.
            t = Mathf.Clamp01(t / d);
            float eased;
            switch (type)
            {
                case EaseType.InQuad:
                    eased = t * t;
                    break;
                case EaseType.OutQuad:
                    eased = t * (2 - t);
                    break;
                case EaseType.InOutQuad:
                    // Both halves meet at 0.5: 2·0.25 and 1−2·0.25 both give 0.5.
                    eased = t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                    break;
                case EaseType.InCubic:
                    eased = t * t * t;
                    break;
                case EaseType.OutCubic:
                    eased = 1 - (1 - t) * (1 - t) * (1 - t);
                    break;
                case EaseType.InOutCubic:
                    // Both halves again meet at the middle: 4·0.125 = 0.5.
                    eased = t < 0.5f ? 4 * t * t * t : 1 - 4 * (1 - t) * (1 - t) * (1 - t);
                    break;
                case EaseType.InSine:
                    eased = 1 - Mathf.Cos(t * Mathf.PI / 2);
                    break;
                case EaseType.OutSine:
                    eased = Mathf.Sin(t * Mathf.PI / 2);
                    break;
                case EaseType.InOutSine:
                    eased = (1 - Mathf.Cos(t * Mathf.PI)) / 2;
                    break;
                // Linear and any other value use the fraction unchanged.
                default:
                    eased = t;
                    break;
            }
            // For example, b 10, c 20 and OutQuad at fraction 0.5 give eased 0.75 and a result of
            // 25.
            return b + c * eased;
        }
    }
}
