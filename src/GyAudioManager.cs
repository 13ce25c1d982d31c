/*
 * Creates two AudioSources on its own GameObject in Awake: a looping one for background music and
 * one for effects. Each play method does nothing when its clip is unassigned. Instance is set in
 * Awake, so the last one to wake wins, and that same object clears it in OnDestroy.
 */
using UnityEngine;

/// <summary>
/// 音频管理器 - 一个循环播放的背景音乐源和一个音效源
/// </summary>
public class GyAudioManager : MonoBehaviour
{
    public static GyAudioManager Instance { get; private set; }

    [Header("音频")]
    public AudioClip backgroundMusic;
    public AudioClip victorySound;

    private AudioSource musicSource;
    private AudioSource effectsSource;

    private void Awake()
    {
        Instance = this;

        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.loop = true;
        musicSource.playOnAwake = false;

        effectsSource = gameObject.AddComponent<AudioSource>();
        effectsSource.playOnAwake = false;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // 播放背景音乐（已在播放则不从头开始）
    public void PlayBackgroundMusic()
    {
        // The isPlaying check means repeated calls do not restart music that is already playing.
        if (backgroundMusic != null && !musicSource.isPlaying)
        {
            musicSource.clip = backgroundMusic;
            musicSource.Play();
        }
    }

    public void PlayVictorySound()
    {
        if (victorySound != null)
        {
            // PlayOneShot lets victory sounds overlap on the effects source, and Stop on that
            // source cuts them off.
            effectsSource.PlayOneShot(victorySound);
        }
    }

    public void StopAllSounds()
    {
        musicSource.Stop();
        effectsSource.Stop();
    }

    // 只停音效，背景音乐继续
    public void StopEffectsOnly()
    {
        effectsSource.Stop();
    }
}
