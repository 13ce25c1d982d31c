/*
 * Keeps a queue of ready-made obstacles for each prefab. While xiaomaokongzhiqi reports the game
 * as started, it drops one at a random x on the spawner's height whenever the timer passes an
 * interval that shrinks with difficulty. Each spawned obstacle gets a gravity-free body falling at
 * a speed that grows with difficulty and screen width, a coroutine that pulls its vertical speed
 * back to that value, and a timer that returns it to its queue after destroyTime. Start builds the
 * pools, and Update waits until the camera-based screen size is known.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObstacleSpawner : MonoBehaviour
{
    [Header("障碍物设置")]
    public GameObject[] obstaclePrefabs;
    public float baseSpawnInterval = 2f;
    public float minSpawnInterval = 0.8f;
    public float xRange = 5f;
    public float baseSpeed = 3f;
    public float destroyTime = 15f;
    public PhysicsMaterial2D bounceMaterial;
    
    [Header("性能优化设置")]
    public int maxActiveObstacles = 8;
    public int poolSize = 12;
    
    private List<GameObject> activeObstacles = new List<GameObject>();
    private float screenWidth;
    private float screenHeight;
    private float timer = 0f;
    private bool isInitialized = false;
    /// <summary>
    /// One queue per entry in obstaclePrefabs, indexed the same way; an object must be returned
    /// with the index it was taken from.
    /// </summary>
    private Queue<GameObject>[] obstaclePools;
    /// <summary>
    /// The latest recycle coroutine for each obstacle object, kept so that a reused object's
    /// earlier timer can be stopped.
    /// </summary>
    private Dictionary<GameObject, Coroutine> recycleCoroutines = new Dictionary<GameObject, Coroutine>();
    
    private Camera cachedCamera;
    private Transform cachedTransform;
    
    private const float BASE_SCREEN_WIDTH = 1920f;
    private float screenAdaptRatio = 1f;

    void Start()
    {
        cachedCamera = Camera.main;
        cachedTransform = transform;
        
        if (obstaclePrefabs == null || obstaclePrefabs.Length == 0)
        {
            Debug.LogWarning("没有设置障碍物预制体，障碍物生成器已禁用");
            enabled = false;
            return;
        }
        
        InitializeObjectPools();
        InitScreenSize();
    }

    void InitializeObjectPools()
    {
        obstaclePools = new Queue<GameObject>[obstaclePrefabs.Length];
        
        for (int poolIndex = 0; poolIndex < obstaclePrefabs.Length; poolIndex++)
        {
            obstaclePools[poolIndex] = new Queue<GameObject>();
            
            // Integer division spreads poolSize over the prefabs, with at least one each: 12 over
            // 5 prefabs gives 2 per queue, and 12 over 20 gives 1.
            int initialPoolSize = Mathf.Max(1, poolSize / obstaclePrefabs.Length);
            
            for (int i = 0; i < initialPoolSize; i++)
            {
                GameObject newObj = Instantiate(obstaclePrefabs[poolIndex]);
                newObj.SetActive(false);
                // Shield's collision check and xiaomaokongzhiqi.ClearAllObstacles both look for
                // this tag.
                newObj.tag = "zhangai";
                SetupPoolObject(newObj);
                obstaclePools[poolIndex].Enqueue(newObj);
            }
        }
    }

    void SetupPoolObject(GameObject obj)
    {
        // A body is added when missing so that ConfigureRigidbody finds one to set up.
        if (obj.GetComponent<Rigidbody2D>() == null)
        {
            obj.AddComponent<Rigidbody2D>();
        }
        
        var collider = obj.GetComponent<Collider2D>();
        if (collider != null && bounceMaterial != null)
        {
            collider.sharedMaterial = bounceMaterial;
        }
    }

    void InitScreenSize()
    {
        if (cachedCamera != null)
        {
            // orthographicSize is half the view height. With size 5 and aspect 16:9 the width is
            // about 17.78, xRange is capped at 8.39 (5 stays 5), and screenAdaptRatio is 17.78 /
            // 19.2, about 0.93.
            float height = cachedCamera.orthographicSize;
            screenHeight = height * 2;
            screenWidth = screenHeight * cachedCamera.aspect;
            
            xRange = Mathf.Min(xRange, screenWidth / 2 - 0.5f);
            screenAdaptRatio = screenWidth / (BASE_SCREEN_WIDTH / 100f);
            
            isInitialized = true;
        }
    }

    void Update()
    {
        // Without a main camera this retries every frame, and nothing spawns until it succeeds.
        if (!isInitialized)
        {
            InitScreenSize();
            return;
        }

        if (xiaomaokongzhiqi.Instance == null || !xiaomaokongzhiqi.Instance.isGameStarted)
        {
            return;
        }

        CleanupInactiveObstacles();

        // At the cap the timer pauses and keeps its progress until an obstacle leaves the list.
        if (activeObstacles.Count >= maxActiveObstacles)
        {
            return;
        }

        float difficulty = xiaomaokongzhiqi.Instance.GetDifficulty();
        // Difficulty 1 at the start gives a 2 s interval. Difficulty 2 after 30 s gives 1 s, and
        // the 0.8 s floor is reached at difficulty 2.5, about 67.5 s in.
        float spawnInterval = Mathf.Max(baseSpawnInterval / difficulty, minSpawnInterval);

        timer += Time.deltaTime;

        if (timer >= spawnInterval)
        {
            SpawnObstacle();
            timer = 0f;
        }
    }
    
    void CleanupInactiveObstacles()
    {
        // Walks backwards so that RemoveAt does not skip entries; destroyed objects compare equal
        // to null in Unity and are dropped too.
        for (int i = activeObstacles.Count - 1; i >= 0; i--)
        {
            if (activeObstacles[i] == null || !activeObstacles[i].activeInHierarchy)
            {
                activeObstacles.RemoveAt(i);
            }
        }
    }

    GameObject GetPooledObstacle(int prefabIndex)
    {
        if (prefabIndex < 0 || prefabIndex >= obstaclePools.Length)
        {
            return null;
        }

        Queue<GameObject> pool = obstaclePools[prefabIndex];
        
        if (pool.Count > 0)
        {
            GameObject obj = pool.Dequeue();
            // A queued object that was destroyed elsewhere is discarded, and a fresh one is made
            // instead.
            if (obj != null)
            {
                return obj;
            }
        }
        
        // An empty queue grows the pool: the new object is tagged and set up like pooled ones but
        // starts active.
        GameObject newObj = Instantiate(obstaclePrefabs[prefabIndex]);
        newObj.tag = "zhangai";
        SetupPoolObject(newObj);
        return newObj;
    }

    public void ReturnToPool(GameObject obstacle, int prefabIndex)
    {
        if (obstacle == null || prefabIndex < 0 || prefabIndex >= obstaclePools.Length)
        {
            return;
        }
        
        obstacle.SetActive(false);
        
        var rb = obstacle.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
        }
        
        obstaclePools[prefabIndex].Enqueue(obstacle);
        activeObstacles.Remove(obstacle);
    }

    void SpawnObstacle()
    {
        if (obstaclePrefabs == null || obstaclePrefabs.Length == 0 || !isInitialized)
        {
            return;
        }

        // Random.Range with ints excludes the upper bound, so the index is always valid; the float
        // range for x includes both ends.
        int randomIndex = Random.Range(0, obstaclePrefabs.Length);
        float randomX = Random.Range(-xRange, xRange);
        Vector3 spawnPosition = new Vector3(randomX, cachedTransform.position.y, 0);

        GameObject obstacle = GetPooledObstacle(randomIndex);
        if (obstacle == null)
        {
            return;
        }

        obstacle.transform.position = spawnPosition;
        obstacle.SetActive(true);
        
        ConfigureRigidbody(obstacle, randomIndex);

        activeObstacles.Add(obstacle);

        // Recycles after destroyTime unless already deactivated; a reused obstacle's earlier timer
        // is stopped first, so it can't recycle this fall early.
        if (recycleCoroutines.TryGetValue(obstacle, out Coroutine oldRecycle) && oldRecycle != null)
        {
            StopCoroutine(oldRecycle);
        }
        recycleCoroutines[obstacle] = StartCoroutine(AutoRecycleObstacle(obstacle, randomIndex, destroyTime));

        if (xiaomaokongzhiqi.Instance != null)
        {
            xiaomaokongzhiqi.Instance.RegisterObstacle(obstacle);
        }
    }

    IEnumerator AutoRecycleObstacle(GameObject obstacle, int prefabIndex, float delay)
    {
        yield return new WaitForSeconds(delay);
        
        // The activity check keeps an obstacle that was already returned, and now sits inactive in
        // its queue, from being enqueued a second time.
        if (obstacle != null && obstacle.activeInHierarchy)
        {
            ReturnToPool(obstacle, prefabIndex);
        }
    }

    void ConfigureRigidbody(GameObject obstacle, int prefabIndex)
    {
        Rigidbody2D rb = obstacle.GetComponent<Rigidbody2D>();
        // Bodies are configured only when xiaomaokongzhiqi exists; otherwise the obstacle keeps
        // its prefab body settings and gets no speed.
        if (rb != null && xiaomaokongzhiqi.Instance != null)
        {
            // Zero gravity and no damping keep the fall at a constant speed, and continuous
            // detection checks fast movement against the shield.
            rb.bodyType = RigidbodyType2D.Dynamic;
            rb.gravityScale = 0f;
            rb.mass = 0.2f;
            rb.linearDamping = 0f;
            rb.angularDamping = 0f;
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;

            float difficulty = xiaomaokongzhiqi.Instance.GetDifficulty();
            // With baseSpeed 3, difficulty 1 and ratio 0.93, the obstacle falls at about 3.7 units
            // per second.
            float finalSpeed = (baseSpeed + difficulty) * screenAdaptRatio;
            rb.linearVelocity = Vector2.down * finalSpeed;

            StartCoroutine(MaintainVelocityOptimized(rb, finalSpeed));
        }
    }

    IEnumerator MaintainVelocityOptimized(Rigidbody2D rb, float targetSpeed)
    {
        var waitTime = new WaitForSeconds(1.0f);
        
        while (rb != null && rb.gameObject.activeInHierarchy)
        {
            if (rb != null && rb.gameObject.activeInHierarchy)
            {
                Vector2 currentVel = rb.linearVelocity;
                // Once a second, if vertical speed is more than 0.5 off the target, it is reset
                // and horizontal speed is kept. An obstacle pushed to +2 with target 3.7 is off by
                // 5.7 and goes back to -3.7.
                if (Mathf.Abs(currentVel.y + targetSpeed) > 0.5f)
                {
                    currentVel.y = -targetSpeed;
                    rb.linearVelocity = currentVel;
                }
            }
            else
            {
                yield break;
            }
            
            yield return waitTime;
        }
    }
    
    public void ClearAllObstacles()
    {
        for (int i = activeObstacles.Count - 1; i >= 0; i--)
        {
            if (activeObstacles[i] != null)
            {
                GameObject obstacle = activeObstacles[i];
                
                // The prefab is recovered from the object's name, since instances carry it with a
                // (Clone) suffix; the first prefab name found in it is used.
                int prefabIndex = -1;
                for (int j = 0; j < obstaclePrefabs.Length; j++)
                {
                    if (obstacle.name.Contains(obstaclePrefabs[j].name))
                    {
                        prefabIndex = j;
                        break;
                    }
                }
                
                if (prefabIndex >= 0)
                {
                    ReturnToPool(obstacle, prefabIndex);
                }
                else
                {
                    // Objects that match no prefab are destroyed instead of pooled.
                    Destroy(obstacle);
                    activeObstacles.RemoveAt(i);
                }
            }
        }
        activeObstacles.Clear();
    }
    
    void OnDestroy()
    {
        // Stops recycle and velocity coroutines before their objects go away; only queued objects
        // are destroyed, and active ones are just released from the list.
        StopAllCoroutines();
        
        if (obstaclePools != null)
        {
            for (int i = 0; i < obstaclePools.Length; i++)
            {
                while (obstaclePools[i].Count > 0)
                {
                    GameObject obj = obstaclePools[i].Dequeue();
                    if (obj != null)
                    {
                        Destroy(obj);
                    }
                }
            }
        }
        
        cachedCamera = null;
        cachedTransform = null;
        
        if (activeObstacles != null)
            activeObstacles.Clear();
    }
}
