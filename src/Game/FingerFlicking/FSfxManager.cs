/*
 * Plays the game's sound effects through the base class's PlaySound and routes voice announcements
 * through one dedicated AudioSource created in Awake. Because that source holds a single clip,
 * each new voice line replaces the voice that was playing. Pause and Resume act only on this voice
 * source. While paused, a newly requested voice clip is loaded but not started, so Resume starts
 * it.
 */
using Assets.Scripts.Audio;
using UnityEngine;

namespace Assets.Scripts.Game.FingerFlicking
{
    public class FSfxManager : SfxManagerBase<FSfxManager>
    {
        [SerializeField]
        private AudioClipWithVolume preparationComplete;
        [SerializeField]
        private AudioClipWithVolume gameStarting;
        [SerializeField]
        private AudioClipWithVolume gameOver;
        [SerializeField]
        private AudioClipWithVolume newTokenAvailable;
        [SerializeField]
        private AudioClipWithVolume tokenActive;
        [SerializeField]
        private AudioClipWithVolume tokenDisabled;
        [SerializeField]
        private AudioClipWithVolume tokenPenalized;
        [SerializeField]
        private AudioClipWithVolume touchVersionCollision;
        [SerializeField]
        private AudioClipWithVolume error;

        [SerializeField] private AudioClipWithVolume voicePrepareYourself;
        [SerializeField] private AudioClipWithVolume voicePreparationsComplete;
        [SerializeField] private AudioClipWithVolume voiceGameEndsSoon;
        [SerializeField] private AudioClipWithVolume[] voicePenality;
        AudioSource voiceExclusive;

        private bool paused;

        protected override void Awake()
        {
            base.Awake();
            // All exclusive voice lines share this one source, and each Play on it ends the
            // previous line.
            voiceExclusive = CreateAudioSource(null);
            voiceExclusive.name = "Voice";
            voiceExclusive.loop = false;
            voiceExclusive.mute = false;
        }

        private void PlayVoiceExclusive(AudioClipWithVolume voiceClip)
        {
            voiceExclusive.clip = voiceClip.Clip;
            // Volume is the clip's own volume scaled by the base class's global multiplier; for
            // example, 0.8 * 0.5 gives 0.4.
            voiceExclusive.volume = voiceClip.Volume*globalVolumeMultiplier;
            // While paused the clip is only loaded, and Resume will start it.
            if (!paused)
                voiceExclusive.Play();
        }

        public void PlayPreparationStarting()
        {
            PlayVoiceExclusive(voicePrepareYourself);
        }

        public void PlayPreparationsComplete()
        {
            PlaySound(preparationComplete);
            PlayVoiceExclusive(voicePreparationsComplete);
        }

        public void PlayGameEndsSoon()
        {
            // This voice line goes through PlaySound, so it plays alongside other sounds instead
            // of replacing the exclusive voice.
            PlaySound(voiceGameEndsSoon);
        }

        public void PlayGameStarting()
        {
            PlaySound(gameStarting);
        }

        public void PlayGameOver()
        {
            PlaySound(gameOver);
        }

        public void PlayNewTokenAvailable()
        {
            PlaySound(newTokenAvailable);
        }

        public void PlayNewToken(FPlayerToken token)
        {
            switch (token.Status)
            {
                case FTokenStatus.Active:
                    PlaySound(tokenActive);
                    break;
                case FTokenStatus.Disabled:
                    PlaySound(tokenDisabled);
                    break;
                case FTokenStatus.Penalized:
                    PlaySound(tokenPenalized);
                    // voicePenality is indexed by the player's Index, so it needs an entry for
                    // every player index in use.
                    PlaySound(voicePenality[token.Player.Index]);
                    break;
            }
        }

// preparation specific

        public void PlayPreparationMissplacedToken()
        {
            PlaySound(tokenPenalized);
        }

        public void PlayPreparationTokenCorrectlyPlaced()
        {
            PlaySound(tokenActive);
        }

// touch flick specific
        public void PlayTouchVersionCollision()
        {
            PlaySound(touchVersionCollision);
        }

        public void PlayError()
        {
            PlaySound(error);
        }

        public void Pause()
        {
            paused = true;
            // A finished clip is cleared so that Resume, which always calls Play, does not replay
            // an announcement that had already ended.
            if (voiceExclusive.isPlaying)
                voiceExclusive.Pause();
            else
                voiceExclusive.clip = null;
        }

        public void Resume()
        {
            paused = false;
            // Plays whatever clip is set: it continues a paused voice, starts one queued during
            // the pause, or plays nothing if the clip was cleared.
            voiceExclusive.Play();
        }


    }
}
