/*
 * Keeps a single audio manager alive across scene loads, with one looping music source and one
 * shared source for one-shot effects; missing sources are created as children. Scene load and
 * unload callbacks drive the music. When a game scene loads, music starts one frame later, but
 * only if NsGameManager reports Playing. Loading "MainScene" or unloading a game scene stops
 * everything. Effects go through PlaySound, which enforces a global cooldown and a cap on effects
 * still playing, counted by short coroutines. The volume setters clamp the value and push it to
 * the live sources.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NsAudioManager : MonoBehaviour
{
    /// <summary>
    /// Set only by the first instance to wake; any later copy destroys its own GameObject, so other
    /// scripts reach one shared manager through this property.
    /// </summary>
    public static NsAudioManager Instance { get; private set; }
    
    [Header("音频源设置")]
    public AudioSource musicSource;
    public AudioSource sfxSource;
    
    [Header("音量设置")]
    [Range(0f, 1f)]
    public float musicVolume = 0.4f;
    [Range(0f, 1f)]
    public float sfxVolume = 0.6f;

    [Header("音频资源")]
    public AudioClip gameplayMusic;
    
    [Header("音效资源")]
    public AudioClip coinCollectSound;
    public AudioClip bounceSound;
    public AudioClip gameOverSound;
    public AudioClip buttonClickSound;

    [Header("移动端优化设置")]
    public bool enableAudioOptimization = true;
    public int maxSimultaneousSounds = 3;
    /// <summary>
    /// Minimum gap between any two accepted PlaySound calls, whatever their type. A coin at 1.00s
    /// followed by a bounce at 1.05s drops the bounce.
    /// </summary>
    private readonly float sfxCooldown = 0.1f; // 音效播放冷却时间

    private bool musicWasPlaying = false;
    private float lastSfxPlayTime;
    /// <summary>
    /// How many accepted effect clips are still within their clip length; raised and lowered by
    /// TrackSfxPlayback.
    /// </summary>
    private int currentSfxCount;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // The audio sources are created as children of this object, so they persist with it.
            DontDestroyOnLoad(gameObject);
            InitializeAudioSources();
            InitializeMobileAudioOptimization();
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 初始化移动端音频优化
    /// </summary>
    private void InitializeMobileAudioOptimization()
    {
        // When optimization is off, the return comes first, so neither the output configuration
        // nor AudioListener.volume is touched.
        if (!enableAudioOptimization) return;

        // 在移动端设置较低的采样率以节省内存和处理能力
        AudioConfiguration config;

        // A failure while reading or resetting the configuration only logs a warning; the listener
        // volume below is still set.
        try
        {
            config = AudioSettings.GetConfiguration();
            
            // 降低采样率（移动端建议44100或22050）
            config.sampleRate = 22050;
            
            // 设置立体声模式以平衡质量和性能
            config.speakerMode = AudioSpeakerMode.Stereo;
            
            // 重新配置音频系统
            AudioSettings.Reset(config);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"音频配置设置失败，使用默认设置: {e.Message}");
        }

        // 设置全局音量为正常
        AudioListener.volume = 1.0f;
    }

    void OnEnable()
    {
        // Pairing this with the removal in OnDisable means a disabled or destroyed manager gets no
        // scene callbacks.
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // 只在游戏场景中播放背景音乐
        if (IsGameScene(scene.name))
        {
            StartCoroutine(InitAudioAfterSceneLoad());
        }
        else if (scene.name == "MainScene")
        {
            // This is an exact name match, unlike the substring test IsGameScene uses.
            StopAllAudio();
        }
    }

    private System.Collections.IEnumerator InitAudioAfterSceneLoad()
    {
        yield return null; // 等待一帧确保场景对象已初始化
        
        // 如果游戏管理器存在且游戏正在进行中，播放背景音乐
        var gameManager = NsGameManager.Instance;
        // If the game is not in Playing one frame after load, nothing starts here, and music stays
        // off until PlayMusic is called.
        if (gameManager != null && gameManager.CurrentState == NsGameManager.GameState.Playing)
        {
            PlayMusic();
        }
    }

    private void InitializeAudioSources()
    {
        // Sources assigned in the inspector are kept untouched. Only sources created here get the
        // loop, volume, priority and spatial settings.
        if (musicSource == null)
        {
            GameObject musicSourceObj = new GameObject("MusicSource");
            musicSourceObj.transform.SetParent(transform);
            musicSource = musicSourceObj.AddComponent<AudioSource>();
            musicSource.loop = true;
            musicSource.playOnAwake = false;
            musicSource.volume = musicVolume;
            
            // 移动端优化设置
            if (enableAudioOptimization)
            {
                musicSource.priority = 0; // 背景音乐使用最高优先级
                musicSource.spatialBlend = 0f; // 2D音频，不需要3D定位
            }
        }
        
        if (sfxSource == null)
        {
            GameObject sfxSourceObj = new GameObject("SFXSource");
            sfxSourceObj.transform.SetParent(transform);
            sfxSource = sfxSourceObj.AddComponent<AudioSource>();
            sfxSource.loop = false;
            sfxSource.playOnAwake = false;
            sfxSource.volume = sfxVolume;
            
            // 移动端优化设置
            if (enableAudioOptimization)
            {
                sfxSource.priority = 128; // 音效使用默认优先级
                sfxSource.spatialBlend = 0f; // 2D音频，不需要3D定位
            }
        }
    }

    public void PlayMusic()
    {
        // With no source or no clip this does nothing. Otherwise it restarts the gameplay clip
        // from the beginning, even if it is already playing, and clears any mute.
        if (musicSource == null || gameplayMusic == null) return;
        
        musicSource.Stop(); // 先停止当前音乐
        musicSource.clip = gameplayMusic;
        musicSource.volume = musicVolume;
        musicSource.mute = false;
        musicSource.Play();
        musicWasPlaying = true;
    }
    
    public enum SoundType
    {
        ButtonClick,
        CoinCollect,
        Bounce,
        GameOver
    }
    
    /// <summary>
    /// Checks run in this order: source, cooldown, concurrency cap, clip. A call rejected at any
    /// step, including one with a null clip, leaves lastSfxPlayTime unchanged.
    /// </summary>
    public void PlaySound(SoundType type)
    {
        if (sfxSource == null) return;
        
        // 检查冷却时间
        if (Time.time - lastSfxPlayTime < sfxCooldown)
            return;
        
        // 检查同时播放的音效数量
        if (currentSfxCount >= maxSimultaneousSounds)
            return;
        
        var clip = GetSoundClip(type);
        if (clip != null)
        {
            sfxSource.PlayOneShot(clip);
            lastSfxPlayTime = Time.time;
            // The count is held for clip.length seconds. Both this wait and the cooldown use
            // scaled time, so with Time.timeScale at 0 slots are not freed.
            StartCoroutine(TrackSfxPlayback(clip.length));
        }
    }
    
    private AudioClip GetSoundClip(SoundType type)
    {
        switch (type)
        {
            case SoundType.ButtonClick:
                return buttonClickSound;
            case SoundType.CoinCollect:
                return coinCollectSound;
            case SoundType.Bounce:
                return bounceSound;
            case SoundType.GameOver:
                return gameOverSound;
            default:
                // Values outside the enum map to null, and PlaySound then silently skips them.
                return null;
        }
    }
    
    private System.Collections.IEnumerator TrackSfxPlayback(float duration)
    {
        currentSfxCount++;
        yield return new WaitForSeconds(duration);
        // The clamp matters because StopAllAudio resets the count to 0 while tracking coroutines
        // are still waiting. Their later decrements would otherwise go negative and let more
        // effects through than maxSimultaneousSounds allows.
        currentSfxCount = Mathf.Max(0, currentSfxCount - 1);
    }

    public void StopAllAudio()
    {
        if (musicSource != null)
        {
            musicSource.Stop();
            musicSource.clip = null;
            musicWasPlaying = false;
        }
        
        if (sfxSource != null)
            sfxSource.Stop();
            
        // Resetting the count lets new effects play at once after a stop.
        currentSfxCount = 0;
    }
    
    /// <summary>
    /// Does the same as the music half of StopAllAudio, leaving effects and the counter alone.
    /// </summary>
    public void StopMusic()
    {
        if (musicSource != null)
        {
            musicSource.Stop();
            musicSource.clip = null;
            musicWasPlaying = false;
        }
    }
    
    public bool IsMusicPlaying()
    {
        return musicSource != null && musicSource.isPlaying;
    }
    
    /// <summary>
    /// Unloading a game scene stops both music and effects; unloading other scenes has no effect
    /// here.
    /// </summary>
    private void OnSceneUnloaded(Scene scene)
    {
        // 只在游戏场景中停止音频
        if (IsGameScene(scene.name))
        {
            StopAllAudio();
        }
    }
    
    /// <summary>
    /// This is a case-insensitive substring test, so a scene named "Level_100Ceng_2" counts as a
    /// game scene.
    /// </summary>
    private bool IsGameScene(string sceneName)
    {
        string[] possibleGameSceneNames = { "wujinxialuo", "100ceng" };
        sceneName = sceneName.ToLower();
        foreach (var name in possibleGameSceneNames)
        {
            if (sceneName.Contains(name.ToLower()))
                return true;
        }
        return false;
    }
    
    public void SetMusicVolume(float volume)
    {
        // Out-of-range input is clamped: 1.5 becomes 1 and -0.2 becomes 0.
        musicVolume = Mathf.Clamp01(volume);
        if (musicSource != null)
        {
            musicSource.volume = musicVolume;
        }
    }
    
    public void SetSfxVolume(float volume)
    {
        sfxVolume = Mathf.Clamp01(volume);
        if (sfxSource != null)
        {
            sfxSource.volume = sfxVolume;
        }
    }
}
