/*
 * A trigger area that pushes objects with the configured tag by a constant force on every physics
 * step while they stay inside it.
 */
using UnityEngine;

namespace BalloonPuzzle2D
{

/**
 * 风区域触发器
 * 当气球进入触发区域时，持续施加风力
 */
public class telvevanWindZone : MonoBehaviour
{
    [Header("风力设置")]
    [Tooltip("作用在气球上的风力（单位：牛顿）")]
    public Vector2 windForce = new Vector2(2f, 0f); // 横向风

    [Tooltip("气球的标签（用于识别可接受风力的物体）")]
    public string balloonTag = "Balloon";

    // 每帧调用（物理帧）
    private void OnTriggerStay2D(Collider2D other)
    {
        // 只对指定标签的物体施加风力
        if (other.CompareTag(balloonTag))
        {
            // attachedRigidbody also finds a body on a parent object, and is null when the
            // collider has no body, which the next check skips.
            Rigidbody2D rb = other.attachedRigidbody;
            if (rb != null)
            {
                // 持续施加风力（使用 ForceMode2D.Force）
                rb.AddForce(windForce, ForceMode2D.Force);
            }
        }
    }
}
}
