/// <summary>
/// 重力方向（lanbevel）：相机随之旋转，使重力方向总是朝屏幕下方
/// </summary>
public enum GravityDirection
{
    North,  // 默认：朝世界 -y
    South,  // 朝世界 +y
    East,   // 朝世界 -x（相机转 -90°）
    West    // 朝世界 +x（相机转 -270°）
}
