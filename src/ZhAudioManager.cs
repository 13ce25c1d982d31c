/*
 * Plays one looping background clip on an AudioSource and reacts when the app goes to the
 * background or loses focus. Start sets up the source once. A caller then asks for playback
 * through PlayBackgroundMusic, which can rebuild the source and fall back to clips in Resources
 * when none is assigned. The pause, focus and volume handlers share audioSource, originalVolume
 * and wasPlayingBeforePause, so the volume restored on focus is whatever SetVolume or
 * initialization last stored. When enableAudioOnMobile is false, the source is never created and
 * each playback call returns early.
 */
using UnityEngine;

/// <summary>
/// 音频管理器
/// 负责游戏背景音乐的播放和管理
/// </summary>
public class ZhAudioManager : MonoBehaviour
{
    [Header("背景音乐设置")]
    public AudioClip backgroundMusic; // 背景音乐文件
    /// <summary>
    /// InitializeAudio copies this to the source and to originalVolume; changing the field at
    /// runtime reaches the source only through SetVolume or a later re-initialization.
    /// </summary>
    public float musicVolume = 0.5f; // 音乐音量
    public bool playOnStart = true; // 启动时播放音乐
    
    [Header("移动端音频设置")]
    public bool enableAudioOnMobile = true; // 移动端音频开关
    public bool muteOnFocusLoss = true; // 失去焦点时静音
    /// <summary>
    /// Gates both halves of OnApplicationPause: with it off, the source neither pauses nor records
    /// whether it was playing.
    /// </summary>
    public bool pauseOnAppPause = true; // 应用暂停时暂停音频
    
    private AudioSource audioSource; // 音频源组件
    private bool isInitialized = false; // 初始化标志
    /// <summary>
    /// Set only when the app goes to the background with pauseOnAppPause on, and read on return so
    /// that music stopped before backgrounding is not resumed.
    /// </summary>
    private bool wasPlayingBeforePause = false; // 应用暂停前是否在播放
    /// <summary>
    /// Volume restored when focus returns; kept equal to musicVolume by InitializeAudio and
    /// SetVolume, while the source's own volume may sit at 0 during focus loss.
    /// </summary>
    private float originalVolume = 0.5f; // 原始音量
    
    void Start()
    {
        // 安全初始化，避免Android上的问题
        if (!isInitialized)
        {
            InitializeAudio();
            // Set even when InitializeAudio returns early, so the lifecycle handlers still run
            // later and simply find audioSource null.
            isInitialized = true;
        }
    }
    
    /// <summary>
    /// 初始化音频（Android安全版本）
    /// </summary>
    private void InitializeAudio()
    {
        Debug.Log("[ZhAudioManager] 开始初始化音频系统...");
        
        // 检查移动端音频支持
        if (!enableAudioOnMobile)
        {
            Debug.Log("[ZhAudioManager] 移动端音频已禁用，跳过音频初始化");
            // Returning here leaves audioSource null; PlayBackgroundMusic checks the same flag
            // first, so it never tries to rebuild the source in this mode.
            return;
        }
        
        // 获取或创建AudioSource组件
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            Debug.Log("[ZhAudioManager] 未找到AudioSource组件，正在创建新的AudioSource");
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        else
        {
            Debug.Log("[ZhAudioManager] 找到现有AudioSource组件");
        }
        
        // 设置音频源属性
        audioSource.clip = backgroundMusic;
        audioSource.volume = musicVolume;
        audioSource.loop = true; // 背景音乐循环播放
        audioSource.playOnAwake = false; // 不在Awake时播放，由游戏管理器控制
        audioSource.priority = 128; // 设置中等优先级
        audioSource.dopplerLevel = 0f; // 禁用多普勒效果，适合2D游戏
        
        // 保存原始音量
        originalVolume = musicVolume;
        
        // 调试信息
        Debug.Log("[ZhAudioManager] AudioSource配置完成:");
        Debug.Log("  - 音频文件: " + (backgroundMusic != null ? backgroundMusic.name : "未设置"));
        Debug.Log($"  - 音量: {musicVolume}");
        Debug.Log($"  - 循环播放: {audioSource.loop}");
        Debug.Log($"  - 自动播放: {audioSource.playOnAwake}");
        Debug.Log("[ZhAudioManager] 音频系统初始化完成，等待用户交互后播放背景音乐");
        
        // 检查音频文件是否正确分配
        if (backgroundMusic == null)
        {
            Debug.LogWarning("[ZhAudioManager] 警告：backgroundMusic字段为空！");
            Debug.LogWarning("请在Inspector中设置音频文件，或确保Resources文件夹中有默认音频文件");
        }
    }
    
