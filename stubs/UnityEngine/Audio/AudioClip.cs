// Stand-in for UnityEngine.AudioClip (Unity engine core audio): a blank clip with a name; no samples are kept.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }

        /// <summary>Makes a blank placeholder clip, as Unity's AudioClip.Create does.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name };
    }
}
