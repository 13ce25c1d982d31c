/*
 * Owns two audio sources, a looping one for background music and one for one-shot effects, and
 * exposes the first instance as JpAudioManager.Instance. In Awake that instance creates any
 * missing source as a child object and applies the loop, volume and playOnAwake settings. Start
 * then plays the background clip. A later duplicate destroys its own GameObject in Awake. The
 * volume setters clamp to the range 0 to 1 and push the value straight to the matching source.
 */
using UnityEngine;

/// <summary>
/// 音频管理器
/// </summary>
public class JpAudioManager : MonoBehaviour
{
    [Header("音频源组件")]
    [SerializeField] private AudioSource musicAudioSource;     // 背景音乐音频源
    [SerializeField] private AudioSource effectAudioSource;    // 音效音频源
    
    [Header("音频文件")]
    [SerializeField] private AudioClip backgroundMusic;        // 背景音乐
    [SerializeField] private AudioClip catchAppleSound;        // 接住苹果音效
    
    [Header("音量设置")]
    [SerializeField] private float musicVolume = 0.5f;         // 音乐音量
    [SerializeField] private float effectVolume = 0.8f;        // 音效音量
    
    // 单例实例
    public static JpAudioManager Instance { get; private set; }
    
    private void Awake()
    {
        // 单例模式
        if (Instance == null)
        {
            Instance = this;
            // Only the instance that becomes the singleton runs initialization, so a duplicate
            // never creates child sources before it is destroyed.
            InitializeAudioManager();
        }
        else
        {
            // Destroys the whole GameObject, not just this component, so everything else on the
            // duplicate's object goes with it.
            Destroy(gameObject);
        }
    }
    
    private void Start()
    {
        // 播放背景音乐
        PlayBackgroundMusic();
    }
    
    private void OnDestroy()
    {
        // 清理单例引用
        if (Instance == this)
        {
            // Only the singleton clears the reference, so destroying a duplicate leaves the live
            // instance registered.
            Instance = null;
        }
    }
    
    /// <summary>
    /// 初始化音频管理器
    /// </summary>
    private void InitializeAudioManager()
    {
        // 如果没有音频源组件，自动添加
        if (musicAudioSource == null)
        {
            GameObject musicSource = new GameObject("BackgroundMusicSource");
            musicSource.transform.SetParent(transform);
            musicAudioSource = musicSource.AddComponent<AudioSource>();
        }
        
        if (effectAudioSource == null)
        {
            GameObject effectSource = new GameObject("SoundEffectSource");
            effectSource.transform.SetParent(transform);
            effectAudioSource = effectSource.AddComponent<AudioSource>();
        }
        
        // 设置音频源属性
        SetupAudioSources();
    }
    
    /// <summary>
    /// 设置音频源属性
    /// </summary>
    private void SetupAudioSources()
    {
        if (musicAudioSource != null)
        {
            musicAudioSource.loop = true;               // 背景音乐循环
            musicAudioSource.volume = musicVolume;
            // With playOnAwake off, the clip starts only through PlayBackgroundMusic.
            musicAudioSource.playOnAwake = false;
        }
        
        if (effectAudioSource != null)
        {
            effectAudioSource.loop = false;             // 音效不循环
            effectAudioSource.volume = effectVolume;
            effectAudioSource.playOnAwake = false;
        }
    }
    
    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void PlayBackgroundMusic()
    {
        if (musicAudioSource != null && backgroundMusic != null)
        {
            musicAudioSource.clip = backgroundMusic;
            // Play starts the clip from the beginning, even when it is already playing.
            musicAudioSource.Play();
        }
    }
    
    /// <summary>
    /// 停止背景音乐
    /// </summary>
    public void StopBackgroundMusic()
    {
        if (musicAudioSource != null && musicAudioSource.isPlaying)
        {
            musicAudioSource.Stop();
        }
    }
    
    /// <summary>
    /// 暂停背景音乐
    /// </summary>
    public void PauseBackgroundMusic()
    {
        if (musicAudioSource != null && musicAudioSource.isPlaying)
        {
            musicAudioSource.Pause();
        }
    }
    
    /// <summary>
    /// 恢复背景音乐
    /// </summary>
    public void ResumeBackgroundMusic()
    {
        if (musicAudioSource != null && !musicAudioSource.isPlaying)
        {
            // Pairs with PauseBackgroundMusic; the isPlaying check skips the call while music is
            // already playing.
            musicAudioSource.UnPause();
        }
    }
    
    /// <summary>
    /// 设置背景音乐音量
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        musicVolume = Mathf.Clamp01(volume);
        if (musicAudioSource != null)
        {
            musicAudioSource.volume = musicVolume;
        }
    }
    
    /// <summary>
    /// 播放接住苹果音效
    /// </summary>
    public void PlayCatchAppleSound()
    {
        if (effectAudioSource != null && catchAppleSound != null)
        {
            // PlayOneShot lets several catch sounds overlap on the one effect source, each scaled
            // by the source's volume.
            effectAudioSource.PlayOneShot(catchAppleSound);
        }
    }
    
    /// <summary>
    /// 播放自定义音效
    /// </summary>
    public void PlaySoundEffect(AudioClip soundClip, float volume = -1f)
    {
        if (effectAudioSource != null && soundClip != null)
        {
            // Any negative volume means the source's own volume (effectVolume); an explicit value is
            // multiplied by the source volume.
            float playVolume = volume >= 0 ? volume : 1f;
            effectAudioSource.PlayOneShot(soundClip, playVolume);
        }
    }
    
    /// <summary>
    /// 设置音效音量
    /// </summary>
    public void SetEffectVolume(float volume)
    {
        effectVolume = Mathf.Clamp01(volume);
        if (effectAudioSource != null)
        {
            effectAudioSource.volume = effectVolume;
        }
    }
    
    /// <summary>
    /// 设置背景音乐
    /// </summary>
    public void SetBackgroundMusic(AudioClip musicClip)
    {
        backgroundMusic = musicClip;
        
        // 如果当前正在播放，重新开始播放新音乐
        if (musicAudioSource != null && musicAudioSource.isPlaying)
        {
            // Restarts only when music is playing. A stopped or paused source keeps the new clip
            // for the next PlayBackgroundMusic.
            PlayBackgroundMusic();
        }
    }
    
    /// <summary>
    /// 设置接住苹果音效
    /// </summary>
    public void SetCatchAppleSound(AudioClip soundClip)
    {
        catchAppleSound = soundClip;
    }
    
    /// <summary>
    /// 静音所有声音
    /// </summary>
    public void MuteAll(bool mute)
    {
        if (musicAudioSource != null)
        {
            // Muting silences a source without stopping it, so its playback position and stored
            // volume are unchanged.
            musicAudioSource.mute = mute;
        }
        
        if (effectAudioSource != null)
        {
            effectAudioSource.mute = mute;
        }
    }
    
    /// <summary>
    /// 验证音频组件是否正常
    /// </summary>
    public bool ValidateAudioComponents()
    {
        // Reports false if either source is missing. After the singleton's Awake both are set,
        // unless one is destroyed later.
        bool isValid = true;
        
        if (musicAudioSource == null)
        {
            isValid = false;
        }
        
        if (effectAudioSource == null)
        {
            isValid = false;
        }
        
        return isValid;
    }
}
