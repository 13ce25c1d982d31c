/*
 * Spawns coins at a fixed point on a timer and keeps a count of live coins to cap them at five.
 * StartSpawning resets the count and runs a loop that waits one second, then tries a spawn every
 * spawnInterval seconds, skipping while five are counted. Each coin is tagged, made a trigger and
 * given a CoinAutoDestroy that removes it after 15 seconds or once it leaves the camera view.
 * Removals are reported through OnCoinDestroyed, and ClearCoins destroys every object with the
 * coin tag and zeroes the count.
 */
using UnityEngine;
using System.Collections.Generic;

public class talmezaCoinSpawner : MonoBehaviour
{
    [Header("金币设置")]
    public GameObject coinPrefab;
    public Transform coinSpawnPoint;
    [Header("生成设置")]
    public float spawnInterval = 8f;
    
    private Coroutine spawnCoroutine;
    
    // 缓存协程等待时间
    private WaitForSeconds initialWait;
    /// <summary>
    /// Built once in Start from spawnInterval, so changing the interval afterwards does not alter
    /// the delay.
    /// </summary>
    private WaitForSeconds spawnWait;
    
    // 不使用对象池，只保留基本管理
    private const int maxActiveCoins = 5; // 限制最大同时存在的金币数量
    private int currentActiveCoinCount = 0;

    void Start()
    {
        InitializeCachedObjects();
    }
    
    /// <summary>
    /// 初始化缓存对象以减少垃圾回收
    /// </summary>
    void InitializeCachedObjects()
    {
        initialWait = new WaitForSeconds(1f);
        spawnWait = new WaitForSeconds(spawnInterval);
    }
    
    public void StartSpawning()
    {
        // Stopping first keeps one spawn loop at a time, so calling StartSpawning twice does not
        // double the rate.
        StopSpawning(); // 先停止之前的协程
        currentActiveCoinCount = 0;
        spawnCoroutine = StartCoroutine(SpawnCoins());
    }
    
    public void StopSpawning()
    {
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
            spawnCoroutine = null;
        }
    }
    
    public void ClearCoins()
    {
        // 直接摧毁所有金币
        GameObject[] coins = GameObject.FindGameObjectsWithTag("jinbi");
        for (int i = 0; i < coins.Length; i++)
        {
            if (coins[i] != null)
            {
                Destroy(coins[i]);
            }
        }
        
        // Zeroed directly; later OnCoinDestroyed calls from these coins stay at zero because of
        // the clamp there.
        currentActiveCoinCount = 0;
    }
    
    System.Collections.IEnumerator SpawnCoins()
    {
        // 使用缓存的WaitForSeconds
        yield return initialWait;
            
        while (true)
        {
            // 检查当前金币数量
            if (currentActiveCoinCount < maxActiveCoins)
            {
                SpawnCoin();
            }
            
            yield return spawnWait;
        }
    }
    
    void SpawnCoin()
    {
        if (coinPrefab == null || coinSpawnPoint == null)
            return;
            
        Vector3 spawnPosition = coinSpawnPoint.position;
        
        // 直接实例化
        GameObject coin = Instantiate(coinPrefab, spawnPosition, Quaternion.identity);
        
        // 确保正确的标签
        coin.tag = "jinbi";
        
        // 确保碰撞器设置正确（作为2D游戏的触发器）
        Collider2D coinCollider = coin.GetComponent<Collider2D>();
        if (coinCollider != null && !coinCollider.isTrigger)
        {
            // Pickups are detected through trigger callbacks, so a solid collider is switched to a
            // trigger.
            coinCollider.isTrigger = true;
        }
        
        // 只添加必要的自动销毁组件
        CoinAutoDestroy autoDestroy = coin.GetComponent<CoinAutoDestroy>();
        if (autoDestroy == null)
        {
            autoDestroy = coin.AddComponent<CoinAutoDestroy>();
        }
        // Initialize also starts the countdown, so a component already on the prefab is started
        // too.
        autoDestroy.Initialize(this);

        currentActiveCoinCount++;
    }
    
    // 金币被销毁时调用
    public void OnCoinDestroyed()
    {
        // Clamped so extra reports never take the count below zero.
        currentActiveCoinCount = Mathf.Max(0, currentActiveCoinCount - 1);
    }
    
    // 获取当前活跃金币数量
    public int GetActiveCoinCount()
    {
        return currentActiveCoinCount;
    }
}

/// <summary>
/// 金币自动销毁组件
/// 当金币移出屏幕或长时间未被收集时自动销毁
/// </summary>
public class CoinAutoDestroy : MonoBehaviour
{
    private talmezaCoinSpawner spawner;
    /// <summary>
    /// Lifetime in scaled seconds, summed from Time.deltaTime each frame.
    /// </summary>
    private float destroyTime = 15f; // 15秒后自动销毁
    private Camera mainCamera;
    
    public void Initialize(talmezaCoinSpawner coinSpawner)
    {
        spawner = coinSpawner;
        mainCamera = Camera.main;
        
        // 启动自动销毁协程
        StartCoroutine(AutoDestroyCoroutine());
    }
    
    System.Collections.IEnumerator AutoDestroyCoroutine()
    {
        float timer = 0f;
        
        while (timer < destroyTime)
        {
            timer += Time.deltaTime;
            
            // 检查是否超出屏幕或时间到期
            if (IsOutOfScreen())
            {
                // Leaving the view ends the wait early; both exits lead to the same report and
                // Destroy.
                break;
            }
            
            yield return null;
        }
        
        // 通知生成器金币被销毁
        if (spawner != null)
        {
            spawner.OnCoinDestroyed();
        }
        
        // 直接销毁
        Destroy(gameObject);
    }
    
    bool IsOutOfScreen()
    {
        // With no camera tagged MainCamera at Initialize, only the 15-second timer removes the
        // coin.
        if (mainCamera == null)
            return false;
            
        Vector3 screenPoint = mainCamera.WorldToViewportPoint(transform.position);
        
        // 检查是否超出屏幕范围（留一点缓冲）
        return screenPoint.x < -0.1f || screenPoint.x > 1.1f || 
               screenPoint.y < -0.1f || screenPoint.y > 1.1f;
    }
}
