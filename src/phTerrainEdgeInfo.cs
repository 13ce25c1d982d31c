using UnityEngine.U2D;

/// <summary>
/// 地形延伸的参数和进度，交给 phTerrainGenerator.GenerateTerrainEdge 使用
/// </summary>
[System.Serializable]
public class phTerrainEdgeInfo
{
    public SpriteShapeController Terrain;       // 被延伸的地形（样条的最后两个点是末端一对）
    public float EdgeWidth = 10f;               // 每段的宽度
    public float MaxShapeHeight = 2f;           // 起伏高度基准

    [System.NonSerialized] public float CurrentDistanceTraveled;           // 已生成的地形长度
    [System.NonSerialized] public TerrainVariationType TerrainVariation;   // 当前段的样式
}
