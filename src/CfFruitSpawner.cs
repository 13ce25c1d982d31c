/*
 * Spawns falling fruits or bombs from a coroutine at random intervals above the visible area, each
 * at a random horizontal position and fall speed. Spawn width and height come from the main
 * camera's orthographic size and aspect, refreshed about once a second. Spawned objects go into
 * activeFruits, and Update prunes destroyed entries each frame so the count can enforce
 * maxActiveFruits. StartSpawning begins the loop; StopSpawning, ClearAllFruits and OnDestroy end
 * spawning and remove items.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CfFruitSpawner : MonoBehaviour
{
    [Header("生成物品")]
    public GameObject[] fruits;        // 水果预制体数组
    public GameObject bomb;            // 炸弹预制体
    
    [Header("生成设置")]
    public float minSpawnInterval = 0.5f; // 最小生成间隔
    public float maxSpawnInterval = 2f;   // 最大生成间隔
    public float minFallSpeed = 2f;
    public float maxFallSpeed = 5f;
    /// <summary>
    /// A percentage out of 100: Random.Range(0, 100) yields 0 to 99, so a value of 20 means 20 of
    /// those 100 results pick a bomb.
    /// </summary>
    [Range(0, 100)] public int bombSpawnChance = 20; // 20% chance to spawn bomb
    
    [Header("生成范围")]
    public float spawnWidth = 8f;         // 生成宽度（根据屏幕尺寸重新计算）
    
    // 优化相关字段
    private float spawnHeight;
    private bool isSpawning;
    
    [Header("性能优化设置")]
    public int maxActiveFruits = 20; // 最大活跃水果数量限制
    /// <summary>
    /// Unity makes destroyed objects compare equal to null, which is how stale entries are
    /// detected.
    /// </summary>
    private List<GameObject> activeFruits = new List<GameObject>(); // 活跃的水果对象列表
    
    // 缓存相关字段
    private Camera mainCamera; // 缓存主摄像机
    private float lastDimensionsCalculationTime = 0f; // 上次尺寸计算时间
    private const float DIMENSIONS_RECALC_INTERVAL = 1f; // 尺寸重新计算间隔
    private const float SPAWN_HEIGHT_OFFSET = 2f; // 生成高度偏移

    private void Start()
    {
        // 初始化核心组件
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("找不到主摄像机！");
            return;
        }

        // 计算生成区域尺寸
        CalculateSpawnDimensions();
        lastDimensionsCalculationTime = Time.time;
    }

    private void Update()
    {
        // 每隔1秒重新计算一次生成尺寸，而不是每帧都计算
        if (Time.time - lastDimensionsCalculationTime > DIMENSIONS_RECALC_INTERVAL)
        {
            CalculateSpawnDimensions();
            lastDimensionsCalculationTime = Time.time;
        }

        // 更新活跃水果列表，移除已销毁的对象
        CleanupDestroyedFruits();
    }

    /// <summary>
    /// 计算生成区域的尺寸参数
    /// </summary>
    private void CalculateSpawnDimensions()
    {
        if (mainCamera == null)
            return;

        // 计算屏幕高度（使用摄像机的正交大小）
        spawnHeight = mainCamera.orthographicSize + SPAWN_HEIGHT_OFFSET;

        // 计算屏幕宽度（使用摄像机的正交大小和宽高比）
        float screenWidth = mainCamera.orthographicSize * mainCamera.aspect * 2f;

        // 设置生成宽度，确保最小宽度为4
        spawnWidth = Mathf.Max(screenWidth - 1f, 4f);
    }

    public void StartSpawning()
    {
        // The flag keeps a second loop from starting while one is running.
        if (!isSpawning)
        {
            isSpawning = true;
            StartCoroutine(SpawnRoutine());
        }
    }

    public void StopSpawning()
    {
        isSpawning = false;
        // Stops every coroutine on this component, not only the spawn loop.
        StopAllCoroutines();
    }

    /// <summary>
    /// 清除所有生成的水果（游戏结束时调用）
    /// </summary>
    public void ClearAllFruits()
    {
        // 清除列表中的所有水果
        for (int i = activeFruits.Count - 1; i >= 0; i--)
        {
            if (activeFruits[i] != null)
            {
                Destroy(activeFruits[i]);
            }
        }
        activeFruits.Clear();

        // 额外查找场景中的所有CfFruit对象（以防万一）
        CfFruit[] allFruits = FindObjectsOfType<CfFruit>();
        // Sweeps the scene for any CfFruit, catching items that were never tracked in
        // activeFruits.
        foreach (CfFruit fruit in allFruits)
        {
            if (fruit != null && fruit.gameObject != null)
            {
                Destroy(fruit.gameObject);
            }
        }
    }

    /// <summary>
    /// 清理已销毁的水果对象，避免列表中存在无效引用
    /// </summary>
    private void CleanupDestroyedFruits()
    {
        for (int i = activeFruits.Count - 1; i >= 0; i--)
        {
            if (activeFruits[i] == null)
            {
                activeFruits.RemoveAt(i);
            }
        }
    }

    private IEnumerator SpawnRoutine()
    {
        // isSpawning is re-read on each pass, so clearing it also ends the loop.
        while (isSpawning)
        {
            // 检查是否超过最大活跃水果数量
            if (activeFruits.Count >= maxActiveFruits)
            {
                // 等待直到有水果被销毁腾出空间
                yield return new WaitForSeconds(0.1f);
                // At the cap, the loop polls every 0.1 s and draws no interval until a slot frees
                // up.
                continue;
            }

            // 随机等待时间
            float waitTime = Random.Range(minSpawnInterval, maxSpawnInterval);
            // The float overload spans min to max, e.g. 0.5 to 2 seconds between spawns.
            yield return new WaitForSeconds(waitTime);

            // 生成水果或炸弹
            SpawnItem();
        }
    }

    /// <summary>
    /// Checks the cap again because the list can fill up during the wait.
    /// </summary>
    private void SpawnItem()
    {
        // 再次检查最大数量限制
        if (activeFruits.Count >= maxActiveFruits)
            return;

        // 确定是否生成炸弹
        bool spawnBomb = Random.Range(0, 100) < bombSpawnChance;
        
        // 计算随机生成位置，确保在屏幕可见范围内
        float randomX = Random.Range(-spawnWidth/2, spawnWidth/2);
        Vector3 spawnPos = new Vector3(randomX, spawnHeight, 0);
        
        // 随机下落速度
        float randomSpeed = Random.Range(minFallSpeed, maxFallSpeed);

        // 获取要生成的预制体
        GameObject prefab = GetItemPrefab(spawnBomb);
        // With no prefab, nothing is spawned and nothing is added to the list.
        if (prefab == null)
        {
            return;
        }

        // 实例化并设置物品
        GameObject newItem = Instantiate(prefab, spawnPos, Quaternion.identity);
        
        // 添加到活跃水果列表
        activeFruits.Add(newItem);
        
        // 设置物品属性
        CfFruit fruitComponent = newItem.GetComponent<CfFruit>();
        if (fruitComponent != null)
        {
            // Overrides the prefab's fallSpeed so each item falls at its own rate.
            fruitComponent.fallSpeed = randomSpeed;
        }
    }

    /// <summary>
    /// 根据是否为炸弹获取生成的预制体
    /// </summary>
    /// <param name="spawnBomb">是否生成炸弹</param>
    /// <returns>生成的预制体</returns>
    private GameObject GetItemPrefab(bool spawnBomb)
    {
        // When bomb is unassigned, a bomb roll falls through to a random fruit; the result is null
        // only when there are no fruits either.
        if (spawnBomb && bomb != null)
            return bomb;
            
        if (fruits != null && fruits.Length > 0)
            return fruits[Random.Range(0, fruits.Length)];
            
        return null;
    }

    /// <summary>
    /// 当对象被销毁时清理资源
    /// </summary>
    private void OnDestroy()
    {
        // 停止所有协程
        StopSpawning();
        
        // 清除活跃水果列表
        if (activeFruits != null)
        {
            activeFruits.Clear();
            activeFruits = null;
        }
        
        // 清理缓存引用
        mainCamera = null;
    }
}