    /// <summary>
    /// 检查移动端音频支持
    /// </summary>
    private bool CheckMobileAudioSupport()
    {
        return enableAudioOnMobile;
    }
    
    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void PlayBackgroundMusic()
    {
        // 检查音频支持
        if (!enableAudioOnMobile)
        {
            Debug.Log("[ZhAudioManager] 移动端音频已禁用，跳过播放");
            return;
        }
        
        // 确保AudioSource已初始化
        if (audioSource == null)
        {
            Debug.LogError("[ZhAudioManager] AudioSource为空，尝试重新初始化音频系统");
            // Rebuilds the source, for example after CleanupAudio set audioSource to null; the
            // second null check covers the early return in InitializeAudio.
            InitializeAudio();
            
            if (audioSource == null)
            {
                Debug.LogError("[ZhAudioManager] 重新初始化失败，无法播放背景音乐");
                return;
            }
        }
        
        // 检查音频文件
        if (backgroundMusic == null)
        {
            Debug.LogWarning("[ZhAudioManager] 背景音乐AudioClip为空，尝试从Resources文件夹加载默认音频");
            // The loader assigns backgroundMusic itself, so success is detected by re-checking the
            // field rather than by a return value.
            TryLoadDefaultBackgroundMusic();
            
            if (backgroundMusic == null)
            {
                Debug.LogError("[ZhAudioManager] 无法加载背景音乐，请检查：");
                Debug.LogError("1. Inspector中是否设置了backgroundMusic字段");
                Debug.LogError("2. Resources文件夹中是否有名为'DefaultBGM'的音频文件");
                Debug.LogError("3. 音频文件格式是否正确（推荐.mp3或.wav）");
                return;
            }
        }
        
        // 确保音频源配置正确
        if (audioSource.clip != backgroundMusic)
        {
            audioSource.clip = backgroundMusic;
            Debug.Log("[ZhAudioManager] 已设置音频文件: " + backgroundMusic.name);
        }
        
        // 播放背景音乐
        if (!audioSource.isPlaying)
        {
            audioSource.Play();
            Debug.Log($"[ZhAudioManager] 背景音乐开始播放: {backgroundMusic.name}, 音量: {audioSource.volume}");
        }
        else
        {
            Debug.Log("[ZhAudioManager] 背景音乐已经在播放中: " + backgroundMusic.name);
        }
    }
    
    /// <summary>
    /// 尝试加载默认背景音乐
    /// </summary>
    private void TryLoadDefaultBackgroundMusic()
    {
        try
        {
            // 尝试从Resources文件夹加载音频
            string[] possiblePaths = { "DefaultBGM", "BackgroundMusic", "BGM", "Music" };
            
            foreach (string path in possiblePaths)
            {
                AudioClip loadedClip = Resources.Load<AudioClip>(path);
                if (loadedClip != null)
                {
                    backgroundMusic = loadedClip;
                    Debug.Log($"[ZhAudioManager] 成功从Resources加载背景音乐: {path}");
                    return;
                }
            }
            
            Debug.LogWarning("[ZhAudioManager] 未在Resources文件夹中找到默认背景音乐文件");
        }
        catch (System.Exception e)
        {
            Debug.LogError("[ZhAudioManager] 加载默认背景音乐时发生错误: " + e.Message);
        }
    }
    
