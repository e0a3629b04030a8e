using UnityEngine;

namespace Assets.Scripts.Data
{
    /// <summary>
    /// Counts a time down to zero. Once run out it stays run out and keeps reporting so, until it
    /// is reset.
    /// </summary>
    public class Countdown
    {
        private float time;

        public Countdown(float time)
        {
            this.time = time;
            TimeLeft = time;
        }

        public float TimeLeft { get; set; }

        /// <summary>
        /// The elapsed fraction of the time, from 0 to 1.
        /// </summary>
        public float Percent
        {
            get { return time > 0 ? Mathf.Clamp01(1 - TimeLeft / time) : 1; }
        }

        /// <summary>
        /// Counts down by the frame time; true once the time has run out.
        /// </summary>
        public bool Update()
        {
            return Update(Time.deltaTime);
        }

        public bool Update(float deltaTime)
        {
            TimeLeft = Mathf.Max(0, TimeLeft - deltaTime);
            return TimeLeft <= 0;
        }

        public void Reset()
        {
            TimeLeft = time;
        }

        /// <summary>
        /// Starts over with a new time, which later resets use too.
        /// </summary>
        public void Reset(float time)
        {
            this.time = time;
            TimeLeft = time;
        }
    }
}
