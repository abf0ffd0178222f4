using System.Collections.Generic;
using UnityEngine;

namespace Mole.AudioManagement
{
    /// <summary>
    /// Persistent singleton that plays sound effects as one-shots through its AudioSource, with one
    /// clip per SoundType. Callers use the static PlaySound, so they need no reference to it.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class SoundManager : MonoBehaviour
    {
        [System.Serializable]
        private class SoundClip
        {
            public SoundType soundType;
            public AudioClip clip;
        }

        private static SoundManager _instance;

        [SerializeField] private SoundClip[] _soundClips;

        private AudioSource _audioSource;
        private Dictionary<SoundType, AudioClip> _clipLookup;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(gameObject);

            _audioSource = GetComponent<AudioSource>();
            _clipLookup = new Dictionary<SoundType, AudioClip>();
            foreach (SoundClip soundClip in _soundClips)
            {
                // A later entry for the same type replaces an earlier one.
                _clipLookup[soundClip.soundType] = soundClip.clip;
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Plays the clip for the sound type once at the given volume (0 to 1), on top of any sound
        /// already playing.
        /// </summary>
        public static void PlaySound(SoundType soundType, float volume = 1f)
        {
            if (_instance == null)
            {
                Debug.LogWarning($"SoundManager: no instance to play {soundType}");
                return;
            }

            if (!_instance._clipLookup.TryGetValue(soundType, out AudioClip clip) || clip == null)
            {
                Debug.LogWarning($"SoundManager: no clip assigned for {soundType}");
                return;
            }

            _instance._audioSource.PlayOneShot(clip, volume);
        }
    }
}
