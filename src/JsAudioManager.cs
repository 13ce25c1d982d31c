/*
 * Holds a persistent audio singleton with one looping music source and one one-shot effects
 * source. Each source's volume is its own setting times masterVolume. Awake keeps the first
 * instance across scene loads, creates missing sources, and applies volumes and 2D settings; Start
 * then begins the background music when audio is enabled. Collision effects share a rate-limit
 * timestamp, and music pauses and resumes with application focus or pause. The whole object tears
 * itself down when a scene load leaves a scene whose name contains the substring checked in
 * OnSceneLoaded.
 */
using UnityEngine;

public class JsAudioManager : MonoBehaviour
{
    public static JsAudioManager Instance { get; private set; }

    [Header("音频源")]
    public AudioSource musicSource;
    public AudioSource sfxSource;
    
    [Header("音效资源")]
    public AudioClip ballCollisionClip;
    public AudioClip platformCollisionClip;
    public AudioClip gameOverClip;
    public AudioClip backgroundMusic;
    
    [Header("移动端音频设置")]
    public bool enableAudio = true; // 手机性能不够强可以关闭音频
    /// <summary>
    /// The setters clamp to 0..1, and each source uses the product of two values; for example,
    /// music 0.5 times master 0.8 gives 0.4.
    /// </summary>
    public float masterVolume = 1f;
    public float musicVolume = 0.5f;
    public float sfxVolume = 0.8f;

    // 其他变量
    private string currentSceneName;
    /// <summary>
    /// Set only when PauseAudio actually paused music that was playing, and cleared by ResumeAudio,
    /// so music that was stopped on purpose is not restarted.
    /// </summary>
    private bool wasPlayingBeforePause;
    private float originalMusicVolume;
    private float originalSfxVolume;
    private float sfxPlayInterval = 0.1f; // 音效播放最小间隔0.1秒
    /// <summary>
    /// Shared by both collision sounds, so a ball hit within 0.1 s of a platform hit is dropped as
    /// well; the game-over sound ignores this limit.
    /// </summary>
    private float lastSfxPlayTime;
    public bool muteOnFocusLost = true;
    
    private void Awake()
    {
        // Only the first instance subscribes to sceneLoaded and survives scene loads; later ones
        // destroy themselves before touching any audio.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            
            // 添加场景加载监听
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
            // Recorded so the first OnSceneLoaded can compare the scene being left with the new
            // one.
            currentSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            
            // 初始化音频设置
            InitializeAudioSettings();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    // 初始化音频设置
    private void InitializeAudioSettings()
    {
        // 确保音频源存在
        if (musicSource == null)
        {
            // Sources created here get loop and playOnAwake set, while sources assigned in the
            // Inspector keep their own settings.
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.loop = true;
            musicSource.playOnAwake = false;
        }
        
        if (sfxSource == null)
        {
            sfxSource = gameObject.AddComponent<AudioSource>();
            sfxSource.loop = false;
            sfxSource.playOnAwake = false;
        }
        
        // 保存原始音量
        originalMusicVolume = musicVolume;
        originalSfxVolume = sfxVolume;
        
        // 设置音量
        musicSource.volume = musicVolume * masterVolume;
        sfxSource.volume = sfxVolume * masterVolume;
        
        // 移动端优化
        OptimizeForMobile();
    }
    
    // 移动端优化
    private void OptimizeForMobile()
    {
        // 设置音频源属性以优化移动端性能
        if (musicSource != null)
        {
            musicSource.spatialBlend = 0f; // 2D音频
            // With spatialBlend at 0 the source plays fully 2D, so distance rolloff does not lower
            // its volume.
            musicSource.rolloffMode = AudioRolloffMode.Linear;
        }
        
        if (sfxSource != null)
        {
            sfxSource.spatialBlend = 0f; // 2D音频
            sfxSource.rolloffMode = AudioRolloffMode.Linear;
        }
    }
    
    private void Start()
    {
        // 播放背景音乐
        if (enableAudio)
        {
            PlayBackgroundMusic();
        }
    }
    
    // 应用获得焦点时恢复音频
    private void OnApplicationFocus(bool hasFocus)
    {
        // Focus and pause events both lead here; with muteOnFocusLost false, music keeps playing
        // in the background.
        if (muteOnFocusLost)
        {
            if (hasFocus)
            {
                ResumeAudio();
            }
            else
            {
                PauseAudio();
            }
        }
    }
    
    // 应用暂停时处理音频
    private void OnApplicationPause(bool pauseStatus)
    {
        if (muteOnFocusLost)
        {
            if (pauseStatus)
            {
                PauseAudio();
            }
            else
            {
                ResumeAudio();
            }
        }
    }
    
    // 暂停所有音频
    private void PauseAudio()
    {
        // The flag is left untouched when music is not playing, so a pause event arriving right
        // after a focus loss does not erase the record that music was playing.
        if (musicSource != null && musicSource.isPlaying)
        {
            wasPlayingBeforePause = true;
            musicSource.Pause();
        }
        else if (musicSource == null)
        {
            wasPlayingBeforePause = false;
        }
    }
    
    // 恢复音频
    private void ResumeAudio()
    {
        // Music resumes only if audio is still enabled; the flag is cleared either way, so a later
        // resume cannot replay it.
        if (enableAudio && wasPlayingBeforePause && musicSource != null)
        {
            musicSource.UnPause();
        }
        wasPlayingBeforePause = false;
    }
    
    // 场景加载时清理音频
    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        // 如果从小球场景切换到其他场景，销毁AudioManager
        if (currentSceneName.Contains("jisuxiaoqiu") && !scene.name.Contains("jisuxiaoqiu"))
        {
            // Leaving such a scene for one without the substring stops audio and destroys this
            // persistent object; moving between matching scenes keeps it.
            CleanupForSceneExit();
        }
        
        // Updated after the check so the next load compares against the scene just entered.
        currentSceneName = scene.name;
    }
    
