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
        public bool isReadyToPlay { get { return true; } }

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
        public float volume = 1f, pitch = 1f, minDistance = 1f, maxDistance = 500f, panLevel = 1f, time;
        public bool loop, mute, playOnAwake = true;
        public bool isPlaying { get; private set; }

        /// <summary>The clips played with PlayOneShot, newest last (not part of Unity's API).</summary>
        public readonly System.Collections.Generic.List<AudioClip> oneShots = new System.Collections.Generic.List<AudioClip>();

        public void Play() { isPlaying = clip != null; time = 0f; }
        public void Play(ulong delay) { Play(); }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip c) { oneShots.Add(c); }
        public void PlayOneShot(AudioClip c, float volumeScale) { oneShots.Add(c); }
        public static void PlayClipAtPoint(AudioClip c, Vector3 position) { }
    }

    public static class Microphone
    {
        public static string[] devices { get { return new string[0]; } }
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) { return null; }
        public static void End(string deviceName) { }
        public static bool IsRecording(string deviceName) { return false; }
        public static int GetPosition(string deviceName) { return 0; }
    }
}
