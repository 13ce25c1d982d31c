/// <summary>
/// 地形段的样式（ph），由 phTerrainGenerator 按距离随机选择
/// </summary>
public enum TerrainVariationType
{
    Normal,  // 普通起伏
    Flat,    // 平地
    Hill,    // 山丘
    Jump     // 跳台
}
