/*
 * Forces the Canvas's CanvasScaler to scale with screen size, using the inspector reference
 * resolution and a fixed width/height match of 0.5, and locks the screen to left landscape. Awake
 * applies the scaler settings and orientation. Start re-checks each scaler property and fixes only
 * those that changed, then 0.1 seconds later re-applies everything and logs screen details. The
 * scaler and canvas are taken from the same GameObject when not assigned, and a missing one only
 * logs an error.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// SGL Canvas适配管理器
/// 确保画布设置正确应用，适配各种屏幕分辨率
/// </summary>
public class SglCanvasAdapter : MonoBehaviour
{
    [Header("适配配置")]
    public Vector2 referenceResolution = new Vector2(1920f, 1080f); // 16:9 标准比例参考分辨率
    public CanvasScaler.ScreenMatchMode matchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
    /// <summary>
    /// SetupCanvasAdapter and ValidateCanvasSettings write the literal 0.5 and MatchWidthOrHeight
    /// to the scaler, so editing this field or matchMode does not change scaling.
    /// </summary>
    public float matchValue = 0.5f; // 固定为0.5，确保16:9比例下正确适配
    
    [Header("组件引用")]
    public Canvas targetCanvas;
    /// <summary>
    /// If left empty, these are filled from components on this same GameObject the first time
    /// SetupCanvasAdapter runs.
    /// </summary>
    public CanvasScaler canvasScaler;
    
    /// <summary>
    /// 组件唤醒时设置画布适配
    /// </summary>
    void Awake()
    {
        // Orientation is set whether or not the scaler setup found its components.
        SetupCanvasAdapter();
        SetupScreenOrientation();
    }
    
    /// <summary>
    /// 游戏开始时再次验证设置
    /// </summary>
    void Start()
    {
        // Only finds differences if something changed the scaler between Awake and Start;
        // otherwise nothing is logged or refreshed.
        ValidateCanvasSettings();
        
        // 延迟0.1秒后再次设置，确保所有组件都已初始化
        Invoke(nameof(FinalValidation), 0.1f);
    }
    
    /// <summary>
    /// 最终验证设置
    /// </summary>
    private void FinalValidation()
    {
        // Re-applies every setting without checking, then logs the resulting scale factor and
        // aspect data.
        SetupCanvasAdapter();
        LogScreenInfo();
    }
    
    /// <summary>
    /// 设置画布适配
    /// </summary>
    private void SetupCanvasAdapter()
    {
        // References already assigned in the inspector are kept; lookup only happens when they are
        // null.
        if (targetCanvas == null)
        {
            targetCanvas = GetComponent<Canvas>();
        }
        
        if (canvasScaler == null)
        {
            canvasScaler = GetComponent<CanvasScaler>();
        }
        
        // A missing component logs an error and returns before the scaler is touched; nothing
        // throws.
        if (targetCanvas == null)
        {
            Debug.LogError("SglCanvasAdapter: 找不到Canvas组件！请确保此脚本附加到Canvas对象上。");
            return;
        }
        
        if (canvasScaler == null)
        {
            Debug.LogError("SglCanvasAdapter: 找不到CanvasScaler组件！请确保Canvas对象上有CanvasScaler组件。");
            return;
        }
        
        // 设置UI缩放模式
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        
        // 设置参考分辨率（16:9 标准比例）
        canvasScaler.referenceResolution = referenceResolution;
        
        // 强制设置匹配模式为宽高适配（确保16:9比例正确适配）
        canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        
        // 强制设置匹配值为0.5（平衡模式），确保严格按16:9比例适配
        canvasScaler.matchWidthOrHeight = 0.5f;
        
        // 强制刷新Canvas
        Canvas.ForceUpdateCanvases();
        
        // Used only for the log: a 2340x1080 screen gives 2.17 against 1.78 for 1920x1080.
        float deviceAspectRatio = (float)Screen.width / (float)Screen.height;
        float referenceAspectRatio = referenceResolution.x / referenceResolution.y;
        
        Debug.Log($"SglCanvasAdapter: 严格16:9适配设置完成 - 参考分辨率: {referenceResolution}, " +
                  $"设备宽高比: {deviceAspectRatio:F2}, 目标比例: {referenceAspectRatio:F2}");
    }
    
    /// <summary>
    /// 设置屏幕方向
    /// </summary>
    private void SetupScreenOrientation()
    {
        // 强制横屏模式（适合消消了游戏）
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        // With autorotation off in every direction, the device stays in the orientation set above.
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        
        Debug.Log($"SglCanvasAdapter: 屏幕方向设置为横屏");
    }
    
    /// <summary>
    /// 验证Canvas设置是否正确应用
    /// </summary>
    private void ValidateCanvasSettings()
    {
        if (canvasScaler != null)
        {
            // Gathers all corrections so the canvases are force-updated only once, and only if
            // something was changed.
            bool needsReapply = false;
            
            // 检查UI缩放模式
            if (canvasScaler.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize)
            {
                Debug.LogWarning("SglCanvasAdapter: Canvas Scaler模式被修改，重新设置为ScaleWithScreenSize");
                canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                needsReapply = true;
            }
            
            // 检查参考分辨率
            if (canvasScaler.referenceResolution != referenceResolution)
            {
                Debug.LogWarning($"SglCanvasAdapter: 参考分辨率被修改，重新设置为{referenceResolution}");
                canvasScaler.referenceResolution = referenceResolution;
                needsReapply = true;
            }
            
            // 检查匹配模式
            if (canvasScaler.screenMatchMode != CanvasScaler.ScreenMatchMode.MatchWidthOrHeight)
            {
                Debug.LogWarning("SglCanvasAdapter: 匹配模式被修改，重新设置为MatchWidthOrHeight");
                canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                needsReapply = true;
            }
            
            // 检查匹配值（强制设置为0.5以确保16:9比例）
            if (Mathf.Abs(canvasScaler.matchWidthOrHeight - 0.5f) > 0.01f)
            {
                // Reached when the value is more than 0.01 from 0.5: 0.52 is reset, but 0.505 is
                // left alone.
                Debug.LogWarning("SglCanvasAdapter: 匹配值被修改，重新设置为0.5（平衡模式）");
                canvasScaler.matchWidthOrHeight = 0.5f;
                needsReapply = true;
            }
            
            // 如果有修改，强制刷新Canvas
            if (needsReapply)
            {
                Canvas.ForceUpdateCanvases();
                Debug.Log("SglCanvasAdapter: Canvas设置已重新验证并刷新");
            }
        }
    }
    
    /// <summary>
    /// 获取当前屏幕信息
    /// </summary>
    public void LogScreenInfo()
    {
        float deviceAspectRatio = (float)Screen.width / (float)Screen.height;
        float referenceAspectRatio = referenceResolution.x / referenceResolution.y;
        
        Debug.Log("=== Canvas适配状态信息 ===");
        Debug.Log($"屏幕信息: 分辨率={Screen.width}x{Screen.height}, 宽高比={deviceAspectRatio:F2}");
        Debug.Log($"参考分辨率: {referenceResolution.x}x{referenceResolution.y}, 宽高比={referenceAspectRatio:F2}");
        Debug.Log($"DPI: {Screen.dpi}");
        
        if (canvasScaler != null)
        {
            Debug.Log($"Canvas Scaler设置:");
            Debug.Log($"  - UI Scale Mode: {canvasScaler.uiScaleMode}");
            Debug.Log($"  - Reference Resolution: {canvasScaler.referenceResolution}");
            Debug.Log($"  - Screen Match Mode: {canvasScaler.screenMatchMode}");
            Debug.Log($"  - Match Width Or Height: {canvasScaler.matchWidthOrHeight}");
            Debug.Log($"  - Scale Factor: {canvasScaler.scaleFactor}");
        }
        
        // 判断是否为标准16:9设备
        bool is16x9Device = Mathf.Abs(deviceAspectRatio - referenceAspectRatio) < 0.05f;
        // The tolerance is 0.05: 1366x768 (1.779) counts as 16:9, while 1920x1200 (1.6) differs by
        // 0.178 and does not.
        Debug.Log($"设备是否接近16:9比例: {(is16x9Device ? "是" : "否")} (差异: {Mathf.Abs(deviceAspectRatio - referenceAspectRatio):F3})");
        
        if (!is16x9Device)
        {
            Debug.Log("非16:9设备将显示黑边以保持UI比例正确");
        }
        
        Debug.Log("========================");
    }
    
    /// <summary>
    /// 手动设置匹配值（强制保持16:9比例）
    /// </summary>
    public void SetMatchValue(float newMatchValue)
    {
        // 强制固定为0.5以确保16:9比例，忽略传入的参数
        matchValue = 0.5f;
        
        // The field is set even when no scaler is resolved; the scaler itself is only updated if
        // one exists.
        if (canvasScaler != null)
        {
            canvasScaler.matchWidthOrHeight = 0.5f;
            Debug.Log("SglCanvasAdapter: 为保持16:9严格适配，匹配值固定为0.5（平衡模式）");
        }
    }
    
    /// <summary>
    /// 重新应用Canvas设置（公共方法）
    /// </summary>
    public void ReapplyCanvasSettings()
    {
        // Re-resolves the components and re-applies the full setup, like FinalValidation but
        // without the screen report.
        SetupCanvasAdapter();
        Debug.Log("SglCanvasAdapter: 重新应用Canvas设置");
    }
    
    /// <summary>
    /// 检测参考分辨率是否合理
    /// </summary>
    private void OnValidate()
    {
        // Runs in the editor when inspector values change and only warns: 1600x900 passes, while
        // 1920x1200 (1.6) triggers the warning.
        float aspectRatio = referenceResolution.x / referenceResolution.y;
        if (Mathf.Abs(aspectRatio - 16f/9f) > 0.01f)
        {
            Debug.LogWarning($"SglCanvasAdapter: 参考分辨率 {referenceResolution} 不是16:9比例！建议使用1920x1080、1600x900等。");
        }
    }
}
