/*
 * Extends a SpriteShape terrain ahead of the bike. Start finds the bike if it is unset and copies
 * the starting spline points. Update calls phTerrainGenerator.GenerateTerrainEdge until the
 * terrain end lies generateAhead past the bike. ResetGenerator rebuilds the spline from the copy
 * and zeroes the traveled distance.
 */
using UnityEngine;
using UnityEngine.U2D;

/// <summary>
/// 无限地形 - 车接近地形末端时，用 phTerrainGenerator 一段一段往前延伸；重新开始时恢复成初始地形
/// </summary>
public class phInfinityLevelGenerator : MonoBehaviour
{
    [SerializeField] private phTerrainEdgeInfo edgeInfo = new phTerrainEdgeInfo();
    [SerializeField] private Transform bike;            // 跟踪的车
    [Tooltip("地形末端至少领先车的距离")]
    [SerializeField] private float generateAhead = 40f;

    private Vector3[] initialPoints;                    // 场景里的初始样条点

    private void Start()
    {
        if (edgeInfo.Terrain == null)
            edgeInfo.Terrain = GetComponent<SpriteShapeController>();
        if (bike == null)
        {
            GameObject player = GameObject.FindWithTag("Player");
            if (player != null) bike = player.transform;
        }

        Spline spline = edgeInfo.Terrain.spline;
        initialPoints = new Vector3[spline.GetPointCount()];
        for (int i = 0; i < initialPoints.Length; i++)
            initialPoints[i] = spline.GetPosition(i);
    }

    private void Update()
    {
        if (bike == null || edgeInfo.Terrain == null)
            return;

        // 每帧最多延伸几段，地形点不足时不会卡住
        for (int i = 0; i < 10 && EndX() - bike.position.x < generateAhead; i++)
            phTerrainGenerator.GenerateTerrainEdge(edgeInfo);
    }

    // 末端一对中上面那个点的x
    private float EndX()
    {
        Spline spline = edgeInfo.Terrain.spline;
        // With fewer than two points this returns MaxValue, so Update adds nothing.
        return spline.GetPointCount() < 2 ? float.MaxValue : spline.GetPosition(spline.GetPointCount() - 2).x;
    }

    /// <summary>
    /// 去掉生成的点，恢复初始地形，距离清零
    /// </summary>
    public void ResetGenerator()
    {
        if (edgeInfo.Terrain == null || initialPoints == null)
            return;

        Spline spline = edgeInfo.Terrain.spline;
        // Removing from the last index keeps the remaining indices valid while the spline empties.
        while (spline.GetPointCount() > 0)
            spline.RemovePointAt(spline.GetPointCount() - 1);
        for (int i = 0; i < initialPoints.Length; i++)
            spline.InsertPointAt(i, initialPoints[i]);
        edgeInfo.CurrentDistanceTraveled = 0f;
    }
}
