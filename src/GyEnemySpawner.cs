/*
 * Spawns enemy prefabs for the current level and tracks the live ones until the level is cleared.
 * StartLevel resets state and then either queues the level's waves, spawning them one coroutine
 * after another with per-wave delays and intervals, or starts an endless loop that asks the level
 * manager for each wave and scales every new enemy's stats. activeEnemies is pruned both when
 * enemies report OnEnemyDied and by an Update sweep for dead or destroyed entries. In normal mode
 * the level ends when no waves are queued, none is mid-spawn and no enemies remain; this triggers
 * the game manager's victory check at most once until the next reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GyEnemySpawner : MonoBehaviour
{
    [Header("生成配置")]
    public Transform[] spawnPoints;
    /// <summary>
    /// Indexed by the integer value of GyEnemyType; GetEnemyPrefab returns null for types beyond
    /// the array.
    /// </summary>
    public GameObject[] enemyPrefabs;
    /// <summary>
    /// If unset, an "Enemies" object is created; ClearAllEnemies destroys every child of it.
    /// </summary>
    public Transform enemyParent;
    
    [Header("生成区域")]
    public Vector3 spawnAreaMin = new Vector3(8f, -3f, 0f);
    /// <summary>
    /// Together with spawnAreaMin, this bounds random positions for default spawn points and for
    /// the spawn fallback; by default the box is x 8–12, y −3–3.
    /// </summary>
    public Vector3 spawnAreaMax = new Vector3(12f, 3f, 0f);
    
    [Header("调试信息")]
    public bool showSpawnArea = true;

    /// <summary>
    /// Set by StartLevel; supplies the wave list and timeBetweenWaves.
    /// </summary>
    private GyLevelManager.LevelData currentLevelData;
    private List<GyEnemy> activeEnemies = new List<GyEnemy>();
    /// <summary>
    /// Holds waves not yet started; the wave being spawned has already been dequeued.
    /// </summary>
    private Queue<GyLevelManager.EnemyWaveData> pendingWaves = new Queue<GyLevelManager.EnemyWaveData>();
    
    private int currentWaveIndex = 0;
    /// <summary>
    /// True from the start of a wave coroutine, including its initial delay, until its last enemy
    /// spawns; completion requires it to be false.
    /// </summary>
    private bool isSpawning = false;
    /// <summary>
    /// Guards OnLevelCompleted so the victory check runs once; StopSpawning and StartLevel reset
    /// it.
    /// </summary>
    private bool levelCompleted = false;
    private bool isEndlessMode = false;
    /// <summary>
    /// Counts endless waves; it drives both the generated wave and the difficulty multiplier.
    /// </summary>
    private int endlessWaveCount = 0;
    private Coroutine endlessSpawnCoroutine;
    private Coroutine currentWaveCoroutine;

    /// <summary>
    /// A buffer reused every frame; collecting entries first and removing them afterwards avoids
    /// changing activeEnemies while scanning it.
    /// </summary>
    private readonly List<GyEnemy> enemiesToRemove = new List<GyEnemy>();
    private List<Coroutine> activeSpawnCoroutines = new List<Coroutine>();


    private void Start()
    {
        InitializeSpawner();
    }
    
    /// <summary>
    /// The sweep runs every frame, but completion is polled only in normal mode, before completion,
    /// while the game is in the InGame state.
    /// </summary>
    private void Update()
    {
        CleanupDeadEnemies();
        

        if (!isEndlessMode && !levelCompleted && 
            GyGameManager.Instance != null && 
            GyGameManager.Instance.GetCurrentState() == GyGameManager.GameState.InGame)
        {
            CheckLevelCompletion();
        }
    }
    
    private void OnDrawGizmos()
    {
        if (showSpawnArea)
        {
            DrawSpawnArea();
        }
    }
    


    private void InitializeSpawner()
    {
        if (enemyParent == null)
        {
            GameObject parentObj = new GameObject("Enemies");
            enemyParent = parentObj.transform;
        }
        

        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            CreateDefaultSpawnPoints();
        }
        

        ValidateEnemyPrefabs();
        

        levelCompleted = false;
        isSpawning = false;
        activeEnemies.Clear();
    }
    
    /// <summary>
    /// Creates three child objects at random points inside the spawn box, with z fixed at 0.
    /// </summary>
    private void CreateDefaultSpawnPoints()
    {

        spawnPoints = new Transform[3];
        
        for (int i = 0; i < 3; i++)
        {
            GameObject spawnPointObj = new GameObject($"SpawnPoint_{i}");
            spawnPointObj.transform.SetParent(transform);
            spawnPointObj.transform.position = new Vector3(
                Random.Range(spawnAreaMin.x, spawnAreaMax.x),
                Random.Range(spawnAreaMin.y, spawnAreaMax.y),
                0f
            );
            spawnPoints[i] = spawnPointObj.transform;
        }
    }

    private void ValidateEnemyPrefabs()
    {
        // Fewer than five prefabs only logs a warning; spawning a type without a prefab later
        // fails with an error and spawns nothing.
        if (enemyPrefabs == null || enemyPrefabs.Length < 5)
        {
            Debug.LogWarning("GyEnemySpawner: 敌人预制体数量不足！需要5个预制体对应5种敌人类型。");
        }
    }
    

    /// <summary>
    /// Old coroutines are stopped and enemies cleared first, so waves from the previous level
    /// cannot keep spawning into the new one.
    /// </summary>
    public void StartLevel(int levelNumber)
    {
        StopSpawning();
        ClearAllEnemies();
        
        GyLevelManager levelManager = GyGameManager.Instance?.levelManager;
        if (levelManager != null)
        {
            currentLevelData = levelManager.GetLevel(levelNumber);
            levelManager.SetCurrentLevel(levelNumber);
        }
        
        if (currentLevelData == null)
        {
            Debug.LogError($"无法获取关卡 {levelNumber} 的数据！");
            return;
        }
        
        isEndlessMode = currentLevelData.isEndless;
        currentWaveIndex = 0;
        levelCompleted = false;
        

        if (isEndlessMode)
        {
            StartEndlessMode();
        }
        else
        {
            StartNormalLevel();
        }
    }
    
    private void StartNormalLevel()
    {

        // The level's waves are queued in list order and started one at a time by StartNextWave.
        pendingWaves.Clear();
        foreach (var waveData in currentLevelData.enemyWaves)
        {
            pendingWaves.Enqueue(waveData);
        }
        

        StartNextWave();
    }

    /// <summary>
    /// Public so it can be entered directly; the wave count restarts at 0 and any running endless
    /// loop is replaced.
    /// </summary>
    public void StartEndlessMode()
    {
        isEndlessMode = true;
        endlessWaveCount = 0;
        

        if (endlessSpawnCoroutine != null)
        {
            StopCoroutine(endlessSpawnCoroutine);
        }
        
        endlessSpawnCoroutine = StartCoroutine(EndlessSpawnCoroutine());
    }
    
    private void StartNextWave()
    {
        // With no waves left, the level completes here only if nothing is alive; otherwise
        // OnEnemyDied or the Update poll finishes it later.
        if (pendingWaves.Count == 0)
        {
            if (activeEnemies.Count == 0)
            {
                OnLevelCompleted();
            }
            return;
        }
        
        var waveData = pendingWaves.Dequeue();
        currentWaveIndex++;
        

        if (currentWaveCoroutine != null)
        {
            StopCoroutine(currentWaveCoroutine);
        }
        
        currentWaveCoroutine = StartCoroutine(SpawnWaveCoroutine(waveData));
    }

    /// <summary>
    /// Example timeline: delay 1, count 3, interval 0.5 and timeBetweenWaves 2 spawn at 1, 1.5 and
    /// 2 s, clear isSpawning at 2 s and start the next wave at 4 s. There is no wait after the last
    /// spawn.
    /// </summary>
    private IEnumerator SpawnWaveCoroutine(GyLevelManager.EnemyWaveData waveData)
    {
        isSpawning = true;
        

        if (waveData.delayBeforeSpawn > 0)
        {
            yield return new WaitForSeconds(waveData.delayBeforeSpawn);
        }
        

        for (int i = 0; i < waveData.count; i++)
        {
            SpawnEnemy(waveData.enemyType);
            

            if (i < waveData.count - 1 && waveData.spawnInterval > 0)
            {
                yield return new WaitForSeconds(waveData.spawnInterval);
            }
        }
        
        isSpawning = false;
        

        if (currentLevelData.timeBetweenWaves > 0)
        {
            yield return new WaitForSeconds(currentLevelData.timeBetweenWaves);
        }
        

        // Chaining from inside the coroutine keeps waves strictly sequential.
        StartNextWave();
    }
    
    private IEnumerator EndlessSpawnCoroutine()
    {
        // The loop ends only when isEndlessMode is false at the top of an iteration; StopSpawning
        // also stops the coroutine outright.
        while (isEndlessMode)
        {
            endlessWaveCount++;
            

            GyLevelManager levelManager = GyGameManager.Instance?.levelManager;
            if (levelManager != null)
            {

                var endlessWave = levelManager.GenerateEndlessWave(endlessWaveCount);
                
                for (int i = 0; i < endlessWave.count; i++)
                {
                    SpawnEnemy(endlessWave.enemyType);
                    

                    if (i < endlessWave.count - 1)
                    {
                        yield return new WaitForSeconds(endlessWave.spawnInterval);
                    }
                }
                

                // Both the wave size and the pause come from the level manager, keyed by the
                // running wave count.
                float waitTime = levelManager.GetEndlessTimeBetweenWaves(endlessWaveCount);
                yield return new WaitForSeconds(waitTime);
            }
            else

            {
                // Without a level manager it retries every 3 s, and the wave count still advances.
                yield return new WaitForSeconds(3f);
            }
        }
    }

    /// <summary>
    /// Resolves the prefab, picks a position, instantiates under enemyParent, then configures the
    /// enemy before its Start runs and tracks it.
    /// </summary>
    private void SpawnEnemy(GyEnemyType enemyType)
    {

        GameObject enemyPrefab = GetEnemyPrefab(enemyType);
        if (enemyPrefab == null)
        {
            Debug.LogError($"找不到敌人类型 {enemyType} 的预制体！");
            return;
        }
        
    
        Vector3 spawnPosition = GetRandomSpawnPosition();
        
    
        GameObject enemyObj = Instantiate(enemyPrefab, spawnPosition, Quaternion.identity, enemyParent);
        

        GyEnemy enemy = enemyObj.GetComponent<GyEnemy>();
        if (enemy != null)
        {

            if (isEndlessMode)
            {
                // Wave 3 gives 1 + 3 × 0.1 = 1.3, so a 100-health enemy spawns with 130.
                float difficultyMultiplier = 1f + (endlessWaveCount * 0.1f);
                enemy.SetDifficultyMultiplier(difficultyMultiplier);
            }
            
  
            // The player is looked up by tag on each spawn and handed to the enemy so it has a
            // target immediately.
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                enemy.SetPlayer(player.transform);
            }


            activeEnemies.Add(enemy);
        }
        else
        {
            Debug.LogError($"敌人预制体 {enemyPrefab.name} 没有GyEnemy组件！");
            Destroy(enemyObj);
        }
    }
    
    private GameObject GetEnemyPrefab(GyEnemyType enemyType)
    {
        // A type with value 2 maps to enemyPrefabs[2]; a null entry is returned as null, and
        // SpawnEnemy logs it.
        int index = (int)enemyType; 

        if (enemyPrefabs != null && index >= 0 && index < enemyPrefabs.Length)
        {
            GameObject prefab = enemyPrefabs[index];
            
            if (prefab != null && prefab.GetComponent<GyEnemy>() == null)
            {
                Debug.LogError($"敌人预制体 {prefab.name} 缺少GyEnemy组件！请检查enemyPrefabs数组配置。");
                return null;
            }
            
            return prefab;
        }

        return null;
    }
    
    private Vector3 GetRandomSpawnPosition()
    {

        if (spawnPoints != null && spawnPoints.Length > 0)
        {
            // Random.Range with ints excludes the upper bound, so any index is valid; a null entry
            // falls back to a random point in the box.
            Transform spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Length)];
            if (spawnPoint != null)
            {
                return spawnPoint.position;
            }
        }
        

        return new Vector3(
            Random.Range(spawnAreaMin.x, spawnAreaMax.x),
            Random.Range(spawnAreaMin.y, spawnAreaMax.y),
            0f
        );
    }


    /// <summary>
    /// Removes the enemy right away, then checks completion 0.5 s later rather than at once.
    /// </summary>
    public void OnEnemyDied(GyEnemy enemy)
    {
        if (activeEnemies.Contains(enemy))
        {
            activeEnemies.Remove(enemy);
        }
        

        if (!isEndlessMode && !levelCompleted)
        {
            StartCoroutine(DelayedLevelCompletionCheck());
        }
    }
    
    private IEnumerator DelayedLevelCompletionCheck()
    {

        yield return new WaitForSeconds(0.5f);
        CheckLevelCompletion();
    }
    
    private void CleanupDeadEnemies()
    {
        enemiesToRemove.Clear();
        
        for (int i = 0; i < activeEnemies.Count; i++)
        {
            // A null check catches destroyed enemies as well as ones flagged dead that are still
            // waiting for their delayed destroy.
            if (activeEnemies[i] == null || activeEnemies[i].IsDead())
            {
                enemiesToRemove.Add(activeEnemies[i]);
            }
        }
        
        for (int i = 0; i < enemiesToRemove.Count; i++)
        {
            activeEnemies.Remove(enemiesToRemove[i]);
        }
    }

    /// <summary>
    /// Destroys tracked enemies and then every child of enemyParent, which also catches objects no
    /// longer in the list.
    /// </summary>
    public void ClearAllEnemies()
    {

        foreach (GyEnemy enemy in activeEnemies)
        {
            if (enemy != null && enemy.gameObject != null)
            {
                Destroy(enemy.gameObject);
            }
        }
        activeEnemies.Clear();
        

        if (enemyParent != null)
        {
            foreach (Transform child in enemyParent)
            {
                if (child != null)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }


    private void CheckLevelCompletion()
    {

        // Completion needs the queue empty, no wave mid-spawn and no tracked enemies.
        if (pendingWaves.Count == 0 && !isSpawning && activeEnemies.Count == 0)
        {
            OnLevelCompleted();
        }
    }
    
    private void OnLevelCompleted()
    {
        if (levelCompleted) return;
        
        levelCompleted = true;

        if (GyGameManager.Instance != null)
        {
            GyGameManager.Instance.CheckVictoryCondition();
        }
    }


    /// <summary>
    /// Stops all spawning coroutines and resets wave state, including the endless flag and
    /// levelCompleted; enemies already spawned are left alive.
    /// </summary>
    public void StopSpawning()
    {
        isSpawning = false;
        

        if (currentWaveCoroutine != null)
        {
            StopCoroutine(currentWaveCoroutine);
            currentWaveCoroutine = null;
        }
        
        if (endlessSpawnCoroutine != null)
        {
            StopCoroutine(endlessSpawnCoroutine);
            endlessSpawnCoroutine = null;
        }
        

        foreach (Coroutine coroutine in activeSpawnCoroutines)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }
        activeSpawnCoroutines.Clear();
        

        pendingWaves.Clear();
        isEndlessMode = false;
        endlessWaveCount = 0;
        currentWaveIndex = 0;
        levelCompleted = false;
    }

    public bool AllEnemiesDefeated()
    {
        // Uses the same condition as CheckLevelCompletion, without triggering completion.
        return activeEnemies.Count == 0 && pendingWaves.Count == 0 && !isSpawning;
    }
    
    public int GetActiveEnemyCount()
    {
        return activeEnemies.Count;
    }

    public bool IsEndlessMode()
    {
        return isEndlessMode;
    }

    /// <summary>
    /// Sweeps first, then returns a copy so callers cannot alter the internal list.
    /// </summary>
    public List<GyEnemy> GetActiveEnemies()
    {
        CleanupDeadEnemies();
        return new List<GyEnemy>(activeEnemies);
    }


    private void DrawSpawnArea()
    {

        Gizmos.color = Color.red;
        // The gizmo box is centered between the two corners, with their difference as its size.
        Vector3 center = (spawnAreaMin + spawnAreaMax) * 0.5f;
        Vector3 size = spawnAreaMax - spawnAreaMin;
        Gizmos.DrawWireCube(center, size);
        

        if (spawnPoints != null)
        {
            Gizmos.color = Color.yellow;
            foreach (Transform spawnPoint in spawnPoints)
            {
                if (spawnPoint != null)
                {
                    Gizmos.DrawWireSphere(spawnPoint.position, 0.5f);
                }
            }
        }
    }


    /// <summary>
    /// Editor context-menu helpers for spawning and clearing by hand.
    /// </summary>
    [ContextMenu("测试生成基础敌人")]
    public void TestSpawnBasicEnemy()
    {
        SpawnEnemy(GyEnemyType.Basic);
    }
    
    [ContextMenu("清理所有敌人")]
    public void TestClearAllEnemies()
    {
        ClearAllEnemies();
    }
}
