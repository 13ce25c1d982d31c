/*
 * Keeps one persistent instance that tunes the app for mobile when it starts and then frees memory
 * over time. On the first Awake it registers itself and survives scene loads. When enabled, it
 * sets frame rate, landscape lock, no screen sleep, rendering quality limits and the scaling of UI
 * canvases present at that moment; later duplicates destroy themselves. Update then unloads unused
 * assets and forces garbage collection on a fixed interval, and pausing or losing focus triggers
 * the same cleanup. Public helpers report device data, set the frame rate and pick quality from
 * memory size.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 移动设备优化管理器 - 专门为Android平台优化游戏性能
/// </summary>
public class XqMobileOptimizer : MonoBehaviour
{
    [Header("移动设备优化设置")]
    [SerializeField] private bool enableMobileOptimization = true;
    /// <summary>
    /// Applied unclamped at startup; only SetTargetFrameRate clamps it to 30–120.
    /// </summary>
    [SerializeField] private int targetFrameRate = 60;
    /// <summary>
    /// Gates the quality reductions in OptimizeRendering.
    /// </summary>
    [SerializeField] private bool enableBatching = true;
    [SerializeField] private bool enableMemoryOptimization = true;

    [Header("屏幕适配设置")]
    [SerializeField] private bool forceScreenOrientation = true; // 强制横屏
    [SerializeField] private ScreenOrientation targetOrientation = ScreenOrientation.LandscapeLeft;

    [Header("内存管理")]
    [SerializeField] private float memoryCleanupInterval = 60f; // 内存清理间隔（秒）
    [SerializeField] private bool enableAutoGC = true; // 自动垃圾回收

    /// <summary>
    /// Starting at 0, the first automatic cleanup comes once Time.time passes the interval, e.g.
    /// after 60 s.
    /// </summary>
    private float lastCleanupTime = 0f;
    private bool isInitialized = false;

    /// <summary>
    /// 单例实例
    /// </summary>
    public static XqMobileOptimizer Instance { get; private set; }

    /// <summary>
    /// 初始化
    /// </summary>
    private void Awake()
    {
        // The first instance wins; a later one destroys its whole GameObject, including any other
        // components on it.
        if (Instance == null)
        {
            Instance = this;
            // DontDestroyOnLoad only takes effect on a root GameObject.
            DontDestroyOnLoad(gameObject);
            InitializeMobileOptimization();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 初始化移动设备优化
    /// </summary>
    private void InitializeMobileOptimization()
    {
        // When disabled, isInitialized stays false, so Update never cleans up, though the
        // singleton is still registered.
        if (!enableMobileOptimization) return;

        // 设置目标帧率
        Application.targetFrameRate = targetFrameRate;

        // 强制屏幕方向
        if (forceScreenOrientation)
        {
            // Only the chosen landscape side stays allowed for autorotation; a portrait target
            // would leave both landscape flags false.
            Screen.orientation = targetOrientation;
            Screen.autorotateToLandscapeLeft = (targetOrientation == ScreenOrientation.LandscapeLeft);
            Screen.autorotateToLandscapeRight = (targetOrientation == ScreenOrientation.LandscapeRight);
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
        }

        // 屏幕常亮
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // 渲染优化
        OptimizeRendering();

        // 画布缩放优化
        InitializeCanvasScaling();

        // Update waits for this flag, so cleanup never runs before startup has been applied.
        isInitialized = true;
        
        Debug.Log("移动设备优化初始化完成");
    }

    /// <summary>
    /// Android平台特定优化
    /// </summary>
    private void OptimizeForAndroid()
    {
        // 设置Android平台质量
        QualitySettings.SetQualityLevel(2, true); // Medium quality
        
        // Android特定的渲染设置
        QualitySettings.vSyncCount = 0;
        // With vSyncCount at 0 above, Application.targetFrameRate governs frame pacing; MSAA,
        // shadows and realtime reflection probes are then switched off.
        QualitySettings.antiAliasing = 0;
        QualitySettings.shadows = ShadowQuality.Disable;
        // A limit of 1 skips the top mip level, loading textures at half resolution per axis.
        QualitySettings.globalTextureMipmapLimit = 1;
        QualitySettings.realtimeReflectionProbes = false;
    }

    /// <summary>
    /// 渲染优化
    /// </summary>
    private void OptimizeRendering()
    {
        if (!enableBatching) return;

        // One per-pixel light; a lodBias below 1 switches to lower LODs sooner, and
        // maximumLODLevel 1 excludes LOD0.
        QualitySettings.pixelLightCount = 1;
        QualitySettings.lodBias = 0.7f;
        QualitySettings.maximumLODLevel = 1;
    }

    /// <summary>
    /// 画布缩放初始化
    /// </summary>
    private void InitializeCanvasScaling()
    {
        // 查找所有Canvas并优化缩放
        CanvasScaler[] canvasScalers = FindObjectsOfType<CanvasScaler>();
        
        // Only scalers in the scenes loaded when Awake runs are configured; canvases created later
        // keep their own settings.
        foreach (CanvasScaler scaler in canvasScalers)
        {
            ConfigureCanvasScaler(scaler);
        }
    }

    /// <summary>
    /// 配置Canvas缩放器
    /// </summary>
    private void ConfigureCanvasScaler(CanvasScaler scaler)
    {
        if (scaler == null) return;

        // 设置缩放模式
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Examples: 1920x1080 equals 16:9, is not wider, so it gets 0; 2160x1080 (2.0) gets 1;
        // 2400x1080 (2.22) is overridden to 0.8; 1024x768 (1.33) is overridden to 0.2.
        scaler.referenceResolution = new Vector2(1920, 1080); // 参考分辨率
        
        // 计算屏幕比例并适配
        float screenRatio = (float)Screen.width / Screen.height;
        float targetRatio = 16f / 9f; // 16:9比例
        
        if (screenRatio > targetRatio)
        {
            // 屏幕更宽，以高度为准
            scaler.matchWidthOrHeight = 1f;
        }
        else
        {
            // 屏幕更高，以宽度为准
            scaler.matchWidthOrHeight = 0f;
        }

        // 特殊处理：确保底部按钮不被遮挡
        if (screenRatio > 2.2f) // 超宽屏
        {
            // These two overrides replace the value chosen just above.
            scaler.matchWidthOrHeight = 0.8f; // 偏向高度匹配
        }
        else if (screenRatio < 1.6f) // 超高屏
        {
            scaler.matchWidthOrHeight = 0.2f; // 偏向宽度匹配
        }
    }

    /// <summary>
    /// 每帧更新
    /// </summary>
    private void Update()
    {
        // Both flags are checked every frame, so changing enableMobileOptimization at runtime also
        // stops cleanup.
        if (!isInitialized || !enableMobileOptimization) return;

        // 定期内存清理
        if (enableMemoryOptimization && Time.time - lastCleanupTime > memoryCleanupInterval)
        {
            // The timer resets only here, so manual or pause-triggered cleanups do not delay the
            // next automatic one.
            PerformMemoryCleanup();
            lastCleanupTime = Time.time;
        }
    }

    /// <summary>
    /// 执行内存清理
    /// </summary>
    private void PerformMemoryCleanup()
    {
        // With this off, the periodic, manual, pause and focus paths all do nothing.
        if (!enableAutoGC) return;

        // 清理未使用的资源
        Resources.UnloadUnusedAssets();
        
        // 强制垃圾回收
        System.GC.Collect();
        
        Debug.Log("执行了内存清理");
    }

    /// <summary>
    /// 获取设备信息
    /// </summary>
    public string GetDeviceInfo()
    {
        string info = "";
        info += "设备: " + SystemInfo.deviceModel + ", ";
        info += "内存: " + SystemInfo.systemMemorySize + "MB, ";
        info += "GPU: " + SystemInfo.graphicsDeviceName + ", ";
        info += "屏幕: " + Screen.width + "x" + Screen.height + "@" + Screen.currentResolution.refreshRate + "Hz";
        
        return info;
    }

    /// <summary>
    /// 强制垃圾回收（供调试使用）
    /// </summary>
    public void ForceMemoryCleanup()
    {
        PerformMemoryCleanup();
    }

    /// <summary>
    /// 设置目标帧率
    /// </summary>
    public void SetTargetFrameRate(int frameRate)
    {
        // Stores the clamped value; e.g. 144 becomes 120 and 20 becomes 30.
        targetFrameRate = Mathf.Clamp(frameRate, 30, 120);
        Application.targetFrameRate = targetFrameRate;
    }

    /// <summary>
    /// 获取当前FPS
    /// </summary>
    public float GetCurrentFPS()
    {
        // Based on the last frame's scaled delta only, so it fluctuates; a 0.0167 s frame gives
        // about 60.
        return 1.0f / Time.deltaTime;
    }

    /// <summary>
    /// 检查是否为低端设备
    /// </summary>
    public bool IsLowEndDevice()
    {
        // 简单的内存检测
        return SystemInfo.systemMemorySize < 3000 || SystemInfo.graphicsMemorySize < 512;
    }

    /// <summary>
    /// 自动调整设置（基于设备性能）
    /// </summary>
    public void AutoAdjustSettings()
    {
        // Thresholds are in MB: under 3000 of system memory or under 512 of graphics memory counts
        // as low-end.
        if (IsLowEndDevice())
        {
            // 低端设备优化
            SetTargetFrameRate(30);
            // Quality indices 0 and 2 are positions in the project's Quality list, so their
            // meaning depends on project settings.
            QualitySettings.SetQualityLevel(0, true); // Low quality
            
            // 降低音量
            XqAudioManager audioManager = XqAudioManager.Instance;
            if (audioManager != null)
            {
                // Only the low-end branch touches audio, and only if the audio singleton exists.
                audioManager.SetVolume(0.7f);
            }
            
            Debug.Log("检测到低端设备，已自动调整为低质量设置");
        }
        else
        {
            // 高端设备优化
            SetTargetFrameRate(60);
            QualitySettings.SetQualityLevel(2, true); // Medium quality
            
            Debug.Log("检测到高端设备，使用默认质量设置");
        }
    }

    /// <summary>
    /// 应用程序暂停时的处理
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Cleanup runs when the app is paused.
        if (pauseStatus)
        {
            // 应用被暂停时释放资源
            ForceMemoryCleanup();
        }
    }

    /// <summary>
    /// 应用程序获得/失去焦点时的处理
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        // Cleanup also runs on every loss of focus.
        if (!hasFocus)
        {
            // 失去焦点时释放资源
            ForceMemoryCleanup();
        }
    }

    private void OnDestroy()
    {
        // A destroyed duplicate does not clear the live instance, because only the registered
        // object resets it.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
