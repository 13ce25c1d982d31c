/// <summary>
/// 飞盘轨迹类型：直线、抛物线、曲线
/// Linear and Parabolic are left to the disc's Rigidbody2D; Curve is steered every physics step
/// (DfpDiscController).
/// </summary>
public enum TrajectoryType
{
    Linear,     // 直线
    Parabolic,  // 抛物线
    Curve       // 曲线
}
