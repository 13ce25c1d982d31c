/*
 * Plays short effects through one AudioSource and looping background music through a second, each
 * at masterVolume times its own channel volume. Awake claims the static Instance and builds both
 * sources. Start queues the music, then applies mixer and volume settings. Mute, pause requests
 * and app pause or focus loss are tracked by three flags, so each kind of stop only undoes its own
 * stop. Other code triggers sounds through the Play methods and changes levels through the Set
 * methods.
 */
using UnityEngine;

/// <summary>
/// 音效管理器
/// 负责管理游戏中的所有音效和音量控制
/// 实现单例模式，便于全局访问
/// </summary>
public class DxAudioManager : MonoBehaviour
{
    /// <summary>
    /// 单例实例，便于在其他脚本中访问
    /// </summary>
    public static DxAudioManager Instance { get; private set; }

    /// <summary>
    /// Inspector中配置的音效文件
    /// 在Unity编辑器中为每种音效拖入对应的AudioClip
    /// </summary>
    [Header("音效设置")]
    public AudioClip successSound;      // 正确点击音效
    public AudioClip errorSound;        // 错误点击音效
    public AudioClip victorySound;      // 胜利音效
    public AudioClip backgroundMusic;    // 背景音乐

    /// <summary>
    /// 音量控制参数
    /// 支持独立控制音效和音乐音量
    /// </summary>
    [Header("音量控制")]
    [Range(0f, 1f)]
    public float masterVolume = 1f;     // 主音量
    [Range(0f, 1f)]
    public float sfxVolume = 1f;        // 音效音量
    [Range(0f, 1f)]
    public float musicVolume = 0.5f;    // 音乐音量

    /// <summary>
    /// AudioSource组件引用
    /// 用于播放音效和音乐
    /// </summary>
    private AudioSource sfxAudioSource;
    private AudioSource musicAudioSource;

    // 私有变量
    private bool isMuted = false;      // 是否静音
    private bool isMusicPaused = false;    // 音乐是否暂停
    private bool isPausedByApplication = false;    // 音乐是否因应用暂停/失焦而暂停

