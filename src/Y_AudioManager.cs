/*
 * Builds two AudioSource components in Awake on its own GameObject: a looping one for background
 * music and one for one-shot effects. Every play, volume and enable request goes through these two
 * sources. Start schedules the music a tenth of a second later through Invoke, after Awake has
 * already created the sources. The enabled flags and volume fields are shared state: PlaySound
 * reads isSfxEnabled and sfxVolume on each call, while the music volume is pushed onto musicSource
 * when set or played.
 */
using UnityEngine;

public class Y_AudioManager : MonoBehaviour
{
    [Header("背景音乐")]
    public AudioClip backgroundMusic;
    [Header("音频设置")]
    [Range(0.0f, 1.0f)]
    public float musicVolume = 0.5f;

    [Header("音效引用")]
    public AudioClip moveSound;
    public AudioClip incorrectSound;
    public AudioClip countdownSound;
    [Range(0.0f, 1.0f)]
    public float sfxVolume = 0.8f;

    [Header("移动设备设置")]
    public bool reduceMobileQuality = true;
    public bool disableAudioInBackground = true;

    private AudioSource musicSource;
    private AudioSource sfxSource;
    private bool isMusicEnabled = true;
    private bool isSfxEnabled = true;

    private void Awake()
    {
        InitializeAudioSources();
    }

    private void Start()
    {
        ConfigureAudioForMobileDevice();
        // The method is looked up by this name string, so renaming PlayBackgroundMusic would leave
        // the music unstarted.
        Invoke("PlayBackgroundMusic", 0.1f);
    }
    
    /// <summary>
    /// 为移动设备优化音频设置
    /// </summary>
    private void ConfigureAudioForMobileDevice()
    {
    }
    
    /// <summary>
    /// 应用获得/失去焦点时处理音频
    /// </summary>
    /// <param name="hasFocus">是否获得焦点</param>
    private void OnApplicationFocusChanged(bool hasFocus)
    {
        // When disableAudioInBackground is false, both sources keep playing whatever the focus.
        if (disableAudioInBackground)
        {
            if (hasFocus)
            {
                // 恢复音频播放
                if (isMusicEnabled && musicSource != null)
                {
                    // Music resumes only while isMusicEnabled is true, so losing focus and coming
                    // back does not bring back music that was switched off.
                    musicSource.UnPause();
                }
                
                if (isSfxEnabled && sfxSource != null && sfxSource.isPlaying)
                {
                    sfxSource.UnPause();
                }
            }
            else
            {
                // 暂停音频以节省资源
                if (musicSource != null && musicSource.isPlaying)
                {
                    musicSource.Pause();
                }
                
                if (sfxSource != null && sfxSource.isPlaying)
                {
                    sfxSource.Pause();
                }
            }
        }
    }

    // 初始化音频源
    private void InitializeAudioSources()
    {
        // 创建背景音乐源
        musicSource = gameObject.AddComponent<AudioSource>();
        // Each call adds another component, so this must run once per object, which Awake
        // provides.
        musicSource.loop = true;
        musicSource.playOnAwake = false;
        musicSource.volume = musicVolume;
        // In Unity 0 is the highest priority and 256 the lowest, so music is culled last when
        // voices run out.
        musicSource.priority = 0; // 高优先级，确保背景音乐不被中断
        
        // 创建音效源
        sfxSource = gameObject.AddComponent<AudioSource>();
        sfxSource.loop = false;
        sfxSource.playOnAwake = false;
        sfxSource.volume = sfxVolume;
        sfxSource.priority = 128; // 中等优先级
    }

    // 播放背景音乐
    public void PlayBackgroundMusic()
    {
        if (musicSource != null && backgroundMusic != null)
        {
            // 如果已经在播放相同的音乐，就不重新播放
            if (musicSource.isPlaying && musicSource.clip == backgroundMusic)
            {
                return;
            }
            
            musicSource.clip = backgroundMusic;
            musicSource.Play();
            musicSource.volume = musicVolume;
        }
        else if (musicSource != null && backgroundMusic == null)
        {
            Debug.LogWarning("背景音乐剪辑未分配，请在Inspector中设置");
        }
    }
    
    // 播放移动音效
    public void PlayMoveSound()
    {
        PlaySound(moveSound);
    }
    
    // 播放错误音效
    public void PlayIncorrectSound()
    {
        PlaySound(incorrectSound);
    }
    
    // 播放倒数计时音效
    public void PlayCountdownSound()
    {
        PlaySound(countdownSound);
    }
    
    // 播放音效
    private void PlaySound(AudioClip clip)
    {
        if (!isSfxEnabled)
        {
            return;
        }
        
        if (sfxSource != null && clip != null)
        {
            // PlayOneShot layers clips on the same source instead of replacing the one playing,
            // and sfxVolume is read here each time, so SetSfxVolume applies to the next effect
            // without changing sfxSource.volume.
            sfxSource.PlayOneShot(clip, sfxVolume);
        }
        else if (sfxSource != null && clip == null)
        {
            Debug.LogWarning("音效剪辑未分配，请在Inspector中设置");
        }
    }

    // 设置背景音乐音量
    public void SetMusicVolume(float volume)
    {
        // Clamp01 keeps the value in 0..1, matching the field's Range: 1.4 becomes 1 and -0.2
        // becomes 0.
        musicVolume = Mathf.Clamp01(volume);
        if (musicSource != null)
        {
            musicSource.volume = musicVolume;
        }
    }

    // 设置音效音量
    public void SetSfxVolume(float volume)
    {
        sfxVolume = Mathf.Clamp01(volume);
    }

    // 启用/禁用背景音乐
    public void SetMusicEnabled(bool enabled)
    {
        isMusicEnabled = enabled;
        if (isMusicEnabled)
        {
            // PlayBackgroundMusic returns early if the same clip is already playing, so enabling
            // twice does not restart the track.
            PlayBackgroundMusic();
        }
        else
        {
            if (musicSource != null && musicSource.isPlaying)
            {
                musicSource.Stop();
            }
        }
    }

    // 启用/禁用音效
    public void SetSfxEnabled(bool enabled)
    {
        // This flag is read when focus returns and by PlaySound, so effects are skipped while
        // disabled.
        isSfxEnabled = enabled;
    }
    
    // 停止所有音效
    public void StopAllAudio()
    {
        // Stop, unlike Pause, resets playback, so music played again later starts from the
        // beginning of the clip.
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Stop();
        }
        
        if (sfxSource != null && sfxSource.isPlaying)
        {
            sfxSource.Stop();
        }
    }
    
    // 当音频管理器被销毁时停止所有音频
    private void OnDestroy()
    {
        StopAllAudio();
    }
} 
