/*
 * Configures a mobile build at startup and reacts to the app going to the background. Awake keeps
 * one persistent instance. On mobile only, it also keeps the screen awake and sets landscape; on
 * other platforms it clears enableMobileOptimization, which turns Start's performance pass into a
 * no-op. Start then applies frame-rate and quality settings, fits the listed UI panels to the safe
 * area and sets touch input options. Pausing the app frees memory and pauses a running game
 * through the game manager, and unpausing resumes it. Public helpers report memory and FPS and
 * pick settings by RAM size.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DfpMobileAdapter : MonoBehaviour
{
    [Header("性能设置")]
    public bool enableMobileOptimization = true;
    public int targetFrameRate = 60;
    public bool enableVSync = false;
    public int pixelLightCount = 1;
    
    [Header("画质设置")]
    public bool enableAntiAliasing = false;
    public bool enableShadows = false;
    
    [Header("UI适配设置")]
    public bool enableSafeAreaPadding = true;
    public RectTransform[] uiPanels;
    
    private static DfpMobileAdapter instance;
    /// <summary>
    /// Falls back to a scene search when accessed before any instance has been stored by Awake.
    /// </summary>
    public static DfpMobileAdapter Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<DfpMobileAdapter>();
            }
            return instance;
        }
    }
    
    private void Awake()
    {
        // 单例模式实现
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        // 初始化移动设备设置
        InitializeMobileSettings();
    }
    
    private void Start()
    {
        ApplyPerformanceSettings();
        ApplyUIAdaptation();
        ConfigureInputSettings();
    }
    
    private void InitializeMobileSettings()
    {
        // 检查是否为移动平台
        bool isMobile = IsMobilePlatform();
        
        if (!isMobile)
        {
            enableMobileOptimization = false;
            return;
        }
        
        // 设置屏幕休眠
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        // 设置屏幕方向
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
    }
    
    private void ApplyPerformanceSettings()
    {
        // On non-mobile platforms Awake cleared this flag, so none of the settings below apply
        // there, not even the frame rate.
        if (!enableMobileOptimization)
            return;
            
        // 设置目标帧率
        Application.targetFrameRate = targetFrameRate;
        
        // 设置垂直同步
        QualitySettings.vSyncCount = enableVSync ? 1 : 0;
        
        // 设置画质设置
        if (IsMobilePlatform())
        {
            // 降低抗锯齿级别
            QualitySettings.antiAliasing = enableAntiAliasing ? 2 : 0;
            
            // 设置阴影质量
            QualitySettings.shadows = enableShadows ? ShadowQuality.HardOnly : ShadowQuality.Disable;
            
            // 设置像素光源数量
            QualitySettings.pixelLightCount = pixelLightCount;
            
            // 设置纹理质量
            QualitySettings.globalTextureMipmapLimit = 1; // 略微降低纹理质量以提高性能
            
            // 优化物理设置
            Physics2D.velocityIterations = 4;
            // Fewer solver iterations make each 2D physics step cheaper, at some cost to contact
            // accuracy.
            Physics2D.positionIterations = 2;
        }
    }
    
    private void ApplyUIAdaptation()
    {
        if (!enableSafeAreaPadding || IsMobilePlatform() == false)
            return;
            
        // 应用安全区域适配
        Rect safeArea = Screen.safeArea;
        // safeArea is in pixels, and dividing by the screen size turns it into 0–1 anchors.
        // Example: on a 2400×1080 screen with an 80 px inset on each side, the anchors become
        // (0.033, 0) to (0.967, 1).
        Vector2 minAnchor = safeArea.position;
        Vector2 maxAnchor = safeArea.position + safeArea.size;
        
        // 转换为UI坐标系统
        minAnchor.x /= Screen.width;
        minAnchor.y /= Screen.height;
        maxAnchor.x /= Screen.width;
        maxAnchor.y /= Screen.height;
        
        // 应用到所有UI面板
        foreach (RectTransform panel in uiPanels)
        {
            if (panel != null)
            {
                panel.anchorMin = minAnchor;
                panel.anchorMax = maxAnchor;
                // Zero offsets make each panel fill exactly the anchored rectangle, discarding any
                // margins set in the editor.
                panel.offsetMin = Vector2.zero;
                panel.offsetMax = Vector2.zero;
            }
        }
    }
    
    private void ConfigureInputSettings()
    {
        // Mouse emulation is turned off so that a touch is not also reported as a mouse click.
        if (IsMobilePlatform())
        {
            // 启用多点触控
            Input.multiTouchEnabled = true;
            
            // 禁用鼠标输入模拟触摸
            Input.simulateMouseWithTouches = false;
        }
    }
    
    private bool IsMobilePlatform()
    {
        return Application.isMobilePlatform;
    }
    
    // 获取设备性能等级
    public int GetDevicePerformanceLevel()
    {
        // systemMemorySize is in megabytes: 2048 or less is level 1, up to 4096 is level 2, and
        // anything above is level 3. A 3072 MB device is level 2.
        int memoryMB = SystemInfo.systemMemorySize;
        
        if (memoryMB <= 2048)
            return 1; // 低端
        else if (memoryMB <= 4096)
            return 2; // 中端
        else
            return 3; // 高端
    }
    
    // 根据设备性能自动调整设置
    public void AdjustSettingsForDevice()
    {
        // Overwrites any earlier performance settings outright, regardless of
        // enableMobileOptimization or platform.
        int performanceLevel = GetDevicePerformanceLevel();
        
        switch (performanceLevel)
        {
            case 1: // 低端
                Application.targetFrameRate = 30;
                QualitySettings.antiAliasing = 0;
                QualitySettings.shadows = ShadowQuality.Disable;
                QualitySettings.pixelLightCount = 0;
                break;
                
            case 2: // 中端
                Application.targetFrameRate = 45;
                QualitySettings.antiAliasing = 0;
                QualitySettings.shadows = ShadowQuality.Disable;
                QualitySettings.pixelLightCount = 1;
                break;
                
            case 3: // 高端
                Application.targetFrameRate = 60;
                QualitySettings.antiAliasing = 2;
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.pixelLightCount = 1;
                break;
        }
    }
    
    // 内存管理优化
    public void ForceGarbageCollection()
    {
        // 强制垃圾回收
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        // The second collection reclaims objects whose finalizers ran during the wait.
        System.GC.Collect();
    }
    
    // 性能监控
    public float GetCurrentFPS()
    {
        // Unscaled time keeps the reading valid while timeScale is 0. A 0.02 s frame reads as 50
        // FPS, and a zero delta gives Infinity rather than an exception.
        return 1.0f / Time.unscaledDeltaTime;
    }
    
    public string GetMemoryInfo()
    {
        // Total is physical RAM converted to bytes, while used is only the managed heap, read
        // without forcing a collection. Both are divided down to whole megabytes, truncating.
        long totalMemory = SystemInfo.systemMemorySize * 1024L * 1024L;
        long usedMemory = System.GC.GetTotalMemory(false);
        
        return $"Used: {usedMemory / 1048576}MB / Total: {totalMemory / 1048576}MB";
    }
    
    // 优化内存使用
    public void OptimizeMemoryUsage()
    {
        // 卸载未使用的资源
        Resources.UnloadUnusedAssets();
        
        // 强制垃圾回收
        ForceGarbageCollection();
    }
    
    // 应用生命周期事件处理
    private void OnApplicationPause(bool pauseStatus)
    {
        // Going to the background always frees memory but pauses time only if a game is running;
        // coming back always restores timeScale to 1.
        if (pauseStatus)
        {
            // 应用进入后台
            OptimizeMemoryUsage();
            
            // 暂停游戏逻辑
            if (DfpGameManager.Instance != null && DfpGameManager.Instance.isGamePlaying)
            {
                DfpGameManager.Instance.PauseGame();
            }
        }
        else
        {
            // 应用回到前台
            if (DfpGameManager.Instance != null)
            {
                DfpGameManager.Instance.ResumeGame();
            }
        }
    }
    
    private void OnApplicationFocus(bool hasFocus)
    {
        // Losing focus pauses a running game, but regaining focus does nothing here; time resumes
        // only when OnApplicationPause(false) calls ResumeGame.
        if (!hasFocus)
        {
            // 应用失去焦点
            if (DfpGameManager.Instance != null && DfpGameManager.Instance.isGamePlaying)
            {
                DfpGameManager.Instance.PauseGame();
            }
        }
    }
}
