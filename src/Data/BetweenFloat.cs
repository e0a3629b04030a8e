/*
 * Holds a serializable float range and offers a random pick inside it, linear interpolation
 * between its ends and an inclusive membership test. The parameterless constructor leaves both
 * ends at 0.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Data
{
    /// <summary>
    /// A range of numbers, both ends included.
    /// </summary>
    [Serializable]
    public class BetweenFloat
    {
        [SerializeField]
        private float from;
        [SerializeField]
        private float to;

        public BetweenFloat()
        {
        }

        public BetweenFloat(float from, float to)
        {
            this.from = from;
            this.to = to;
        }

        public float From
        {
            get { return from; }
        }

        public float To
        {
            get { return to; }
        }

        /// <summary>
        /// UnityEngine.Random.Range with floats can return either end; with both ends at 0 it
        /// always returns 0.
        /// </summary>
        public float Random
        {
            get { return UnityEngine.Random.Range(from, to); }
        }

        public float Lerp(float t)
        {
            return Mathf.Lerp(from, to, t);
        }

        public bool Contains(float value)
        {
            return value >= from && value <= to;
        }
    }
}
