// Stand-in for UnityEngine.Audio.AudioMixer (Unity engine core audio): keeps the exposed parameters the code sets.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [NonSerialized] readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        /// <summary>Made by the host (Unity loads it as an asset).</summary>
        public AudioMixer() { name = "AudioMixer"; }

        /// <summary>Sets an exposed parameter (for example "MasterVolume" in decibels).</summary>
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }

        /// <summary>Reads an exposed parameter; false if it was never set.</summary>
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}
