/*
 * Locks the app to landscape and sets the canvas scaler to scale from a 1920x1080 reference. It
 * chooses width or height matching from the screen's aspect ratio at Awake, and reapplies the
 * orientation whenever the app regains focus.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 分辨率管理器类
/// 负责处理游戏的分辨率适配和横屏设置
/// </summary>
public class KsResolutionManager : MonoBehaviour
{
    [Header("横屏适配设置")]
    [SerializeField] private float referenceWidth = 1920f; // 参考横屏宽度
    [SerializeField] private float referenceHeight = 1080f; // 参考横屏高度

    [Header("引用组件")]
    [SerializeField] private CanvasScaler mainCanvasScaler;


    [SerializeField] private float matchWidthOrHeight = 0.5f; // 0表示匹配宽度，1表示匹配高度，0.5表示平衡

    private void Awake()
    {
        // 强制设置横屏方向
        SetLandscapeOrientation();

        // 配置主Canvas的CanvasScaler
        SetupCanvasScaler();
    }

    /// <summary>
    /// 强制设置游戏为横屏模式
    /// </summary>
    private void SetLandscapeOrientation()
    {
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
    }

    /// <summary>
    /// 设置主Canvas的CanvasScaler
    /// </summary>
    private void SetupCanvasScaler()
    {
        // 尝试自动获取CanvasScaler组件
        if (mainCanvasScaler == null)
        {
            mainCanvasScaler = GetComponent<CanvasScaler>();
            if (mainCanvasScaler == null)
            {
                Debug.LogWarning("未找到CanvasScaler组件，请确保添加了该组件或在Inspector中设置了引用");
                return;
            }
        }

        // 设置为横屏参考分辨率
        mainCanvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        mainCanvasScaler.referenceResolution = new Vector2(referenceWidth, referenceHeight);

        // 自动根据设备屏幕比例调整
        float screenAspect = (float)Screen.width / Screen.height;
        // A 2400x1080 screen (aspect 2.22) is wider than the 1.78 reference and matches height,
        // while a 4:3 screen (1.33) matches width. The choice is made once in Awake and is not
        // updated if the screen size changes later.
        float referenceAspect = referenceWidth / referenceHeight;
        if (screenAspect > referenceAspect)
        {
            mainCanvasScaler.matchWidthOrHeight = 1f; // 匹配高度
        }
        else
        {
            mainCanvasScaler.matchWidthOrHeight = 0f; // 匹配宽度
        }

        // 确保CanvasScaler的其他设置适合横屏
        mainCanvasScaler.physicalUnit = CanvasScaler.Unit.Points;
        // These DPI values are used by the Constant Physical Size mode, not by the
        // ScaleWithScreenSize mode set above.
        mainCanvasScaler.fallbackScreenDPI = 96f;
        mainCanvasScaler.defaultSpriteDPI = 96f;
    }

    /// <summary>
    /// 当游戏恢复时（从后台返回），确保仍然是横屏
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            SetLandscapeOrientation();
        }
    }
}
