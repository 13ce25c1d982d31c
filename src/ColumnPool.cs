/*
 * Keeps a fixed array of column instances parked at an off-screen position and, while GameControl
 * reports a game that has started and is not over, moves the next one in turn to a random height
 * at the spawn X every spawnRate seconds. Start builds the pool, rebuilding only when the array is
 * missing or its length differs from columnPoolSize, and then resets it. OnGameRestart and
 * ForceRecycleAll send every column back to the park position and rewind the index and timer.
 * Columns are never deactivated, so "active" means only "not at the park position".
 */
using UnityEngine;

public class ColumnPool : MonoBehaviour
{
    [Header("对象池设置")]
    public GameObject columnPrefab;        // 柱子预制体
    public int columnPoolSize = 8;          // 柱子池大小
    
    [Header("生成参数")]
    public float spawnRate = 4f;            // 生成间隔
    public float columnMin = -0.75f;        // 最低生成高度
    public float columnMax = 0.4f;          // 最高生成高度
    public float spawnXPosition = 3f;       // 生成X位置
    
    // 私有变量
    private GameObject[] columns;           // 柱子池数组
    /// <summary>
    /// Index of the next column to move. It wraps modulo columnPoolSize, so with 8 columns the
    /// spawn after index 7 reuses column 0 even if it is still on screen.
    /// </summary>
    private int currentColumn = 0;          // 当前使用的柱子索引
    private float timeSinceLastSpawned;     // 距离上次生成的时间
    private bool isGameActive = false;      // 游戏是否处于活动状态
    /// <summary>
    /// GetActiveColumnCount treats a column at exactly this position as idle, so no spawn position
    /// may equal it.
    /// </summary>
    private readonly Vector3 objectPoolPosition = new Vector3(-15f, -25f, 0f); // 对象池位置
    private Vector3 tempPosition;           // 临时位置，避免频繁创建Vector3
    
    void Start()
    {
        // 初始化对象池
        InitializeColumns();
    }
    
    /// <summary>
    /// 初始化柱子对象池
    /// </summary>
    private void InitializeColumns()
    {
        // 检查是否需要重新创建
        if (columns == null || columns.Length != columnPoolSize)
        {
            // 清理现有的柱子（如果有）
            CleanupExistingColumns();
            
            // 创建新的柱子池
            CreateNewColumnPool();
        }
        
        // 重置所有柱子到初始状态
        ResetColumns();
    }
    
    /// <summary>
    /// 清理现有的柱子对象
    /// </summary>
    private void CleanupExistingColumns()
    {
        if (columns != null)
        {
            for (int i = 0; i < columns.Length; i++)
            {
                if (columns[i] != null)
                {
                    // The array itself is kept; CreateNewColumnPool replaces it right after when
                    // rebuilding.
                    Destroy(columns[i]);
                }
            }
        }
    }
    
    /// <summary>
    /// 创建新的柱子对象池
    /// </summary>
    private void CreateNewColumnPool()
    {
        columns = new GameObject[columnPoolSize];
        
        for (int i = 0; i < columnPoolSize; i++)
        {
            // Parented to this transform, so the pooled columns sit under the pool object in the
            // hierarchy.
            columns[i] = Instantiate(columnPrefab, objectPoolPosition, Quaternion.identity, transform);
            
            // 为柱子设置名称，便于调试
            if (columns[i] != null)
            {
                columns[i].name = $"Column_{i}";
            }
        }
    }
    
    void Update()
    {
        // 优化循环判断，减少频繁的游戏状态检查
        bool gameState = GameControl.instance != null && GameControl.instance.gameStarted && !GameControl.instance.gameOver;
        
        // 只有在状态改变时才更新
        if (gameState != isGameActive)
        {
            // Only a change of state is acted on, so the timer is not cleared on every inactive
            // frame.
            isGameActive = gameState;
            
            // 游戏停止时重置计时器
            if (!isGameActive)
            {
                // Clearing on the switch to inactive means the first column after play begins
                // appears a full spawnRate later.
                timeSinceLastSpawned = 0;
            }
        }
        
        // 只有游戏激活时才进行生成逻辑
        if (isGameActive)
        {
            UpdateSpawning();
        }
    }
    
    /// <summary>
    /// 更新柱子生成逻辑
    /// </summary>
    private void UpdateSpawning()
    {
        timeSinceLastSpawned += Time.deltaTime;
        
        // With spawnRate 4 at 60 fps, deltaTime is about 0.0167, so roughly 240 frames accumulate
        // before a spawn.
        if (timeSinceLastSpawned >= spawnRate)
        {
            SpawnColumn();
        }
    }
    
    /// <summary>
    /// 从对象池中获取并生成柱子
    /// </summary>
    private void SpawnColumn()
    {
        // The timer is set to zero rather than reduced by spawnRate, so any overshoot is dropped
        // and real intervals run slightly longer than spawnRate.
        timeSinceLastSpawned = 0;
        
        // 随机生成Y位置
        float spawnYPosition = Random.Range(columnMin, columnMax);
        
        // 使用临时位置变量，避免频繁创建Vector3
        tempPosition.Set(spawnXPosition, spawnYPosition, 0f);
        
        // 直接设置柱子位置，不重置localRotation
        columns[currentColumn].transform.position = tempPosition;
        
        // 移动到下一个柱子
        currentColumn = (currentColumn + 1) % columnPoolSize;
    }
    
    /// <summary>
    /// 重置所有柱子到初始状态
    /// </summary>
    public void ResetColumns()
    {
        // Covers a reset that arrives before Start has built the pool.
        if (columns == null) return;
        
        for (int i = 0; i < columnPoolSize; i++)
        {
            if (columns[i] != null)
            {
                // 将所有柱子移回对象池位置
                columns[i].transform.position = objectPoolPosition;
            }
        }
        
        timeSinceLastSpawned = 0;
        currentColumn = 0;
        // Forcing this false makes the next Update compare against the live game state. If the
        // game is still running, the flag flips back and spawning resumes with the timer at zero.
        isGameActive = false;
    }
    
    /// <summary>
    /// 游戏重新开始时调用
    /// </summary>
    private void OnGameRestart()
    {
        // Handler for the OnGameRestart message; it does the same work as ForceRecycleAll.
        ResetColumns();
    }
    
    /// <summary>
    /// 销毁时清理资源
    /// </summary>
    void OnDestroy()
    {
        // Destroys the pooled columns together with the pool component.
        CleanupExistingColumns();
    }
    
    /// <summary>
    /// 获取当前活跃的柱子数量（用于调试）
    /// </summary>
    public int GetActiveColumnCount()
    {
        if (columns == null) return 0;
        
        int activeCount = 0;
        for (int i = 0; i < columns.Length; i++)
        {
            // 处理柱子对象可能为null的情况
            if (columns[i] != null && columns[i].transform.position != objectPoolPosition)
            {
                // A column counts as active only when it exists and has been moved off the park
                // position.
                activeCount++;
            }
        }
        
        return activeCount;
    }
    
    /// <summary>
    /// 强制回收所有柱子
    /// </summary>
    public void ForceRecycleAll()
    {
        // Public entry point for the same reset that OnGameRestart performs.
        ResetColumns();
    }
}
