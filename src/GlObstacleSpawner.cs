/*
 * Spawns cars and coins above the screen in fixed lanes while spawning is on, scrolls them
 * downward each frame, and recycles or destroys them once they fall below despawnY. StartSpawning
 * clears leftovers and makes both timers due at once. Update then places cars on spawnRate ticks,
 * capped by maxCarsCount, and coins on coinSpawnRate ticks with a chance, moves every tracked
 * object, and culls every tenth frame. With mobile optimizations on, Awake prefills queues of
 * inactive cars and coins. Spawning draws from these queues and cleanup returns to them, sorted by
 * the tags "zhangai" and "jinbi".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GlObstacleSpawner : MonoBehaviour
{
    [Tooltip("这里可以添加多个不同样式的车辆预制体")]
    [SerializeField]
    private GameObject[] otherCarPrefabs;
    
    /// <summary>
    /// Split into six equal lanes once, in Awake; changing it later does not move the lanes.
    /// </summary>
    [SerializeField]
    private float roadWidth = 10f;
    
    /// <summary>
    /// Car spawn attempts per second. At 1.5, an attempt happens about every 0.667 s.
    /// </summary>
    [SerializeField]
    private float spawnRate = 1.5f;
    
    [SerializeField]
    private float scrollSpeed = 5f;
    
    [SerializeField]
    private float despawnY = -10f;
    
    /// <summary>
    /// Cap on active objects tagged "zhangai", checked before each spawn attempt.
    /// </summary>
    [SerializeField]
    private int maxCarsCount = 6;
    
    [SerializeField]
    private int maxCarsPerSpawn = 2;
    
    [SerializeField]
    private GameObject coinPrefab;
    
    [Header("金币生成设置")]
    [SerializeField]
    private float coinSpawnChance = 0.8f;
    
    [SerializeField]
    private float coinSpawnRate = 2f;
    
    [Header("移动设备优化")]
    [SerializeField]
    private bool enableMobileOptimizations = true;
    
    /// <summary>
    /// Maximum size of each queue when objects are returned. It also sets the initial capacity of
    /// spawnedObjects.
    /// </summary>
    [SerializeField]
    private int maxObjectsInPool = 20;
    
    private bool isSpawning = false;
    
    private float nextSpawnTime;
    
    private float nextCoinSpawnTime;
    
    /// <summary>
    /// Every live car and coin that MoveObjects scrolls and CleanupObjects culls.
    /// </summary>
    private List<GameObject> spawnedObjects;
    
    // 对象池用于优化性能
    private Queue<GameObject> carPool;
    private Queue<GameObject> coinPool;
    
    // 性能优化：缓存车道位置
    private float[] cachedLanePositions;
    private List<int> tempAvailableLanes; // 重用列表以避免GC
    
    private void Awake()
    {
        InitializeOptimizations();
    }
    
    /// <summary>
    /// Lanes are always computed for six. When optimizations are off, the pools stay null and the
    /// Get methods always instantiate.
    /// </summary>
    private void InitializeOptimizations()
    {
        // 初始化缓存
        spawnedObjects = new List<GameObject>(maxObjectsInPool);
        tempAvailableLanes = new List<int>(6); // 预分配6个车道
        
        // 初始化对象池
        if (enableMobileOptimizations)
        {
            InitializeObjectPools();
        }
        
        cachedLanePositions = CalculateLanePositions(6);
    }
    
    /// <summary>
    /// Prefills 5 cars and 10 coins as inactive instances. The pooled cars are all copies of the
    /// first prefab; a random prefab is chosen only once the queue is empty.
    /// </summary>
    private void InitializeObjectPools()
    {
        carPool = new Queue<GameObject>();
        coinPool = new Queue<GameObject>();
        
        // 预创建对象
        if (otherCarPrefabs != null && otherCarPrefabs.Length > 0)
        {
            for (int i = 0; i < 5; i++) // 预创建5个车辆对象
            {
                GameObject obj = Instantiate(otherCarPrefabs[0]);
                obj.SetActive(false);
                carPool.Enqueue(obj);
            }
        }
        
        if (coinPrefab != null)
        {
            for (int i = 0; i < 10; i++) // 预创建10个金币对象
            {
                GameObject obj = Instantiate(coinPrefab);
                obj.SetActive(false);
                coinPool.Enqueue(obj);
            }
        }
    }
    
    /// <summary>
    /// Runs after Awake, so spawnedObjects exists here. Spawning stays off until StartSpawning is
    /// called.
    /// </summary>
    private void OnEnable()
    {
        ClearAllObjects();
        isSpawning = false;
    }
    
    private void Update()
    {
        if (isSpawning)
        {
            if (Time.time >= nextSpawnTime)
            {
                int currentCarsCount = CountActiveCars();
                if (currentCarsCount < maxCarsCount)
                {
                    SpawnObstacles();
                }
                
                // The next time is measured from now, not from the missed deadline, so a long
                // frame never produces a burst of catch-up spawns.
                nextSpawnTime = Time.time + 1f / spawnRate;
            }
            
            if (Time.time >= nextCoinSpawnTime)
            {
                if (Random.value < coinSpawnChance)
                {
                    SpawnSingleCoin();
                }
                
                nextCoinSpawnTime = Time.time + 1f / coinSpawnRate;
            }
            
            MoveObjects();
            
            // 性能优化：每10帧清理一次，而不是每帧
            if (Time.frameCount % 10 == 0)
            {
                CleanupObjects();
            }
        }
    }
    
    /// <summary>
    /// Counts only active objects tagged "zhangai"; coins do not count toward the car cap.
    /// </summary>
    private int CountActiveCars()
    {
        int count = 0;
        // 使用for循环替代foreach以提高性能
        for (int i = 0; i < spawnedObjects.Count; i++)
        {
            GameObject obj = spawnedObjects[i];
            if (obj != null && obj.activeInHierarchy && obj.CompareTag("zhangai"))
            {
                count++;
            }
        }
        return count;
    }
    
    /// <summary>
    /// With no prefabs set, it logs an error and spawning stays off. Otherwise both timers are set
    /// to now, so the first car and coin tick happen on the next Update.
    /// </summary>
    public void StartSpawning()
    {
        if (otherCarPrefabs == null || otherCarPrefabs.Length == 0)
        {
            Debug.LogError("没有设置车辆预制体，请在Inspector中设置至少一个车辆预制体！");
            return;
        }
        
        isSpawning = true;
        nextSpawnTime = Time.time;
        nextCoinSpawnTime = Time.time;
        ClearAllObjects();
    }
    
    public void StopSpawning()
    {
        isSpawning = false;
    }
    
    /// <summary>
    /// Cars per batch are min(maxCarsPerSpawn, remaining capacity), with a floor of 1. Example: cap
    /// 6, 5 active, 2 per spawn gives min(2, 1) = 1 car.
    /// </summary>
    private void SpawnObstacles()
    {
        // 性能优化：使用缓存的车道位置
        float[] lanePositions = cachedLanePositions;
        
        int currentCarsCount = CountActiveCars();
        int carsToSpawn = Mathf.Min(maxCarsPerSpawn, maxCarsCount - currentCarsCount);
        carsToSpawn = Mathf.Max(1, carsToSpawn);
        
        // 性能优化：重用列表而不是每次创建新列表
        tempAvailableLanes.Clear();
        for (int i = 0; i < lanePositions.Length; i++)
        {
            tempAvailableLanes.Add(i);
        }
        
        // Lanes are drawn without replacement, so cars in one batch never share a lane. Requests
        // beyond the number of lanes are skipped.
        for (int i = 0; i < carsToSpawn; i++)
        {
            if (tempAvailableLanes.Count > 0)
            {
                int randomLaneIndex = Random.Range(0, tempAvailableLanes.Count);
                int selectedLane = tempAvailableLanes[randomLaneIndex];
                SpawnCar(lanePositions[selectedLane]);
                tempAvailableLanes.RemoveAt(randomLaneIndex);
            }
        }
    }
    
    /// <summary>
    /// Picks any of the six lanes at height 10, independent of where the cars are.
    /// </summary>
    private void SpawnSingleCoin()
    {
        if (coinPrefab == null)
        {
            return;
        }
        
        float[] lanePositions = cachedLanePositions;
        int randomLane = Random.Range(0, lanePositions.Length);
        float xPosition = lanePositions[randomLane];
        Vector3 coinPosition = new Vector3(xPosition, 10f, 0);
        
        // 使用对象池
        GameObject coin = GetCoinFromPool();
        if (coin != null)
        {
            coin.transform.position = coinPosition;
            coin.SetActive(true);
            // Freshly instantiated coins get their tag here, which ReturnToPool uses to choose the
            // queue.
            coin.tag = "jinbi";
            spawnedObjects.Add(coin);
        }
    }
    
    /// <summary>
    /// Falls back to a new instance when the pool is disabled or empty, so it returns null only if
    /// Instantiate does.
    /// </summary>
    private GameObject GetCoinFromPool()
    {
        if (enableMobileOptimizations && coinPool != null && coinPool.Count > 0)
        {
            return coinPool.Dequeue();
        }
        else
        {
            // 对象池为空时，直接创建新对象
            return Instantiate(coinPrefab);
        }
    }
    
    /// <summary>
    /// Returns null only when the pool gives nothing and no prefabs are set.
    /// </summary>
    private GameObject GetCarFromPool()
    {
        if (enableMobileOptimizations && carPool != null && carPool.Count > 0)
        {
            return carPool.Dequeue();
        }
        else
        {
            // 对象池为空时，随机选择其他车辆预制体
            if (otherCarPrefabs != null && otherCarPrefabs.Length > 0)
            {
                int randomIndex = Random.Range(0, otherCarPrefabs.Length);
                return Instantiate(otherCarPrefabs[randomIndex]);
            }
        }
        return null;
    }
    
    /// <summary>
    /// Deactivates the object and queues it under its tag while that queue holds fewer than
    /// maxObjectsInPool. Otherwise, and for any other tag, the object is destroyed.
    /// </summary>
    private void ReturnToPool(GameObject obj)
    {
        if (!enableMobileOptimizations)
        {
            return;
        }
        
        obj.SetActive(false);
        
        // 根据标签返回到对应的对象池
        if (obj.CompareTag("zhangai"))
        {
            if (carPool != null && carPool.Count < maxObjectsInPool)
            {
                carPool.Enqueue(obj);
            }
            else
            {
                Destroy(obj);
            }
        }
        else if (obj.CompareTag("jinbi"))
        {
            if (coinPool != null && coinPool.Count < maxObjectsInPool)
            {
                coinPool.Enqueue(obj);
            }
            else
            {
                Destroy(obj);
            }
        }
        else
        {
            Destroy(obj);
        }
    }
    
    /// <summary>
    /// Places lane centres evenly across the road. Example: width 10 with 6 lanes gives a lane
    /// width of about 1.667, so centres run from -4.167 to 4.167.
    /// </summary>
    private float[] CalculateLanePositions(int numLanes)
    {
        float[] positions = new float[numLanes];
        float laneWidth = roadWidth / numLanes;
        
        for (int i = 0; i < numLanes; i++)
        {
            positions[i] = -roadWidth / 2 + laneWidth / 2 + i * laneWidth;
        }
        
        return positions;
    }
    
    private void SpawnCar(float xPosition)
    {
        GameObject carPrefab = GetCarFromPool();
        
        if (carPrefab != null)
        {
            // Cars appear at height 10, the same height coins use.
            Vector3 spawnPosition = new Vector3(xPosition, 10f, 0);
            carPrefab.transform.position = spawnPosition;
            carPrefab.SetActive(true);
            carPrefab.tag = "zhangai";
            spawnedObjects.Add(carPrefab);
        }
    }
    
    /// <summary>
    /// Reverse iteration lets RemoveAt drop inactive or destroyed entries without skipping the next
    /// element.
    /// </summary>
    private void MoveObjects()
    {
        // 使用倒序遍历避免在遍历时修改列表
        for (int i = spawnedObjects.Count - 1; i >= 0; i--)
        {
            GameObject obj = spawnedObjects[i];
            if (obj == null || !obj.activeInHierarchy)
            {
                spawnedObjects.RemoveAt(i);
            }
            else
            {
                // Translate defaults to the object's local space, so a rotated prefab moves along
                // its own down axis.
                obj.transform.Translate(Vector3.down * scrollSpeed * Time.deltaTime);
            }
        }
    }
    
    private void CleanupObjects()
    {
        // 性能优化：使用倒序遍历
        for (int i = spawnedObjects.Count - 1; i >= 0; i--)
        {
            GameObject obj = spawnedObjects[i];
            if (obj == null || !obj.activeInHierarchy)
            {
                spawnedObjects.RemoveAt(i);
                continue;
            }
            
            if (obj.transform.position.y < despawnY)
            {
                // The entry is removed from the list before it is pooled or destroyed, so it is
                // never moved again.
                spawnedObjects.RemoveAt(i);
                
                // 使用对象池或销毁
                if (enableMobileOptimizations)
                {
                    ReturnToPool(obj);
                }
                else
                {
                    Destroy(obj);
                }
            }
        }
    }
    
    /// <summary>
    /// ReturnToPool leaves spawnedObjects untouched, so iterating with foreach and then clearing
    /// the list is consistent.
    /// </summary>
    private void ClearAllObjects()
    {
        foreach (GameObject obj in spawnedObjects)
        {
            if (obj != null)
            {
                if (enableMobileOptimizations)
                {
                    ReturnToPool(obj);
                }
                else
                {
                    Destroy(obj);
                }
            }
        }
        spawnedObjects.Clear();
    }
    
    private void OnDisable()
    {
        StopSpawning();
        ClearAllObjects();
    }
    
    /// <summary>
    /// Pooled objects are separate scene objects, so the queues are emptied and each instance
    /// destroyed along with the spawner.
    /// </summary>
    private void OnDestroy()
    {
        ClearAllObjects();
        
        // 清理对象池
        if (carPool != null)
        {
            while (carPool.Count > 0)
            {
                GameObject obj = carPool.Dequeue();
                if (obj != null)
                {
                    Destroy(obj);
                }
            }
        }
        
        if (coinPool != null)
        {
            while (coinPool.Count > 0)
            {
                GameObject obj = coinPool.Dequeue();
                if (obj != null)
                {
                    Destroy(obj);
                }
            }
        }
    }
}
