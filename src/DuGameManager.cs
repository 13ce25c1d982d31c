/*
 * Coordinates the screens, the chosen colour mode, sound playback and platform settings, and
 * serves as the shared Instance that the spawner, fruits and center area call. Three panels are
 * shown one at a time: select, then start once an eye is chosen, then game, where the spawner is
 * started; ExitGame stops spawning and returns to select. The eye choice sets isRedMode, which
 * decides on each GetFruitSprite call whether redFruits or blueFruits is read. Pausing or losing
 * focus stops the spawner while the game panel is showing, and resuming starts a new round.
 */
using UnityEngine;
using UnityEngine.UI;

public class DuGameManager : MonoBehaviour
{
    public static DuGameManager Instance
    {
        get;
        private set;
    }

    [Header("面板引用")]
    public GameObject selectPanel;
    public GameObject startPanel;
    public GameObject gamePanel;

    [Header("游戏状态")]
    public bool isRedMode = false;

    [Header("音效")]
    public AudioClip correctSound;
    public AudioClip wrongSound;

    [Header("图片资源")]
    public Sprite[] redFruits;
    public Sprite[] blueFruits;
    public Sprite correctSprite;
    public Sprite wrongSprite;
    
    [Header("安卓平台设置")]
    public bool enableAndroidOptimization = true; // 启用安卓优化
    public int targetFrameRate = 60; // 目标帧率
    
    private AudioSource audioSource;
    private bool isInitialized;
    /// <summary>
    /// Set only when this manager stopped the spawner on pause, so resuming restarts spawning only
    /// in that case.
    /// </summary>
    private bool spawningStoppedByPause;

