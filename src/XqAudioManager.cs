/*
 * Plays Xiangqi sound effects as a singleton that survives scene loads; the first instance keeps
 * itself and later copies destroy themselves. It listens to the board manager's move and capture
 * events and to the game manager's state changes. Each callback plays a clip through either one
 * main AudioSource or a small round-robin pool of child sources. Any sound requested within 0.05
 * seconds of the last one is dropped. When a scene unloads and no board manager remains, CleanUp
 * stops the audio, unsubscribes and destroys the object.
 */
using UnityEngine;

public class XqAudioManager : MonoBehaviour
{
    // 单例实例
    public static XqAudioManager Instance { get; private set; }

    // 音效片段
    [Header("常用音效")]
    [SerializeField] private AudioClip moveSound;        // 移动音效
    [SerializeField] private AudioClip captureSound;     // 吃子音效
    [SerializeField] private AudioClip selectSound;      // 选择音效
    [SerializeField] private AudioClip gameStartSound;   // 游戏开始音效
    [SerializeField] private AudioClip gameWinSound;     // 游戏胜利音效

    // 音量设置
    [Header("音量设置")]
    [Range(0f, 1f)]
    [SerializeField] private float soundVolume = 1f;

    // 移动设备音频优化
    [Header("移动设备优化")]
    [SerializeField] private bool enableAudioOptimization = true;
    /// <summary>
    /// Size of the pool built in Awake when optimization is on; changing it later has no effect.
    /// </summary>
    [SerializeField] private int maxSimultaneousSounds = 3;
    [SerializeField] private bool useAudioCompression = true;

    // 音频源池
    private AudioSource[] audioSourcePool;
    /// <summary>
    /// Where the round-robin search for a free pooled source starts next time.
    /// </summary>
    private int currentAudioSourceIndex;
    private AudioSource mainAudioSource;
    /// <summary>
    /// Time the last sound was actually started. It is shared by all clips, so the interval check
    /// applies across different sounds.
    /// </summary>
    private float lastPlayTime = 0f;
    private const float MIN_PLAY_INTERVAL = 0.05f; // 防止重复播放

    private void Awake()
    {
        // 单例模式实现
        if (Instance == null)
        {
            Instance = this;
            // Persisting lets the same instance serve later scenes, and sceneUnloaded is how it
            // learns that the game scene is gone.
            DontDestroyOnLoad(gameObject);
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded += OnSceneUnloaded;
            
            // 初始化音频系统
            InitializeAudioSystem();
        }
        else
        {
            // Duplicates return before RegisterGameEvents, so only the kept instance subscribes.
            Destroy(gameObject);
            return;
        }

        // 注册游戏事件
        RegisterGameEvents();
    }

    /// <summary>
    /// 初始化音频系统
    /// </summary>
    private void InitializeAudioSystem()
    {
        // 初始化主音频源
        mainAudioSource = GetComponent<AudioSource>();
        if (mainAudioSource == null)
        {
            // An AudioSource already on the object is reused before a new one is added.
            mainAudioSource = gameObject.AddComponent<AudioSource>();
        }
        
        ConfigureAudioSource(mainAudioSource);
        
        // 初始化音频源池
        if (enableAudioOptimization)
        {
            // With optimization off no pool exists, and every sound goes through the main source.
            CreateAudioSourcePool();
        }
        
        // 设置音频系统配置
        AudioSettings.outputSampleRate = 44100; // 标准采样率
    }

    /// <summary>
    /// 创建音频源池
    /// </summary>
    private void CreateAudioSourcePool()
    {
        audioSourcePool = new AudioSource[maxSimultaneousSounds];
        
        for (int i = 0; i < maxSimultaneousSounds; i++)
        {
            GameObject poolObject = new GameObject($"AudioSource_Pool_{i}");
            // Parenting the pooled sources to this object keeps them alive with it across scene
            // loads.
            poolObject.transform.SetParent(transform);
            
            AudioSource pooledSource = poolObject.AddComponent<AudioSource>();
            ConfigureAudioSource(pooledSource);
            
            audioSourcePool[i] = pooledSource;
        }
    }

