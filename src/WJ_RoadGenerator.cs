/*
 * Builds an endless road from fixed-length modules laid end to end along +Z, reusing them through
 * per-prefab queues keyed by prefab name. Start lays down the opening obstacle-free stretch. While
 * the game manager reports Playing, Update adds a module when the player nears the far end and
 * returns modules left behind. activeModules is kept oldest first, which the forced-recycling
 * paths rely on, and ReturnModuleToPool is where modules leave that list during play.
 */
using UnityEngine;
using System.Collections.Generic;

public class WJ_RoadGenerator : MonoBehaviour
{
    [Header("道路模块设置")]
    public GameObject[] roadModulePrefabs; // 包含障碍物的道路模块预制体
    public GameObject[] simpleRoadModulePrefabs; // 纯道路模块预制体
    public float moduleLength = 20f; // 每个道路模块的长度
    public Transform moduleParent; // 模块父物体容器
    
    [Header("生成设置")]
    public int initialModuleCount = 5; // 初始展示模块数量
    public int visibleModuleCount = 7; // 保持可见的最大模块数量
    public float despawnDistance = 40f; // 玩家超过这距离后回收模块
    
    [Header("性能优化设置")]
    public int maxPoolSize = 10; // 每种预制体保持的最大池大小
    public int maxActiveModules = 10; // 同时激活的最大模块数
    
    [Header("难度设置")]
    public float initialDelayBeforeObstacles = 5f; // 游戏开始后前几个模块无障碍物的时间（秒）
    public float difficultyIncreaseInterval = 30f; // 难度增加间隔（秒）
    
    [Header("玩家引用")]
    public Transform playerTransform;
    
    // 私有变量
    private List<GameObject> activeModules = new List<GameObject>();
    private float gameTime = 0f;
    /// <summary>
    /// Z position where the next module is placed; it grows by moduleLength with each spawn.
    /// </summary>
    private float spawnZ = 0f;
    private int moduleIndex = 0;
    /// <summary>
    /// Counts modules created by Instantiate and not yet destroyed through this class;
    /// GetModuleFromPool uses it to cap new instances.
    /// </summary>
    private int moduleInstanceCount = 0; // 总实例数计数器
    
    // 对象池
    private Dictionary<string, Queue<GameObject>> modulePool = new Dictionary<string, Queue<GameObject>>();
    
    void Start()
    {
        // 初始化活动模块列表
        activeModules = new List<GameObject>(maxActiveModules);
        
        // 初始化对象池
        InitializeObjectPool();
        
        // 生成初始模块
        for (int i = 0; i < initialModuleCount; i++)
        {
            SpawnModule(true); // 初始生成无障碍物的模块
        }
    }
    
    void Update()
    {
        // 更新游戏时间
        if (WJ_GameManager.Instance != null && WJ_GameManager.Instance.currentState == WJ_GameManager.GameState.Playing)
        {
            gameTime += Time.deltaTime;
            
            // 检查是否需要生成新模块
            CheckSpawnModule();
            
            // 检查是否需要回收模块
            CheckDespawnModule();
        }
    }
    
    // 初始化对象池
    void InitializeObjectPool()
    {
        // 为简单模块预制体创建对象池
        if (simpleRoadModulePrefabs != null)
        {
            foreach (GameObject prefab in simpleRoadModulePrefabs)
            {
                // Prefabs that share a name share one queue, since the dictionary holds one entry
                // per name.
                if (prefab != null && !modulePool.ContainsKey(prefab.name))
                {
                    Queue<GameObject> pool = new Queue<GameObject>();
                    modulePool.Add(prefab.name, pool);
                }
            }
        }
        
        // 为复杂模块预制体创建对象池
        if (roadModulePrefabs != null)
        {
            foreach (GameObject prefab in roadModulePrefabs)
            {
                if (prefab != null && !modulePool.ContainsKey(prefab.name))
                {
                    Queue<GameObject> pool = new Queue<GameObject>();
                    modulePool.Add(prefab.name, pool);
                }
            }
        }
    }
    
