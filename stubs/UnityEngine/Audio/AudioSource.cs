// Stand-in for UnityEngine.AudioSource (Unity engine core audio): plays nothing aloud; keeps what was played and at what volume.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public float volume = 1f;

        /// <summary>Every clip played through this source (PlayOneShot), with the volume it was played at, oldest first.</summary>
        [NonSerialized] public readonly List<(AudioClip clip, float volume)> Played = new List<(AudioClip, float)>();

        /// <summary>Plays the clip once on top of what is playing; volumeScale multiplies the source's volume.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            Played.Add((clip, volume * volumeScale));
        }
    }
}
