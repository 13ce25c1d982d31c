/*
 * Moves one spawned fruit down the screen each frame, speeding it up from its base speed to 2.5
 * times that over three seconds. It removes the fruit when it falls below the screen or enters the
 * center area's trigger. DuFruitSpawner calls Initialize right after creating it; before that, and
 * after any disable, Update does nothing. Both removals in this class go through DestroyFruit,
 * which reports to the spawner's live-fruit count.
 */
using UnityEngine;

public class DuFruitController : MonoBehaviour
{
    [HideInInspector]
    public int fruitIndex;
    private float initialSpeed; // 初始速度
    private float currentSpeed; // 当前速度
    private float lifeTime; // 生存时间
    private bool isInitialized = false;

    private RectTransform rectTransform;
    private bool isBeingDestroyed = false; // 防止重复销毁
    
    // 加速度设置
    private const float ACCELERATION_TIME = 3f; // 3秒内达到最大速度
    private const float MAX_SPEED_MULTIPLIER = 2.5f; // 最大速度是初始速度的2.5倍
    private const float SPEED_CURVE_POWER = 1.5f; // 加速曲线幂次
    
    // 性能优化 - 缓存计算
    private Vector3 positionCache;
    private const float SPEED_MULTIPLIER = 100f;
    private const float BOTTOM_BOUNDARY_FACTOR = 0.6f;

    public void Initialize(int index, float baseSpeed)
    {
        fruitIndex = index;
        initialSpeed = baseSpeed;
        currentSpeed = baseSpeed;
        lifeTime = 0f;
        rectTransform = GetComponent<RectTransform>();
        
        if (rectTransform == null)
        {
            Debug.LogError("DuFruitController: 无法获取RectTransform组件");
            return;
        }
        
        // 初始化位置缓存
        positionCache = rectTransform.position;
        isInitialized = true;
    }

    void OnDisable()
    {
        isInitialized = false;
    }

    void Update()
    {
        if (!isInitialized || rectTransform == null || isBeingDestroyed)
        {
            return;
        }

        // 更新生存时间
        lifeTime += Time.deltaTime;

        // 更新下落速度
        UpdateFallingSpeed();

        // 性能优化 - 使用缓存的位置变量
        positionCache = rectTransform.position;
        // Speed is multiplied by 100, so a base speed of 0.8 moves the fruit 80 world units per
        // second at first.
        positionCache.y -= currentSpeed * Time.deltaTime * SPEED_MULTIPLIER;
        rectTransform.position = positionCache;

        // 性能优化 - 预计算边界值
        float bottomBoundary = -Screen.height * BOTTOM_BOUNDARY_FACTOR;
        // The limit is 0.6 screen heights below y = 0, e.g. -1152 on a 1920-pixel-high screen.
        if (positionCache.y < bottomBoundary)
        {
            DestroyFruit();
        }
    }

    private void UpdateFallingSpeed()
    {
        if (lifeTime < ACCELERATION_TIME)
        {
            // 在加速时间内，使用加速曲线
            float t = lifeTime / ACCELERATION_TIME;
            // At 1.5 s, t = 0.5 and the curve gives 1 + 1.5 * 0.354 ≈ 1.53, so a base of 0.8 falls
            // at about 1.22; from 3 s on it stays at 2.0.
            float speedMultiplier = 1f + (MAX_SPEED_MULTIPLIER - 1f) * Mathf.Pow(t, SPEED_CURVE_POWER);
            currentSpeed = initialSpeed * speedMultiplier;
        }
        else
        {
            // 达到最大速度后保持恒定
            currentSpeed = initialSpeed * MAX_SPEED_MULTIPLIER;
        }
    }
    
    // 获取平均速度用于难度计算
    public float GetAverageSpeed()
    {
        // Midpoint of 1x and 2.5x, i.e. 1.75 times the base, the same factor DuFruitSpawner uses
        // in UpdateDifficulty.
        return initialSpeed * (MAX_SPEED_MULTIPLIER + 1f) / 2f;
    }

    // 使用触发器碰撞检测
    void OnTriggerEnter2D(Collider2D other)
    {
        if (isBeingDestroyed) return; // 防止重复处理
        
        DuCenterArea centerArea = other.GetComponent<DuCenterArea>();
        if (centerArea != null)
        {
            // 检查水果是否匹配
            bool isMatch = centerArea.currentFruitIndex == fruitIndex;

            // 通知生成器更新计数并显示匹配效果
            if (DuFruitSpawner.Instance != null)
            {
                // positionCache holds the position set by the latest Update, so the effect appears
                // where the fruit was last drawn.
                DuFruitSpawner.Instance.ShowMatchEffect(isMatch, positionCache);
            }
            
            // 销毁当前水果
            DestroyFruit();
        }
    }
    
    /// <summary>
    /// Destroy only takes effect at the end of the frame, so the boundary check and a trigger can
    /// both reach here first; the flag keeps OnFruitDestroyed to one call per fruit.
    /// </summary>
    private void DestroyFruit()
    {
        if (!isBeingDestroyed)
        {
            isBeingDestroyed = true;
            
            // 通知生成器减少活跃水果计数
            if (DuFruitSpawner.Instance != null)
            {
                DuFruitSpawner.Instance.OnFruitDestroyed();
            }
            
            Destroy(gameObject);
        }
    }
} 
