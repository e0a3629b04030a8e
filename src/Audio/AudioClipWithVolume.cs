using System;
using UnityEngine;

namespace Assets.Scripts.Audio
{
    /// <summary>
    /// A sound with the volume it is played at.
    /// </summary>
    [Serializable]
    public class AudioClipWithVolume
    {
        [SerializeField]
        private AudioClip clip;
        [SerializeField]
        private float volume = 1f;

        public AudioClip Clip
        {
            get { return clip; }
        }

        public float Volume
        {
            get { return volume; }
        }
    }
}
