/*
 * Moves a bullet in a straight line every frame and ends it exactly once. Reaching escapeDistance
 * from its start counts as an escape, and entering a trigger tagged zhangai counts as a failure.
 * Either outcome is passed to TcGameManager and the bullet is destroyed.
 */
using UnityEngine;

/// <summary>
/// 子弹 - 沿发射方向直线飞行；碰到障碍物（标签zhangai）则失败，飞出障碍物的范围则逃出得分
/// </summary>
public class TcBullet : MonoBehaviour
{
    [Header("子弹设置")]
    public float escapeDistance = 4f;   // 离发射点这么远即算逃出

    private Vector2 direction;
    private float speed;
    private Vector3 startPosition;
    private bool finished = false;      // 已得分或已失败

    /// <summary>
    /// Must be called after the bullet is placed, because the start position is read from the
    /// current transform. Until it is called, direction and speed are zero and the bullet does not
    /// move.
    /// </summary>
    public void Initialize(Vector2 dir, float bulletSpeed)
    {
        direction = dir.normalized;
        speed = bulletSpeed;
        startPosition = transform.position;
    }

    private void Update()
    {
        if (finished) return;
        transform.position += (Vector3)(direction * speed * Time.deltaTime);

        // 越过障碍物：得分
        if (Vector3.Distance(transform.position, startPosition) >= escapeDistance)
        {
            Finish(true);
        }
    }

    // 撞上障碍物：失败
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!finished && other.CompareTag("zhangai"))
        {
            Finish(false);
        }
    }

    private void Finish(bool escaped)
    {
        // Set first so the first outcome sticks, since the trigger and the distance check could
        // both fire.
        finished = true;
        TcGameManager game = TcGameManager.Instance;
        // 失败后等待重开期间飞出的子弹不再计分
        if (game != null && game.isGameActive)
        {
            if (escaped) game.AddScore();
            else game.GameOver();
        }
        Destroy(gameObject);
    }
}
