/*
 * Keeps one adapter per scene and sets the Canvas's CanvasScaler to scale from a 1920x1080 design
 * resolution. On Android it also sets landscape orientation and picks the width-or-height match
 * from the screen aspect. Awake runs in a fixed order: find the Canvas and scaler, write the
 * scaler defaults and originalReferenceResolution, sample the screen with GetScreenInfo, then
 * apply platform settings and the optional safe-area container. That order matters because
 * ApplyDynamicScaling reads both the stored resolution and the sampled aspect. On Android, Update
 * polls the screen size and re-samples and rescales when it changes, and AdjustAdaptation lets
 * other code change the size multiplier at run time.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 优化的UI适配脚本 - 用于安卓琳琅设备的UI渲染优化
/// </summary>
public class FrUIAdapter : MonoBehaviour
{
    [Header("适配设置")]
    [Tooltip("是否启用安全区域适配")]
    public bool enableSafeAreaAdaptation = false;
    public bool debugMode = false;

    private ScreenAdaptationInfo currentScreenInfo;
    private Canvas mainCanvas;
    private CanvasScaler canvasScaler;
    private RectTransform safeAreaRect;
    private bool isAndroidPlatform = false;
    private Vector2 originalReferenceResolution;

    public static FrUIAdapter Instance { get; private set; }

    // 按DPI划分的设备类型（本类自己的枚举，不是 UnityEngine.DeviceType）
    public enum DeviceType { LowDPI, StandardDPI, HighDPI }

    /// <summary>
    /// A second adapter destroys its whole GameObject and stops here, so only the first instance
    /// configures the Canvas; the duplicate's OnDestroy leaves Instance untouched because Instance
    /// is not it.
    /// </summary>
    private void Awake()
    {
        // 确保自适应效果保持在保持单例模式
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // 检查是否在安卓平台
        isAndroidPlatform = Application.platform == RuntimePlatform.Android;

        // 获取Canvas引用
        mainCanvas = GetComponent<Canvas>();
        if (mainCanvas == null)
        {
            // With no Canvas on this object, the first Canvas that FindObjectOfType returns is
            // adapted instead.
            mainCanvas = FindObjectOfType<Canvas>();
        }
    
        // 获取Canvas Scaler
        if (mainCanvas != null)
        {
            canvasScaler = mainCanvas.GetComponent<CanvasScaler>();
        }
    
        // 初始化Canvas Scaler设置
        EnsureCanvasScalerSettings();

        // 获取屏幕信息
        currentScreenInfo = GetScreenInfo();

        // 应用安卓平台特定配置
        if (isAndroidPlatform)
        {
            ConfigureForPlatform();
        }

        // 应用安全区域适配（如果需要）
        if (enableSafeAreaAdaptation)
        {
            ApplySafeAreaAdaptation();
        }

        // 调试输出
        if (debugMode)
        {
            LogScreenInfo();
        }
    }

    [Header("优化设置")]
    [Range(0.5f, 2.0f)]
    public float scaleFactorMultiplier = 1f; // 作为缩放因子修改器
    public bool enableDynamicAdaptation = true;
    
    // 配置平台特定设置
    private void ConfigureForPlatform()
    {
        // 设置屏幕方向
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;

        // 应用动态缩放适应调整
        if (enableDynamicAdaptation && canvasScaler != null)
        {
            // Dynamic scaling runs here only when it is enabled and a scaler was found, and only
            // on Android, since Awake calls this method just on that platform.
            ApplyDynamicScaling();
        }

        Debug.Log("FrUIAdapter: 平台配置已应用");
    }

    // 动态调整缩放以更好地适应不同的设备
    private void ApplyDynamicScaling()
    {
        if (canvasScaler == null) return;

        // 根据屏幕比例调整缩放策略
        float screenAspect = currentScreenInfo.screenAspect;
        // Example: the 1920x1080 reference gives 1.778. A 2400x1080 screen (2.22) is wider, so
        // match becomes 1 and UI size follows screen height, while a 1024x768 screen (1.33) gets 0
        // and follows width.
        float referenceAspect = originalReferenceResolution.x / originalReferenceResolution.y;

        // 根据屏幕比例调整match模式
        if (screenAspect > referenceAspect)
        {
            // 屏幕比例大于参考比例（更宽的屏幕），更倾向于高度适配
            canvasScaler.matchWidthOrHeight = 1f; // 优先高度
        }
        else if (screenAspect < referenceAspect)
        {
            // 屏幕比例小于参考（更高的屏幕），更倾向于宽度适配
            canvasScaler.matchWidthOrHeight = 0f; // 优先宽度
        }
        else
        {
            // 比例相等，保持两者平衡
            canvasScaler.matchWidthOrHeight = 0.5f;
        }

        // 应用缩比例调整
        if (scaleFactorMultiplier != 1f)
        {
            // Dividing the reference resolution enlarges the UI for multipliers above 1: 1.25
            // turns 1920x1080 into 1536x864, so each reference unit covers more screen pixels. A
            // multiplier of exactly 1 restores the stored resolution and undoes any earlier
            // adjustment.
            Vector2 adjustedResolution = originalReferenceResolution / scaleFactorMultiplier;
            canvasScaler.referenceResolution = adjustedResolution;
        }
        else
        {
            canvasScaler.referenceResolution = originalReferenceResolution;
        }

        if (debugMode)
        {
            Debug.Log($"FrUIAdapter: 动态缩放已应用 - Match: {canvasScaler.matchWidthOrHeight}, Resolution: {canvasScaler.referenceResolution}");
        }
    }

    // 确保Canvas Scaler设置正确
    private void EnsureCanvasScalerSettings()
    {
        if (canvasScaler == null) return;

        // 确保UI缩放模式为Scale With Screen Size
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        
        // 设置参考分辨率为游戏设计分辨率
        // 保存原始参考分辨率用于缩放因子调整
        originalReferenceResolution = new Vector2(1920, 1080);
        // originalReferenceResolution is set only here, and only when a scaler exists.
        // ApplyDynamicScaling divides from this stored value rather than from the scaler's current
        // resolution, so repeated multipliers do not compound.
        canvasScaler.referenceResolution = originalReferenceResolution;
        
        // 设置屏幕匹配模式为MatchWidthOrHeight，并在宽高之间平衡
        canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        canvasScaler.matchWidthOrHeight = 0.5f;
        
        Debug.Log("FrUIAdapter: Canvas Scaler配置已优化");
    }

    // 应用安全区域适配（刘海屏、打孔屏等）
    private void ApplySafeAreaAdaptation()
    {
        if (mainCanvas == null) return;

        // 获取安全区域
        Rect safeArea = Screen.safeArea;

        // 如果安全区域与整个屏幕一致，则不需要调整
        if (safeArea.size.x >= Screen.width && safeArea.size.y >= Screen.height)
        {
            // When the safe area covers the full screen, no container is created and safeAreaRect
            // stays null.
            return; // 没有安全区域问题
        }

        // 创建安全区域容器
        GameObject safeAreaContainer = new GameObject("SafeAreaContainer");
        safeAreaContainer.transform.SetParent(mainCanvas.transform, false);

        safeAreaRect = safeAreaContainer.AddComponent<RectTransform>();

        // 计算安全区域在UI坐标系中的位置
        Vector2 anchorMin = safeArea.position;
        Vector2 anchorMax = safeArea.position + safeArea.size;

        // Screen.safeArea is in pixels with its origin at the bottom-left, so dividing by the
        // screen size turns it into 0 to 1 anchors. Example: on 2400x1080, a safe area starting at
        // x 80 and 2240 wide gives horizontal anchors from 0.033 to 0.967.
        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;

        safeAreaRect.anchorMin = anchorMin;
        safeAreaRect.anchorMax = anchorMax;
        // Zero offsets put the container's edges exactly on its anchors, so it covers precisely
        // the safe area within the Canvas.
        safeAreaRect.offsetMin = Vector2.zero;
        safeAreaRect.offsetMax = Vector2.zero;

        Debug.Log($"FrUIAdapter: 安全区域适配已应用 - SafeArea: {safeArea}");
    }

    // 获取屏幕适配信息
    public static ScreenAdaptationInfo GetScreenInfo()
    {
        ScreenAdaptationInfo info = new ScreenAdaptationInfo();
        info.screenWidth = Screen.width;
        info.screenHeight = Screen.height;
        info.screenAspect = (float)Screen.width / Screen.height;
        // Screen.dpi is 0 when the platform cannot report it, so 160 is used in its place and the
        // device is then classed as StandardDPI.
        info.dpi = Screen.dpi > 0 ? Screen.dpi : 160; // 安卓默认DPI

        // 计算宽高比差异
        float targetAspect = 16.0f / 9.0f;
        info.aspectDifference = Mathf.Abs(info.screenAspect - targetAspect);

        // 确定设备类型和适配因子
        if (info.dpi < 120) // 低DPI设备
        {
            // Below 120 is LowDPI, above 400 is HighDPI, and 120 to 400 inclusive is StandardDPI.
            info.deviceType = DeviceType.LowDPI;
        }
        else if (info.dpi > 400) // 高DPI设备
        {
            info.deviceType = DeviceType.HighDPI;
        }
        else
        {
            info.deviceType = DeviceType.StandardDPI;
        }

        // 支持手机、平板等各种比例
        info.scaleFactor = Mathf.Clamp(info.screenAspect / targetAspect, 0.6f, 1.8f);

        // 检测是否是平板设备（更大的屏幕尺寸和适当的比例）
        info.isTablet = (info.screenWidth >= 1024 && info.screenHeight >= 768) || 
                       (info.dpi < 200 && Mathf.Min(info.screenWidth, info.screenHeight) >= 600);

        // Each call returns a fresh snapshot. scaleFactor compares the aspect to 16:9 and is
        // clamped to 0.6 to 1.8, so a 2400x1080 screen gives 2.22 / 1.778 = 1.25. isTablet holds
        // for a screen at least 1024 wide and 768 high in its current orientation, or for one
        // under 200 DPI whose short side is at least 600 pixels.
        return info;
    }

    // 获取当前UI缩放比例
    public float GetCurrentScaleFactor()
    {
        if (canvasScaler != null)
        {
            // Returns whatever the scaler's scaleFactor property holds, or 1 when no CanvasScaler
            // was found.
            return canvasScaler.scaleFactor;
        }
        return 1f;
    }

    // 动态调整UI以优化不同设备的显示
    public void AdjustAdaptation(float newScaleMultiplier)
    {
        this.scaleFactorMultiplier = newScaleMultiplier;
        // The new multiplier is stored on every platform, but this class pushes it to the scaler
        // only on Android with dynamic adaptation on.
        if (enableDynamicAdaptation && isAndroidPlatform)
        {
            ApplyDynamicScaling();
        }
    }

    // 输出屏幕信息用于调试
    private void LogScreenInfo()
    {
        Debug.Log($"FrUIAdapter 屏幕信息:" +
                  $"\n分辨率: {currentScreenInfo.screenWidth}x{currentScreenInfo.screenHeight}" +
                  $"\n屏幕比例: {currentScreenInfo.screenAspect:F2}" +
                  $"\nDPI: {currentScreenInfo.dpi:F1}" +
                  $"\n设备类型: {currentScreenInfo.deviceType}" +
                  $"\n缩放因子: {currentScreenInfo.scaleFactor:F2}" +
                  $"\n是否平板: {currentScreenInfo.isTablet}");
    }

    // 监听屏幕尺寸变化（用于应对平板等设备的屏幕尺寸变化）
    private void Update()
    {
        if (isAndroidPlatform)
        {
            // 检查屏幕尺寸是否有变化
            if (Screen.width != currentScreenInfo.screenWidth || Screen.height != currentScreenInfo.screenHeight)
            {
                // OnScreenChanged replaces currentScreenInfo with the new size, so this comparison
                // fires once per change rather than every frame afterwards.
                OnScreenChanged();
            }
        }
    }
    
    // 处理屏幕尺寸变化
    private void OnScreenChanged()
    {
        // 重新获取屏幕信息
        currentScreenInfo = GetScreenInfo();
        
        // 根据新的屏幕尺寸重新应用适配
        if (enableDynamicAdaptation)
        {
            // The orientation settings and safe-area container from Awake are not redone here;
            // only the snapshot and the scaler's match and resolution follow the new size.
            ApplyDynamicScaling();
        }
        
        if (debugMode)
        {
            Debug.Log("FrUIAdapter: 屏幕尺寸改变，重新应用适配");
            LogScreenInfo();
        }
    }

    private void OnDestroy()
    {
        // 清理实例
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