    /// <summary>
    /// 配置音频源
    /// </summary>
    private void ConfigureAudioSource(AudioSource audioSource)
    {
        audioSource.playOnAwake = false;
        // Volume is taken from soundVolume when the source is created; SetVolume keeps existing
        // sources in step afterwards.
        audioSource.volume = soundVolume;
        
        // 移动设备优化设置
        if (enableAudioOptimization)
        {
            audioSource.priority = 128; // 中等优先级
            audioSource.spatialBlend = 0f; // 2D音效，节省资源
        }
    }

    /// <summary>
    /// 获取可用的音频源
    /// </summary>
    private AudioSource GetAvailableAudioSource()
    {
        if (!enableAudioOptimization || audioSourcePool == null)
        {
            return mainAudioSource;
        }

        // 寻找空闲的音频源
        for (int i = 0; i < audioSourcePool.Length; i++)
        {
            // Example with 3 sources and the index at 1: if source 1 is busy and source 2 is free,
            // source 2 is returned and the index moves to 0.
            int index = (currentAudioSourceIndex + i) % audioSourcePool.Length;
            if (!audioSourcePool[index].isPlaying)
            {
                currentAudioSourceIndex = (index + 1) % audioSourcePool.Length;
                return audioSourcePool[index];
            }
        }

        // 如果没有空闲的，返回当前索引的音频源（会中断当前播放）
        AudioSource reusedSource = audioSourcePool[currentAudioSourceIndex];
        currentAudioSourceIndex = (currentAudioSourceIndex + 1) % audioSourcePool.Length;
        return reusedSource;
    }

    /// <summary>
    /// 场景卸载时的回调
    /// </summary>
    private void OnSceneUnloaded(UnityEngine.SceneManagement.Scene scene)
    {
        // 只有当XqBoardManager也不存在时才清理整个游戏
        if (FindObjectOfType<XqBoardManager>() == null)
        {
            CleanUp();
        }
    }