    // 从对象池获取模块
    GameObject GetModuleFromPool(GameObject prefab)
    {
        if (prefab == null)
        {
            Debug.LogError("尝试实例化的prefab为空");
            return null;
        }
        
        // 检查活动模块数
        if (activeModules.Count >= maxActiveModules)
        {
            // 强制回收最旧的模块
            GameObject oldestModule = activeModules[0];
            // Reaching the active cap recycles the oldest module before a new one is fetched, so
            // the list does not grow past maxActiveModules.
            ReturnModuleToPool(oldestModule);
        }
        
        GameObject module = null;
        
        // 首先尝试从对应的池中获取
        if (modulePool.ContainsKey(prefab.name) && modulePool[prefab.name].Count > 0)
        {
            // A queued entry that reads as null, such as a destroyed object, is skipped, and the
            // code falls through to creating a new instance.
            module = modulePool[prefab.name].Dequeue();
            if (module != null)
            {
                module.SetActive(true);
                return module;
            }
        }
        
        // 如果还没有达到最大实例数，创建新实例
        if (moduleInstanceCount < maxPoolSize * (roadModulePrefabs.Length + simpleRoadModulePrefabs.Length))
        {
            // The instance limit is maxPoolSize times the total prefab count, e.g. 10 × (3 + 2) =
            // 50. Both arrays must be assigned here because both lengths are read.
            module = Instantiate(prefab);
            moduleInstanceCount++;
            return module;
        }
        
        // 如果达到最大实例数但没有可用模块，强制回收第一个活跃模块并重用
        if (activeModules.Count > 0)
        {
            // Each retry first returns the oldest active module, so the list shrinks by one per
            // pass and the recursion ends at the latest when the list is empty.
            GameObject reuseModule = activeModules[0];
            ReturnModuleToPool(reuseModule);
            // 递归调用以获取刚回收的模块
            return GetModuleFromPool(prefab);
        }
        
        // 如果真的没有任何可用模块，创建新实例（但这种情况下应该极少发生）
        module = Instantiate(prefab);
        moduleInstanceCount++;
        return module;
    }
    
    // 回收模块到对象池
    void ReturnModuleToPool(GameObject module)
    {
        if (module == null) return;
        
        // 清理模块上的障碍物
        WJ_RoadModule roadModule = module.GetComponent<WJ_RoadModule>();
        if (roadModule != null)
        {
            // Obstacles are cleared before deactivation; the module's own OnDisable then runs as
            // well.
            roadModule.ClearObstacles();
        }
        
        // 停用模块
        module.SetActive(false);
        
        // 从活动模块列表中移除
        activeModules.Remove(module);
        
        // 尝试将模块放入对应的池中
        string modulePrefabName = module.name.Replace("(Clone)", "");
        
        // Instantiate names copies "<prefab>(Clone)", so stripping that suffix recovers the queue
        // key. A name with no queue is destroyed instead.
        if (!modulePool.ContainsKey(modulePrefabName))
        {
            // 如果没有对应的池，销毁它
            Destroy(module);
            moduleInstanceCount--; // 减少实例计数
            return;
        }
        
        // 如果池中元素数量未达到上限，放入池
        if (modulePool[modulePrefabName].Count < maxPoolSize)
        {
            // maxPoolSize caps each queue. Surplus modules are destroyed and the instance count is
            // lowered, so a new module may be created later.
            modulePool[modulePrefabName].Enqueue(module);
        }
        else
        {
            // 池已满，销毁它
            Destroy(module);
            moduleInstanceCount--; // 减少实例计数
        }
    }
    
