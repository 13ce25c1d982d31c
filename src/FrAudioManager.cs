using UnityEngine;

/// <summary>
/// 音频管理器，用于播放游戏中的音效（优化移动端性能）
/// </summary>
public class FrAudioManager : MonoBehaviour
{
    /// <summary>
    /// 单例实例
    /// </summary>
    public static FrAudioManager Instance { get; private set; }

    /// <summary>
    /// 配置的音效片段
    /// </summary>
    [Header("音效设置")]
    public AudioClip matchSound;    // 匹配音效
    public AudioClip bossHitSound;  // Boss受击音效
    public AudioClip bossDeadSound; // Boss死亡音效

    /// <summary>
    /// 音效控制参数
    /// </summary>
    [Range(0f, 1f)]
    public float soundVolume = 0.5f; // 音效音量（0-1）

    private AudioSource audioSource; // 音频源组件
    
    // 性能优化相关
    [Header("性能优化设置")]
    [Range(1, 5)]
    public int maxSimultaneousSounds = 3; // 最大同时播放的音效数量（移动端优化）
    /// <summary>
    /// Counts one-shot sounds believed to be playing. Each play schedules its own decrement, so the
    /// limit follows wall-clock clip lengths rather than the real voices in use.
    /// </summary>
    private int currentPlayingSounds = 0; // 当前正在播放的音效数量

    private void Awake()
    {
        // 单例实现
        if (Instance != null && Instance != this)
        {
            // A second instance destroys itself before assigning Instance, so the first one stays
            // the singleton. Its OnDestroy leaves Instance untouched.
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // 初始化音频核心组件
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        
        // 移动端优化设置
        ConfigureForMobile();
    }

    private void Start()
    {
        // 根据配置设置音效音量
        if (audioSource != null)
        {
            // Applied in Start so that an Inspector value set on the component takes effect.
            audioSource.volume = soundVolume;
        }
    }
    
    /// <summary>
    /// 移动端音频优化设置
    /// </summary>
    private void ConfigureForMobile()
    {
        // Settings for a single 2D source. spatialBlend 0 means the distance and rolloff values
        // below have no audible effect.
        if (audioSource == null) return;
        
        // 优化AudioSource设置
        audioSource.playOnAwake = false; // 避免启动时自动播放
        audioSource.loop = false;        // 关闭循环
        audioSource.priority = 128;      // 中等优先级
        
        // 禁用可能消耗性能的功能
        audioSource.pitch = 1f;          // 关闭音调变化
        audioSource.panStereo = 0f;      // 关闭立体声平移
        audioSource.spatialBlend = 0f;   // 纯2D音效，无3D计算
        audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
        
        // 降低空间效果处理
        audioSource.dopplerLevel = 0f;   // 关闭多普勒效果
        audioSource.spread = 0f;         // 关闭空间扩散
        audioSource.minDistance = 1f;    // 最小距离
        audioSource.maxDistance = 500f;  // 最大距离
    }

    /// <summary>
    /// 播放匹配音效
    /// </summary>
    public void PlayMatchSound()
    {
        PlaySoundClip(matchSound);
    }

    /// <summary>
    /// 播放Boss受击音效
    /// </summary>
    public void PlayBossHitSound()
    {
        PlaySoundClip(bossHitSound);
    }

    /// <summary>
    /// 播放Boss死亡音效
    /// </summary>
    public void PlayBossDeadSound()
    {
        PlaySoundClip(bossDeadSound);
    }

    // 通用音效播放方法（带性能优化）
    private void PlaySoundClip(AudioClip clip)
    {
        if (clip == null || audioSource == null) return;
        
        // 性能优化：限制同时播放的音效数量
        if (currentPlayingSounds >= maxSimultaneousSounds)
        {
            return; // 跳过这次音效播放，避免性能问题
        }
        
        // 播放音效
        audioSource.PlayOneShot(clip);
        currentPlayingSounds++;
        
        // 在音效播放完成后减少计数
        float duration = clip.length;
        if (duration > 0)
        {
            // The decrement is scheduled after the clip length. A length of 0 or less falls back
            // to 1 second so the counter is still released.
            Invoke("DecrementPlayingCount", duration);
        }
        else
        {
            // 如果无法获取长度，使用默认1秒
            Invoke("DecrementPlayingCount", 1f);
        }
    }
    
    /// <summary>
    /// 减少当前播放音效计数（用于性能优化）
    /// </summary>
    private void DecrementPlayingCount()
    {
        // Clamped at zero in case a decrement runs after the count was already reset.
        currentPlayingSounds = Mathf.Max(0, currentPlayingSounds - 1);
    }
    
    /// <summary>
    /// 设置音效音量
    /// </summary>
    /// <param name="volume">音量值（0-1）</param>
    public void SetVolume(float volume)
    {
        // Clamped to 0..1. For example, 1.4 becomes 1.
        soundVolume = Mathf.Clamp01(volume);
        if (audioSource != null)
        {
            audioSource.volume = soundVolume;
        }
    }
    
    /// <summary>
    /// 静音/取消静音
    /// </summary>
    /// <param name="mute">是否静音</param>
    public void SetMute(bool mute)
    {
        if (audioSource != null)
        {
            audioSource.mute = mute;
        }
    }
    
    /// <summary>
    /// 暂停所有音频（游戏暂停时调用）
    /// </summary>
    public void PauseAllSounds()
    {
        if (audioSource != null)
        {
            // Pause affects the source's own playback. Pending count decrements still run on
            // schedule.
            audioSource.Pause();
        }
    }
    
    /// <summary>
    /// 恢复音频（游戏继续时调用）
    /// </summary>
    public void ResumeAllSounds()
    {
        if (audioSource != null)
        {
            audioSource.UnPause();
        }
    }
    
    /// <summary>
    /// 停止所有音频播放
    /// </summary>
    public void StopAllSounds()
    {
        if (audioSource != null)
        {
            audioSource.Stop();
        }
        // Resetting the count and cancelling the pending decrements keeps later sounds from being
        // undercounted.
        currentPlayingSounds = 0;
        CancelInvoke("DecrementPlayingCount");
    }
    
    /// <summary>
    /// 移动端音频管理器销毁
    /// </summary>
    private void OnDestroy()
    {
        // Only the active singleton clears Instance. A destroyed duplicate leaves the real one
        // registered.
        if (Instance == this)
        {
            Instance = null;
        }
        
        // 停止所有音频以释放资源
        StopAllSounds();
        
        // 清理引用
        audioSource = null;
    }
    
    /// <summary>
    /// 应用程序暂停时暂停音频（移动端优化）
    /// </summary>
    /// <param name="pauseStatus">暂停状态</param>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Both pause and focus loss pause the source, and either regaining calls UnPause, so the
        // two callbacks may fire in sequence for one transition.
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
    /// 应用程序失去焦点时暂停音频（移动端优化）
    /// </summary>
    /// <param name="hasFocus">是否拥有焦点</param>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            PauseAllSounds();
        }
        else
        {
            ResumeAllSounds();
        }
    }
}
