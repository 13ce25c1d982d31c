/// <summary>
/// 下落物的下落方式：直线下落、左右飘落、闪烁下落
/// </summary>
public enum pxelFallStyle
{
    Straight,
    Drift,
    Blink
}