    void Awake()
    {
        // 实现单例模式
        if (Instance == null)
        {
            Instance = this;
            // These global settings are applied only by the instance that becomes Instance; the
            // sleep timeout is restored in OnDestroy.
            InitializeAndroidSettings();
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        // 初始化音频源
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        
        isInitialized = true;
    }

    private void InitializeAndroidSettings()
    {
        if (!enableAndroidOptimization) return;
        
        // 设置目标帧率
        Application.targetFrameRate = targetFrameRate;
        
        // 优化物理设置
        Physics.autoSimulation = false;
        // 3D physics no longer steps on its own, while 2D physics, which the fruit triggers use,
        // keeps stepping in FixedUpdate.
        Physics2D.simulationMode = SimulationMode2D.FixedUpdate;
        
        // 禁用屏幕休眠
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        // 安卓平台：根据设备性能优化渲染设置
        if (Application.platform == RuntimePlatform.Android)
        {
            QualitySettings.SetQualityLevel(GetOptimalQualityLevel(), true);
        }
    }
    
    private int GetOptimalQualityLevel()
    {
        // 根据设备性能选择最佳质量等级
        int systemMemory = SystemInfo.systemMemorySize;
        
        // systemMemorySize is in megabytes; each choice is capped at the last defined quality
        // index, so a 6 GB device asks for 3, and a project with only three levels gets 2 instead.
        if (systemMemory >= 8000) // 8GB+
            return Mathf.Min(4, QualitySettings.names.Length - 1); // High
        else if (systemMemory >= 4000) // 4GB+
            return Mathf.Min(3, QualitySettings.names.Length - 1); // Medium High
        else if (systemMemory >= 2000) // 2GB+
            return Mathf.Min(2, QualitySettings.names.Length - 1); // Medium
        else
            return Mathf.Min(1, QualitySettings.names.Length - 1); // Low
    }
    
    void OnDestroy()
    {
        // 清理资源
        if (Instance == this)
        {
            StopAllCoroutines();
            if (audioSource != null)
            {
                audioSource.Stop();
            }
            
            // 停止水果生成器
            if (DuFruitSpawner.Instance != null)
            {
                DuFruitSpawner.Instance.StopSpawning();
            }
            
            // 恢复设置
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            
            Instance = null;
        }
    }
    
    void OnApplicationPause(bool pauseStatus)
    {
        // 应用暂停时停止水果生成器以节省资源
        if (pauseStatus && DuFruitSpawner.Instance != null && 
            DuFruitSpawner.Instance.gameObject.activeInHierarchy &&
            gamePanel != null && gamePanel.activeInHierarchy)
        {
            // StopSpawning also destroys the fruits on screen, and StartSpawning on resume resets
            // timer, speed, interval and combo, so play restarts from the start of a round.
            DuFruitSpawner.Instance.StopSpawning();
            spawningStoppedByPause = true;
        }
        else if (!pauseStatus && spawningStoppedByPause)
        {
            spawningStoppedByPause = false;
            if (DuFruitSpawner.Instance != null && gamePanel != null && gamePanel.activeInHierarchy)
            {
                DuFruitSpawner.Instance.StartSpawning();
            }
        }
    }
    
    void OnApplicationFocus(bool hasFocus)
    {
        // 应用失去焦点时暂停游戏
        if (!hasFocus)
        {
            // Losing focus is handled like a pause, so spawning stops until focus returns.
            OnApplicationPause(true);
        }
        else
        {
            // The flag gates the resume branch, so regaining focus restarts spawning only when the
            // earlier loss stopped it.
            OnApplicationPause(false);
        }
    }

    void Start()
    {
        // isInitialized is set only by the instance that claimed the singleton, so a duplicate
        // leaves the panels alone.
        if (!isInitialized)
        {
            return;
        }
        
        SwitchToSelectPanel();
    }

    /// <summary>
    /// Each Switch method shows one panel and hides the other two, skipping any panel reference
    /// left empty.
    /// </summary>
    public void SwitchToSelectPanel()
    {
        if (selectPanel != null)
        {
            selectPanel.SetActive(true);
        }
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
    }

    public void SwitchToStartPanel()
    {
        if (selectPanel != null)
        {
            selectPanel.SetActive(false);
        }
        if (startPanel != null)
        {
            startPanel.SetActive(true);
        }
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
    }

    public void SwitchToGamePanel()
    {
        if (selectPanel != null)
        {
            selectPanel.SetActive(false);
        }
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        if (gamePanel != null)
        {
            gamePanel.SetActive(true);
        }
    }

    /// <summary>
    /// The left eye selects the blue picture set, the right eye the red one.
    /// </summary>
    public void SelectLeftEye()
    {
        isRedMode = false;
        SwitchToStartPanel();
    }

    public void SelectRightEye()
    {
        isRedMode = true;
        SwitchToStartPanel();
    }

    public void StartGame()
    {
        SwitchToGamePanel();
        if (DuFruitSpawner.Instance != null)
        {
            DuFruitSpawner.Instance.StartSpawning();
        }
    }

    public void ExitGame()
    {
        // 先停止水果生成器，防止继续生成新水果
        if (DuFruitSpawner.Instance != null)
        {
            DuFruitSpawner.Instance.StopSpawning();
        }
        
        SwitchToSelectPanel();
    }

    public void PlayCorrectSound()
    {
        if (correctSound != null && audioSource != null)
        {
            // A clip is skipped while this AudioSource is still playing anything, so rapid hits
            // don't stack sounds.
            if (!audioSource.isPlaying)
            {
                audioSource.PlayOneShot(correctSound);
            }
        }
    }

    public void PlayWrongSound()
    {
        if (wrongSound != null && audioSource != null)
        {
            if (!audioSource.isPlaying)
            {
                audioSource.PlayOneShot(wrongSound);
            }
        }
    }

    /// <summary>
    /// Two checks run in turn: the index must be 0 to 3, and the active array must exist and be
    /// long enough; either failure logs an error and returns null.
    /// </summary>
    public Sprite GetFruitSprite(int fruitIndex)
    {
        // 检查索引是否有效
        if (fruitIndex < 0 || fruitIndex >= 4)
        {
            Debug.LogError($"水果索引超出范围：{fruitIndex}");
            return null;
        }
            
        Sprite[] fruits = isRedMode ? redFruits : blueFruits;
        
        // 检查数组是否有效且索引在范围内
        if (fruits == null || fruitIndex >= fruits.Length)
        {
            Debug.LogError($"水果图片数组无效或索引超出范围。模式：{(isRedMode ? "红色" : "蓝色")}，索引：{fruitIndex}");
            return null;
        }
        
        return fruits[fruitIndex];
    }
} 
