/// <summary>
/// 屏幕适配信息 - 由 FrUIAdapter.GetScreenInfo 填写
/// </summary>
public class ScreenAdaptationInfo
{
    public int screenWidth;                    // 屏幕宽度（像素）
    public int screenHeight;                   // 屏幕高度（像素）
    public float screenAspect;                 // 宽高比
    public float dpi;                          // 屏幕DPI
    public float aspectDifference;             // 与16:9的比例差
    public float scaleFactor;                  // 适配缩放因子
    public bool isTablet;                      // 是否平板
    public FrUIAdapter.DeviceType deviceType;  // 按DPI划分的设备类型
}
