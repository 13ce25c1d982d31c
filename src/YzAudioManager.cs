/*
 * Persistent audio singleton: the first instance survives scene loads, creates its own looping
 * music source and non-looping effects source when none are assigned, and loads volumes and mute
 * flags from PlayerPrefs in Awake before Start applies them. Music and effects each have a volume
 * in 0..1 and a mute flag. Muting music sets its source volume to 0, while muted effects are not
 * played at all. Every public volume or mute setter applies the change at once and writes all four
 * settings back to PlayerPrefs. The named play methods send fixed clips through one PlaySFX path,
 * so effects overlap on the shared effects source.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 音频管理器 - 负责处理游戏中的背景音乐和音效播放
/// </summary>
public class YzAudioManager : MonoBehaviour
{
    [Header("音频源")]
    [SerializeField] private AudioSource musicSource;      // 背景音乐音频源
    [SerializeField] private AudioSource sfxSource;       // 音效音频源
    
    [Header("背景音乐")]
    [SerializeField] private AudioClip backgroundMusic;   // 背景音乐文件
    
    [Header("游戏音效")]
    [SerializeField] private AudioClip shootSound;        // 射击音效
    [SerializeField] private AudioClip enemyHitSound;     // 敌机被击中音效
    [SerializeField] private AudioClip enemyDestroySound; // 敌机被摧毁音效
    [SerializeField] private AudioClip gameOverSound;     // 游戏结束音效
    [SerializeField] private AudioClip powerUpSound;      // 获得道具音效
    
    [Header("音量设置")]
    [SerializeField] private float musicVolume = 0.7f;    // 音乐音量
    [SerializeField] private float sfxVolume = 0.8f;      // 音效音量
    
    // 单例实例
    public static YzAudioManager Instance { get; private set; }
    
    // 音频设置状态
    private bool isMusicMuted = false;
    private bool isSfxMuted = false;
    
    void Awake()
    {
        // 实现单例模式
        if (Instance == null)
        {
            Instance = this;
            // Keeps this object, and the child sources created below, alive across scene loads.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // 确保只有一个音频管理器实例
            Destroy(gameObject);
            // Returning keeps the duplicate from creating sources or reading settings before Unity
            // destroys it at the end of the frame.
            return;
        }
        
        // 初始化音频源
        InitializeAudioSources();
        
        // 加载音频设置
        LoadAudioSettings();
    }
    
    /// <summary>
    /// Volumes are applied here, after Awake has created the sources and loaded settings;
    /// Inspector-assigned sources keep their own volume until then.
    /// </summary>
    void Start()
    {
        // 应用音频设置
        ApplyVolumeSettings();
    }
    
    /// <summary>
    /// 初始化音频源
    /// </summary>
    private void InitializeAudioSources()
    {
        // 创建音乐音频源（如果未指定）
        if (musicSource == null)
        {
            // Generated sources are children, so they move across scene loads with this object.
            GameObject musicGameObject = new GameObject("MusicSource");
            musicGameObject.transform.SetParent(transform);
            musicSource = musicGameObject.AddComponent<AudioSource>();
            musicSource.loop = true; // 背景音乐默认循环播放
            musicSource.playOnAwake = false;
        }
        
        // 创建音效音频源（如果未指定）
        if (sfxSource == null)
        {
            GameObject sfxGameObject = new GameObject("SFXSource");
            sfxGameObject.transform.SetParent(transform);
            sfxSource = sfxGameObject.AddComponent<AudioSource>();
            sfxSource.loop = false; // 音效默认不循环
            sfxSource.playOnAwake = false;
        }
    }
    
    /// <summary>
    /// 加载音频设置
    /// </summary>
    private void LoadAudioSettings()
    {
        // 从PlayerPrefs加载音频设置，如果没有则使用默认值
        musicVolume = PlayerPrefs.GetFloat("YZ_MusicVolume", 0.7f);
        sfxVolume = PlayerPrefs.GetFloat("YZ_SFXVolume", 0.8f);
        // Any stored int other than 1 reads as unmuted.
        isMusicMuted = PlayerPrefs.GetInt("YZ_MusicMuted", 0) == 1;
        isSfxMuted = PlayerPrefs.GetInt("YZ_SFXMuted", 0) == 1;
    }
    
    /// <summary>
    /// 保存音频设置
    /// </summary>
    private void SaveAudioSettings()
    {
        PlayerPrefs.SetFloat("YZ_MusicVolume", musicVolume);
        PlayerPrefs.SetFloat("YZ_SFXVolume", sfxVolume);
        PlayerPrefs.SetInt("YZ_MusicMuted", isMusicMuted ? 1 : 0);
        PlayerPrefs.SetInt("YZ_SFXMuted", isSfxMuted ? 1 : 0);
        // Save writes the values to disk now instead of waiting for a normal application exit.
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// 应用音量设置
    /// </summary>
    private void ApplyVolumeSettings()
    {
        if (musicSource != null)
        {
            // Mute wins over volume: a muted source stays at 0 while musicVolume keeps the level
            // to restore on unmute.
            musicSource.volume = isMusicMuted ? 0f : musicVolume;
        }
        
        if (sfxSource != null)
        {
            sfxSource.volume = isSfxMuted ? 0f : sfxVolume;
        }
    }
    
    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void PlayBackgroundMusic()
    {
        // Missing sources or clips are logged as errors and the call returns without playing.
        if (musicSource == null)
        {
            Debug.LogError("【音频系统】音乐播放器为空，无法播放背景音乐！");
            return;
        }
        
        if (backgroundMusic == null)
        {
            Debug.LogError("【音频系统】背景音乐文件为空，无法播放！请在Inspector中设置backgroundMusic");
            return;
        }
        
        // While music is muted the source plays at volume zero (ApplyVolumeSettings), so unmuting
        // brings the music back.
        musicSource.clip = backgroundMusic;
        musicSource.Play();
    }
    
    /// <summary>
    /// 停止背景音乐
    /// </summary>
    public void StopBackgroundMusic()
    {
        if (musicSource != null)
        {
            musicSource.Stop();
        }
    }
    
    /// <summary>
    /// 暂停背景音乐
    /// </summary>
    public void PauseBackgroundMusic()
    {
        if (musicSource != null)
        {
            musicSource.Pause();
        }
    }
    
    /// <summary>
    /// 继续播放背景音乐
    /// </summary>
    public void ResumeBackgroundMusic()
    {
        if (musicSource != null)
        {
            // Resumes a source paused by PauseBackgroundMusic from the point where it stopped.
            musicSource.UnPause();
        }
    }
    
    /// <summary>
    /// 播放射击音效
    /// </summary>
    public void PlayShootSound()
    {
        PlaySFX(shootSound);
    }
    
    /// <summary>
    /// 播放敌机被击中音效
    /// </summary>
    public void PlayEnemyHitSound()
    {
        PlaySFX(enemyHitSound);
    }
    
    /// <summary>
    /// 播放敌机被摧毁音效
    /// </summary>
    public void PlayEnemyDestroySound()
    {
        PlaySFX(enemyDestroySound);
    }
    
    /// <summary>
    /// 播放游戏结束音效
    /// </summary>
    public void PlayGameOverSound()
    {
        PlaySFX(gameOverSound);
    }
    
    /// <summary>
    /// 播放获得道具音效
    /// </summary>
    public void PlayPowerUpSound()
    {
        PlaySFX(powerUpSound);
    }
    
    /// <summary>
    /// 播放音效片段
    /// </summary>
    private void PlaySFX(AudioClip clip)
    {
        // Muted effects are skipped, not played at zero volume; PlayOneShot lets several clips
        // overlap on the single effects source.
        if (sfxSource != null && clip != null && !isSfxMuted)
        {
            sfxSource.PlayOneShot(clip);
        }
    }
    
    /// <summary>
    /// 设置音乐音量
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        // Example: 1.4 becomes 1 and -0.2 becomes 0; while muted, the value is stored but the
        // source stays at 0.
        musicVolume = Mathf.Clamp01(volume);
        if (musicSource != null && !isMusicMuted)
        {
            musicSource.volume = musicVolume;
        }
        SaveAudioSettings();
    }
    
    /// <summary>
    /// 设置音效音量
    /// </summary>
    public void SetSFXVolume(float volume)
    {
        // Clamped like the music volume, and held back from the source while effects are muted.
        sfxVolume = Mathf.Clamp01(volume);
        if (sfxSource != null && !isSfxMuted)
        {
            sfxSource.volume = sfxVolume;
        }
        SaveAudioSettings();
    }
    
    /// <summary>
    /// 切换音乐静音状态
    /// </summary>
    public void ToggleMusicMute()
    {
        // Flips the flag, then reapplies both source volumes and saves.
        isMusicMuted = !isMusicMuted;
        ApplyVolumeSettings();
        SaveAudioSettings();
    }
    
    /// <summary>
    /// 切换音效静音状态
    /// </summary>
    public void ToggleSFXMute()
    {
        isSfxMuted = !isSfxMuted;
        ApplyVolumeSettings();
        SaveAudioSettings();
    }
    
    /// <summary>
    /// 设置音乐静音状态
    /// </summary>
    public void SetMusicMute(bool muted)
    {
        isMusicMuted = muted;
        ApplyVolumeSettings();
        SaveAudioSettings();
    }
    
    /// <summary>
    /// 设置音效静音状态
    /// </summary>
    public void SetSFXMute(bool muted)
    {
        isSfxMuted = muted;
        ApplyVolumeSettings();
        SaveAudioSettings();
    }
    
    /// <summary>
    /// 获取当前音乐音量
    /// </summary>
    public float MusicVolume => musicVolume;
    
    /// <summary>
    /// 获取当前音效音量
    /// </summary>
    public float SFXVolume => sfxVolume;
    
    /// <summary>
    /// 检查音乐是否静音
    /// </summary>
    public bool IsMusicMuted => isMusicMuted;
    
    /// <summary>
    /// 检查音效是否静音
    /// </summary>
    public bool IsSFXMuted => isSfxMuted;
    
    /// <summary>
    /// 检查背景音乐是否正在播放
    /// </summary>
    public bool IsBackgroundMusicPlaying => musicSource != null && musicSource.isPlaying;
    
    /// <summary>
    /// 清除静态实例引用（用于场景切换时）
    /// </summary>
    public static void ClearInstance()
    {
        if (Instance != null)
        {
            // Stops music and drops the reference without destroying the object; because Instance
            // is then null, its OnDestroy no longer saves settings.
            Instance.StopBackgroundMusic();
            Instance = null;
        }
    }
    
    /// <summary>
    /// 音频管理器销毁时保存设置
    /// </summary>
    private void OnDestroy()
    {
        // Saving here stores the active instance's settings even when the app closes without a setter call.
        // 设置Instance为null
        if (Instance == this)
        {
            // Saving is skipped for duplicates, so they cannot overwrite stored settings with
            // their own values.
            SaveAudioSettings();
            Instance = null;
        }
    }
}
