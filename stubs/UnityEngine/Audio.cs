// Stand-in for the Unity engine (AudioSource, AudioClip, AudioListener, AudioSettings): keeps play state; plays no sound.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Clips hold their samples in an interleaved float array sized samples times channels. A
    /// source derives isPlaying and time from Time.time and the moment Play was called, so a
    /// looping or clipless source counts as playing until Stop or Pause.
    /// </summary>
    public class AudioClip : Object
    {
        float[] data = new float[0];
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] values, int offsetSamples) { Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels)); return true; }
        public bool GetData(float[] values, int offsetSamples) { Array.Copy(data, offsetSamples * channels, values, 0, Math.Min(values.Length, data.Length - offsetSamples * channels)); return true; }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public sealed class AudioSource : Behaviour
    {
        float startedAt = -1f;
        bool paused;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        /// <summary>The clip that PlayOneShot played last, for a reader of the state.</summary>
        public AudioClip lastOneShot { get; private set; }
        public bool isPlaying => startedAt >= 0f && !paused && (loop || clip == null || Time.time - startedAt < clip.length);
        public float time { get => startedAt >= 0f ? Time.time - startedAt : 0f; set => startedAt = Time.time - value; }
        public void Play() { startedAt = Time.time; paused = false; }
        /// <summary>
        /// Play(ulong) and PlayDelayed start at once and ignore the delay, unlike Unity, which
        /// starts the clip after it.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void Stop() { startedAt = -1f; paused = false; }
        public void Pause() => paused = true;
        public void UnPause() => paused = false;
        public void PlayOneShot(AudioClip c) => lastOneShot = c;
        public void PlayOneShot(AudioClip c, float volumeScale) => lastOneShot = c;
        public static void PlayClipAtPoint(AudioClip c, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume) { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public enum AudioSpeakerMode { Mono = 1, Stereo = 2 }
    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize, sampleRate, numRealVoices, numVirtualVoices;
    }
    public static class AudioSettings
    {
        static AudioConfiguration config = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo, dspBufferSize = 1024, sampleRate = 44100, numRealVoices = 32, numVirtualVoices = 512 };
        public static int outputSampleRate { get => config.sampleRate; set => config.sampleRate = value; }
        public static AudioConfiguration GetConfiguration() => config;
        public static bool Reset(AudioConfiguration c) { config = c; return true; }
    }
}
