/*
 * Forces landscape orientation at Start. It also switches every Canvas with a CanvasScaler to
 * scale with screen size against referenceResolution, matching height. Only canvases that exist at
 * that moment are changed; ApplyScreenAdaptation can be called again for later ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class BwSimpleScreenAdapter : MonoBehaviour
{
    [Tooltip("目标宽高比(宽/高)，默认为16:9")]
    public float targetAspectRatio = 16f / 9f;
    
    [Tooltip("UI的参考分辨率")]
    public Vector2 referenceResolution = new Vector2(1920, 1080);
    
    void Start()
    {
        // 手机屏幕建议横向显示
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        ApplyScreenAdaptation();
    }
    
    public void ApplyScreenAdaptation()
    {
        // 适配UI
        AdjustCanvas();
    }
    
    void AdjustCanvas()
    {
        Canvas[] canvases = FindObjectsOfType<Canvas>();
        
        foreach (Canvas canvas in canvases)
        {
            // 获取Canvas Scaler组件
            CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
            if (scaler != null)
            {
                // 使用缩放模式
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = referenceResolution;
                // With match 1, the scale is screen height / 1080; e.g. a 2400×1080 screen gets
                // scale 1 and the extra width becomes free space instead of shrinking the UI.
                scaler.matchWidthOrHeight = 1f; // 优先匹配高度，适配手机横屏
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            }
        }
    }
}
