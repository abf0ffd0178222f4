// Stand-in for E7.Introloop.IntroloopPlayer (Introloop package): plays nothing aloud; keeps what plays and fades it in and out as a volume on the simulated (unscaled) clock.
using System;
using UnityEngine;

namespace E7.Introloop
{
    public class IntroloopPlayer : MonoBehaviour
    {
        [SerializeField] IntroloopAudio defaultIntroloopAudio;

        /// <summary>What Play without an audio argument plays.</summary>
        public IntroloopAudio DefaultIntroloopAudio { get => defaultIntroloopAudio; set => defaultIntroloopAudio = value; }

        /// <summary>The audio playing now (also while it fades out); null once stopped.</summary>
        [field: NonSerialized] public IntroloopAudio PlayingAudio { get; private set; }

        /// <summary>Fade level, 0 to 1.</summary>
        [field: NonSerialized] public float FadeVolume { get; private set; }

        [NonSerialized] float _fadeTarget;
        [NonSerialized] float _fadeSpeed;

        public bool IsPlaying => PlayingAudio != null;

        /// <summary>Plays DefaultIntroloopAudio from startTime, fading in over fadeLengthSeconds (0: at once).</summary>
        public void Play(float fadeLengthSeconds = 0f, float startTime = 0f)
        {
            if (defaultIntroloopAudio == null)
            {
                Debug.LogError("[Introloop] Play was called with no DefaultIntroloopAudio set.");
                return;
            }
            PlayingAudio = defaultIntroloopAudio;
            FadeTo(1f, fadeLengthSeconds, fromZero: true);
        }

        /// <summary>Fades out over fadeLengthSeconds, then stops (0: at once).</summary>
        public void Stop(float fadeLengthSeconds = 0f)
        {
            if (PlayingAudio == null) return;
            FadeTo(0f, fadeLengthSeconds, fromZero: false);
        }

        void FadeTo(float target, float seconds, bool fromZero)
        {
            _fadeTarget = target;
            if (seconds <= 0f)
            {
                FadeVolume = target;
                _fadeSpeed = 0f;
                if (target <= 0f) PlayingAudio = null;
                return;
            }
            if (fromZero) FadeVolume = 0f;
            _fadeSpeed = 1f / seconds;
        }

        void Update()
        {
            if (PlayingAudio == null || _fadeSpeed <= 0f) return;
            FadeVolume = Mathf.MoveTowards(FadeVolume, _fadeTarget, _fadeSpeed * Time.unscaledDeltaTime);
            if (FadeVolume != _fadeTarget) return;
            _fadeSpeed = 0f;
            if (_fadeTarget <= 0f) PlayingAudio = null;
        }
    }
}
