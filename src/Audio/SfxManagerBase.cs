using System.Collections.Generic;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Audio
{
    /// <summary>
    /// Common base of the games' sound managers: plays sounds on audio sources of its own.
    /// </summary>
    public abstract class SfxManagerBase<T> : SingletonMonoBehaviour<T> where T : SfxManagerBase<T>
    {
        [SerializeField]
        protected float globalVolumeMultiplier = 1f;

        /// <summary>
        /// Sources for PlaySound; a source that is still playing is not reused, so sounds overlap.
        /// </summary>
        private List<AudioSource> soundSources;

        protected virtual void Awake()
        {
            soundSources = new List<AudioSource>();
        }

        /// <summary>
        /// Plays the sound once; a sound without a clip plays nothing.
        /// </summary>
        protected void PlaySound(AudioClipWithVolume sound)
        {
            if (sound == null || sound.Clip == null)
            {
                return;
            }
            AudioSource source = soundSources.Find(s => !s.isPlaying);
            if (source == null)
            {
                source = CreateAudioSource(null);
                source.loop = false;
                soundSources.Add(source);
            }
            source.clip = sound.Clip;
            source.volume = sound.Volume * globalVolumeMultiplier;
            source.Play();
        }

        /// <summary>
        /// A looping audio source on a child object of its own; given a sound, it plays it at once.
        /// </summary>
        protected AudioSource CreateAudioSource(AudioClipWithVolume sound)
        {
            GameObject sourceObject = new GameObject("AudioSource");
            sourceObject.transform.parent = transform;
            AudioSource source = sourceObject.AddComponent<AudioSource>();
            source.loop = true;
            if (sound != null && sound.Clip != null)
            {
                source.clip = sound.Clip;
                source.volume = sound.Volume * globalVolumeMultiplier;
                source.Play();
            }
            return source;
        }
    }
}