    void SpawnModule(bool isSimple = false)
    {
        // 根据是否为简单模块选择对应的预制体数组
        GameObject[] prefabsToUse = isSimple ? simpleRoadModulePrefabs : roadModulePrefabs;
        
        if (prefabsToUse == null || prefabsToUse.Length == 0)
        {
            Debug.LogError("道路模块预制体数组为空");
            return;
        }
        
        // 随机选择一个道路模块预制体
        int prefabIndex = Random.Range(0, prefabsToUse.Length);
        GameObject modulePrefab = prefabsToUse[prefabIndex];
        
        // 从对象池获取模块
        GameObject roadModule = GetModuleFromPool(modulePrefab);
        
        if (roadModule == null)
        {
            return;
        }
        
        // 设置模块位置
        roadModule.transform.position = new Vector3(0, 0, spawnZ);
        
        // 确保模块位于有效场景中
        if (moduleParent != null)
        {
            // An object outside a loaded scene, such as an asset, is cloned so that what gets
            // parented and listed is a scene instance.
            if (!roadModule.scene.IsValid())
            {
                // 如果不在有效场景中，创建新实例
                roadModule = Instantiate(roadModule);
                moduleInstanceCount++;
            }
        }
        
        // 设置父对象
        if (moduleParent != null)
        {
            // With worldPositionStays false, the position set above becomes the local position
            // under moduleParent, so modules line up in the parent's space.
            roadModule.transform.SetParent(moduleParent, false);
        }
        
        // 更新下一个生成位置
        spawnZ += moduleLength;
        
        // 将模块添加到活动模块列表
        activeModules.Add(roadModule);
        moduleIndex++;
    }
    
    void CheckSpawnModule()
    {
        if (playerTransform == null) return;
        
        float playerZ = playerTransform.position.z;
        
        // 如果玩家接近已生成的模块的末尾，生成新模块
        if (spawnZ - moduleLength - playerZ < moduleLength * visibleModuleCount)
        {
            // 开局延迟时间内生成无障碍物的模块
            bool noObstacles = gameTime < initialDelayBeforeObstacles;
            SpawnModule(noObstacles);
        }
    }
    
    void CheckDespawnModule()
    {
        if (playerTransform == null) return;
        
        float playerZ = playerTransform.position.z;
        
        // 检查每个模块的位置，回收距离玩家较远的模块
        for (int i = activeModules.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards because ReturnModuleToPool removes the entry from
            // activeModules. A module more than despawnDistance behind the player's z is returned.
            if (activeModules[i] != null && playerZ - activeModules[i].transform.position.z > despawnDistance)
            {
                // 返回模块到对象池
                ReturnModuleToPool(activeModules[i]);
            }
        }
    }
    
    // 重置道路
    public void ResetRoad()
    {
        gameTime = 0f;
        
        // 回收所有现有模块到对象池
        for (int i = activeModules.Count - 1; i >= 0; i--)
        {
            ReturnModuleToPool(activeModules[i]);
        }
        
        // 清空模块列表
        activeModules.Clear();
        
        // 重置位置
        spawnZ = 0f;
        moduleIndex = 0;
        
        // 重新生成初始模块
        for (int i = 0; i < initialModuleCount; i++)
        {
            SpawnModule(true);
        }
    }
    
    // 获取当前难度
    public int GetCurrentDifficulty()
    {
        // With a 30 s interval, 75 s of play gives 2; the value starts at 0.
        return Mathf.FloorToInt(gameTime / difficultyIncreaseInterval);
    }
    
    // 彻底清理所有对象（用于场景切换）
    public void CleanupAll()
    {
        // 销毁所有活动模块
        for (int i = activeModules.Count - 1; i >= 0; i--)
        {
            // 清理障碍物
            WJ_RoadModule roadModule = activeModules[i].GetComponent<WJ_RoadModule>();
            if (roadModule != null)
            {
                roadModule.ClearObstacles();
            }
            
            // 销毁模块对象
            Destroy(activeModules[i]);
        }
        activeModules.Clear();
        
        // 清空对象池
        foreach (var pool in modulePool.Values)
        {
            while (pool.Count > 0)
            {
                GameObject module = pool.Dequeue();
                if (module != null)
                {
                    Destroy(module);
                }
            }
        }
        // Modules are destroyed here rather than pooled. Once the dictionary is empty, any later
        // return destroys the module, since no queue matches its name.
        modulePool.Clear();
        
        // 重置状态变量
        spawnZ = 0f;
        moduleIndex = 0;
        gameTime = 0f;
        moduleInstanceCount = 0;
        
        // 清空容量
        activeModules.TrimExcess();
        
        // 停止所有协程
        StopAllCoroutines();
    }
    
    // 在对象销毁时确保清理
    void OnDestroy()
    {
        CleanupAll();
    }
}
