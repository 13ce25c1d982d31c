/*
 * Moves a falling item straight down each frame by fallSpeed and destroys it once it drops below a
 * line two units under the camera's orthographic half-height. Its Rigidbody2D is forced to
 * kinematic, so only its trigger contact with a "Player"-tagged collider matters. The first such
 * contact reports to CfGameManager as either a bomb or a scored fruit, then destroys the item.
 */
using UnityEngine;

public class CfFruit : MonoBehaviour
{
    [Header("基本设置")]
    public float fallSpeed = 3f; // 下落速度
    /// <summary>
    /// Passed to CfGameManager.AddScore only for non-bombs.
    /// </summary>
    public int scoreValue = 10; // 接到水果得分
    public bool isBomb; // 是否是炸弹
    
    // 优化相关字段
    private float bottomY;
    private Rigidbody2D rb2d; // 缓存Rigidbody2D组件
    /// <summary>
    /// Blocks a second trigger before Destroy takes effect at the end of the frame, which would
    /// otherwise score twice.
    /// </summary>
    private bool hasCollided = false; // 防止重复碰撞检测
    
    // 缓存优化字段
    private Camera mainCamera; // 缓存主摄像机
    private float lastBoundaryCheckTime = 0f; // 上次边界检测时间
    private const float BOUNDARY_CHECK_INTERVAL = 1f; // 边界检测间隔（1秒）
    private const float DESTROY_OFFSET = 2f; // 边界销毁偏移

    private void Start()
    {
        // 初始化核心组件
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("找不到主摄像机！");
            // With no camera, no kill line can be computed, so the item removes itself
            // immediately.
            Destroy(gameObject);
            return;
        }

        // 缓存底部边界，只在开始时计算一次
        CalculateBottomBoundary();
        lastBoundaryCheckTime = Time.time;
        
        // 设置Rigidbody2D组件
        SetupRigidbody2D();
    }

    private void Update()
    {
        // 每隔1秒检查一次边界，而不是每帧都检查
        if (Time.time - lastBoundaryCheckTime > BOUNDARY_CHECK_INTERVAL)
        {
            // Recomputed about once per second so that a change to orthographicSize takes effect.
            CalculateBottomBoundary();
            lastBoundaryCheckTime = Time.time;
        }

        // 执行下落
        Vector3 currentPos = transform.position;
        // Scaled by deltaTime: at fallSpeed 3 and 60 fps, each frame moves 0.05 units.
        currentPos.y -= fallSpeed * Time.deltaTime;
        transform.position = currentPos;

        // 边界检测和销毁
        if (currentPos.y < bottomY)
        {
            DestroyFruit();
        }
    }

    /// <summary>
    /// 设置Rigidbody2D组件
    /// </summary>
    private void SetupRigidbody2D()
    {
        rb2d = GetComponent<Rigidbody2D>();
        if (rb2d == null)
        {
            // Added when missing because 2D trigger callbacks need a Rigidbody2D on one of the two
            // colliders; it is made kinematic below so gravity does not also move it.
            rb2d = gameObject.AddComponent<Rigidbody2D>();
        }
        
        // 配置为Kinematic类型，不受物理引擎影响，通过transform直接控制
        rb2d.bodyType = RigidbodyType2D.Kinematic;
        rb2d.freezeRotation = true;
        rb2d.simulated = true;
    }

    /// <summary>
    /// 计算底部边界位置（使用摄像机坐标系，屏幕底部以下一点点位置）
    /// </summary>
    private void CalculateBottomBoundary()
    {
        // Measured in world y from 0 and does not read the camera's position: orthographicSize 5
        // gives bottomY = -7.
        if (mainCamera == null)
            return;

        // 直接使用摄像机正交大小计算，屏幕底部往下一点点
        // 添加2个单位的缓冲距离，确保水果完全离开屏幕后再销毁
        bottomY = -mainCamera.orthographicSize - DESTROY_OFFSET;
    }

    /// <summary>
    /// 触发器碰撞回调，处理与玩家的碰撞
    /// </summary>
    /// <param name="other">碰撞体2D</param>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // 防止重复碰撞检测
        if (hasCollided)
            return;

        // 检查是否与玩家碰撞（通过Player标签）
        if (other.CompareTag("Player"))
        {
            hasCollided = true;
            ProcessPlayerCollision();
        }
    }

    private void ProcessPlayerCollision()
    {
        // With no manager the item is still destroyed, with no score and no effects.
        if (CfGameManager.Instance == null)
        {
            Debug.LogWarning("GameManager实例不存在！");
            DestroyFruit();
            return;
        }

        // 处理碰撞结果
        if (isBomb)
        {
            CfGameManager.Instance.PlayerEatBomb();
        }
        else
        {
            CfGameManager.Instance.AddScore(scoreValue);
            CfGameManager.Instance.PlayerEatFruit();
        }
        DestroyFruit();
    }

    /// <summary>
    /// 销毁当前游戏物体
    /// </summary>
    private void DestroyFruit()
    {
        // 清理引用
        mainCamera = null;
        rb2d = null;
        Destroy(gameObject);
    }

    /// <summary>
    /// 当对象被销毁时清理引用
    /// </summary>
    private void OnDestroy()
    {
        mainCamera = null;
        rb2d = null;
    }
}