    /// <summary>
    /// Unity生命周期方法 - 脚本唤醒时调用
    /// 初始化音效管理器
    /// </summary>
    void Awake()
    {
        // 单例模式实现
        if (Instance == null)
        {
            // The first instance to wake becomes Instance, and only it builds audio sources.
            Instance = this;
            InitializeAudioSources();
        }
        else
        {
            // A duplicate removes its whole GameObject, leaving Instance pointing at the first
            // manager.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Unity生命周期方法 - 开始时调用
    /// 设置初始音量和背景音乐
    /// </summary>
    void Start()
    {
        // Order matters here. The music coroutine is only queued, and its 0.1 s wait means Play
        // runs after OptimizeAudioForMobile has reset the audio configuration in this same Start.
        SetupBackgroundMusic();
        OptimizeAudioForMobile();
    }
    
    /// <summary>
    /// 初始化音频源
    /// </summary>
    private void InitializeAudioSources()
    {
        // 设置音效AudioSource
        sfxAudioSource = GetComponent<AudioSource>();
        // An AudioSource already on the object is reused for effects; one is added only when none
        // exists.
        if (sfxAudioSource == null)
        {
            sfxAudioSource = gameObject.AddComponent<AudioSource>();
        }
        
        sfxAudioSource.playOnAwake = false;
        sfxAudioSource.loop = false;
        // Unity treats a lower priority number as more important, so the music source (64) is kept
        // over effects (128) when voices run short.
        sfxAudioSource.priority = 128;  // 默认优先级
        
        // 创建音乐AudioSource
        musicAudioSource = gameObject.AddComponent<AudioSource>();
        // The music source is always a new component, so the object ends up with two sources even
        // when one was already present.
        musicAudioSource.playOnAwake = false;
        musicAudioSource.loop = true;
        musicAudioSource.priority = 64;  // 较高优先级
    }
    
    /// <summary>
    /// 为移动端优化音频设置
    /// </summary>
    private void OptimizeAudioForMobile()
    {
        // 设置音频输出采样率
        AudioSettings.outputSampleRate = 44100;
        
        // 优化缓冲区大小（减少延迟）
        AudioConfiguration config = AudioSettings.GetConfiguration();
        // A smaller DSP buffer shortens the delay between a play call and audible output, at the
        // cost of more frequent audio processing. Reset applies the changed configuration.
        config.dspBufferSize = 512;  // 较小的缓冲区减少延迟
        AudioSettings.Reset(config);
        
        // 设置音量
        if (sfxAudioSource != null)
        {
            sfxAudioSource.volume = masterVolume * sfxVolume;
        }
        
        if (musicAudioSource != null)
        {
            // Each channel is the product of master and channel level. With master 1 and music 0.5
            // the music plays at 0.5; master 0.8 would give 0.4.
            musicAudioSource.volume = masterVolume * musicVolume;
        }
    }

    /// <summary>
    /// 设置背景音乐
    /// 在游戏开始时自动播放背景音乐
    /// </summary>
    private void SetupBackgroundMusic()
    {
        // 如果有背景音乐文件，开始播放
        if (backgroundMusic != null && musicAudioSource != null)
        {
            musicAudioSource.clip = backgroundMusic;
            musicAudioSource.volume = masterVolume * musicVolume;
            
            // 延迟播放背景音乐，确保其他音效先初始化
            StartCoroutine(DelayedPlayBackgroundMusic());
        }
    }
    
    /// <summary>
    /// 延迟播放背景音乐
    /// 避免与启动音效冲突
    /// </summary>
    /// <returns>协程迭代器</returns>
    private System.Collections.IEnumerator DelayedPlayBackgroundMusic()
    {
        // WaitForSeconds runs on scaled time, so a Time.timeScale of zero holds the music back
        // until time runs again.
        yield return new WaitForSeconds(0.1f);  // 等待0.1秒
        
        // If the player muted during the wait, music is not started here. SetMute(false) later
        // finds time at zero and calls Play.
        if (musicAudioSource != null && !isMuted)
        {
            musicAudioSource.Play();
        }
    }

    // ==================== 公开音效播放方法 ====================

    /// <summary>
    /// 播放正确点击音效
    /// </summary>
    public void PlaySuccessSound()
    {
        PlaySound(successSound);
    }

    /// <summary>
    /// 播放错误点击音效
    /// </summary>
    public void PlayErrorSound()
    {
        PlaySound(errorSound);
    }

    /// <summary>
    /// 播放胜利音效
    /// </summary>
    public void PlayVictorySound()
    {
        PlaySound(victorySound);
    }

    /// <summary>
    /// 播放指定音效的统一方法
    /// 包含音效检查和音量应用
    /// </summary>
    /// <param name="clip">要播放的音效</param>
    private void PlaySound(AudioClip clip)
    {
        // 检查参数有效性
        if (clip == null || sfxAudioSource == null || isMuted)
        {
            // A missing clip, a missing source or the muted state turns the call into a silent
            // no-op instead of an error.
            return;
        }

        // 应用音效音量
        float finalVolume = masterVolume * sfxVolume;
        // The volume is written only when it differs by more than 0.01, so repeated plays do not
        // reassign an unchanged value.
        if (Mathf.Abs(sfxAudioSource.volume - finalVolume) > 0.01f)
        {
            sfxAudioSource.volume = finalVolume;
        }

        // 播放音效（不中断当前音效）
        sfxAudioSource.PlayOneShot(clip);
    }

    // ==================== 音量控制方法 ====================

    /// <summary>
    /// 设置主音量
    /// </summary>
    /// <param name="volume">音量值（0-1）</param>
    public void SetMasterVolume(float volume)
    {
        // Master volume feeds both channels, so both sources are recomputed. Clamp01 maps 1.5 to 1
        // and -0.2 to 0.
        masterVolume = Mathf.Clamp01(volume);
        UpdateAllVolumes();
    }

    /// <summary>
    /// 设置音效音量
    /// </summary>
    /// <param name="volume">音量值（0-1）</param>
    public void SetSFXVolume(float volume)
    {
        // Only the effects source depends on sfxVolume, so the music source keeps its current
        // volume.
        sfxVolume = Mathf.Clamp01(volume);
        if (sfxAudioSource != null)
        {
            sfxAudioSource.volume = masterVolume * sfxVolume;
        }
    }

    /// <summary>
    /// 设置音乐音量
    /// </summary>
    /// <param name="volume">音量值（0-1）</param>
    public void SetMusicVolume(float volume)
    {
        musicVolume = Mathf.Clamp01(volume);
        if (musicAudioSource != null)
        {
            musicAudioSource.volume = masterVolume * musicVolume;
        }
    }

    /// <summary>
    /// 更新所有音量
    /// </summary>
    private void UpdateAllVolumes()
    {
        if (sfxAudioSource != null)
        {
            sfxAudioSource.volume = masterVolume * sfxVolume;
        }
        
        if (musicAudioSource != null)
        {
            musicAudioSource.volume = masterVolume * musicVolume;
        }
    }

    // ==================== 音频控制方法 ====================

    /// <summary>
    /// 停止所有音效
    /// 但不影响背景音乐
    /// 用于紧急情况下的音效停止
    /// </summary>
    public void StopAllSounds()
    {
        if (sfxAudioSource != null)
        {
            sfxAudioSource.Stop();
        }
        // 注意：不停止背景音乐，保持背景音乐播放
    }
    
    /// <summary>
    /// 暂停/恢复背景音乐
    /// </summary>
    /// <param name="pause">是否暂停</param>
    public void PauseBackgroundMusic(bool pause)
    {
        if (musicAudioSource == null)
            return;
            
        // The request is recorded before acting on it, so SetMute and the app resume handlers can
        // tell the music is meant to stay paused.
        isMusicPaused = pause;
        
        if (pause)
        {
            musicAudioSource.Pause();
        }
        else if (!isMuted)
        {
            // While muted, the music stays paused. SetMute(false) resumes it later because
            // isMusicPaused is now false.
            musicAudioSource.UnPause();
        }
    }

    /// <summary>
    /// 设置静音状态
    /// 同时影响音效和音乐
    /// 可用于实现静音按钮功能
    /// </summary>
    /// <param name="mute">是否静音</param>
    public void SetMute(bool mute)
    {
        // A repeated call with the same value returns early, so the music is not paused or
        // restarted twice.
        if (isMuted == mute)
            return;
            
        isMuted = mute;

        if (sfxAudioSource != null)
        {
            sfxAudioSource.mute = mute;
        }

        if (musicAudioSource != null)
        {
            musicAudioSource.mute = mute;
            
            // 根据静音状态处理音乐播放
            if (mute && musicAudioSource.isPlaying)
            {
                // Muting pauses playback rather than only silencing it, so the track later resumes
                // at the same point. isMusicPaused is left unchanged, so unmuting can tell this
                // pause apart from a requested one.
                musicAudioSource.Pause();
            }
            else if (!mute && !isMusicPaused && !musicAudioSource.isPlaying)
            {
                // A non-zero playback time means the track was paused partway and is resumed. At
                // time zero it never started, for example when muted before the delayed start, so
                // Play is called if a clip is set.
                if (musicAudioSource.time > 0f)
                    musicAudioSource.UnPause();
                else if (musicAudioSource.clip != null)
                    musicAudioSource.Play();
            }
        }
    }

    /// <summary>
    /// 检查是否处于静音状态
    /// </summary>
    /// <returns>是否静音</returns>
    public bool IsMuted()
    {
        return isMuted;
    }
    
    /// <summary>
    /// 检查背景音乐是否正在播放
    /// </summary>
    /// <returns>背景音乐是否在播放</returns>
    public bool IsBackgroundMusicPlaying()
    {
        return musicAudioSource != null && musicAudioSource.isPlaying;
    }
    
    /// <summary>
    /// 释放音频资源
    /// 用于内存优化
    /// </summary>
    public void ReleaseAudioResources()
    {
        StopAllSounds();
        
        if (musicAudioSource != null)
        {
            musicAudioSource.Stop();
        }
        
        // 清除未使用的音频资源
        Resources.UnloadUnusedAssets();
    }
    
    /// <summary>
    /// Unity生命周期方法 - 脚本销毁时调用
    /// </summary>
    void OnDestroy()
    {
        // 清理静态引用
        if (Instance == this)
        {
            // Instance is cleared only when it points here, so a destroyed duplicate cannot wipe
            // the live manager's reference.
            Instance = null;
        }
        
        // 释放资源
        ReleaseAudioResources();
    }
    
    /// <summary>
    /// 应用暂停时处理
    /// </summary>
    /// <param name="pauseStatus">是否暂停</param>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // 应用暂停时，只暂停背景音乐，不影响音效
            if (!isMusicPaused)
            {
                // The flag is set only when the music was not already paused, so a pause requested
                // earlier stays in force after the app comes back.
                isPausedByApplication = true;
                // If pause and focus loss both arrive, the first call sets isMusicPaused through
                // PauseBackgroundMusic, so the second skips this branch.
                PauseBackgroundMusic(true);
            }
        }
        else
        {
            // 应用恢复时，根据需要恢复背景音乐
            if (isPausedByApplication)
            {
                // The flag is cleared before resuming. When resume and focus gain both arrive,
                // only the first restarts the music; the second finds the flag false.
                isPausedByApplication = false;
                PauseBackgroundMusic(false);
            }
        }
    }
    
    /// <summary>
    /// 应用获得/失去焦点时处理
    /// </summary>
    /// <param name="hasFocus">是否获得焦点</param>
    void OnApplicationFocus(bool hasFocus)
    {
        // Mirrors OnApplicationPause and shares isPausedByApplication with it, so focus loss and
        // app pause together cause a single pause and a single resume.
        if (!hasFocus)
        {
            // 失去焦点时，只暂停背景音乐
            if (!isMusicPaused)
            {
                isPausedByApplication = true;
                PauseBackgroundMusic(true);
            }
        }
        else
        {
            // 获得焦点时，根据需要恢复背景音乐
            if (isPausedByApplication)
            {
                isPausedByApplication = false;
                PauseBackgroundMusic(false);
            }
        }
    }
}
