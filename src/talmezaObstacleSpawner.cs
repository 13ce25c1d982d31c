/*
 * Spawns obstacles alternately from a left and a right spawn point, at random heights and after
 * random waits. Each one gets its direction, the current speed and a back-reference so it can
 * remove itself from the active list when it leaves view. While spawning, two coroutines run: one
 * spawns obstacles and pauses while eight are active, and the other raises the speed and shortens
 * the wait range every ten seconds. StartSpawning resets the difficulty to the values captured in
 * Awake, StopSpawning halts both coroutines, and ClearObstacles destroys whatever is still listed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class talmezaObstacleSpawner : MonoBehaviour
{
    [Header("障碍物设置")]
    public GameObject[] obstaclePrefabs;
    
    [Header("生成设置")]
    public float minSpawnInterval = 1.5f; // 最小生成间隔
    public float maxSpawnInterval = 3f;   // 最大生成间隔
    public float obstacleSpeed = 5f;       // 障碍物移动速度
    public float destroyDistance = 15f;    // 超出此距离后销毁
    
    [Header("生成位置")]
    public Transform leftSpawnPoint;       // 左侧生成点
    public Transform rightSpawnPoint;      // 右侧生成点
    
    [Header("垂直生成范围")]
    public float minSpawnHeight = -2f;     // 最小生成高度
    public float maxSpawnHeight = 2f;      // 最大生成高度
    
    [Header("难度设置")]
    public float initialSpeed = 5f;        // 初始速度
    public float maxSpeed = 8f;            // 最大速度
    public float speedIncreaseRate = 0.1f; // 速度增长率
    public float minSpawnHeightLimit = -4f; // 最低生成高度限制
    
    // 动态障碍物管理
    private List<GameObject> activeObstacles = new List<GameObject>(10); // 预分配容量
    private Coroutine spawnCoroutine;
    private Coroutine difficultyCoroutine;
    private bool lastSpawnedFromLeft = false;
    private float currentObstacleSpeed;
    private float gameStartTime;
    /// <summary>
    /// The inspector intervals are captured in Awake, before any difficulty change, so each new
    /// game starts from them again.
    /// </summary>
    private float initialMinSpawnInterval;
    private float initialMaxSpawnInterval;
    
    // 缓存常用值
    private WaitForSeconds difficultyWait;
    /// <summary>
    /// Built in Start with ten entries, from 1.5 s to 3.3 s in 0.2 s steps. GetCachedWaitTime
    /// depends on Start having run.
    /// </summary>
    private WaitForSeconds[] spawnWaits; // 预计算常用等待时间
    private const int maxActiveObstacles = 8; // 限制最大活动障碍物数量
    
    private void Awake()
    {
        initialMinSpawnInterval = minSpawnInterval;
        initialMaxSpawnInterval = maxSpawnInterval;
    }
    
    private void Start()
    {
        InitializeCachedObjects();
    }
    
    private void InitializeCachedObjects()
    {
        // 缓存常用的WaitForSeconds
        difficultyWait = new WaitForSeconds(10f); // 提高难度检查间隔
        
        // 预计算一些常用的生成等待时间
        spawnWaits = new WaitForSeconds[10];
        for (int i = 0; i < spawnWaits.Length; i++)
        {
            float waitTime = 1.5f + (i * 0.2f);
            spawnWaits[i] = new WaitForSeconds(waitTime);
        }
    }
    
    // 开始生成障碍物
    public void StartSpawning()
    {
        // Stopping first keeps a repeated StartSpawning call from running two spawn loops at once.
        StopSpawning();
        
        // 初始化难度参数
        currentObstacleSpeed = initialSpeed;
        minSpawnInterval = initialMinSpawnInterval;
        maxSpawnInterval = initialMaxSpawnInterval;
        gameStartTime = Time.time;
        
        spawnCoroutine = StartCoroutine(SpawnObstacles());
        difficultyCoroutine = StartCoroutine(IncreaseDifficulty());
    }
    
    // 停止生成障碍物
    public void StopSpawning()
    {
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
            spawnCoroutine = null;
        }
        
        if (difficultyCoroutine != null)
        {
            StopCoroutine(difficultyCoroutine);
            difficultyCoroutine = null;
        }
    }
    
    // 清理所有障碍物
    public void ClearObstacles()
    {
        // 倒序删除避免索引问题
        for (int i = activeObstacles.Count - 1; i >= 0; i--)
        {
            // Entries already destroyed elsewhere compare equal to null in Unity and are skipped.
            if (activeObstacles[i] != null)
            {
                Destroy(activeObstacles[i]);
            }
        }
        activeObstacles.Clear();
    }
    
    // 协程：生成障碍物 - 优化版本
    private IEnumerator SpawnObstacles()
    {
        while (true)
        {
            // 如果活动障碍物数量过多，等待一段时间
            if (activeObstacles.Count >= maxActiveObstacles)
            {
                // At the cap of eight, the loop checks again every half second until an obstacle
                // leaves view or is cleared.
                yield return new WaitForSeconds(0.5f);
                continue;
            }
            
            // 随机等待时间（使用缓存的等待时间）
            float waitTime = Random.Range(minSpawnInterval, maxSpawnInterval);
            // Example: a random wait of 2.37 s gives index 4 and an actual wait of 2.3 s. Cached
            // waits are rounded down to the 0.2 s step.
            WaitForSeconds cachedWait = GetCachedWaitTime(waitTime);
            yield return cachedWait;
            
            // 交替生成左右两侧的障碍物
            lastSpawnedFromLeft = !lastSpawnedFromLeft;
            // The flag is toggled before spawning, so the very first obstacle comes from the left.
            // StartSpawning does not reset it, so the alternation carries over between games.
            SpawnObstacle(lastSpawnedFromLeft);
        }
    }
    
    // 获取缓存的等待时间
    private WaitForSeconds GetCachedWaitTime(float waitTime)
    {
        // 计算最接近的缓存索引
        int index = Mathf.FloorToInt((waitTime - 1.5f) / 0.2f);
        // Waits under 1.5 s, which become possible once the minimum interval drops toward 1 s,
        // give a negative index. They get a new WaitForSeconds of the exact length, and so do
        // waits of 3.5 s or more.
        if (index >= 0 && index < spawnWaits.Length)
        {
            return spawnWaits[index];
        }
        
        // 如果超出缓存范围，创建新的
        return new WaitForSeconds(waitTime);
    }
    
    // 生成单个障碍物 - 优化版本
    private void SpawnObstacle(bool fromLeft)
    {
        // 随机选择障碍物预制体
        int prefabIndex = Random.Range(0, obstaclePrefabs.Length);
        GameObject prefab = obstaclePrefabs[prefabIndex];
        
        // 确定生成位置
        Transform spawnPoint = fromLeft ? leftSpawnPoint : rightSpawnPoint;
        Vector2 direction = fromLeft ? Vector2.right : Vector2.left;
        
        // 随机高度
        float randomHeight = Random.Range(minSpawnHeight, maxSpawnHeight);
        // This clamp matters only if minSpawnHeight is set below minSpawnHeightLimit; with the
        // defaults (-2 to 2, against -4) it never changes the value. The result is an offset added
        // to the spawn point's y.
        randomHeight = Mathf.Max(randomHeight, minSpawnHeightLimit);
        
        // 创建障碍物
        Vector3 obstaclePosition = spawnPoint.position;
        obstaclePosition.y += randomHeight;
        GameObject obstacle = Instantiate(prefab, 
            obstaclePosition, 
            Quaternion.identity);
        
        // 添加到活动障碍物列表
        activeObstacles.Add(obstacle);
        
        // 添加移动脚本
        talmezaObstacle moveScript = obstacle.GetComponent<talmezaObstacle>();
        // A prefab without the obstacle script gets one added, so every spawned object is moved,
        // tagged and tracked the same way.
        if (moveScript == null)
        {
            moveScript = obstacle.AddComponent<talmezaObstacle>();
        }
        
        // 初始化障碍物参数
        moveScript.Initialize(direction, currentObstacleSpeed, destroyDistance, this);
    }
    
    // 从列表中移除障碍物
    public void RemoveObstacle(GameObject obstacle)
    {
        // 使用更高效的移除方式
        int index = activeObstacles.IndexOf(obstacle);
        // Removal swaps the last entry into the gap, so list order is not kept; only the count and
        // the clear loop read the list. An obstacle that is not in the list, such as one already
        // cleared, is ignored.
        if (index >= 0)
        {
            // 将最后一个元素移到当前位置，避免移动整个列表
            int lastIndex = activeObstacles.Count - 1;
            if (index != lastIndex)
            {
                activeObstacles[index] = activeObstacles[lastIndex];
            }
            activeObstacles.RemoveAt(lastIndex);
        }
    }
    
    // 协程：逐渐增加难度 - 优化版本
    private IEnumerator IncreaseDifficulty()
    {
        while (true)
        {
            // One pass runs every 10 s of spawning. Speed rises from 5 to 8 in steps of 0.1, so it
            // tops out after 30 passes, about five minutes. A new speed affects only obstacles
            // spawned afterwards, because each keeps the speed it got in Initialize.
            yield return difficultyWait; // 使用缓存的等待时间
            
            // 增加障碍物速度
            if (currentObstacleSpeed < maxSpeed)
            {
                currentObstacleSpeed += speedIncreaseRate;
                currentObstacleSpeed = Mathf.Min(currentObstacleSpeed, maxSpeed);
            }
            
            // 减少生成间隔（使难度曲线更平滑）
            if (minSpawnInterval > 1f)
            {
                // The minimum interval falls from 1.5 s to 1 s over five passes and the maximum
                // from 3 s to 2 s over ten passes, so later waits fall between 1 s and 2 s.
                minSpawnInterval = Mathf.Max(1f, minSpawnInterval - 0.1f);
            }
            
            if (maxSpawnInterval > 2f)
            {
                maxSpawnInterval = Mathf.Max(2f, maxSpawnInterval - 0.1f);
            }
        }
    }
    
    // 获取当前活动障碍物数量
    public int GetActiveObstacleCount()
    {
        return activeObstacles.Count;
    }
}
