/*
 * Moves a platform upward at riseSpeed while the game manager reports Playing and destroys it
 * above removeY. A collision with the Player-tagged object whose centre is above the platform's
 * centre calls the virtual OnPlayerLand, which subclasses override and which does nothing here.
 */
using UnityEngine;

/// <summary>
/// 普通平台: 游戏进行中匀速上升, 升出屏幕上方后销毁; 玩家从上方落到平台上时调用 OnPlayerLand,
/// 由弹跳平台和致命平台重写。
/// </summary>
public class NsPlatform : MonoBehaviour
{
    [Header("平台设置")]
    public float riseSpeed = 2f;   // 上升速度
    public float removeY = 6f;     // 超过此高度后销毁

    protected virtual void Update()
    {
        // With no manager, or in any state other than Playing, platforms freeze in place, which
        // holds the board still behind the game-over panel.
        if (NsGameManager.Instance == null || NsGameManager.Instance.CurrentState != NsGameManager.GameState.Playing) return;
        transform.Translate(Vector3.up * riseSpeed * Time.deltaTime);
        if (transform.position.y > removeY) Destroy(gameObject);
    }

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        // 只有玩家从上方落下才算落地, 侧面碰撞不算
        if (collision.gameObject.CompareTag("Player") && collision.transform.position.y > transform.position.y)
        {
            OnPlayerLand(collision.gameObject);
        }
    }

    /// <summary>玩家落到平台上; 普通平台只是承托玩家</summary>
    protected virtual void OnPlayerLand(GameObject player)
    {
    }
}
