/*
 * Holds a serializable whole-number range with settable ends, and offers a random pick, rounded
 * interpolation, inverse interpolation and a short text form.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Data
{
    /// <summary>
    /// A range of whole numbers, both ends included.
    /// </summary>
    [Serializable]
    public class BetweenInt
    {
        [SerializeField]
        private int from;
        [SerializeField]
        private int to;

        public int From
        {
            get { return from; }
            set { from = value; }
        }

        public int To
        {
            get { return to; }
            set { to = value; }
        }

        public int Random
        {
            // The int overload of Random.Range excludes its maximum, so the +1 lets To be picked:
            // 3..5 yields 3, 4 or 5.
            get { return UnityEngine.Random.Range(from, to + 1); }
        }

        public int LerpRoundToInt(float t)
        {
            // Rounding goes to the nearest even number on .5, so t 0.5 over 3..6 gives 4.5 and
            // then 4.
            return Mathf.RoundToInt(Mathf.Lerp(from, to, t));
        }

        public float InverseLerp(int value)
        {
            return Mathf.InverseLerp(from, to, value);
        }

        /// <summary>
        /// "3-5", or "3" when both ends are the same.
        /// </summary>
        public string GetRangeOrSingleString()
        {
            return from == to ? from.ToString() : string.Format("{0}-{1}", from, to);
        }
    }
}
