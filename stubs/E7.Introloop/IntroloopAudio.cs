// Stand-in for E7.Introloop.IntroloopAudio (Introloop package): an asset naming the music clip and its volume; intro/loop boundaries are not modelled.
using UnityEngine;

namespace E7.Introloop
{
    public class IntroloopAudio : ScriptableObject
    {
        [SerializeField] AudioClip audioClip;
        [SerializeField] float volume = 1f;

        /// <summary>The music clip (set by the host that makes the asset).</summary>
        public AudioClip AudioClip { get => audioClip; set => audioClip = value; }

        /// <summary>The asset's own volume, 0 to 1.</summary>
        public float Volume { get => volume; set => volume = Mathf.Clamp01(value); }
    }
}
