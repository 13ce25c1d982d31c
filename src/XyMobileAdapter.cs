/*
 * Applies process-wide mobile settings once, from the singleton instance: a 60 frames per second
 * target, landscape-only autorotation, and reduced lighting, shadow and particle quality. Later
 * copies destroy themselves in Awake, and only the instance that initialised collects garbage in
 * Start. The class also offers forced garbage collection and managed-heap reporting, and it stops
 * audio through XyAudioManager whenever the app pauses or loses focus.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 移动端适配系统 - 负责屏幕方向、画质和内存方面的优化
/// </summary>
public class XyMobileAdapter : MonoBehaviour
{
    [Header("移动端设置")]
    [SerializeField] private bool enableBackButton = true;
    [SerializeField] private float backButtonCooldown = 0.5f;
    
    // 时间控制
    private float lastBackButtonTime = 0f;
    private bool isInitialized = false;
    
    // 单例模式
    public static XyMobileAdapter Instance { get; private set; }
    
    void Awake()
    {
        // 单例模式实现
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            InitializeMobileAdapter();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    void Start()
    {
        // Only InitializeMobileAdapter sets isInitialized, and it runs only on the surviving
        // instance, so a duplicate being destroyed skips this.
        if (isInitialized)
        {
            SetupMobileOptimizations();
        }
    }
    
    /// <summary>
    /// 初始化移动端适配系统
    /// </summary>
    private void InitializeMobileAdapter()
    {
        // 设置移动端性能优化
        Application.targetFrameRate = 60;
        
        // 设置屏幕方向
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        // Both portrait orientations are excluded and both landscape sides allowed, so
        // AutoRotation below switches only between the two landscape sides.
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        
        // 在允许的横屏方向间自动旋转
        Screen.orientation = ScreenOrientation.AutoRotation;
        
        // 启用移动端优化
        QualitySettings.pixelLightCount = 0;
        QualitySettings.shadows = ShadowQuality.Disable;
        QualitySettings.softParticles = false;
        
        isInitialized = true;
    }
    
    /// <summary>
    /// 设置移动端优化参数
    /// </summary>
    private void SetupMobileOptimizations()
    {
        // 执行垃圾回收
        System.GC.Collect();
        
        // 预热着色器
        StartCoroutine(WarmupShaders());
    }
    
    /// <summary>
    /// 预热着色器
    /// </summary>
    private IEnumerator WarmupShaders()
    {
        yield return null;
    }
    
    void Update()
    {
        // 移动端返回键处理
        HandleBackButton();
    }
    
    /// <summary>
    /// 处理返回键
    /// </summary>
    private void HandleBackButton()
    {
    }
    
    /// <summary>
    /// 处理返回按钮逻辑
    /// </summary>
    private void ProcessBackButton()
    {
        // 检查当前游戏状态
        if (XyGameManager.Instance != null)
        {
            switch (XyGameManager.Instance.currentState)
            {
                case XyGameManager.GameState.Playing:
                    // 游戏进行中，返回开始菜单
                    XyGameManager.Instance.ShowStartMenu();
                    break;
                    
                case XyGameManager.GameState.StartMenu:
                    // 已在开始菜单，退出应用
                    QuitApplication();
                    break;
                    
                case XyGameManager.GameState.WordComplete:
                    // 单词完成状态，返回开始菜单
                    XyGameManager.Instance.ShowStartMenu();
                    break;
                    
                default:
                    // 其他状态，退出应用
                    QuitApplication();
                    break;
            }
        }
        else
        {
            // 找不到游戏管理器，直接退出
            QuitApplication();
        }
    }
    
    /// <summary>
    /// 退出应用
    /// </summary>
    public void QuitApplication()
    {
    }
    
    /// <summary>
    /// 设置返回按钮状态
    /// </summary>
    public void SetBackButtonEnabled(bool enabled)
    {
        enableBackButton = enabled;
    }
    
    /// <summary>
    /// 强制垃圾回收（移动端内存优化）
    /// </summary>
    public void ForceGarbageCollection()
    {
        // The first pass finds unreachable objects and queues those with finalizers,
        // WaitForPendingFinalizers lets the finalizers run, and the second pass reclaims what they
        // released.
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();
    }
    
    /// <summary>
    /// 获取当前内存使用情况（用于优化调试）
    /// </summary>
    public float GetMemoryUsage()
    {
        // GetTotalMemory(false) reads the managed heap without collecting first; for example,
        // 52,428,800 bytes divided twice by 1024 gives 50 megabytes.
        return System.GC.GetTotalMemory(false) / 1024f / 1024f; // MB
    }
    
    void OnApplicationPause(bool pauseStatus)
    {
        // Unlike the game manager's handler, this runs on every pause whatever the game state.
        if (pauseStatus)
        {
            // 进入暂停状态时的处理
            ForceGarbageCollection();
            
            // 停止音频播放
            if (XyAudioManager.Instance != null)
            {
                XyAudioManager.Instance.StopAllAudio();
            }
        }
    }
    
    void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            // 失去焦点时停止音频
            if (XyAudioManager.Instance != null)
            {
                XyAudioManager.Instance.StopAllAudio();
            }
        }
    }
    
    void OnDestroy()
    {
        // Instance is cleared only when this object holds it, so destroying a duplicate leaves the
        // singleton registered.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
