/*
 * Moves one spawned obstacle sideways at a fixed speed while spinning it, and awards one point the
 * first time it gets more than one unit past the fruit in its travel direction. It destroys itself
 * once it leaves the camera view on its leading side. The spawner must call Initialize right after
 * instantiating it, since that supplies the direction, speed and spawner to report back to, and
 * caches the Transform used every frame. Nothing moves or scores unless the game manager is in
 * Playing.
 */
using UnityEngine;

public class talmezaObstacle : MonoBehaviour
{
    public float rotationSpeed = 180f; // 旋转速度
    
    private Vector2 moveDirection;
    private float moveSpeed;
    private float destroyDistance;
    private talmezaObstacleSpawner spawner;
    private Vector3 spawnPosition;
    private bool hasScored = false;
    /// <summary>
    /// The extra horizontal gap beyond the fruit's centre that must be crossed before a pass
    /// counts.
    /// </summary>
    private float minPassDistance = 1f; // 最小通过距离
    
    // 缓存变量
    private Transform cachedTransform;
    private Camera mainCamera;
    private float updateTimer = 0f;
    private const float updateInterval = 0.1f; // 降低检测频率以优化性能
    
    // 初始化障碍物
    public void Initialize(Vector2 direction, float speed, float maxDistance, talmezaObstacleSpawner obstacleSpawner)
    {
        moveDirection = direction;
        moveSpeed = speed;
        destroyDistance = maxDistance;
        spawner = obstacleSpawner;
        spawnPosition = transform.position;
        
        // 缓存Transform和Camera
        cachedTransform = transform;
        mainCamera = Camera.main;
        
        // Obstacle colliders are forced to triggers, so the fruit learns of a hit through
        // OnTriggerEnter2D rather than through a physical bounce.
        SetupCollider();
        
        // 设置Tag
        gameObject.tag = "zhangai";
    }
    
    private void SetupCollider()
    {
        Collider2D col = GetComponent<Collider2D>();
        if (col == null)
        {
            col = gameObject.AddComponent<CircleCollider2D>();
        }
        
        if (!col.isTrigger)
        {
            col.isTrigger = true;
        }
    }
    
    private void Update()
    {
        // 检查游戏状态
        if (talmezaGameManager.Instance?.CurrentState != talmezaGameManager.GameState.Playing)
            return;
        
        // 直线移动（不跟随平面高度）
        MoveObstacle();
        
        // 旋转效果
        RotateObstacle();
        
        // 降低检测频率
        updateTimer += Time.deltaTime;
        // The exit and scoring checks run roughly every 0.1 s, so an exit or a pass can be noticed
        // up to one interval late. Movement and spin still run every frame.
        if (updateTimer >= updateInterval)
        {
            updateTimer = 0f;
            
            // 检查是否超出视野范围
            CheckDestroyDistance();
            
            // 检查是否通过水果（得分）
            CheckScore();
        }
    }
    
    private void MoveObstacle()
    {
        // Only the x part of the direction is used, so the obstacle keeps its spawn height.
        // Example: speed 5 at 60 fps moves it about 0.083 units per frame.
        Vector3 movement = new Vector3(moveDirection.x, 0, 0) * moveSpeed * Time.deltaTime;
        cachedTransform.position += movement;
    }
    
    private void RotateObstacle()
    {
        cachedTransform.Rotate(0, 0, rotationSpeed * Time.deltaTime);
    }
    
    private void CheckDestroyDistance()
    {
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
            if (mainCamera == null) return;
        }
        
        Vector3 viewportPosition = mainCamera.WorldToViewportPoint(cachedTransform.position);
        bool shouldDestroy = false;
        
        // Only the edge the obstacle is heading toward is checked, so an obstacle that starts
        // beyond the opposite edge is not removed on spawn. The limits 1.2 and -0.2 place the
        // cut-off a fifth of the screen width outside the view.
        if (moveDirection.x > 0 && viewportPosition.x > 1.2f)
        {
            shouldDestroy = true;
        }
        else if (moveDirection.x < 0 && viewportPosition.x < -0.2f)
        {
            shouldDestroy = true;
        }
        
        if (shouldDestroy)
        {
            DestroyObstacle();
        }
    }
    
    private void CheckScore()
    {
        // 只有在还没得分的情况下才检查
        if (!hasScored)
        {
            // 检查障碍物是否已经跨越水果位置
            if (talmezaGameManager.Instance?.currentFruit != null)
            {
                Vector3 fruitPosition = talmezaGameManager.Instance.currentFruit.transform.position;
                float horizontalDistance = Mathf.Abs(cachedTransform.position.x - fruitPosition.x);
                
                bool hasPassed = false;
                if (moveDirection.x > 0) // 从左向右移动
                {
                    // Example: moving right with the fruit at x 0, a pass counts once the obstacle
                    // is beyond x 1. The hasScored flag limits this to one point per obstacle.
                    hasPassed = cachedTransform.position.x > fruitPosition.x && 
                               horizontalDistance > minPassDistance;
                }
                else if (moveDirection.x < 0) // 从右向左移动
                {
                    hasPassed = cachedTransform.position.x < fruitPosition.x && 
                               horizontalDistance > minPassDistance;
                }
                
                // 如果障碍物已经完全通过水果
                if (hasPassed)
                {
                    talmezaGameManager.Instance?.AddScore();
                    hasScored = true;
                }
            }
        }
    }
    
    private void DestroyObstacle()
    {
        // 从管理器的活动列表中移除
        spawner?.RemoveObstacle(gameObject);
        // The spawner's list is updated before the destroy, so its active count drops at once and
        // frees a slot under its cap.
        Destroy(gameObject);
    }
}
