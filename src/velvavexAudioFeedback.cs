/*
 * Plays answer and click feedback through the required AudioSource. Each public Play method
 * returns at once when enableAudio is off. It plays its assigned clip at its own volume when one
 * is set, and otherwise asks PlayBeep to synthesize a short sine tone: 800 Hz for 0.15 s on
 * correct, 300 Hz for 0.2 s on incorrect, and 500 Hz for 0.08 s on click.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class velvavexAudioFeedback : MonoBehaviour
{
    [Header("音效设置")]
    [Tooltip("正确答案音效（可选，留空则使用合成音）")]
    public AudioClip correctSound;
    [Tooltip("错误答案音效（可选，留空则使用合成音）")]
    public AudioClip incorrectSound;
    [Tooltip("按钮点击音效（可选，留空则使用合成音）")]
    public AudioClip clickSound;

    [Header("音量设置")]
    [Range(0f, 1f)]
    public float correctVolume = 0.5f;
    [Range(0f, 1f)]
    public float incorrectVolume = 0.5f;
    [Range(0f, 1f)]
    public float clickVolume = 0.3f;

    [Header("启用开关")]
    public bool enableAudio = true;

    private AudioSource audioSource;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        // Turned off so the source makes no sound until a Play method calls PlayOneShot.
        audioSource.playOnAwake = false;
    }

    public void PlayCorrectSound()
    {
        if (!enableAudio) return;

        if (correctSound != null)
        {
            audioSource.PlayOneShot(correctSound, correctVolume);
        }
        else
        {
            PlayBeep(800, 0.15f, correctVolume);
        }
    }

    public void PlayIncorrectSound()
    {
        if (!enableAudio) return;

        if (incorrectSound != null)
        {
            audioSource.PlayOneShot(incorrectSound, incorrectVolume);
        }
        else
        {
            PlayBeep(300, 0.2f, incorrectVolume);
        }
    }

    /// <summary>
    /// Builds a mono 44.1 kHz clip, so 0.15 s gives 6615 samples. A half-sine envelope lifts the
    /// tone from zero to full and back to zero, so it starts and ends silently.
    /// </summary>
    private void PlayBeep(float frequency, float duration, float volume)
    {
        int sampleRate = 44100;
        int sampleCount = Mathf.RoundToInt(sampleRate * duration);
        float[] samples = new float[sampleCount];

        for (int i = 0; i < sampleCount; i++)
        {
            float t = (float)i / sampleRate;
            float envelope = Mathf.Sin(Mathf.PI * i / sampleCount);
            samples[i] = Mathf.Sin(2 * Mathf.PI * frequency * t) * envelope;
        }

        AudioClip beepClip = AudioClip.Create("Beep", sampleCount, 1, sampleRate, false);
        beepClip.SetData(samples, 0);
        audioSource.PlayOneShot(beepClip, volume);
    }

    public void PlayClickSound()
    {
        if (!enableAudio) return;

        if (clickSound != null)
        {
            audioSource.PlayOneShot(clickSound, clickVolume);
        }
        else
        {
            PlayBeep(500, 0.08f, clickVolume);
        }
    }

    public void ToggleAudio(bool enabled)
    {
        enableAudio = enabled;
    }
}