    /// <summary>
    /// 停止背景音乐
    /// </summary>
    public void StopBackgroundMusic()
    {
        if (audioSource != null)
        {
            audioSource.Stop();
        }
    }
    
    /// <summary>
    /// 暂停背景音乐
    /// </summary>
    public void PauseBackgroundMusic()
    {
        if (audioSource != null && audioSource.isPlaying)
        {
            audioSource.Pause();
        }
    }
    
    /// <summary>
    /// 恢复背景音乐
    /// </summary>
    public void ResumeBackgroundMusic()
    {
        if (audioSource != null)
        {
            audioSource.UnPause();
        }
    }
    
    /// <summary>
    /// 设置音量
    /// </summary>
    public void SetVolume(float volume)
    {
        // Clamp01 keeps the value in 0..1, e.g. 1.4 becomes 1 and -0.2 becomes 0; originalVolume
        // is updated too, so a later focus regain restores the new level.
        musicVolume = Mathf.Clamp01(volume);
        originalVolume = musicVolume;
        if (audioSource != null)
        {
            audioSource.volume = musicVolume;
        }
    }
    
    /// <summary>
    /// 停止所有音频
    /// </summary>
    public void StopAllAudio()
    {
        StopBackgroundMusic();
    }
    
    /// <summary>
    /// 检查音频状态（调试用）
    /// </summary>
    public void CheckAudioStatus()
    {
        Debug.Log("=== 音频系统状态检查 ===");
        Debug.Log($"音频系统已初始化: {isInitialized}");
        Debug.Log($"移动端音频启用: {enableAudioOnMobile}");
        Debug.Log($"AudioSource存在: {audioSource != null}");
        Debug.Log("背景音乐文件: " + (backgroundMusic != null ? backgroundMusic.name : "未设置"));
        
        if (audioSource != null)
        {
            Debug.Log($"AudioSource状态:");
            Debug.Log($"  - 正在播放: {audioSource.isPlaying}");
            Debug.Log($"  - 音量: {audioSource.volume}");
            Debug.Log($"  - 音频片段: " + (audioSource.clip != null ? audioSource.clip.name : "未设置"));
            Debug.Log($"  - 循环: {audioSource.loop}");
            Debug.Log($"  - 静音: {audioSource.mute}");
        }
        
        Debug.Log("========================");
    }
    
    /// <summary>
    /// 应用暂停事件
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!isInitialized)
        {
            return;
        }
        
        if (pauseStatus)
        {
            // 应用进入后台
            if (pauseOnAppPause)
            {
                // Captured before pausing, because after Pause isPlaying reports false and the
                // earlier state would be lost.
                wasPlayingBeforePause = (audioSource != null && audioSource.isPlaying);
                PauseBackgroundMusic();
            }
        }
        else
        {
            // 应用返回前台
            if (pauseOnAppPause && wasPlayingBeforePause)
            {
                ResumeBackgroundMusic();
            }
        }
    }
    
    /// <summary>
    /// 焦点丢失事件
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!isInitialized)
        {
            return;
        }
        
        // Muting goes through volume rather than pausing, so the track keeps advancing while focus
        // is away.
        if (muteOnFocusLoss)
        {
            if (!hasFocus)
            {
                // 失去焦点时静音
                if (audioSource != null)
                {
                    audioSource.volume = 0f;
                }
            }
            else
            {
                // 获得焦点时恢复音量
                if (audioSource != null)
                {
                    audioSource.volume = originalVolume;
                }
            }
        }
    }
    
    /// <summary>
    /// 清理资源
    /// </summary>
    public void CleanupAudio()
    {
        StopAllAudio();
        
        if (audioSource != null)
        {
            // The component itself stays on the object, so a later PlayBackgroundMusic finds it
            // again through GetComponent; with backgroundMusic cleared, that call must load a clip
            // from Resources.
            audioSource.clip = null;
            audioSource = null;
        }
        
        backgroundMusic = null;
    }
    
    /// <summary>
    /// 销毁时清理资源
    /// </summary>
    private void OnDestroy()
    {
        CleanupAudio();
    }
}
