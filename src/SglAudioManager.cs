/*
 * A singleton component that plays one background track and short game sound effects, and keeps
 * volume and on/off settings in PlayerPrefs. Awake keeps the first instance, creates any missing
 * child AudioSources plus a pool of three effect sources, and configures them from inspector
 * values. Start then loads the saved settings, which overwrite those values, and starts the music.
 * Game events call the Play*Sound methods, which all go through PlaySoundEffect; it picks an idle
 * pool source or, when all are busy, cuts one off in round-robin order. Every setter and toggle
 * writes all four settings back to PlayerPrefs at once.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// SGL音频管理器
/// 负责管理背景音乐、音效播放和音频设置
/// </summary>
public class SglAudioManager : MonoBehaviour
{
    [Header("音频源")]
    public AudioSource backgroundMusicSource;
    public AudioSource soundEffectSource;
    
    [Header("背景音乐")]
    public AudioClip backgroundMusic;
    /// <summary>
    /// Applied in Awake, then replaced in Start by the saved value, or 0.5 if none is saved, so the
    /// inspector value only holds until Start.
    /// </summary>
    public float musicVolume = 0.5f;
    public bool loopMusic = true;
    
    [Header("游戏音效")]
    public AudioClip clickSound;
    public AudioClip matchSound;
    public AudioClip comboSound;
    public AudioClip gameOverSound;
    public AudioClip newRecordSound;
    
    [Header("音效配置")]
    public float effectVolume = 0.7f;
    /// <summary>
    /// Total width of the random pitch range, split evenly around the requested pitch: 0.1 gives
    /// plus or minus 0.05.
    /// </summary>
    public float pitchVariation = 0.1f; // 音调变化范围
    
    [Header("音频控制")]
    public bool musicEnabled = true;
    public bool soundEnabled = true;
    
    // 音频池
    private AudioSource[] effectAudioPool;
    /// <summary>
    /// CreateAudioPool sizes the array from this value and GetAvailableAudioSource loops up to it
    /// rather than to the array length, so the two must stay equal.
    /// </summary>
    private int poolSize = 3; // 减少池大小到3个音频源
    /// <summary>
    /// Advances only when every pool source is busy, and stays within 0 to poolSize - 1.
    /// </summary>
    private int currentPoolIndex = 0;
    
    // 单例实例
    public static SglAudioManager Instance { get; private set; }
    
    void Awake()
    {
        // The first instance wins and a later one destroys its whole GameObject; nothing here
        // keeps the manager alive across scene loads.
        if (Instance == null)
        {
            Instance = this;
            InitializeAudioManager();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    void Start()
    {
        // Settings load before the music starts so the saved musicEnabled decides whether it
        // plays; loading also re-saves, because the volume setters save.
        LoadAudioSettings();
        PlayBackgroundMusic();
    }
    
    /// <summary>
    /// 初始化音频管理器
    /// </summary>
    private void InitializeAudioManager()
    {
        // 创建背景音乐音源
        if (backgroundMusicSource == null)
        {
            GameObject musicObj = new GameObject("BackgroundMusicSource");
            // Parenting to the manager means created sources are destroyed along with it.
            musicObj.transform.SetParent(transform);
            backgroundMusicSource = musicObj.AddComponent<AudioSource>();
        }
        
        // 创建音效音源
        if (soundEffectSource == null)
        {
            GameObject effectObj = new GameObject("SoundEffectSource");
            effectObj.transform.SetParent(transform);
            soundEffectSource = effectObj.AddComponent<AudioSource>();
        }
        
        // 创建音效池
        CreateAudioPool();
        
        // 配置音源
        SetupAudioSources();
    }
    
    /// <summary>
    /// 创建音效池
    /// </summary>
    private void CreateAudioPool()
    {
        effectAudioPool = new AudioSource[poolSize];
        
        for (int i = 0; i < poolSize; i++)
        {
            GameObject poolObj = new GameObject($"EffectAudioPool_{i}");
            poolObj.transform.SetParent(transform);
            effectAudioPool[i] = poolObj.AddComponent<AudioSource>();
            // Turning off playOnAwake keeps the new source silent until PlaySoundEffect assigns it
            // a clip.
            effectAudioPool[i].playOnAwake = false;
        }
    }
    
    /// <summary>
    /// 设置音源配置
    /// </summary>
    private void SetupAudioSources()
    {
        // 背景音乐设置
        if (backgroundMusicSource != null)
        {
            // These use inspector values, which LoadAudioSettings later replaces through the
            // volume setters.
            backgroundMusicSource.loop = loopMusic;
            backgroundMusicSource.volume = musicVolume;
            backgroundMusicSource.playOnAwake = false;
            backgroundMusicSource.clip = backgroundMusic;
        }
        
        // 音效设置
        if (soundEffectSource != null)
        {
            soundEffectSource.loop = false;
            soundEffectSource.volume = effectVolume;
            soundEffectSource.playOnAwake = false;
        }
        
        // 音效池设置
        for (int i = 0; i < effectAudioPool.Length; i++)
        {
            if (effectAudioPool[i] != null)
            {
                effectAudioPool[i].loop = false;
                effectAudioPool[i].volume = effectVolume;
                effectAudioPool[i].playOnAwake = false;
            }
        }
    }
    
    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void PlayBackgroundMusic()
    {
        // If any of the three conditions fails, the call does nothing; if the track is already
        // playing, Play starts it again from the beginning.
        if (backgroundMusic != null && backgroundMusicSource != null && musicEnabled)
        {
            backgroundMusicSource.clip = backgroundMusic;
            backgroundMusicSource.Play();
        }
    }
    
    /// <summary>
    /// 停止背景音乐
    /// </summary>
    public void StopBackgroundMusic()
    {
        if (backgroundMusicSource != null)
        {
            backgroundMusicSource.Stop();
        }
    }
    
    /// <summary>
    /// 暂停背景音乐
    /// </summary>
    public void PauseBackgroundMusic()
    {
        if (backgroundMusicSource != null)
        {
            backgroundMusicSource.Pause();
        }
    }
    
    /// <summary>
    /// 恢复背景音乐
    /// </summary>
    public void ResumeBackgroundMusic()
    {
        if (backgroundMusicSource != null)
        {
            backgroundMusicSource.UnPause();
        }
    }
    
    /// <summary>
    /// 播放点击音效
    /// </summary>
    public void PlayClickSound()
    {
        PlaySoundEffect(clickSound);
    }
    
    /// <summary>
    /// 播放匹配音效
    /// </summary>
    public void PlayMatchSound()
    {
        // Match sounds keep a base pitch of 1 but get the random jitter, so repeated matches sound
        // slightly different.
        PlaySoundEffect(matchSound, 1f, true);
    }
    
    /// <summary>
    /// 播放连击音效
    /// </summary>
    public void PlayComboSound(int comboCount)
    {
        if (comboSound != null)
        {
            // Pitch rises 0.1 per combo with no cap: combo 3 gives 1.3, then jitter puts it
            // between 1.25 and 1.35; combo 0 gives the normal pitch.
            float pitch = 1f + (comboCount * 0.1f); // 连击越高，音调越高
            PlaySoundEffect(comboSound, pitch, true);
        }
    }
    
    /// <summary>
    /// 播放游戏结束音效
    /// </summary>
    public void PlayGameOverSound()
    {
        PlaySoundEffect(gameOverSound);
    }
    
    /// <summary>
    /// 播放新纪录音效
    /// </summary>
    public void PlayNewRecordSound()
    {
        PlaySoundEffect(newRecordSound);
    }
    
    /// <summary>
    /// 播放音效（通用方法）
    /// </summary>
    public void PlaySoundEffect(AudioClip clip, float pitch = 1f, bool useVariation = false)
    {
        // A missing clip or disabled effects make the call a no-op.
        if (clip == null || !soundEnabled) return;
        
        AudioSource audioSource = GetAvailableAudioSource();
        if (audioSource != null)
        {
            // 强制停止任何正在播放的音效，确保不重叠
            if (audioSource.isPlaying)
            {
                // Only reached when every pool source was busy and the round-robin pick is one
                // still playing; that sound is cut off.
                audioSource.Stop();
            }
            
            audioSource.clip = clip;
            // Volume is set again on every play, so a later effect-volume change applies to each
            // new sound.
            audioSource.volume = effectVolume;
            
            if (useVariation)
            {
                // Half the range on each side: with pitch 1 and pitchVariation 0.1,
                // Random.Range(-0.05, 0.05) gives a pitch from 0.95 to 1.05.
                float variation = pitchVariation * 0.5f;
                audioSource.pitch = pitch + UnityEngine.Random.Range(-variation, variation);
            }
            else
            {
                audioSource.pitch = pitch;
            }
            
            audioSource.Play();
        }
    }
    
    /// <summary>
    /// 获取可用的音频源
    /// </summary>
    private AudioSource GetAvailableAudioSource()
    {
        // 首先尝试找一个没有播放的音频源
        for (int i = 0; i < poolSize; i++)
        {
            // Scans from index 0, so the lowest idle source is preferred and reused first.
            if (!effectAudioPool[i].isPlaying)
            {
                return effectAudioPool[i];
            }
        }
        
        // 如果没有可用的，使用当前索引的音频源（轮询）
        AudioSource source = effectAudioPool[currentPoolIndex];
        // Wraps around the pool: index 2 becomes (2 + 1) % 3 = 0.
        currentPoolIndex = (currentPoolIndex + 1) % poolSize;
        return source;
    }
    
    /// <summary>
    /// 设置背景音乐音量
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        // Clamped to 0..1, so 1.4 becomes 1 and -0.2 becomes 0.
        musicVolume = Mathf.Clamp01(volume);
        if (backgroundMusicSource != null)
        {
            backgroundMusicSource.volume = musicVolume;
        }
        SaveAudioSettings();
    }
    
    /// <summary>
    /// 设置音效音量
    /// </summary>
    public void SetEffectVolume(float volume)
    {
        effectVolume = Mathf.Clamp01(volume);
        if (soundEffectSource != null)
        {
            soundEffectSource.volume = effectVolume;
        }
        
        // 更新所有音效池的音量
        foreach (var source in effectAudioPool)
        {
            // Updates sources that are already playing too, so their current effects change volume
            // at once.
            source.volume = effectVolume;
        }
        
        SaveAudioSettings();
    }
    
    /// <summary>
    /// 切换背景音乐开关
    /// </summary>
    public void ToggleMusic()
    {
        musicEnabled = !musicEnabled;
        
        if (musicEnabled)
        {
            // Turning music back on restarts the track from the start, because turning it off used
            // Stop rather than Pause.
            PlayBackgroundMusic();
        }
        else
        {
            StopBackgroundMusic();
        }
        
        SaveAudioSettings();
    }
    
    /// <summary>
    /// 切换音效开关
    /// </summary>
    public void ToggleSoundEffects()
    {
        soundEnabled = !soundEnabled;
        
        if (!soundEnabled)
        {
            // Disabling stops the pool sources at once; re-enabling plays nothing until the next
            // effect request.
            StopAllSoundEffects();
        }
        
        SaveAudioSettings();
    }
    
    /// <summary>
    /// 淡入背景音乐
    /// </summary>
    public void FadeInMusic(float duration = 1f)
    {
        if (backgroundMusicSource != null)
        {
            // Runs on this component, so StopAllCoroutines in CleanupAudio ends an unfinished
            // fade.
            StartCoroutine(FadeInMusicCoroutine(duration));
        }
    }
    
    /// <summary>
    /// 淡出背景音乐
    /// </summary>
    public void FadeOutMusic(float duration = 1f)
    {
        if (backgroundMusicSource != null)
        {
            StartCoroutine(FadeOutMusicCoroutine(duration));
        }
    }
    
    /// <summary>
    /// 淡入音乐协程
    /// </summary>
    private IEnumerator FadeInMusicCoroutine(float duration)
    {
        backgroundMusicSource.volume = 0f;
        // Play here does not check musicEnabled, and it restarts the clip from the beginning at
        // zero volume.
        backgroundMusicSource.Play();
        
        float elapsedTime = 0f;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            // t can pass 1 on the last frame, but Lerp clamps it: duration 1 and musicVolume 0.5
            // give 0.25 at half a second; with duration 0 or less the loop is skipped and the
            // volume jumps straight to musicVolume.
            float t = elapsedTime / duration;
            backgroundMusicSource.volume = Mathf.Lerp(0f, musicVolume, t);
            yield return null;
        }
        
        backgroundMusicSource.volume = musicVolume;
    }
    
    /// <summary>
    /// 淡出音乐协程
    /// </summary>
    private IEnumerator FadeOutMusicCoroutine(float duration)
    {
        // The fade starts from whatever volume the source has now, which may be below musicVolume,
        // for example during a fade-in.
        float startVolume = backgroundMusicSource.volume;
        float elapsedTime = 0f;
        
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / duration;
            backgroundMusicSource.volume = Mathf.Lerp(startVolume, 0f, t);
            yield return null;
        }
        
        backgroundMusicSource.volume = 0f;
        // Volume is restored after stopping so that a later PlayBackgroundMusic plays at the
        // configured level rather than silently.
        backgroundMusicSource.Stop();
        // 重置音量为原始设置
        backgroundMusicSource.volume = musicVolume;
    }
    
    /// <summary>
    /// 保存音频设置
    /// </summary>
    private void SaveAudioSettings()
    {
        PlayerPrefs.SetFloat("SglMusicVolume", musicVolume);
        PlayerPrefs.SetFloat("SglEffectVolume", effectVolume);
        PlayerPrefs.SetInt("SglMusicEnabled", musicEnabled ? 1 : 0);
        PlayerPrefs.SetInt("SglSoundEnabled", soundEnabled ? 1 : 0);
        // Save writes the values to storage immediately instead of waiting for the application to
        // quit.
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// 加载音频设置
    /// </summary>
    private void LoadAudioSettings()
    {
        // The defaults match the field initializers; the flags are stored as 1 or 0, and any other
        // stored number reads as off.
        musicVolume = PlayerPrefs.GetFloat("SglMusicVolume", 0.5f);
        effectVolume = PlayerPrefs.GetFloat("SglEffectVolume", 0.7f);
        musicEnabled = PlayerPrefs.GetInt("SglMusicEnabled", 1) == 1;
        soundEnabled = PlayerPrefs.GetInt("SglSoundEnabled", 1) == 1;
        
        // 应用设置
        SetMusicVolume(musicVolume);
        // Both setters re-apply the values to the sources and each one saves, so loading writes
        // PlayerPrefs twice.
        SetEffectVolume(effectVolume);
    }
    
    /// <summary>
    /// 获取音乐状态
    /// </summary>
    public bool IsMusicEnabled()
    {
        return musicEnabled;
    }
    
    /// <summary>
    /// 获取音效状态
    /// </summary>
    public bool IsSoundEnabled()
    {
        return soundEnabled;
    }
    
    /// <summary>
    /// 停止所有音效
    /// </summary>
    public void StopAllSoundEffects()
    {
        // Null entries are skipped; only the pool sources that PlaySoundEffect uses are stopped.
        for (int i = 0; i < effectAudioPool.Length; i++)
        {
            if (effectAudioPool[i] != null)
            {
                effectAudioPool[i].Stop();
            }
        }
    }
    
    /// <summary>
    /// 清理音频资源
    /// </summary>
    public void CleanupAudio()
    {
        // 停止所有音频
        StopBackgroundMusic();
        StopAllSoundEffects();
        
        // 停止所有协程
        StopAllCoroutines();
        
        // 清理单例引用
        if (Instance == this)
        {
            // Clearing the reference lets a later manager's Awake become the singleton.
            Instance = null;
        }
        
        Debug.Log("音频资源清理完成");
    }
    
    /// <summary>
    /// 销毁时清理资源
    /// </summary>
    void OnDestroy()
    {
        // Only the live singleton saves on destroy, so a duplicate destroyed in Awake does not
        // overwrite stored settings.
        if (Instance == this)
        {
            SaveAudioSettings();
        }
        CleanupAudio();
    }
}
