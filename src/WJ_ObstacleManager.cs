/*
 * Places obstacles and coins along one road module and recycles them through object pools.
 * Initialize stores the module, checks lanes and prefabs, builds a queue per prefab name, then
 * runs GenerateObstaclesForModule. That method picks a lane and type for each slot and calls a
 * Spawn method, which takes an object from a pool, places it, parents it to the module and repairs
 * its tag and trigger collider. Each get and return keeps the active lists, queues and instance
 * counters in step. ClearAllObstacles returns the module's active children, and
 * CleanupAllResources, also run from OnDestroy, destroys everything and resets the counters.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 障碍物管理器：负责生成和管理障碍物
/// 在检查器中分配障碍物预制体
/// </summary>
public class WJ_ObstacleManager : MonoBehaviour
{
    [Header("障碍物预制体")]
    public GameObject[] staticObstaclePrefabs;     // 静态障碍物预制体
    public GameObject[] movingObstaclePrefabs;     // 移动障碍物预制体
    public GameObject coinPrefab;                  // 金币预制体

    [Header("生成设置")]
    public float obstacleSpacing = 10f;            // 障碍物间距
    /// <summary>
    /// Base chance per slot; each difficulty level adds 0.05, capped at 0.6.
    /// </summary>
    public float coinSpawnChance = 0.3f;           // 金币生成概率
    /// <summary>
    /// Only the x and y of each point are used; Z comes from the module position plus the slot
    /// offset.
    /// </summary>
    public Transform[] spawnPoints;                // 障碍物生成点（3个车道）

    [Header("移动障碍物设置")]
    public float movingObstacleSpeed = 2f;         // 移动障碍物速度
    public float movingObstacleRange = 4f;         // 移动障碍物移动范围

    [Header("难度设置")]
    public float obstacleSpeedMultiplier = 1.1f;   // 障碍物速度难度倍数
    public float maxObstacleSpeed = 4f;            // 最大障碍物速度

    [Header("性能优化设置")]
    public int maxPoolSize = 20;                   // 对象池最大尺寸
    /// <summary>
    /// When this many obstacles are active, the earliest one handed out is recycled before another
    /// is given.
    /// </summary>
    public int maxActiveObstacles = 30;            // 最大活跃障碍物数量
    public int maxActiveCoins = 15;                // 最大活跃金币数量

    /// <summary>
    /// Spawned objects are parented here and their Z is measured from its position; generation and
    /// clearing do nothing while it is null.
    /// </summary>
    private Transform moduleTransform;             // 当前道路模块

    // 对象池管理
    private Dictionary<string, Queue<GameObject>> obstaclePool = new Dictionary<string, Queue<GameObject>>();
    /// <summary>
    /// Holds inactive coins for reuse; all coins share this one queue, while obstacles are split by
    /// prefab name in the dictionary above.
    /// </summary>
    private Queue<GameObject> coinPool = new Queue<GameObject>();
    /// <summary>
    /// Objects are appended when handed out and removed on return, so index 0 is the earliest
    /// handed-out object still listed, which is what the caps recycle first.
    /// </summary>
    private List<GameObject> activeObstacles = new List<GameObject>();
    private List<GameObject> activeCoins = new List<GameObject>();

    /// <summary>
    /// Counts obstacle instances made by Instantiate minus those destroyed on return;
    /// CleanupAllResources resets it to zero.
    /// </summary>
    private int obstacleInstanceCount = 0;
    private int coinInstanceCount = 0;

    /// <summary>
    /// The lists are re-created with the caps as initial capacity; capacity is only a sizing hint,
    /// and the caps are enforced in the get methods.
    /// </summary>
    private void Awake()
    {
        // 检查标签

        EnsureTagsExist();

        // 初始化活跃对象列表

        activeObstacles = new List<GameObject>(maxActiveObstacles);
        activeCoins = new List<GameObject>(maxActiveCoins);
    }

    /// <summary>
    /// Only logs a reminder; in Unity, assigning a tag that is not defined in the project fails at
    /// runtime, and the code below assigns these three tags.
    /// </summary>
    private void EnsureTagsExist()
    {
        // 提示用户手动添加标签，而不是尝试创建它们
        Debug.LogWarning("确保在Unity编辑器中已添加'zhangai'、'jinbi'和'ObstacleTrigger'标签");
    }

    /// <summary>
    /// 初始化障碍物管理器
    /// </summary>
    public void Initialize(Transform module)
    {
        // The early return below leaves the module stored but empty. Pools are built before
        // generation so that returned obstacles can be queued rather than destroyed.
        moduleTransform = module;

        // 检查生成点是否设置
        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            Debug.LogError("障碍物生成点未设置，请检查WJ_ObstacleManager组件的Inspector配置");
            return;
        }

        // 检查障碍物预制体是否设置
        if ((staticObstaclePrefabs == null || staticObstaclePrefabs.Length == 0) &&
            (movingObstaclePrefabs == null || movingObstaclePrefabs.Length == 0))
        {
            // Defaults are created only when both arrays are null or empty.
            Debug.LogError($"障碍物预制体未设置，请在{gameObject.name}的WJ_ObstacleManager组件的Inspector中设置静态障碍物(staticObstaclePrefabs)和移动障碍物(movingObstaclePrefabs)预制体");

            // 尝试创建一些临时的默认预制体作为备用
            CreateDefaultObstaclePrefabs();

            // 显示警告但继续执行，不中断游戏流程
            Debug.LogWarning("已创建临时默认预制体替代。请在Inspector中设置正式的障碍物预制体。");
        }

        // 初始化对象池
        InitializeObjectPools();

        // 生成障碍物和金币
        GenerateObstaclesForModule();
    }

    /// <summary>
    /// 创建默认障碍物预制体 - 当未设置预制体时的备用方法
    /// </summary>
    private void CreateDefaultObstaclePrefabs()
    {
        // 创建一个简单的障碍物预制体
        GameObject obstacle = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // The generated templates stay in the scene, deactivated, and are passed to Instantiate in
        // place of real prefabs.
        obstacle.name = "DefaultStaticObstacle";
        obstacle.transform.localScale = new Vector3(2f, 2f, 2f);

        // 确保碰撞器是Trigger类型
        Collider obstacleCollider = obstacle.GetComponent<Collider>();
        if (obstacleCollider != null)
        {
            // A trigger collider makes contact show up in trigger callbacks instead of blocking
            // movement.
            obstacleCollider.isTrigger = true;
            Debug.Log("默认静态障碍物碰撞器已设置为Trigger");
        }

        obstacle.tag = "zhangai";
        obstacle.SetActive(false); // 作为预制体保留

        // 创建移动障碍物
        GameObject movingObstacle = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        movingObstacle.name = "DefaultMovingObstacle";
        movingObstacle.transform.localScale = new Vector3(2f, 2f, 2f);

        // 确保碰撞器是Trigger类型
        Collider movingObstacleCollider = movingObstacle.GetComponent<Collider>();
        if (movingObstacleCollider != null)
        {
            movingObstacleCollider.isTrigger = true;
            Debug.Log("默认移动障碍物碰撞器已设置为Trigger");
        }

        movingObstacle.tag = "zhangai";
        movingObstacle.SetActive(false);

        // 创建金币预制体
        if (coinPrefab == null)
        {
            // An assigned coin prefab is kept; only a missing one is replaced.
            GameObject coin = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            coin.name = "DefaultCoin";
            coin.transform.localScale = new Vector3(1f, 0.1f, 1f);
            coin.GetComponent<Renderer>().material.color = Color.yellow;

            // 确保碰撞器是Trigger类型
            Collider coinCollider = coin.GetComponent<Collider>();
            if (coinCollider != null)
            {
                coinCollider.isTrigger = true;
                Debug.Log("默认金币碰撞器已设置为Trigger");
            }

            coin.tag = "jinbi";
            coin.SetActive(false);
            coinPrefab = coin;
        }

        // 设置默认预制体
        staticObstaclePrefabs = new GameObject[] { obstacle };
        // These assignments replace the inspector arrays for the rest of this component's life, so
        // the pools are keyed by the default names.
        movingObstaclePrefabs = new GameObject[] { movingObstacle };

        Debug.Log("默认障碍物预制体创建完成，所有碰撞器已设置为Trigger");
    }

    /// <summary>
    /// 初始化对象池
    /// </summary>
    private void InitializeObjectPools()
    {
        // 为每种障碍物预制体创建对象池
        if (staticObstaclePrefabs != null)
        {
            // Both loops skip null entries and names already present, so a name shared by a static
            // and a moving prefab gets a single queue.
            foreach (GameObject prefab in staticObstaclePrefabs)
            {
                if (prefab != null && !obstaclePool.ContainsKey(prefab.name))
                {
                    obstaclePool.Add(prefab.name, new Queue<GameObject>());
                }
            }
        }

        if (movingObstaclePrefabs != null)
        {
            foreach (GameObject prefab in movingObstaclePrefabs)
            {
                if (prefab != null && !obstaclePool.ContainsKey(prefab.name))
                {
                    obstaclePool.Add(prefab.name, new Queue<GameObject>());
                }
            }
        }
    }

    /// <summary>
    /// 从对象池获取障碍物
    /// </summary>
    private GameObject GetObstacleFromPool(GameObject prefab)
    {
        // The steps run in this order: enforce the active cap, reuse from the prefab's queue,
        // recycle a same-prefab clone at the instance cap, and otherwise instantiate.
        if (prefab == null)
        {
            Debug.LogError("尝试从对象池获取空预制体");
            return null;
        }

        // 检查活跃障碍物是否超过最大数量
        if (activeObstacles.Count >= maxActiveObstacles)
        {
            // 回收最老的障碍物
            GameObject oldestObstacle = activeObstacles[0];
            // Recycling index 0 keeps the active count below maxActiveObstacles; the recycled
            // object may belong to any prefab, so it may go to a different queue.
            ReturnObstacleToPool(oldestObstacle);
        }

        // 尝试从池中获取可用对象
        if (obstaclePool.ContainsKey(prefab.name) && obstaclePool[prefab.name].Count > 0)
        {
            GameObject obstacle = obstaclePool[prefab.name].Dequeue();
            // A queued entry destroyed elsewhere reads as null; it is dropped and execution falls
            // through to the cap check or a new instance.
            if (obstacle != null)
            {
                obstacle.SetActive(true);
                activeObstacles.Add(obstacle);
                return obstacle;
            }
        }

        // 检查是否达到池大小上限
        if (obstacleInstanceCount >= maxPoolSize * (staticObstaclePrefabs.Length + movingObstaclePrefabs.Length))
        {
            // 强制回收一个活跃的障碍物
            if (activeObstacles.Count > 0)
            {
                // Example: maxPoolSize 20 with two static and one moving prefab gives a cap of 60
                // instances. Find returns the earliest-added active clone of this prefab; if none
                // exists, execution falls through and a new instance is made.
                GameObject oldestObstacle = activeObstacles.Find(o => o != null && o.name.Replace("(Clone)", "") == prefab.name);
                // Only an object of the requested prefab is recycled, so it lands in the queue read
                // by the recursive call.
                if (oldestObstacle != null)
                {
                    ReturnObstacleToPool(oldestObstacle);
                    return GetObstacleFromPool(prefab); // 递归调用，获取刚回收的对象
                }
            }
        }

        // 池中无可用对象，创建新实例
        GameObject newObstacle = Instantiate(prefab);
        // Only new instances raise the counter; reused ones were already counted.
        obstacleInstanceCount++;
        activeObstacles.Add(newObstacle);

        return newObstacle;
    }

    /// <summary>
    /// 从对象池获取金币
    /// </summary>
    private GameObject GetCoinFromPool()
    {
        // 检查活跃金币是否超过最大数量
        if (activeCoins.Count >= maxActiveCoins)
        {
            // 回收最老的金币
            GameObject oldestCoin = activeCoins[0];
            // Coins follow the same order as obstacles, but any coin can be recycled because there
            // is a single shared queue.
            ReturnCoinToPool(oldestCoin);
        }

        // 尝试从池中获取可用对象
        if (coinPool.Count > 0)
        {
            GameObject coin = coinPool.Dequeue();
            if (coin != null)
            {
                coin.SetActive(true);
                activeCoins.Add(coin);
                return coin;
            }
        }

        // 检查是否达到池大小上限
        if (coinInstanceCount >= maxPoolSize && activeCoins.Count > 0)
        {
            // 强制回收一个活跃的金币
            GameObject oldestCoin = activeCoins[0];
            // Example: with maxPoolSize 20 and 20 coins created, the oldest active coin is sent
            // through ReturnCoinToPool and the method runs again.
            ReturnCoinToPool(oldestCoin);
            return GetCoinFromPool(); // 递归调用，获取刚回收的对象
        }

        // 池中无可用对象，创建新实例
        GameObject newCoin = Instantiate(coinPrefab);
        coinInstanceCount++;
        activeCoins.Add(newCoin);

        return newCoin;
    }

    /// <summary>
    /// 回收障碍物到对象池
    /// </summary>
    public void ReturnObstacleToPool(GameObject obstacle)
    {
        // Deactivating first matters because ClearAllObstacles skips inactive children. The object
        // keeps its module parent and position while queued.
        if (obstacle == null) return;

        obstacle.SetActive(false);
        activeObstacles.Remove(obstacle);

        // 通过名称确定池子
        string prefabName = obstacle.name.Replace("(Clone)", "");

        // Instantiate names clones "<prefab>(Clone)", so the stripped name is the pool key; an
        // object whose name matches no key is destroyed.
        if (obstaclePool.ContainsKey(prefabName))
        {
            // 确保池不会过大
            if (obstaclePool[prefabName].Count < maxPoolSize)
            {
                obstaclePool[prefabName].Enqueue(obstacle);
            }
            else
            {
                // 池已满，销毁对象
                Destroy(obstacle);
                // Destroyed objects leave the instance count, so the cap in GetObstacleFromPool
                // tracks live instances.
                obstacleInstanceCount--;
            }
        }
        else
        {
            Destroy(obstacle);
            obstacleInstanceCount--;
        }
    }

    /// <summary>
    /// 回收金币到对象池
    /// </summary>
    public void ReturnCoinToPool(GameObject coin)
    {
        // With one shared queue, only the queue size decides between keeping and destroying the
        // coin.
        if (coin == null) return;

        coin.SetActive(false);
        activeCoins.Remove(coin);

        // 确保池不会过大
        if (coinPool.Count < maxPoolSize)
        {
            coinPool.Enqueue(coin);
        }
        else
        {
            // 池已满，销毁对象
            Destroy(coin);
            coinInstanceCount--;
        }
    }

    /// <summary>
    /// 为道路模块生成障碍物和金币
    /// </summary>
    private void GenerateObstaclesForModule()
    {
        if (moduleTransform == null) return;

        // 根据难度调整障碍物生成密度和速度
        int difficulty = WJ_GameManager.Instance != null ? WJ_GameManager.Instance.GetDifficulty() : 0;
        // Difficulty is 0 when no game manager exists. Example at difficulty 4 with defaults:
        // spacing max(5, 10 − 2) = 8, coin chance min(0.6, 0.3 + 0.2) = 0.5, speed min(4, 2 × 1.1⁴
        // ≈ 2.93) = 2.93. At difficulty 10, spacing reaches 5, the coin chance caps at 0.6 and the
        // speed of about 5.19 caps at 4.
        float adjustedSpacing = Mathf.Max(5f, obstacleSpacing - difficulty * 0.5f);
        float adjustedCoinChance = Mathf.Min(0.6f, coinSpawnChance + difficulty * 0.05f);

        // 计算移动障碍物的调整速度
        float adjustedMovingSpeed = Mathf.Min(
            maxObstacleSpeed,
            movingObstacleSpeed * Mathf.Pow(obstacleSpeedMultiplier, difficulty)
        );

        // 根据新的模块长度计算障碍物生成数量
        int obstacleCount = Mathf.FloorToInt(20f / adjustedSpacing); // 新模块长度20
        // 限制单个模块最大障碍物数量，防止过度密集
        obstacleCount = Mathf.Min(obstacleCount, 5);

        // Slots start at the module's Z, offset 0. With spacing 8 there are floor(20 / 8) = 2
        // slots at offsets 0 and 8; spacing is at least 5, so 20 / 5 gives at most 4 slots.
        for (int i = 0; i < obstacleCount; i++)
        {
            // 计算位置
            float posZ = i * adjustedSpacing;

            // 随机选择车道
            int laneIndex = Random.Range(0, spawnPoints.Length);

            // 决定生成类型
            if (Random.value < adjustedCoinChance)
            {
                // Each slot gets one object. The second roll is independent, so with a coin chance
                // of 0.3 a slot is a coin 30% of the time, moving 0.7 × 0.3 = 21% and static 49%.
                SpawnCoin(laneIndex, posZ);
            }
            else if (Random.value < 0.3f) // 30%概率生成移动障碍物
            {
                SpawnMovingObstacle(laneIndex, posZ, adjustedMovingSpeed);
            }
            else
            {
                SpawnStaticObstacle(laneIndex, posZ);
            }
        }
    }

    /// <summary>
    /// 生成静态障碍物
    /// </summary>
    private void SpawnStaticObstacle(int laneIndex, float posZ)
    {
        // Placement, tag and trigger setup are applied on every spawn because a pooled object
        // returns with its earlier position and parent.
        GameObject obstaclePrefab = staticObstaclePrefabs[Random.Range(0, staticObstaclePrefabs.Length)];
        GameObject obstacle = GetObstacleFromPool(obstaclePrefab);

        if (obstacle == null) return;

        Vector3 position = new Vector3(
            spawnPoints[laneIndex].position.x,
            spawnPoints[laneIndex].position.y,
            moduleTransform.position.z + posZ
        );

        obstacle.transform.position = position;
        // SetParent keeps the world position just set; this parenting is what ClearAllObstacles
        // later walks.
        obstacle.transform.SetParent(moduleTransform);

        // 确保标签设置正确
        EnsureObstacleColliderSetup(obstacle);

        // 为障碍物添加触发器（用于避开判定）
        AddObstacleTrigger(obstacle);
    }

    /// <summary>
    /// 生成移动障碍物
    /// </summary>
    private void SpawnMovingObstacle(int laneIndex, float posZ, float speed)
    {
        GameObject obstaclePrefab = movingObstaclePrefabs[Random.Range(0, movingObstaclePrefabs.Length)];
        GameObject obstacle = GetObstacleFromPool(obstaclePrefab);

        if (obstacle == null) return;

        // 初始位置（所选车道）
        Vector3 position = new Vector3(
            spawnPoints[laneIndex].position.x,
            spawnPoints[laneIndex].position.y,
            moduleTransform.position.z + posZ
        );

        obstacle.transform.position = position;
        obstacle.transform.SetParent(moduleTransform);

        // 确保标签设置正确
        EnsureObstacleColliderSetup(obstacle);

        // 添加移动组件
        WJ_MovingObstacle movingComponent = obstacle.GetComponent<WJ_MovingObstacle>();
        if (movingComponent == null)
        {
            // A reused object keeps this component from earlier use, so it is added only once and
            // its settings are overwritten on each spawn.
            movingComponent = obstacle.AddComponent<WJ_MovingObstacle>();
        }

        movingComponent.speed = speed;
        movingComponent.moveRange = movingObstacleRange;
        // Read after placement, so it is this slot's lane point at the module Z plus the offset.
        movingComponent.startPosition = obstacle.transform.position;

        // 为障碍物添加触发器（用于避开判定）
        AddObstacleTrigger(obstacle);
    }

    /// <summary>
    /// 生成金币
    /// </summary>
    private void SpawnCoin(int laneIndex, float posZ)
    {
        GameObject coin = GetCoinFromPool();

        if (coin == null) return;

        // Coins sit one unit above the lane point.
        Vector3 position = new Vector3(
            spawnPoints[laneIndex].position.x,
            spawnPoints[laneIndex].position.y + 1, // 金币稍微高一点
            moduleTransform.position.z + posZ
        );

        coin.transform.position = position;
        coin.transform.SetParent(moduleTransform);

        // 确保金币标签设置正确
        EnsureCoinColliderSetup(coin);

        // 添加旋转动画
        if (coin.GetComponent<WJ_CoinRotation>() == null)
        {
            // Added once per instance; reused coins already carry it.
            coin.AddComponent<WJ_CoinRotation>();
        }
    }

    /// <summary>
    /// 为障碍物添加避开判定触发器
    /// </summary>
    private void AddObstacleTrigger(GameObject obstacle)
    {
        // 检查是否已有触发器
        if (obstacle.transform.Find("ObstacleTrigger") != null) return;

        // The Find check above stops a reused obstacle from gaining a second trigger child.
        // Position and size are local, so the obstacle's scale applies: on a 2×-scaled default
        // obstacle the trigger is 4 units back and 20 wide in world space.
        GameObject trigger = new GameObject("ObstacleTrigger");
        trigger.transform.SetParent(obstacle.transform);
        trigger.transform.localPosition = new Vector3(0, 0, -2); // 在玩家经过的位置前方

        BoxCollider triggerCollider = trigger.AddComponent<BoxCollider>();
        triggerCollider.isTrigger = true;
        triggerCollider.size = new Vector3(10, 5, 0.5f); // 跨越整个车道的平面

        // The player counts an avoided obstacle when it leaves a collider with this tag.
        trigger.tag = "ObstacleTrigger";
    }

    /// <summary>
    /// 清除所有障碍物和金币
    /// </summary>
    public void ClearAllObstacles()
    {
        if (moduleTransform == null) return;

        // Only direct, active children tagged zhangai or jinbi are returned; inactive ones are
        // already pooled and other children are left alone. Returned objects stay parented to the
        // module.
        foreach (Transform child in moduleTransform)
        {
            if (!child.gameObject.activeSelf) continue;
            if (child.CompareTag("zhangai"))
            {
                ReturnObstacleToPool(child.gameObject);
            }
            else if (child.CompareTag("jinbi"))
            {
                ReturnCoinToPool(child.gameObject);
            }
        }
    }

    /// <summary>
    /// 清理所有资源，通常在游戏结束或场景卸载时调用
    /// </summary>
    public void CleanupAllResources()
    {
        // 清理所有活跃障碍物
        for (int i = activeObstacles.Count - 1; i >= 0; i--)
        {
            // Active objects are destroyed rather than pooled, since the pools are emptied right
            // after.
            if (activeObstacles[i] != null)
            {
                Destroy(activeObstacles[i]);
            }
        }
        activeObstacles.Clear();

        // 清理所有活跃金币
        for (int i = activeCoins.Count - 1; i >= 0; i--)
        {
            if (activeCoins[i] != null)
            {
                Destroy(activeCoins[i]);
            }
        }
        activeCoins.Clear();

        // 清理对象池
        foreach (var pool in obstaclePool.Values)
        {
            while (pool.Count > 0)
            {
                GameObject obstacle = pool.Dequeue();
                if (obstacle != null)
                {
                    Destroy(obstacle);
                }
            }
        }
        obstaclePool.Clear();

        // Dequeuing to empty leaves the coin queue ready for reuse without a separate clear.
        while (coinPool.Count > 0)
        {
            GameObject coin = coinPool.Dequeue();
            if (coin != null)
            {
                Destroy(coin);
            }
        }

        // 重置计数器
        obstacleInstanceCount = 0;
        coinInstanceCount = 0;

        // 释放List内存容量
        activeObstacles.TrimExcess();
        activeCoins.TrimExcess();
    }

    /// <summary>
    /// Destroy时自动清理资源
    /// </summary>
    private void OnDestroy()
    {
        // Runs the full cleanup so no pooled or active object outlives the manager.
        CleanupAllResources();
    }

    /// <summary>
    /// 确保障碍物碰撞器设置为Trigger
    /// </summary>
    private void EnsureObstacleColliderSetup(GameObject obstacle)
    {
        // The tag is forced because the player's hit handlers and ClearAllObstacles recognise
        // obstacles only by zhangai.
        if (obstacle == null) return;

        // 确保标签正确
        if (!obstacle.CompareTag("zhangai"))
        {
            obstacle.tag = "zhangai";
            Debug.Log($"修复障碍物标签: {obstacle.name}");
        }

        // 确保碰撞器设置为Trigger
        Collider[] colliders = obstacle.GetComponents<Collider>();
        bool hasTriggerCollider = false;

        foreach (Collider col in colliders)
        {
            if (col.isTrigger)
            {
                hasTriggerCollider = true;
                break;
            }
        }

        if (!hasTriggerCollider)
        {
            if (colliders.Length > 0)
            {
                // Only the first collider is switched. If any collider is already a trigger, all
                // colliders are left as they are.
                colliders[0].isTrigger = true;
                Debug.Log($"修复障碍物碰撞器为Trigger: {obstacle.name}");
            }
            else
            {
                // 如果没有碰撞器，添加一个
                var collider = obstacle.AddComponent<BoxCollider>();
                collider.isTrigger = true;
                Debug.Log($"为障碍物添加Trigger碰撞器: {obstacle.name}");
            }
        }
    }

    /// <summary>
    /// 确保金币碰撞器设置为Trigger
    /// </summary>
    private void EnsureCoinColliderSetup(GameObject coin)
    {
        // Uses the same steps as the obstacle version, but with the jinbi tag and a SphereCollider
        // when none exists.
        if (coin == null) return;

        // 确保标签正确
        if (!coin.CompareTag("jinbi"))
        {
            coin.tag = "jinbi";
            Debug.Log($"修复金币标签: {coin.name}");
        }

        // 确保碰撞器设置为Trigger
        Collider[] colliders = coin.GetComponents<Collider>();
        bool hasTriggerCollider = false;

        foreach (Collider col in colliders)
        {
            if (col.isTrigger)
            {
                hasTriggerCollider = true;
                break;
            }
        }

        if (!hasTriggerCollider)
        {
            if (colliders.Length > 0)
            {
                colliders[0].isTrigger = true;
                Debug.Log($"修复金币碰撞器为Trigger: {coin.name}");
            }
            else
            {
                // 如果没有碰撞器，添加一个
                var collider = coin.AddComponent<SphereCollider>();
                collider.isTrigger = true;
                Debug.Log($"为金币添加Trigger碰撞器: {coin.name}");
            }
        }
    }
}
