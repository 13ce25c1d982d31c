/*
 * Holds a single global instance that owns four AudioSources for jump, die, hit and point.
 * Unassigned sources are created as children. A master volume and a mute flag are kept in
 * PlayerPrefs. Awake claims the static instance and destroys later copies. Setup creates the
 * sources, caches them into an array, then loads settings, because applying settings walks that
 * array. Play methods restart a source from the beginning and skip it when muted or clipless. Mute
 * drives both the per-source volume and AudioListener.volume, and app pause or focus changes pause
 * and resume all four sources.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;
    
    [Header("音效设置")]
    public AudioSource jump;           // 跳跃音效
    public AudioSource die;            // 死亡音效
    public AudioSource hit;            // 碰撞音效
    public AudioSource point;          // 得分音效
    
    [Header("音量控制")]
    [Range(0f, 1f)]
    public float masterVolume = 1f;    // 主音量
    
    private bool isMuted = false;      // 是否静音
    /// <summary>
    /// Filled once during setup. Sources assigned to the fields afterwards are not reached by the
    /// volume, stop, pause or resume loops.
    /// </summary>
    private AudioSource[] allAudioSources; // 缓存所有AudioSource
    
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // Only the instance that wins the static slot runs setup.
            InitializeSoundManager();
        }
        else if (instance != this)
        {
            // The duplicate still reaches OnDestroy, which neither saves settings nor clears the
            // live instance.
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// 初始化音效管理器
    /// </summary>
    private void InitializeSoundManager()
    {
        InitializeAudioSources();
        // Must run before LoadSoundSettings, since ApplyVolumeSettings skips every source while
        // this array is null.
        CacheAudioSources();
        LoadSoundSettings();
    }
    
    /// <summary>
    /// 初始化音频源
    /// </summary>
    private void InitializeAudioSources()
    {
        if (jump == null)
        {
            // Sources created here have no clip, so PlaySound ignores them until a clip is
            // assigned.
            jump = CreateAudioSource("JumpSound");
        }
        
        if (die == null)
        {
            die = CreateAudioSource("DieSound");
        }
        
        if (hit == null)
        {
            hit = CreateAudioSource("HitSound");
        }
        
        if (point == null)
        {
            point = CreateAudioSource("PointSound");
        }
    }
    
    /// <summary>
    /// 创建音频源
    /// </summary>
    private AudioSource CreateAudioSource(string sourceName)
    {
        GameObject audioObj = new GameObject(sourceName);
        audioObj.transform.SetParent(transform);
        AudioSource source = audioObj.AddComponent<AudioSource>();
        source.playOnAwake = false;
        // This is the inspector value; LoadSoundSettings then overwrites masterVolume with the
        // saved one and reapplies it.
        source.volume = masterVolume;
        return source;
    }
    
    /// <summary>
    /// 缓存所有音频源
    /// </summary>
    private void CacheAudioSources()
    {
        allAudioSources = new AudioSource[] { jump, die, hit, point };
    }
    
    /// <summary>
    /// 加载音效设置
    /// </summary>
    private void LoadSoundSettings()
    {
        masterVolume = PlayerPrefs.GetFloat("MasterVolume", 1f);
        // Mute is stored as an int, 1 for muted and 0 otherwise.
        isMuted = PlayerPrefs.GetInt("SoundMuted", 0) == 1;
        ApplyVolumeSettings();
    }
    
    /// <summary>
    /// 保存音效设置
    /// </summary>
    private void SaveSoundSettings()
    {
        PlayerPrefs.SetFloat("MasterVolume", masterVolume);
        PlayerPrefs.SetInt("SoundMuted", isMuted ? 1 : 0);
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// 播放跳跃音效
    /// </summary>
    public void PlayJump()
    {
        // Each Play method delegates to PlaySound, so all of them share the mute and clip checks.
        PlaySound(jump);
    }
    
    /// <summary>
    /// 播放死亡音效
    /// </summary>
    public void PlayDie()
    {
        PlaySound(die);
    }
    
    /// <summary>
    /// 播放碰撞音效
    /// </summary>
    public void PlayHit()
    {
        PlaySound(hit);
    }
    
    /// <summary>
    /// 播放得分音效
    /// </summary>
    public void PlayPoint()
    {
        PlaySound(point);
    }
    
    /// <summary>
    /// 通用音效播放方法
    /// </summary>
    private void PlaySound(AudioSource source)
    {
        // Checking the mute flag here silences sounds even though the source volumes are also
        // zeroed while muted.
        if (source != null && !isMuted && source.clip != null)
        {
            // 停止当前播放的音效，避免重叠
            if (source.isPlaying)
            {
                // Stop then Play restarts the clip, so a second trigger within the clip length
                // cuts off the first rather than layering.
                source.Stop();
            }
            // Safe to use masterVolume directly, since the muted case never reaches this line.
            source.volume = masterVolume;
            source.Play();
        }
    }
    
    /// <summary>
    /// 设置音量
    /// </summary>
    public void SetVolume(float volume)
    {
        // Example: 1.4 becomes 1 and -0.2 becomes 0 before being applied and saved.
        masterVolume = Mathf.Clamp01(volume);
        ApplyVolumeSettings();
        SaveSoundSettings();
    }
    
    /// <summary>
    /// 应用音量设置
    /// </summary>
    private void ApplyVolumeSettings()
    {
        // 更新所有音源的音量
        if (allAudioSources != null)
        {
            foreach (var source in allAudioSources)
            {
                if (source != null)
                {
                    // Muting zeroes every cached source. AudioListener.volume is then set to 0 or
                    // 1, which also silences or restores all other audio in the scene.
                    source.volume = isMuted ? 0f : masterVolume;
                }
            }
        }
        
        // 同时设置全局音量
        AudioListener.volume = isMuted ? 0f : 1f;
    }
    
    /// <summary>
    /// 切换静音状态
    /// </summary>
    public void ToggleMute()
    {
        // Each mute change is applied and written to PlayerPrefs right away.
        isMuted = !isMuted;
        ApplyVolumeSettings();
        SaveSoundSettings();
    }
    
    /// <summary>
    /// 设置静音状态
    /// </summary>
    public void SetMute(bool mute)
    {
        isMuted = mute;
        ApplyVolumeSettings();
        SaveSoundSettings();
    }
    
    /// <summary>
    /// 检查是否静音
    /// </summary>
    public bool IsMuted()
    {
        return isMuted;
    }
    
    /// <summary>
    /// 立即停止所有音效
    /// </summary>
    public void StopAllSounds()
    {
        if (allAudioSources != null)
        {
            foreach (var source in allAudioSources)
            {
                if (source != null && source.isPlaying)
                {
                    // Only sources that are currently playing are stopped.
                    source.Stop();
                }
            }
        }
    }
    
    /// <summary>
    /// 暂停所有音效
    /// </summary>
    public void PauseAllSounds()
    {
        if (allAudioSources != null)
        {
            foreach (var source in allAudioSources)
            {
                if (source != null && source.isPlaying)
                {
                    // Paused sources keep their playback position for ResumeAllSounds.
                    source.Pause();
                }
            }
        }
    }
    
    /// <summary>
    /// 恢复所有音效
    /// </summary>
    public void ResumeAllSounds()
    {
        if (allAudioSources != null)
        {
            foreach (var source in allAudioSources)
            {
                if (source != null)
                {
                    source.UnPause();
                }
            }
        }
    }
    
    // 游戏退出时保存设置
    private void OnDestroy()
    {
        // 重置静态引用
        if (instance == this)
        {
            // Only the live instance saves, so destroying a duplicate leaves the stored settings
            // alone.
            SaveSoundSettings();
            instance = null;
        }
    }
    
    // 游戏重新开始时重置音效状态
    private void OnGameRestart()
    {
        // 停止所有处理中的音效
        StopAllSounds();
        
        // 重置静音状态
        if (isMuted)
        {
            // Restart clears mute without saving. PlayerPrefs keeps the muted value until the next
            // save, such as the one in OnDestroy.
            isMuted = false;
            ApplyVolumeSettings();
        }
    }
    
    // 处理应用暂停/恢复
    private void OnApplicationPause(bool pauseStatus)
    {
        // True means the application is being paused.
        if (pauseStatus)
        {
            // 应用暂停时暂停所有音效
            PauseAllSounds();
        }
        else
        {
            // 应用恢复时恢复所有音效
            ResumeAllSounds();
        }
    }
    
    // 处理应用焦点变化
    private void OnApplicationFocus(bool hasFocus)
    {
        // Losing focus also pauses sounds, so on platforms that send both events the sources are
        // paused and resumed twice.
        if (!hasFocus)
        {
            // 应用失去焦点时暂停音效
            PauseAllSounds();
        }
        else
        {
            // 应用获得焦点时恢复音效
            ResumeAllSounds();
        }
    }
}
