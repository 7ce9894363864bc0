// A plain stand-in for the Unity engine's audio, so that the game's scripts run outside it.
// There is no sound device here: sources only keep what is played on them.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string _name, int _lengthSamples, int _channels, int _frequency, bool _stream)
        {
            return new AudioClip { name = _name, length = (float)_lengthSamples / _frequency };
        }
    }

    public class AudioSource : Component
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }

    public enum FFTWindow
    {
        Rectangular,
        Triangle
    }

    public static class AudioListener
    {
        // What the host's sound device reports: silence unless the host sets it.
        public static float[] spectrum = new float[0];

        public static void GetSpectrumData(float[] _samples, int _channel, FFTWindow _window)
        {
            System.Array.Clear(_samples);
            System.Array.Copy(spectrum, _samples, System.Math.Min(spectrum.Length, _samples.Length));
        }
    }
}
