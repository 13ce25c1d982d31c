/*
 * Declares the two spin directions for SpinDots obstacles.
 */
namespace SpinDots
{
    // 障碍物旋转方向
    public enum RotateDirection
    {
        Clockwise,
        CounterClockwise
    }
}
