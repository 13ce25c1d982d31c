/*
 * Moves a Rigidbody2D along x at GameControl.scrollSpeed while a game runs, zeroes its velocity on
 * game over or reset, and restores its starting scale and position on OnGameRestart. Objects
 * tagged "AI" or "zhangai" also adapt to the aspect ratio. Below 16:9, a position under y = 0 is
 * scaled down by the ratio difference. Above 1.3 times 16:9, "AI" objects are widened up to 1.5
 * times. The screen ratio is cached in static fields shared by every instance and recomputed after
 * any instance is disabled or regains focus.
 */
using UnityEngine;

public class ScrollingObject : MonoBehaviour
{
    [Header("适配参数")]
    public bool enableScreenAdaptation = true;  // 是否启用屏幕适配
    public float positionAdjustFactor = 1f;     // 位置调整系数
    
    private Rigidbody2D body;                      //The RigidBody component of the object.
    
    // 屏幕适配相关变量
    private Vector3 initialScale;                 // 初始缩放
    private Vector3 initialPosition;              // 初始位置
    
    // 静态缓存变量，避免每个实例都计算屏幕比例
    private static float cachedScreenRatio = -1f;
    /// <summary>
    /// About 1.778, the reference ratio that the adaptation compares against.
    /// </summary>
    private static float cachedTargetRatio = 1920f / 1080f; // 16:9
    /// <summary>
    /// Static, so the first instance to adapt fixes the cached ratio for all others until the flag
    /// is cleared.
    /// </summary>
    private static bool adaptationCalculated = false;
    
    /// <summary>
    /// 初始化滚动对象
    /// </summary>
    void Start()
    {
        // 获取Rigidbody2D组件
        body = GetComponent<Rigidbody2D>();
        
        // 记录初始缩放和位置
        initialScale = transform.localScale;
        // Captured before adaptation runs. Adaptation reads initialPosition and initialScale
        // rather than the current values, so repeated runs do not compound.
        initialPosition = transform.position;
        
        // 设置滚动速度
        SetScrollSpeed();
        
        // 应用屏幕适配
        if (enableScreenAdaptation)
        {
            AdjustForScreenSize();
        }
    }

    /// <summary>
    /// Per-instance record of whether this object has seen the game start, used to detect the start
    /// and reset transitions.
    /// </summary>
    private bool isGameStarted = false; // 记录游戏是否已经开始过一次
    
    /// <summary>
    /// 每帧更新游戏对象状态
    /// </summary>
    void Update()
    {
        // 检查游戏控制实例是否存在
        if (GameControl.instance == null)
        {
            // With no GameControl, velocity is left untouched.
            return;
        }
        
        HandleGameState();
    }
    
    // 处理游戏状态变化
    private void HandleGameState()
    {
        bool gameStarted = GameControl.instance.gameStarted;
        
        // 如果游戏结束
        if (GameControl.instance.gameOver)
        {
            // 如果有速度，停止移动
            if (body.linearVelocity.x != 0)
            {
                // Writes only when still moving horizontally.
                body.linearVelocity = Vector2.zero;
            }
            // Returning here makes game over take priority over the start and reset branches.
            return;
        }
        
        // 处理游戏开始
        if (gameStarted && !isGameStarted)
        {
            // 游戏刚开始
            isGameStarted = true;
            // Applies the speed once on the transition into a started game.
            SetScrollSpeed();
        }
        else if (gameStarted && body.linearVelocity.x == 0)
        {
            // 游戏进行中但速度为0（可能被意外停止）
            SetScrollSpeed();
        }
        else if (!gameStarted && isGameStarted)
        {
            // 游戏重置
            isGameStarted = false;
            // A return to not-started after a start stops the object without moving it back;
            // OnGameRestart does the repositioning.
            body.linearVelocity = Vector2.zero;
        }
    }
    
    /// <summary>
    /// 根据屏幕尺寸调整对象
    /// </summary>
    private void AdjustForScreenSize()
    {
        // 计算当前屏幕宽高比，使用缓存值
        float screenRatio;
        if (!adaptationCalculated)
        {
            // Computed once and reused until OnDisable or OnApplicationFocus clears the flag.
            cachedScreenRatio = (float)Screen.width / Screen.height;
            adaptationCalculated = true;
        }
        screenRatio = cachedScreenRatio;
        
        // 只处理特定类型的物体
        if (gameObject.CompareTag("AI") || gameObject.CompareTag("zhangai"))
        {
            // Objects with other tags keep their size and position.
            ApplyScreenAdaptation(screenRatio);
        }
    }
    
    /// <summary>
    /// 应用屏幕适配逻辑
    /// </summary>
    private void ApplyScreenAdaptation(float screenRatio)
    {
        // 根据不同的屏幕比例调整
        if (screenRatio < cachedTargetRatio)
        {
            // 竖屏时按高度比例调整
            float heightRatio = cachedTargetRatio / screenRatio;
            
            // 调整地面位置使其贴在底部
            if (transform.position.y < 0f)
            {
                // Example: a 9:16 screen has ratio 0.5625, so heightRatio is about 3.16. An
                // initial y of -4 with factor 1 becomes about -12.6. Only objects currently below
                // y = 0 are moved.
                Vector3 newPosition = new Vector3(
                    transform.position.x,
                    initialPosition.y * heightRatio * positionAdjustFactor,
                    initialPosition.z
                );
                transform.position = newPosition;
            }
        }
        else if (screenRatio > cachedTargetRatio * 1.3f)
        {
            // 宽屏时调整缩放避免过度拉伸
            float widthRatio = screenRatio / cachedTargetRatio;
            
            // 只调整横向缩放
            if (gameObject.CompareTag("AI"))
            {
                // Example: 21:9 (about 2.333) exceeds 1.778 × 1.3 (about 2.311). That gives
                // widthRatio 1.3125, which multiplies the x scale; the 1.5 cap is reached at a
                // ratio of about 2.667.
                transform.localScale = new Vector3(
                    initialScale.x * Mathf.Min(widthRatio, 1.5f),
                    initialScale.y,
                    initialScale.z
                );
            }
        }
    }

    private void SetScrollSpeed()
    {
        if (body != null && GameControl.instance != null)
        {
            // Vertical velocity is zeroed along with the horizontal speed being set.
            body.linearVelocity = new Vector2(GameControl.instance.scrollSpeed, 0);
        }
    }

    /// <summary>
    /// 游戏重新开始时调用
    /// </summary>
    private void OnGameRestart()
    {
        // Cleared so the next started state counts as a fresh start.
        isGameStarted = false;
        if (body != null)
        {
            body.linearVelocity = Vector2.zero;
        }
        
        // 重置到初始状态
        transform.localScale = initialScale;
        // Position and scale are restored before adaptation is reapplied.
        transform.position = initialPosition;
        
        // 重新应用屏幕适配
        if (enableScreenAdaptation)
        {
            // Reuses the cached ratio unless another event has cleared it.
            AdjustForScreenSize();
        }
    }

    // 游戏对象禁用时重置适配缓存
    private void OnDisable()
    {
        // 标记需要重新计算适配
        adaptationCalculated = false;
    }
    
    // 游戏对象获得焦点时重新适配
    private void OnApplicationFocus(bool hasFocus)
    {
        // Clearing the cache makes this instance read the screen size again. Because adaptation
        // works from the initial values, regaining focus repeatedly does not stack changes.
        if (hasFocus)
        {
            // 重新计算屏幕适配
            adaptationCalculated = false;
            if (enableScreenAdaptation)
            {
                AdjustForScreenSize();
            }
        }
    }
}
