// Stand-in for Unity's audio (Unity 4 API) on a machine with no sound device: clips hold their samples, and playing
// only changes a source's state.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool GetData(float[] target, int offsetSamples)
        {
            for (int i = 0; i < target.Length && offsetSamples * channels + i < data.Length; i++) target[i] = data[offsetSamples * channels + i];
            return true;
        }

        public bool SetData(float[] source, int offsetSamples)
        {
            for (int i = 0; i < source.Length && offsetSamples * channels + i < data.Length; i++) data[offsetSamples * channels + i] = source[i];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, time;
        public bool loop, playOnAwake = true;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true here after the clip's length has passed, because nothing advances
        /// playback; in Unity a clip that does not loop stops at its end.
        /// </summary>
        public void Play() { isPlaying = clip != null; time = 0f; }
    }
}
