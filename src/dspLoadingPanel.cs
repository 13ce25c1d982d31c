/// <summary>
/// 加载界面：切换场景或界面时淡入遮住屏幕，切换完成后隐藏
/// </summary>
public class dspLoadingPanel : dspShowHidable
{
}
