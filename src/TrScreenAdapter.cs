/*
 * Locks the display to landscape, sets a 60 fps target and disables screen sleep. It then
 * configures every CanvasScaler in the scene to scale against a 2400x1080 reference, choosing
 * width, height or balanced matching by how far the screen's aspect ratio is from the design
 * ratio. RefreshOrientation repeats the orientation step only when the screen is not wider than it
 * is tall, but it always re-adapts the canvases.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 屏幕适配管理器 - 确保游戏在各种设备上都能正确显示
/// 强制横屏，适配2400x1080分辨率
/// </summary>
public static class TrScreenAdapter
{
    // 设计分辨率
    private const float DESIGN_WIDTH = 2400f;
    private const float DESIGN_HEIGHT = 1080f;
    /// <summary>
    /// About 2.222; AdaptCanvasScaler uses 10% bands around it, while GetUIScaleFactor compares
    /// against it directly.
    /// </summary>
    private const float DESIGN_ASPECT_RATIO = DESIGN_WIDTH / DESIGN_HEIGHT; // 2.222...

    /// <summary>
    /// 初始化屏幕适配设置
    /// </summary>
    public static void InitializeScreenSettings()
    {
        // 设置横屏
        SetLandscapeOrientation();
        
        // 优化屏幕设置
        OptimizeScreenSettings();
        
        // 适配Canvas
        AdaptAllCanvases();
    }

    /// <summary>
    /// 设置横屏方向
    /// </summary>
    private static void SetLandscapeOrientation()
    {
        try
        {
            // 强制横屏
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            
            // 禁用竖屏
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
            
            // 只允许左右横屏
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
        }
        catch (System.Exception ex)
        {
            // Exceptions are logged rather than rethrown, so initialization continues with the
            // remaining steps.
            Debug.LogError($"[TrScreenAdapter] 设置屏幕方向失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 优化屏幕设置
    /// </summary>
    private static void OptimizeScreenSettings()
    {
        try
        {
            // 设置帧率
            Application.targetFrameRate = 60;
            
            // 防止屏幕休眠
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[TrScreenAdapter] 优化屏幕设置时出错: {ex.Message}");
        }
    }


    /// <summary>
    /// 适配所有Canvas到横屏模式
    /// </summary>
    public static void AdaptAllCanvases()
    {
        try
        {
            // 查找所有CanvasScaler组件
            CanvasScaler[] canvasScalers = Object.FindObjectsByType<CanvasScaler>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            
            int adaptedCount = 0;
            // The search includes inactive objects, so disabled canvases are configured too; null
            // entries are skipped.
            foreach (var scaler in canvasScalers)
            {
                if (scaler != null)
                {
                    AdaptCanvasScaler(scaler);
                    adaptedCount++;
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[TrScreenAdapter] 适配Canvas时出错: {ex.Message}");
        }
    }

    /// <summary>
    /// 适配单个CanvasScaler到横屏模式
    /// </summary>
    public static void AdaptCanvasScaler(CanvasScaler scaler)
    {
        // A null scaler is ignored without logging.
        if (scaler == null) return;
        
        try
        {
            // Screen size is read at call time, so canvases adapted before a resolution or
            // orientation change keep the old matching until they are adapted again.
            float screenAspect = (float)Screen.width / Screen.height;
            
            // 设置为缩放模式
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            
            // 设置参考分辨率
            scaler.referenceResolution = new Vector2(DESIGN_WIDTH, DESIGN_HEIGHT);
            
            // 设置屏幕匹配模式
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            
            // 根据屏幕宽高比动态调整匹配模式
            if (screenAspect > DESIGN_ASPECT_RATIO * 1.1f) // 更宽的屏幕
            {
                // Bands: above 2.444 match height, below 2.0 match width, otherwise 0.5. For
                // example, 1920x1080 (1.778) gives 0, 2560x1080 (2.370) gives 0.5 and 2880x1080
                // (2.667) gives 1.
                scaler.matchWidthOrHeight = 1f; // 匹配高度
            }
            else if (screenAspect < DESIGN_ASPECT_RATIO * 0.9f) // 较窄的屏幕
            {
                scaler.matchWidthOrHeight = 0f; // 匹配宽度
            }
            else // 接近设计比例
            {
                scaler.matchWidthOrHeight = 0.5f; // 平衡匹配
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[TrScreenAdapter] 适配Canvas Scaler失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 检查是否为横屏模式
    /// </summary>
    public static bool IsLandscapeOrientation()
    {
        // A square screen counts as not landscape.
        return Screen.width > Screen.height;
    }

    /// <summary>
    /// 获取屏幕信息
    /// </summary>
    public static string GetScreenInfo()
    {
        float aspect = (float)Screen.width / Screen.height;
        return $"分辨率: {Screen.width}x{Screen.height}, " +
               $"比例: {aspect:F3}, " +
               $"设计比例: {DESIGN_ASPECT_RATIO:F3}, " +
               $"方向: {Screen.orientation}, " +
               $"是否横屏: {IsLandscapeOrientation()}";
    }

    /// <summary>
    /// 强制刷新屏幕方向（用于运行时方向锁定）
    /// </summary>
    public static void RefreshOrientation()
    {
        if (!IsLandscapeOrientation())
        {
            SetLandscapeOrientation();
        }
        
        AdaptAllCanvases();
    }
    
    /// <summary>
    /// 获取当前UI缩放比例
    /// </summary>
    public static float GetUIScaleFactor()
    {
        float screenAspect = (float)Screen.width / Screen.height;
        // Unlike the scaler bands, this compares against the exact design ratio with no tolerance.
        float heightScale = Screen.height / DESIGN_HEIGHT;
        
        // 横屏适配
        if (screenAspect > DESIGN_ASPECT_RATIO)
        {
            return heightScale; // 按高度适配
        }
        else
        {
            // Screens no wider than the design ratio take the smaller of the two scales: 1920x1080
            // gives min(0.8, 1.0) = 0.8. A wider screen such as 2560x1080 takes the height scale,
            // 1.0.
            return Mathf.Min(Screen.width / DESIGN_WIDTH, heightScale);
        }
    }
}
