/*
 * Moves the player body sideways in each physics step, using the keyboard axis or on-screen hold
 * flags and clamping between two x limits. It moves only after the manager enables input, and
 * ResetPlayer teleports it to a spawn point.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 控制玩家角色的水平移动
/// </summary>
[RequireComponent(typeof(Rigidbody2D), typeof(Collider2D))]
public class pxelPlayerController : MonoBehaviour
{
    [Header("移动参数")]
    [SerializeField] [Tooltip("水平方向移动速度")] private float pxelMoveSpeed = 10f;
    [SerializeField] [Tooltip("水平最小位置与最大位置限制")] private Vector2 pxelHorizontalLimit = new Vector2(-7.5f, 7.5f);

    private Rigidbody2D _pxelRigidbody2D;
    private bool _pxelInputEnabled;
    private bool _pxelHoldLeft;
    private bool _pxelHoldRight;

    private void Awake()
    {
        _pxelRigidbody2D = GetComponent<Rigidbody2D>();
        // No gravity and frozen rotation leave MovePosition as the only source of motion.
        _pxelRigidbody2D.gravityScale = 0f;
        _pxelRigidbody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
    }

    private void FixedUpdate()
    {
        if (!_pxelInputEnabled)
        {
            return;
        }

        float axisInput = Input.GetAxisRaw("Horizontal");
        float virtualInput = 0f;
        if (_pxelHoldLeft)
        {
            virtualInput -= 1f;
        }

        if (_pxelHoldRight)
        {
            virtualInput += 1f;
        }

        // Held buttons win over the axis; holding both cancels to zero and falls back to the axis.
        // Holding left at speed 10 with a 0.02 s fixed step moves 0.2 units left.
        float moveInput = Mathf.Approximately(virtualInput, 0f) ? axisInput : Mathf.Clamp(virtualInput, -1f, 1f);
        Vector2 targetPosition = _pxelRigidbody2D.position + (Vector2.right * (moveInput * pxelMoveSpeed * Time.deltaTime));
        // At x = 7.4 moving 0.2 right, the target of 7.6 is clamped to 7.5.
        targetPosition.x = Mathf.Clamp(targetPosition.x, pxelHorizontalLimit.x, pxelHorizontalLimit.y);
        _pxelRigidbody2D.MovePosition(targetPosition);
    }

    /// <summary>
    /// 将玩家转移到指定世界坐标
    /// </summary>
    public void ResetPlayer(Vector3 spawnPosition)
    {
        if (_pxelRigidbody2D == null)
        {
            // Fetched here too in case this runs before this component's Awake.
            _pxelRigidbody2D = GetComponent<Rigidbody2D>();
        }

        _pxelRigidbody2D.linearVelocity = Vector2.zero;
        _pxelRigidbody2D.angularVelocity = 0f;
        _pxelRigidbody2D.position = new Vector2(spawnPosition.x, spawnPosition.y);
    }

    /// <summary>
    /// 控制是否响应输入
    /// </summary>
    public void SetInputEnabled(bool enabled)
    {
        _pxelInputEnabled = enabled;

        if (!enabled)
        {
            // Clearing the hold flags means a button still pressed when input is disabled does not
            // move the player once input returns.
            _pxelHoldLeft = false;
            _pxelHoldRight = false;
        }
    }

    public void pxelMoveLeftDown()
    {
        _pxelHoldLeft = true;
    }

    public void pxelMoveLeftUp()
    {
        _pxelHoldLeft = false;
    }

    public void pxelMoveRightDown()
    {
        _pxelHoldRight = true;
    }

    public void pxelMoveRightUp()
    {
        _pxelHoldRight = false;
    }
}
