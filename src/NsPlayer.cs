/*
 * Sets the player's horizontal velocity on each physics step from the input last given to
 * SetHorizontalInput, leaves vertical motion to gravity and collisions, and snaps the player back
 * to ±wallX whenever it passes a wall.
 */
using UnityEngine;

/// <summary>
/// 玩家: 左右按钮给出水平输入, 在左右墙之间移动; 竖直方向交给重力和平台。
/// </summary>
public class NsPlayer : MonoBehaviour
{
    public float moveSpeed = 5f;   // 水平移动速度
    public float wallX = 4.5f;     // 左右墙的位置

    private Rigidbody2D rb;
    private float horizontalInput;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void FixedUpdate()
    {
        // Still runs when no manager exists; only a state other than Playing stops it.
        if (NsGameManager.Instance != null && NsGameManager.Instance.CurrentState != NsGameManager.GameState.Playing) return;
        Vector2 v = rb.linearVelocity;
        v.x = horizontalInput * moveSpeed;
        rb.linearVelocity = v;
        // 不能穿过左右墙
        Vector3 p = transform.position;
        // Example: with wallX 4.5, x = -4.7 is set to -4.5 and y is kept.
        if (Mathf.Abs(p.x) > wallX) transform.position = new Vector3(Mathf.Sign(p.x) * wallX, p.y, p.z);
    }

    public void SetHorizontalInput(float input)
    {
        horizontalInput = input;
    }

    public void StopMoving()
    {
        // Clearing the stored input as well as the velocity stops the old input from being applied
        // again once FixedUpdate runs.
        horizontalInput = 0f;
        rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
    }
}
