/*
 * Plays placement and result clips through a small round-robin pool of 2D AudioSources on this
 * GameObject. Like the game manager, it keeps the first instance in Instance and destroys later
 * copies. PlaySound ignores calls while disabled or uninitialised, for a null clip, or when the
 * same clip repeats within 0.05 s, then picks an idle source. The effective volume is the master
 * volume times the effect volume, reapplied on every play and by the setters. Application pause
 * and focus callbacks pause and resume the whole pool.
 */
using UnityEngine;
using System;

/// <summary>
/// 围棋游戏音效管理器
/// </summary>
public class GoSoundManager : MonoBehaviour
{
    [Header("音效资源")]
    [Tooltip("黑子落子音效")]
    public AudioClip blackPieceSound;
    
    [Tooltip("白子落子音效")]
    public AudioClip whitePieceSound;
    
    [Tooltip("游戏胜利音效")]
    public AudioClip winSound;
    
    [Tooltip("游戏失败音效")]
    public AudioClip loseSound;
    
    [Header("移动端音效设置")]
    [Tooltip("启用音效")]
    public bool soundEnabled = true;
    
    [Tooltip("主音量（0-1）")]
    [Range(0f, 1f)]
    public float masterVolume = 1f;
    
    [Tooltip("音效音量（0-1）")]
    [Range(0f, 1f)]
    public float sfxVolume = 0.8f;
    
    [Tooltip("音效池大小（用于同时播放多个音效）")]
    [Range(1, 5)]
    public int audioSourcePoolSize = 3;
    
    // 单例模式
    public static GoSoundManager Instance { get; private set; }
    
    // 音源组件
    private AudioSource mainAudioSource;
    private AudioSource[] audioSourcePool;
    /// <summary>
    /// Slot where the next search for an idle source begins.
    /// </summary>
    private int currentPoolIndex = 0;
    
    // 音效状态
    private bool isInitialized = false;
    
    /// <summary>
    /// 初始化
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            InitializeAudioSources();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// 初始化音源池
    /// </summary>
    private void InitializeAudioSources()
    {
        // 创建主音源
        mainAudioSource = GetComponent<AudioSource>();
        if (mainAudioSource == null)
        {
            mainAudioSource = gameObject.AddComponent<AudioSource>();
        }
        ConfigureAudioSource(mainAudioSource);
        
        // 创建音源池
        audioSourcePool = new AudioSource[audioSourcePoolSize];
        for (int i = 0; i < audioSourcePoolSize; i++)
        {
            if (i == 0)
            {
                audioSourcePool[i] = mainAudioSource;
            }
            else
            {
                audioSourcePool[i] = gameObject.AddComponent<AudioSource>();
                ConfigureAudioSource(audioSourcePool[i]);
            }
        }
        
        isInitialized = true;
    }
    
    /// <summary>
    /// 配置音源参数
    /// </summary>
    private void ConfigureAudioSource(AudioSource audioSource)
    {
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        // For example, 1 × 0.8 gives 0.8 and 0.5 × 0.8 gives 0.4.
        audioSource.volume = masterVolume * sfxVolume;
        audioSource.dopplerLevel = 0f;
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.spatialBlend = 0f; // 2D音效
    }
    
    /// <summary>
    /// 播放黑子落子音效
    /// </summary>
    public void PlayBlackPieceSound()
    {
        PlaySound(blackPieceSound);
    }
    
    /// <summary>
    /// 播放白子落子音效
    /// </summary>
    public void PlayWhitePieceSound()
    {
        PlaySound(whitePieceSound);
    }
    
    /// <summary>
    /// 播放胜利音效
    /// </summary>
    public void PlayWinSound()
    {
        PlaySound(winSound);
    }
    
    /// <summary>
    /// 播放失败音效
    /// </summary>
    public void PlayLoseSound()
    {
        PlaySound(loseSound);
    }
    
    private float lastSoundTime = 0f;
    private AudioClip lastSoundClip = null;
    /// <summary>
    /// Applies per clip: the same clip within 0.05 s is dropped, while a different clip plays at
    /// once.
    /// </summary>
    private const float soundCooldown = 0.05f; // 音效冷却时间，防止音效重叠

    /// <summary>
    /// 播放指定音效
    /// </summary>
    private void PlaySound(AudioClip clip)
    {
        if (!soundEnabled || !isInitialized || clip == null)
            return;
            
        // 检查冷却时间，防止音效重叠
        if (clip == lastSoundClip && Time.time - lastSoundTime < soundCooldown)
            return;
        
        AudioSource audioSource = GetAvailableAudioSource();
        if (audioSource != null)
        {
            // 更新音量（以防音量设置改变）
            audioSource.volume = masterVolume * sfxVolume;
            audioSource.PlayOneShot(clip);
            
            lastSoundTime = Time.time;
            lastSoundClip = clip;
        }
    }
    
