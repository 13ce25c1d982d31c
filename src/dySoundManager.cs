/*
 * A singleton that plays an eat sound through one AudioSource, at most once per 0.1 seconds, and
 * saves the sound switch and master volume in PlayerPrefs. Awake claims Instance, removes
 * duplicates, ensures an AudioSource exists and sets it up as a non-looping 2D source. Start then
 * overwrites the switch and volume with saved values, so the Inspector values only matter before
 * anything has been saved. Each setter saves right away.
 */
using UnityEngine;

public class dySoundManager : MonoBehaviour
{
    public static dySoundManager Instance { get; private set; }
    
    [Header("音效设置")]
    public AudioClip eatSound;              // 吃鱼音效
    public float masterVolume = 1f;         // 主音量
    public bool soundEnabled = true;        // 音效开关
    
    // 音频源
    private AudioSource audioSource;
    
    // 音效播放状态
    private float lastEatSoundTime;
    /// <summary>
    /// Measured against Time.time, which is scaled game time, so the throttle follows time scale.
    /// </summary>
    private const float MIN_SOUND_INTERVAL = 0.1f; // 最小音效播放间隔
    
    void Awake()
    {
        // 单例模式
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // The entire duplicate GameObject is removed. Returning stops it from configuring an
            // audio source.
            Destroy(gameObject);
            return;
        }
        
        // 获取或创建音频源组件
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        
        // 初始化音频源设置
        InitializeAudioSettings();
    }
    
    void Start()
    {
        // 加载保存的音频设置
        LoadAudioSettings();
    }
    
    // 初始化音频设置
    void InitializeAudioSettings()
    {
        if (audioSource != null)
        {
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.volume = masterVolume;
            audioSource.spatialBlend = 0f; // 2D音效
            audioSource.rolloffMode = AudioRolloffMode.Linear;
        }
    }
    
    // 加载音频设置
    void LoadAudioSettings()
    {
        // Load and Save use the same keys. A default of 1 means sound starts enabled before
        // anything is saved.
        soundEnabled = PlayerPrefs.GetInt("SoundEnabled", 1) == 1;
        masterVolume = PlayerPrefs.GetFloat("MasterVolume", 1f);
        
        if (audioSource != null)
        {
            audioSource.volume = masterVolume;
        }
    }
    
    // 保存音频设置
    void SaveAudioSettings()
    {
        PlayerPrefs.SetInt("SoundEnabled", soundEnabled ? 1 : 0);
        PlayerPrefs.SetFloat("MasterVolume", masterVolume);
        PlayerPrefs.Save();
    }
    
    // 播放吃鱼音效
    public void PlayEatSound()
    {
        if (!soundEnabled || audioSource == null || eatSound == null)
            return;
        
        // 检查播放间隔，避免音效过于频繁
        if (Time.time - lastEatSoundTime < MIN_SOUND_INTERVAL)
            return;
        
        lastEatSoundTime = Time.time;
        audioSource.PlayOneShot(eatSound, masterVolume);
    }
    
    // 设置主音量
    public void SetMasterVolume(float volume)
    {
        // Values outside 0..1 are clamped, e.g. 1.4 becomes 1 and -0.2 becomes 0.
        masterVolume = Mathf.Clamp01(volume);
        if (audioSource != null)
        {
            audioSource.volume = masterVolume;
        }
        SaveAudioSettings();
    }
    
    // 切换音效开关
    public void ToggleSound()
    {
        // Only future PlayEatSound calls are gated; a sound already playing is not affected.
        soundEnabled = !soundEnabled;
        SaveAudioSettings();
    }
    
    // 设置音效开关
    public void SetSoundEnabled(bool enabled)
    {
        soundEnabled = enabled;
        SaveAudioSettings();
    }
    
    // 销毁时清理
    void OnDestroy()
    {
        if (Instance == this)
        {
            // Releasing the slot lets a later instance become the singleton.
            Instance = null;
        }
    }
    
    // 停止所有音效
    public void StopAllSounds()
    {
        if (audioSource != null)
        {
            audioSource.Stop();
        }
    }
    
    // 暂停所有音效
    public void PauseAllSounds()
    {
        if (audioSource != null)
        {
            audioSource.Pause();
        }
    }
    
    // 恢复播放
    public void ResumeAllSounds()
    {
        if (audioSource != null)
        {
            audioSource.UnPause();
        }
    }
    
    // 检查音效是否开启
    public bool IsSoundEnabled()
    {
        return soundEnabled;
    }
    
    // 获取当前主音量
    public float GetMasterVolume()
    {
        return masterVolume;
    }
}
