/*
 * Plays sound effects and background music through two AudioSources, reached through a single
 * instance. Awake keeps the first instance and then creates whichever source was not assigned: an
 * effects source that does not play on awake, and a looping music source. Each Play method does
 * nothing when its clip or source is missing. Effects use PlayOneShot, so several can overlap on
 * one source, and music starts only when the music source is idle.
 */
using UnityEngine;

/// <summary>
/// 音频管理器
/// </summary>
public class yqzdlAudioManager : MonoBehaviour
{
    /// <summary>
    /// The setter is private, so only Awake and OnDestroy change it.
    /// </summary>
    public static yqzdlAudioManager Instance { get; private set; }
    
    [Header("音效资源")]
    [SerializeField] private AudioClip sheepSound;
    [SerializeField] private AudioClip wolfSound;
    [SerializeField] private AudioClip victorySound;
    [SerializeField] private AudioClip failSound;
    [SerializeField] private AudioClip bgmClip;
    
    [Header("音频播放器")]
    [SerializeField] private AudioSource sfxAudioSource;
    [SerializeField] private AudioSource bgmAudioSource;
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        
        // 创建音效播放器
        if (sfxAudioSource == null)
        {
            sfxAudioSource = gameObject.AddComponent<AudioSource>();
            sfxAudioSource.playOnAwake = false;
        }
        
        // 创建BGM播放器
        if (bgmAudioSource == null)
        {
            bgmAudioSource = gameObject.AddComponent<AudioSource>();
            bgmAudioSource.playOnAwake = false;
            bgmAudioSource.loop = true;
        }
    }
    
    /// <summary>
    /// 播放羊的音效
    /// </summary>
    public void PlaySheepSound()
    {
        if (sheepSound != null && sfxAudioSource != null)
        {
            sfxAudioSource.PlayOneShot(sheepSound);
        }
    }
    
    /// <summary>
    /// 播放狼的音效
    /// </summary>
    public void PlayWolfSound()
    {
        if (wolfSound != null && sfxAudioSource != null)
        {
            sfxAudioSource.PlayOneShot(wolfSound);
        }
    }
    
    /// <summary>
    /// 播放胜利音效
    /// </summary>
    public void PlayVictorySound()
    {
        if (victorySound != null && sfxAudioSource != null)
        {
            sfxAudioSource.PlayOneShot(victorySound);
        }
    }
    
    /// <summary>
    /// 播放失败音效
    /// </summary>
    public void PlayFailSound()
    {
        if (failSound != null && sfxAudioSource != null)
        {
            sfxAudioSource.PlayOneShot(failSound);
        }
    }
    
    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void PlayBGM()
    {
        if (bgmClip != null && bgmAudioSource != null)
        {
            // While music is already playing, a call does nothing even if bgmClip has changed; the
            // clip is assigned only when playback starts.
            if (!bgmAudioSource.isPlaying)
            {
                bgmAudioSource.clip = bgmClip;
                bgmAudioSource.Play();
            }
        }
    }
    
    /// <summary>
    /// 停止背景音乐
    /// </summary>
    public void StopBGM()
    {
        // The isPlaying check makes a call on silent music a no-op.
        if (bgmAudioSource != null && bgmAudioSource.isPlaying)
        {
            bgmAudioSource.Stop();
        }
    }
    
    /// <summary>
    /// 停止所有音效
    /// </summary>
    public void StopAllSounds()
    {
        // Stops the effects source first and then the music through StopBGM.
        if (sfxAudioSource != null)
        {
            sfxAudioSource.Stop();
        }
        StopBGM();
    }
    
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
