// Stand-in for UnityEngine.AudioClip (Unity engine core audio): a blank clip with a name and a length; no samples are kept.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        AudioClip() { }

        /// <summary>Makes a blank placeholder clip, as Unity's AudioClip.Create does; its length is lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }
}
