/*
 * Recycles a fixed set of pipe instances between an off-screen park position and the spawn X.
 * While GameControl reports a game that has started and is not over, one pipe is placed every
 * spawnRate seconds at a random height between pipeMin and pipeMax. Start creates the pool only
 * when it is missing or its size changed, then resets it. OnGameRestart and ForceRecycleAll return
 * all pipes to the park position and rewind the index and timer. Pipes stay enabled throughout.
 */
using UnityEngine;

public class PipePool : MonoBehaviour
{
    [Header("对象池设置")]
    public GameObject pipePrefab;          // 管道预制体
    public int pipePoolSize = 5;           // 管道池大小
    
    [Header("生成参数")]
    public float spawnRate = 2f;           // 生成间隔
    public float pipeMin = -0.75f;         // 最低生成高度
    public float pipeMax = -0.25f;         // 最高生成高度
    public float spawnXPosition = 3f;      // 生成X位置
    
    // 私有变量
    private GameObject[] pipes;            // 管道池数组
    /// <summary>
    /// Round-robin cursor. With the default 5 pipes, spawns use indices 0,1,2,3,4,0,…, so the sixth
    /// spawn moves the first pipe again wherever it is.
    /// </summary>
    private int currentPipe = 0;           // 当前使用的管道索引
    private float timeSinceLastSpawned;    // 距离上次生成的时间
    private bool isGameActive = false;     // 游戏是否处于活动状态
    /// <summary>
    /// Any pipe at exactly this position counts as idle in GetActivePipeCount.
    /// </summary>
    private readonly Vector3 objectPoolPosition = new Vector3(-15f, -25f, 0f); // 对象池位置
    private Vector3 tempPosition;          // 临时位置，避免频繁创建Vector3
    
    void Start()
    {
        // 初始化对象池
        InitializePipes();
    }
    
    /// <summary>
    /// 初始化管道对象池
    /// </summary>
    private void InitializePipes()
    {
        // 检查是否需要重新创建
        if (pipes == null || pipes.Length != pipePoolSize)
        {
            // 清理现有的管道（如果有）
            CleanupExistingPipes();
            
            // 创建新的管道池
            CreateNewPipePool();
        }
        
        // 重置所有管道到初始状态
        ResetPipes();
    }
    
    /// <summary>
    /// 清理现有的管道对象
    /// </summary>
    private void CleanupExistingPipes()
    {
        if (pipes != null)
        {
            for (int i = 0; i < pipes.Length; i++)
            {
                if (pipes[i] != null)
                {
                    // Only destroys the instances; the array is replaced by CreateNewPipePool when
                    // rebuilding.
                    Destroy(pipes[i]);
                }
            }
        }
    }
    
    /// <summary>
    /// 创建新的管道对象池
    /// </summary>
    private void CreateNewPipePool()
    {
        pipes = new GameObject[pipePoolSize];
        
        for (int i = 0; i < pipePoolSize; i++)
        {
            // Created under this transform at the park position, so none is visible until
            // SpawnPipe moves it.
            pipes[i] = Instantiate(pipePrefab, objectPoolPosition, Quaternion.identity, transform);
            
            // 为管道设置名称，便于调试
            if (pipes[i] != null)
            {
                pipes[i].name = $"Pipe_{i}";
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
            // Reacts only to state changes, not to every frame.
            isGameActive = gameState;
            
            // 游戏停止时重置计时器
            if (!isGameActive)
            {
                // A pause or game over discards partial progress toward the next spawn.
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
    /// 更新管道生成逻辑
    /// </summary>
    private void UpdateSpawning()
    {
        timeSinceLastSpawned += Time.deltaTime;
        
        // Example: with spawnRate 2 at 60 fps, about 120 frames of deltaTime add up before a pipe
        // is placed.
        if (timeSinceLastSpawned >= spawnRate)
        {
            SpawnPipe();
        }
    }
    
    /// <summary>
    /// 从对象池中获取并生成管道
    /// </summary>
    private void SpawnPipe()
    {
        // Resetting to zero instead of subtracting spawnRate loses the overshoot, so spacing is at
        // least spawnRate.
        timeSinceLastSpawned = 0;
        
        // 随机生成Y位置
        float spawnYPosition = Random.Range(pipeMin, pipeMax);
        
        // 使用临时位置变量，避免频繁创建Vector3
        tempPosition.Set(spawnXPosition, spawnYPosition, 0f);
        
        // 直接设置管道位置，不重置localRotation
        pipes[currentPipe].transform.position = tempPosition;
        
        // 移动到下一个管道
        currentPipe = (currentPipe + 1) % pipePoolSize;
    }
    
    /// <summary>
    /// 重置所有管道到初始状态
    /// </summary>
    public void ResetPipes()
    {
        // Guards a reset received before the pool exists.
        if (pipes == null) return;
        
        for (int i = 0; i < pipePoolSize; i++)
        {
            if (pipes[i] != null)
            {
                // 将所有管道移回对象池位置
                pipes[i].transform.position = objectPoolPosition;
            }
        }
        
        timeSinceLastSpawned = 0;
        currentPipe = 0;
        // The next Update recomputes the game state; if play is still on, spawning restarts from a
        // zeroed timer.
        isGameActive = false;
    }
    
    /// <summary>
    /// 游戏重新开始时调用
    /// </summary>
    private void OnGameRestart()
    {
        // Message handler matching the OnGameRestart name used elsewhere.
        ResetPipes();
    }
    
    /// <summary>
    /// 销毁时清理资源
    /// </summary>
    void OnDestroy()
    {
        // Pipes are destroyed along with the pool component.
        CleanupExistingPipes();
    }
    
    /// <summary>
    /// 获取当前活跃的管道数量（用于调试）
    /// </summary>
    public int GetActivePipeCount()
    {
        if (pipes == null) return 0;
        
        int activeCount = 0;
        for (int i = 0; i < pipes.Length; i++)
        {
            // 处理管道对象可能为null的情况
            if (pipes[i] != null && pipes[i].transform.position != objectPoolPosition)
            {
                // Counts pipes that exist and are off the park position.
                activeCount++;
            }
        }
        
        return activeCount;
    }
    
    /// <summary>
    /// 强制回收所有管道
    /// </summary>
    public void ForceRecycleAll()
    {
        // Same behaviour as receiving OnGameRestart.
        ResetPipes();
    }
}
