/*
 * Drops apples from random points along a horizontal line, at randomised intervals, up to a cap on
 * how many are in play at once. While isSpawning is set, a coroutine spawns apples. It takes them
 * from a queue of inactive apples and instantiates new ones when the queue is empty. Each spawned
 * apple goes into activeApples, which is what the cap counts. ReturnAppleToPool removes an apple
 * from that set and requeues or destroys it. StopSpawning ends a run, PauseSpawning only stops the
 * coroutine so ResumeSpawning can restart it, and ClearAllApples empties both collections.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 苹果生成器
/// </summary>
public class JpAppleSpawner : MonoBehaviour
{
    [Header("生成设置")]
    [SerializeField] private GameObject applePrefab;           // 苹果预制体
    [SerializeField] private float spawnInterval = 2f;          // 生成间隔
    /// <summary>
    /// The actual wait is spawnInterval plus a uniform offset within plus or minus this value,
    /// floored at 0.1 seconds. With 2 and 0.5, each wait falls between 1.5 and 2.5 seconds.
    /// </summary>
    [SerializeField] private float spawnIntervalVariation = 0.5f; // 生成间隔变化范围
    /// <summary>
    /// x is the left end and y the right end; SetSpawnArea keeps them in that order.
    /// </summary>
    [SerializeField] private Vector2 spawnAreaX = new Vector2(-8f, 8f); // 生成区域X范围
    [SerializeField] private float spawnHeight = 6f;            // 生成高度（Y坐标）
    
    [Header("苹果设置")]
    [SerializeField] private float appleFallSpeed = 5f;         // 苹果下落速度
    /// <summary>
    /// Each apple gets appleFallSpeed plus a uniform offset within plus or minus this value,
    /// floored at 1. With 5 and 1, speeds range from 4 to 6.
    /// </summary>
    [SerializeField] private float appleSpeedVariation = 1f;    // 速度变化范围
    /// <summary>
    /// Compared before each spawn against activeApples only, so inactive pooled apples do not
    /// count.
    /// </summary>
    [SerializeField] private int maxApples = 5;                 // 最大苹果数量
    
    [Header("对象池设置")]
    [SerializeField] private bool useObjectPool = true;         // 使用对象池
    /// <summary>
    /// Number of apples made up front in Start. More are instantiated whenever the queue is empty,
    /// and every returned apple is requeued, so the pool can grow past this size.
    /// </summary>
    [SerializeField] private int poolInitialSize = 10;          // 池初始大小
    
    // 对象池
    private Queue<GameObject> applePool = new Queue<GameObject>();
    /// <summary>
    /// Apples currently in play. Being a set, it never holds the same controller twice, and
    /// removing a controller that is already gone changes nothing.
    /// </summary>
    private HashSet<JpAppleController> activeApples = new HashSet<JpAppleController>();
    
    // 生成状态
    private bool isSpawning = false;
    /// <summary>
    /// Non-null while a spawn coroutine runs. With isSpawning true and this null the run is paused,
    /// which is the only state ResumeSpawning restarts.
    /// </summary>
    private Coroutine spawnCoroutine;
    private JpGameManager gameManager;
    /// <summary>
    /// Reused buffer that GetRandomSpawnPosition fills on every spawn.
    /// </summary>
    private Vector3 tempSpawnPosition = Vector3.zero;
    
    private void Awake()
    {
        gameManager = JpGameManager.Instance;
        InitializeSpawner();
    }
    
    private void Start()
    {
        // 初始化对象池
        if (useObjectPool)
        {
            // The pool is built in Start rather than Awake. A StartSpawning call that comes before
            // Start finds the queue empty and instantiates fresh apples.
            InitializeObjectPool();
        }
    }
    
    private void OnDestroy()
    {
        ClearAllApples();
    }
    
    /// <summary>
    /// 初始化生成器
    /// </summary>
    private void InitializeSpawner()
    {
        if (applePrefab == null)
        {
            Debug.LogError("[JpAppleSpawner] 苹果预制体未设置");
            return;
        }
        
        // Only logged; spawning still goes ahead. Apples from such a prefab are placed and shown
        // but never reset, set moving or added to activeApples.
        if (applePrefab.GetComponent<JpAppleController>() == null)
        {
            Debug.LogError("[JpAppleSpawner] 苹果预制体缺少JpAppleController组件");
        }
    }
    
    /// <summary>
    /// 初始化对象池
    /// </summary>
    private void InitializeObjectPool()
    {
        if (applePrefab == null) return;
        
        for (int i = 0; i < poolInitialSize; i++)
        {
            GameObject apple = Instantiate(applePrefab);
            apple.SetActive(false);
            apple.transform.SetParent(transform);
            applePool.Enqueue(apple);
        }
    }
    
    /// <summary>
    /// 开始生成苹果
    /// </summary>
    public void StartSpawning()
    {
        // Stops any earlier run first, so two coroutines never spawn side by side. A paused run
        // has no handle, and nothing needs stopping then.
        if (isSpawning && spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
        }
        
        isSpawning = true;
        spawnCoroutine = StartCoroutine(SpawnAppleCoroutine());
    }
    
    /// <summary>
    /// 停止生成苹果
    /// </summary>
    public void StopSpawning()
    {
        isSpawning = false;
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
            spawnCoroutine = null;
        }
    }
    
    /// <summary>
    /// 暂停生成苹果
    /// </summary>
    public void PauseSpawning()
    {
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
            spawnCoroutine = null;
        }
    }
    
    /// <summary>
    /// 恢复生成苹果
    /// </summary>
    public void ResumeSpawning()
    {
        if (isSpawning && spawnCoroutine == null)
        {
            spawnCoroutine = StartCoroutine(SpawnAppleCoroutine());
        }
    }
    
    /// <summary>
    /// 生成苹果协程
    /// </summary>
    private IEnumerator SpawnAppleCoroutine()
    {
        while (isSpawning)
        {
            // 检查是否达到最大数量
            if (activeApples.Count < maxApples)
            {
                SpawnApple();
            }
            
            // 等待下次生成
            float nextInterval = spawnInterval + Random.Range(-spawnIntervalVariation, spawnIntervalVariation);
            // The floor keeps the wait positive when the offset outweighs the interval. For
            // example, an interval of 0.3 with a variation of 0.5 can give -0.2, which becomes
            // 0.1.
            nextInterval = Mathf.Max(0.1f, nextInterval);
            
            yield return new WaitForSeconds(nextInterval);
        }
        
        spawnCoroutine = null; // 协程结束时清除引用
    }
    
    /// <summary>
    /// 生成单个苹果
    /// </summary>
    private void SpawnApple()
    {
        GameObject apple = GetAppleFromPool();
        if (apple == null) return;
        
        // 设置生成位置
        GetRandomSpawnPosition(ref tempSpawnPosition);
        // Positioned while still inactive, so the apple's first active frame already shows the new
        // spot.
        apple.transform.position = tempSpawnPosition;
        
        // 激活苹果
        apple.SetActive(true);
        
        // 设置苹果属性
        JpAppleController appleController = apple.GetComponent<JpAppleController>();
        // The order matters because ResetAppleState zeroes the velocity: reset, then SetFallSpeed,
        // then StartFalling leaves the apple moving at the new speed.
        if (appleController != null)
        {
            // 重置苹果状态
            appleController.ResetAppleState();
            
            // 设置随机速度
            float randomSpeed = appleFallSpeed + Random.Range(-appleSpeedVariation, appleSpeedVariation);
            // The floor of 1 keeps a large variation from giving a zero or upward velocity.
            randomSpeed = Mathf.Max(1f, randomSpeed);
            appleController.SetFallSpeed(randomSpeed);
            
            // 开始下落
            appleController.StartFalling();
            
            // 添加到活跃列表
            activeApples.Add(appleController);
        }
    }
    
    /// <summary>
    /// 获取随机生成位置
    /// </summary>
    private void GetRandomSpawnPosition(ref Vector3 position)
    {
        // 在指定X区域内随机选择X坐标
        float randomX = Random.Range(spawnAreaX.x, spawnAreaX.y);
        // Random.Range with floats can return either end, so with the default -8 to 8 an apple can
        // appear anywhere on that closed segment.
        position.x = randomX;
        position.y = spawnHeight;
        position.z = 0f;
    }
    
    /// <summary>
    /// 从对象池获取苹果
    /// </summary>
    private GameObject GetAppleFromPool()
    {
        if (useObjectPool && applePool.Count > 0)
        {
            // Apples come out of the queue inactive; SpawnApple activates them after positioning.
            return applePool.Dequeue();
        }
        else if (applePrefab != null)
        {
            // 池中没有可用苹果或未使用对象池，创建新苹果
            GameObject apple = Instantiate(applePrefab);
            // Parented like the pooled apples. When returned they join the same queue, which is
            // how the pool grows.
            apple.transform.SetParent(transform);
            return apple;
        }
        
        return null;
    }
    
    /// <summary>
    /// 将苹果返回到对象池
    /// </summary>
    public void ReturnAppleToPool(GameObject apple)
    {
        if (apple == null) return;
        
        // 从活跃列表移除
        JpAppleController appleController = apple.GetComponent<JpAppleController>();
        if (appleController != null)
        {
            // Removed from the active set first, so the cap frees a slot as soon as an apple is
            // returned.
            activeApples.Remove(appleController);
        }
        
        if (useObjectPool)
        {
            apple.SetActive(false);
            // Parked at the origin while inactive; SpawnApple moves it before reactivating it.
            apple.transform.position = Vector3.zero;
            applePool.Enqueue(apple);
        }
        else
        {
            // 直接销毁
            Destroy(apple);
        }
    }
    
    /// <summary>
    /// 清理所有苹果
    /// </summary>
    public void ClearAllApples()
    {
        StopSpawning();
        
        // 销毁所有活跃的苹果
        if (activeApples.Count > 0)
        {
            // Copied to an array first because each DestroyApple calls ReturnAppleToPool, which
            // removes entries from activeApples while the loop runs.
            JpAppleController[] applesToDestroy = new JpAppleController[activeApples.Count];
            activeApples.CopyTo(applesToDestroy);
            
            foreach (JpAppleController apple in applesToDestroy)
            {
                if (apple != null)
                {
                    apple.DestroyApple();
                }
            }
            // Also drops entries whose objects were already destroyed, which the loop skips.
            activeApples.Clear();
        }
        
        // 清理对象池
        while (applePool.Count > 0)
        {
            // This runs after the loop, so apples that DestroyApple has just requeued are
            // destroyed here as well.
            GameObject apple = applePool.Dequeue();
            if (apple != null)
            {
                Destroy(apple);
            }
        }
    }
    
    /// <summary>
    /// 获取当前活跃苹果数
    /// </summary>
    public int GetActiveApplesCount()
    {
        return activeApples.Count;
    }
    
    /// <summary>
    /// 获取池中苹果数
    /// </summary>
    public int GetPooledApplesCount()
    {
        return applePool.Count;
    }
    
    /// <summary>
    /// 设置生成间隔
    /// </summary>
    public void SetSpawnInterval(float interval)
    {
        // The floor matches the one in SpawnAppleCoroutine, so the base interval alone never goes
        // below 0.1 seconds.
        spawnInterval = Mathf.Max(0.1f, interval);
    }
    
    /// <summary>
    /// 设置最大苹果数量
    /// </summary>
    public void SetMaxApples(int maxCount)
    {
        // At least one apple is always allowed in play.
        maxApples = Mathf.Max(1, maxCount);
    }
    
    /// <summary>
    /// 设置苹果下落速度
    /// </summary>
    public void SetAppleFallSpeed(float speed)
    {
        // Same lower bound as the per-apple speed in SpawnApple.
        appleFallSpeed = Mathf.Max(1f, speed);
    }
    
    /// <summary>
    /// 设置生成区域
    /// </summary>
    public void SetSpawnArea(float leftX, float rightX)
    {
        // The arguments can come in either order; SetSpawnArea(5, -3) stores (-3, 5).
        spawnAreaX = new Vector2(Mathf.Min(leftX, rightX), Mathf.Max(leftX, rightX));
    }
    
    /// <summary>
    /// 设置生成高度
    /// </summary>
    public void SetSpawnHeight(float height)
    {
        spawnHeight = height;
    }
    
    /// <summary>
    /// 在编辑器中显示生成区域
    /// </summary>
    private void OnDrawGizmos()
    {
        // In the editor, draws the spawn segment at spawnHeight with short vertical ticks at each
        // end and a small circle at its middle.
        Gizmos.color = Color.green;
        
        // 绘制生成线
        Vector3 leftPoint = new Vector3(spawnAreaX.x, spawnHeight, 0f);
        Vector3 rightPoint = new Vector3(spawnAreaX.y, spawnHeight, 0f);
        
        Gizmos.DrawLine(leftPoint, rightPoint);
        Gizmos.DrawLine(leftPoint + Vector3.up * 0.2f, leftPoint - Vector3.up * 0.2f);
        Gizmos.DrawLine(rightPoint + Vector3.up * 0.2f, rightPoint - Vector3.up * 0.2f);
        
        // 绘制中心点
        Vector3 center = new Vector3((spawnAreaX.x + spawnAreaX.y) * 0.5f, spawnHeight, 0f);
        Gizmos.DrawWireSphere(center, 0.2f);
    }
}
