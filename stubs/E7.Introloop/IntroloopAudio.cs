// Stand-in for E7.Introloop.IntroloopAudio (Introloop package): an asset naming the music clip; intro/loop boundaries are not modelled.
using UnityEngine;

namespace E7.Introloop
{
    public class IntroloopAudio : ScriptableObject
    {
        [SerializeField] AudioClip audioClip;

        /// <summary>The music clip (set by the host that makes the asset).</summary>
        public AudioClip AudioClip { get => audioClip; set => audioClip = value; }
    }
}