    // 清理场景退出时的音频资源
    public void CleanupForSceneExit()
    {
        // 停止所有音频
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Stop();
        }
        
        if (sfxSource != null && sfxSource.isPlaying)
        {
            sfxSource.Stop();
        }
        
        // 移除场景监听
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        
        // 清除实例
        Instance = null;
        
        // 销毁对象
        if (gameObject != null)
        {
            // Destroy takes effect at the end of the frame; OnDestroy then unsubscribes again,
            // which does nothing the second time.
            Destroy(gameObject);
        }
    }
    
    // 销毁时移除监听
    private void OnDestroy()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        
        // 确保清除实例引用
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    // 播放球与钢筋碰撞音效
    public void PlayBallCollisionSound()
    {
        if (!enableAudio || ballCollisionClip == null || sfxSource == null)
            return;
        
        // 优化：音效播放频率控制
        if (Time.time - lastSfxPlayTime < sfxPlayInterval)
            return;
        
        // Example: hits at 1.00 s and 1.05 s play only the first sound, while a hit at 1.12 s
        // plays.
        sfxSource.PlayOneShot(ballCollisionClip);
        lastSfxPlayTime = Time.time;
    }
    
    // 播放球与平台碰撞音效
    public void PlayPlatformCollisionSound()
    {
        if (!enableAudio || platformCollisionClip == null || sfxSource == null)
            return;
        
        // 优化：音效播放频率控制
        if (Time.time - lastSfxPlayTime < sfxPlayInterval)
            return;
        
        sfxSource.PlayOneShot(platformCollisionClip);
        lastSfxPlayTime = Time.time;
    }
    
    // 播放游戏结束音效
    public void PlayGameOverSound()
    {
        if (!enableAudio || gameOverClip == null || sfxSource == null)
            return;
        
        sfxSource.PlayOneShot(gameOverClip);
    }
    
    // 播放背景音乐
    public void PlayBackgroundMusic()
    {
        if (!enableAudio || backgroundMusic == null || musicSource == null)
            return;
        
        // Does nothing while music is already playing, so repeated calls never restart the track;
        // the volume is reapplied only when the track starts.
        if (!musicSource.isPlaying)
        {
            musicSource.clip = backgroundMusic;
            musicSource.volume = musicVolume * masterVolume;
            musicSource.Play();
        }
    }
    
    // 停止背景音乐
    public void StopBackgroundMusic()
    {
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Stop();
        }
    }
    
    // 设置主音量
    public void SetMasterVolume(float volume)
    {
        // Reapplies both products so a master change takes effect at once; 0.5 gives music 0.25
        // and effects 0.4 with the default volumes.
        masterVolume = Mathf.Clamp01(volume);
        
        if (musicSource != null)
        {
            musicSource.volume = musicVolume * masterVolume;
        }
        
        if (sfxSource != null)
        {
            sfxSource.volume = sfxVolume * masterVolume;
        }
    }
    
    // 设置音乐音量
    public void SetMusicVolume(float volume)
    {
        musicVolume = Mathf.Clamp01(volume);
        
        if (musicSource != null)
        {
            musicSource.volume = musicVolume * masterVolume;
        }
    }
    
    // 设置音效音量
    public void SetSFXVolume(float volume)
    {
        sfxVolume = Mathf.Clamp01(volume);
        
        if (sfxSource != null)
        {
            sfxSource.volume = sfxVolume * masterVolume;
        }
    }
    
    // 切换音频开关
    public void ToggleAudio()
    {
        // Disabling stops the music rather than pausing it, so re-enabling starts the track from
        // the beginning.
        enableAudio = !enableAudio;
        
        if (!enableAudio)
        {
            StopBackgroundMusic();
        }
        else
        {
            PlayBackgroundMusic();
        }
    }
    
    // 静音所有音频
    public void MuteAll()
    {
        if (musicSource != null)
        {
            // Muting is separate from enableAudio: muted sources keep playing silently, and calls
            // still pass the enableAudio checks.
            musicSource.mute = true;
        }
        
        if (sfxSource != null)
        {
            sfxSource.mute = true;
        }
    }
    
    // 取消静音
    public void UnmuteAll()
    {
        if (musicSource != null)
        {
            musicSource.mute = false;
        }
        
        if (sfxSource != null)
        {
            sfxSource.mute = false;
        }
    }
}