    /// <summary>
    /// 获取可用的音源
    /// </summary>
    private AudioSource GetAvailableAudioSource()
    {
        // 查找第一个未播放的音源
        for (int i = 0; i < audioSourcePoolSize; i++)
        {
            int index = (currentPoolIndex + i) % audioSourcePoolSize;
            AudioSource source = audioSourcePool[index];
            if (source != null && !source.isPlaying)
            {
                currentPoolIndex = (index + 1) % audioSourcePoolSize;
                return source;
            }
        }
        
        // 如果都在播放中，返回第一个音源
        currentPoolIndex = 1 % audioSourcePoolSize;
        return audioSourcePool[0];
    }
    
    /// <summary>
    /// 设置音效启用状态
    /// </summary>
    public void SetSoundEnabled(bool enabled)
    {
        soundEnabled = enabled;
        // Disabling also cuts sounds already playing. Enabling only allows future plays.
        if (!enabled && isInitialized)
        {
            StopAllSounds();
        }
    }
    
    /// <summary>
    /// 设置主音量
    /// </summary>
    public void SetMasterVolume(float volume)
    {
        // Out-of-range input is clamped: 1.4 becomes 1 and -0.2 becomes 0.
        masterVolume = Mathf.Clamp01(volume);
        UpdateAllAudioSourceVolumes();
    }
    
    /// <summary>
    /// 设置音效音量
    /// </summary>
    public void SetSFXVolume(float volume)
    {
        sfxVolume = Mathf.Clamp01(volume);
        UpdateAllAudioSourceVolumes();
    }
    
    /// <summary>
    /// 更新所有音源的音量
    /// </summary>
    private void UpdateAllAudioSourceVolumes()
    {
        // Before Awake the values are still stored and are applied when sources are configured or
        // on the next play.
        if (!isInitialized) return;
        
        float effectiveVolume = masterVolume * sfxVolume;
        foreach (AudioSource source in audioSourcePool)
        {
            if (source != null)
            {
                source.volume = effectiveVolume;
            }
        }
    }
    
    /// <summary>
    /// 停止所有音效
    /// </summary>
    public void StopAllSounds()
    {
        if (!isInitialized) return;
        
        foreach (AudioSource source in audioSourcePool)
        {
            if (source != null && source.isPlaying)
            {
                source.Stop();
            }
        }
    }
    
    /// <summary>
    /// 暂停所有音效
    /// </summary>
    public void PauseAllSounds()
    {
        if (!isInitialized) return;
        
        foreach (AudioSource source in audioSourcePool)
        {
            if (source != null && source.isPlaying)
            {
                source.Pause();
            }
        }
    }
    
    /// <summary>
    /// 继续所有音效
    /// </summary>
    public void ResumeAllSounds()
    {
        if (!isInitialized) return;
        
        foreach (AudioSource source in audioSourcePool)
        {
            if (source != null)
            {
                // Calls UnPause on every source, not only the ones that were paused.
                source.UnPause();
            }
        }
    }
    
    /// <summary>
    /// 获取当前声音状态
    /// </summary>
    public bool IsSoundEnabled()
    {
        return soundEnabled;
    }
    
    /// <summary>
    /// 获取主音量
    /// </summary>
    public float GetMasterVolume()
    {
        return masterVolume;
    }
    
    /// <summary>
    /// 获取音效音量
    /// </summary>
    public float GetSFXVolume()
    {
        return sfxVolume;
    }
    
    /// <summary>
    /// 应用程序暂停时暂停音效，恢复时继续
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Pausing and losing focus both lead to PauseAllSounds, and resuming or regaining focus
        // both lead to ResumeAllSounds.
        if (pauseStatus)
        {
            PauseAllSounds();
        }
        else
        {
            ResumeAllSounds();
        }
    }
    
    /// <summary>
    /// 应用程序获得焦点时恢复音效，失去焦点时暂停
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            ResumeAllSounds();
        }
        else
        {
            PauseAllSounds();
        }
    }
    
    /// <summary>
    /// 场景销毁时清理音频资源
    /// </summary>
    private void OnDestroy()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 取消所有Invoke调用
        CancelInvoke();
        
        // 停止所有音效
        StopAllSounds();
        
        // 清理静态引用
        if (Instance == this)
        {
            Instance = null;
        }
        
        // 清理音源池
        CleanupAudioSourcePool();
        
        // 置空组件引用
        mainAudioSource = null;
        isInitialized = false;
        
        Debug.Log("[GoSoundManager] 音效资源已完全清理");
    }
    
    /// <summary>
    /// Stops each source and drops the array references. The components themselves go away with
    /// this GameObject.
    /// </summary>
    private void CleanupAudioSourcePool()
    {
        if (audioSourcePool != null)
        {
            for (int i = 0; i < audioSourcePool.Length; i++)
            {
                if (audioSourcePool[i] != null)
                {
                    audioSourcePool[i].Stop();
                    audioSourcePool[i] = null;
                }
            }
            audioSourcePool = null;
        }
    }
}
