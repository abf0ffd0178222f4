// Stand-in for UnityEngine.AudioSource (Unity engine core audio): plays nothing aloud; keeps what was played and at what volume, and isPlaying on the simulated (unscaled) clock.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        /// <summary>Every clip played through this source (Play and PlayOneShot), with the volume it was played at, oldest first.</summary>
        [NonSerialized] public readonly List<(AudioClip clip, float volume)> Played = new List<(AudioClip, float)>();

        [NonSerialized] bool _playing;
        [NonSerialized] bool _paused;
        [NonSerialized] float _startedAt;
        [NonSerialized] float _pausedAt;
        [NonSerialized] float _oneShotsEndAt = -1f;

        float Elapsed => (_paused ? _pausedAt : Time.unscaledTime) - _startedAt;

        /// <summary>True while the clip from Play runs (its length, or until Stop; always when looping) or a one-shot is still sounding.</summary>
        public bool isPlaying
        {
            get
            {
                bool main = _playing && !_paused && clip != null && (loop || Elapsed * Mathf.Abs(pitch) < clip.length);
                return main || Time.unscaledTime < _oneShotsEndAt;
            }
        }

        /// <summary>Playback position of the clip from Play, in seconds.</summary>
        public float time
        {
            get
            {
                if (!_playing || clip == null || clip.length <= 0f) return 0f;
                float t = Elapsed * Mathf.Abs(pitch);
                return loop ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set { _startedAt = (_paused ? _pausedAt : Time.unscaledTime) - value / Mathf.Max(Mathf.Abs(pitch), 0.0001f); }
        }

        public void Play()
        {
            if (clip == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            _playing = true;
            _paused = false;
            _startedAt = Time.unscaledTime;
            Played.Add((clip, volume));
        }

        public void Stop() { _playing = false; _paused = false; _oneShotsEndAt = -1f; }

        public void Pause()
        {
            if (!_playing || _paused) return;
            _paused = true;
            _pausedAt = Time.unscaledTime;
        }

        public void UnPause()
        {
            if (!_paused) return;
            _paused = false;
            _startedAt += Time.unscaledTime - _pausedAt;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>Plays the clip once on top of what is playing; volumeScale multiplies the source's volume.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            Played.Add((clip, volume * volumeScale));
            _oneShotsEndAt = Mathf.Max(_oneShotsEndAt, Time.unscaledTime + clip.length / Mathf.Max(Mathf.Abs(pitch), 0.0001f));
        }
    }
}
