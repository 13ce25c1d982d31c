/*
 * Ends the game once when the driver's body collider, rather than a wheel, touches a collider
 * tagged Rideable. ResetState clears the flag that blocks repeats.
 */
using UnityEngine;

/// <summary>
/// 车手 - 车身（车手自己的碰撞体，不含车轮）碰到地面就是翻车，游戏结束
/// </summary>
public class phBikeDriver : MonoBehaviour
{
    [SerializeField] private Collider2D bodyCollider;   // 车身碰撞体，默认取本物体上的

    private bool crashed;

    private void Awake()
    {
        if (bodyCollider == null)
            bodyCollider = GetComponent<Collider2D>();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // 车轮碰到地面是正常行驶；只有车身碰到可骑行的地面才算翻车，一次翻车只结束一次
        if (crashed || collision.otherCollider != bodyCollider || !collision.collider.CompareTag("Rideable"))
            return;
        // The flag is set before GameOver, so any further contact is ignored until ResetState
        // runs.
        crashed = true;
        if (phGameManager.instance != null)
            phGameManager.instance.GameOver();
    }

    // 重新开始时清除翻车状态
    public void ResetState()
    {
        crashed = false;
    }
}