    /// <summary>
    /// 清理资源
    /// </summary>
    public void CleanUp()
    {
        // 停止所有音频
        if (mainAudioSource != null)
        {
            mainAudioSource.Stop();
        }
        if (audioSourcePool != null)
        {
            foreach (var source in audioSourcePool)
            {
                if (source != null) source.Stop();
            }
        }
        
        // 取消订阅事件
        UnregisterGameEvents();
        // Also removed in OnDestroy; removing a handler that is no longer attached has no effect.
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // 清空单例
        if (Instance == this)
        {
            Instance = null;
        }
        
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= OnSceneUnloaded;
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 注册游戏事件
    /// </summary>
    private void RegisterGameEvents()
    {
        // 注册棋盘经理事件
        XqBoardManager boardManager = FindObjectOfType<XqBoardManager>();
        // Subscribes to the board manager found during Awake; this code does not subscribe to one
        // that appears in a later scene.
        if (boardManager != null)
        {
            boardManager.OnPieceMoved += OnPieceMoved;
            boardManager.OnPieceCaptured += OnPieceCaptured;
        }
        
        // 注册游戏经理事件
        XqGameManager gameManager = XqGameManager.Instance;
        if (gameManager != null)
        {
            gameManager.OnGameStateChanged += OnGameStateChanged;
        }
    }

    /// <summary>
    /// 取消注册游戏事件
    /// </summary>
    private void UnregisterGameEvents()
    {
        // 取消注册棋盘经理事件
        XqBoardManager boardManager = FindObjectOfType<XqBoardManager>();
        // Looks up the board manager again, so it unsubscribes from whichever one exists at
        // cleanup time.
        if (boardManager != null)
        {
            boardManager.OnPieceMoved -= OnPieceMoved;
            boardManager.OnPieceCaptured -= OnPieceCaptured;
        }
        
        // 取消注册游戏经理事件
        XqGameManager gameManager = XqGameManager.Instance;
        if (gameManager != null)
        {
            gameManager.OnGameStateChanged -= OnGameStateChanged;
        }
    }

    #region 游戏事件回调
    /// <summary>
    /// 棋子移动时的回调
    /// </summary>
    private void OnPieceMoved(XqPiece piece, Vector2Int from, Vector2Int to)
    {
        PlayMoveSound();
    }

    /// <summary>
    /// 吃子时的回调
    /// </summary>
    private void OnPieceCaptured(XqPiece capturePiece, XqPiece capturedPiece)
    {
        PlayCaptureSound();
    }

    /// <summary>
    /// 游戏状态变化时的回调
    /// </summary>
    private void OnGameStateChanged(XqGameManager.GameState state)
    {
        switch (state)
        {
            // Entering Playing plays the start sound, either side winning plays the same win
            // sound, and other states stay silent.
            case XqGameManager.GameState.Playing:
                PlayStartSound();
                break;
            case XqGameManager.GameState.BlackWin:
            case XqGameManager.GameState.RedWin:
                PlayWinSound();
                break;
        }
    }
    #endregion

    #region 音效播放方法
    /// <summary>
    /// 播放音效优化版本（防止重复播放）
    /// </summary>
    private void PlaySoundOptimized(AudioClip clip)
    {
        if (clip == null) return;
        
        // 防止短时间内重复播放音效
        if (Time.time - lastPlayTime < MIN_PLAY_INTERVAL)
        {
            // For example, a move sound at 1.00 s followed by a capture sound at 1.03 s: the
            // second is dropped because only 0.03 s has passed.
            return;
        }
        
        AudioSource availableSource = GetAvailableAudioSource();
        if (availableSource != null)
        {
            // PlayOneShot lets one source play several clips at once. lastPlayTime changes only
            // when a clip is actually started.
            availableSource.PlayOneShot(clip);
            lastPlayTime = Time.time;
        }
    }

    /// <summary>
    /// 播放移动音效
    /// </summary>
    public void PlayMoveSound()
    {
        PlaySoundOptimized(moveSound);
    }

    /// <summary>
    /// 播放吃子音效
    /// </summary>
    public void PlayCaptureSound()
    {
        PlaySoundOptimized(captureSound);
    }

    /// <summary>
    /// 播放选择音效
    /// </summary>
    public void PlaySelectSound()
    {
        PlaySoundOptimized(selectSound);
    }

    /// <summary>
    /// 播放游戏开始音效
    /// </summary>
    public void PlayStartSound()
    {
        PlaySoundOptimized(gameStartSound);
    }

    /// <summary>
    /// 播放游戏胜利音效
    /// </summary>
    public void PlayWinSound()
    {
        PlaySoundOptimized(gameWinSound);
    }

    /// <summary>
    /// 设置音量
    /// </summary>
    public void SetVolume(float volume)
    {
        // Clamped to the range 0 to 1 (e.g. 1.5 becomes 1) and applied to the main source and
        // every pooled source.
        soundVolume = Mathf.Clamp01(volume);
        
        // 更新主音频源音量
        if (mainAudioSource != null)
        {
            mainAudioSource.volume = soundVolume;
        }
        
        // 更新音频源池音量
        if (audioSourcePool != null)
        {
            foreach (var source in audioSourcePool)
            {
                if (source != null) source.volume = soundVolume;
            }
        }
    }

    /// <summary>
    /// 停止所有音频播放
    /// </summary>
    public void StopAllSounds()
    {
        // Stops playback but keeps the event subscriptions, so the next event plays normally.
        if (mainAudioSource != null)
        {
            mainAudioSource.Stop();
        }
        
        if (audioSourcePool != null)
        {
            foreach (var source in audioSourcePool)
            {
                if (source != null) source.Stop();
            }
        }
    }
    #endregion
}
