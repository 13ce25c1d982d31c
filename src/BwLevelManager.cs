/*
 * Spawns each level's enemies and detects when a level is cleared. StartLevel computes the enemy
 * count, clears tracked enemies, and starts a repeating SpawnEnemy call. SpawnEnemy picks a melee
 * or ranged prefab at random and places it in a rectangle around the spawn area. Each enemy's Die
 * calls OnEnemyDestroyed, which decrements a counter and calls BwGameManager.LevelWin once every
 * planned enemy has spawned and the counter reaches zero. StopLevel halts spawning.
 */
using System.Collections.Generic;
using UnityEngine;

public class BwLevelManager : MonoBehaviour
{
    public static BwLevelManager Instance { get; private set; }
    
    [Header("关卡设置")]
    public int baseEnemyCount = 5;
    public int enemyCountIncrease = 2;
    public float meleeEnemyPercent = 0.7f;
    public float spawnAreaWidth = 2f;
    public float spawnAreaHeight = 6f;
    public float spawnInterval = 0.5f;
    
    [Header("生成设置")]
    public Transform enemySpawnArea;
    
    [Header("预制体")]
    public GameObject meleeEnemyPrefab;
    public GameObject rangedEnemyPrefab;
    
    private List<GameObject> currentEnemies = new List<GameObject>();
    private int currentEnemyCount;
    private int enemiesRemaining;
    private int enemiesSpawned;
    private bool isSpawning = false;
    
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    void Start()
    {
        SetupSpawnArea();
    }
    
    void OnDestroy()
    {
        // 停止生成，防止在游戏场景重置后继续执行生成逻辑
        StopLevel();
        
        // 确保停止所有可能的 Invoke
        CancelInvoke();
        
        // 清理所有引用
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    void SetupSpawnArea()
    {
        if (enemySpawnArea == null)
        {
            GameObject spawnObj = new GameObject("EnemySpawnArea");
            // Created only when none is assigned in the Inspector; spawn positions are then
            // centred on (8, 0).
            spawnObj.transform.position = new Vector3(8f, 0f, 0f);
            enemySpawnArea = spawnObj.transform;
        }
    }
    
    public void StartLevel(int levelNumber)
    {
        // 计算本关敌人数量
        currentEnemyCount = baseEnemyCount + (levelNumber - 1) * enemyCountIncrease;
        enemiesRemaining = currentEnemyCount;
        enemiesSpawned = 0;
        
        // 清除现有敌人
        ClearEnemies();
        
        // 开始生成敌人
        StartSpawning();
        
        BwGameManager.Instance.UpdateLevelDisplay();
    }
    
    public void StopLevel()
    {
        isSpawning = false;
        CancelInvoke("SpawnEnemy");
    }
    
    void StartSpawning()
    {
        isSpawning = true;
        // The first spawn comes after 1 s, then one every spawnInterval; 9 enemies at 0.5 s take
        // about 1 + 8 × 0.5 = 5 s.
        InvokeRepeating("SpawnEnemy", 1f, spawnInterval);
    }
    
    void SpawnEnemy()
    {
        // The tick after the last spawn finds the count reached and cancels the repeat.
        if (!isSpawning || enemiesSpawned >= currentEnemyCount)
        {
            isSpawning = false;
            CancelInvoke("SpawnEnemy");
            return;
        }
        
        // 决定生成敌人类型
        GameObject enemyPrefab;
        // Random.value lies in [0, 1], so 0.7 gives roughly 70% melee enemies.
        if (Random.value < meleeEnemyPercent)
        {
            enemyPrefab = meleeEnemyPrefab;
        }
        else
        {
            enemyPrefab = rangedEnemyPrefab;
        }
        
        // 检查预制体是否存在
        if (enemyPrefab == null)
        {
            // A tick with a missing prefab spawns nothing and is not counted, so enemiesSpawned
            // counts only real instances.
            return;
        }
        
        // 生成敌人
        Vector3 spawnPosition = GetRandomSpawnPosition();
        GameObject enemy = Instantiate(enemyPrefab, spawnPosition, Quaternion.identity);
        
        currentEnemies.Add(enemy);
        enemiesSpawned++;
    }
    
    Vector3 GetRandomSpawnPosition()
    {
        Vector3 center = enemySpawnArea.position;
        // Example: centre (8, 0), width 2 and height 6 give x in [7, 9] and y in [-3, 3].
        float x = center.x + Random.Range(-spawnAreaWidth/2, spawnAreaWidth/2);
        float y = center.y + Random.Range(-spawnAreaHeight/2, spawnAreaHeight/2);
        return new Vector3(x, y, 0);
    }
    
    // 敌人被消灭时调用
    public void OnEnemyDestroyed()
    {
        // Only enemies that go through Die reach here; ones removed by ClearEnemies or the game
        // manager do not.
        enemiesRemaining--;
        
        // 清除被销毁的敌人引用
        currentEnemies.RemoveAll(enemy => enemy == null);
        
        // 检查是否所有敌人都被消灭了
        if (enemiesSpawned >= currentEnemyCount && enemiesRemaining <= 0)
        {
            OnLevelComplete();
        }
    }
    
    void OnLevelComplete()
    {
        BwGameManager.Instance.LevelWin();
    }
    
    // 清除所有敌人
    void ClearEnemies()
    {
        foreach (GameObject enemy in currentEnemies)
        {
            if (enemy != null)
            {
                Destroy(enemy);
            }
        }
        currentEnemies.Clear();
    }
    
    // 调试方法：查看当前敌人数量
    public int GetCurrentEnemyCount()
    {
        return currentEnemies.Count;
    }
    
    public int GetEnemiesRemaining()
    {
        return enemiesRemaining;
    }
}
