/*
 * Draws the predicted shot as pointCount LineRenderer positions, sampled every timeStep seconds
 * along a projectile path under Physics2D gravity. The line starts hidden, and ShowTrajectory and
 * HideTrajectory toggle it.
 */
using UnityEngine;

/// <summary>
/// 投篮轨迹线 - 拖动瞄准时用LineRenderer画出篮球将要飞行的抛物线
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class tlTrajectoryLine : MonoBehaviour
{
    [Header("轨迹设置")]
    public int pointCount = 20;        // 轨迹点数量
    public float timeStep = 0.08f;     // 相邻两点的时间间隔（秒）

    private LineRenderer lineRenderer;

    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.enabled = false;
    }

    /// <summary>
    /// 显示从发射点飞向目标的轨迹；发射角与速度按 tlBasketball 的算法计算
    /// </summary>
    public void ShowTrajectory(Vector3 from, Vector3 to, float force)
    {
        float distance = Vector2.Distance(from, to);
        // The launch angle steps with distance: over 8 gives 50°, under 4 gives 35°, otherwise
        // 45°. Speed grows with distance, so force 10 at distance 6 gives 6.
        float angle = (distance > 8f ? 50f : distance < 4f ? 35f : 45f) * Mathf.Deg2Rad;
        float speed = force * (distance / 10f);
        Vector2 velocity = new Vector2(speed * Mathf.Cos(angle) * Mathf.Sign(to.x - from.x), speed * Mathf.Sin(angle));

        lineRenderer.positionCount = pointCount;
        for (int i = 0; i < pointCount; i++)
        {
            float t = i * timeStep;
            lineRenderer.SetPosition(i, from + (Vector3)(velocity * t + 0.5f * Physics2D.gravity * t * t));
        }
        lineRenderer.enabled = true;
    }

    public void HideTrajectory()
    {
        lineRenderer.enabled = false;
    }
}
