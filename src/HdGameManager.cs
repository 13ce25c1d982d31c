/*
 * Runs the game: it holds the state and score, spawns the fruit the player moves and drops,
 * performs merges and decides win and game over, as a scene singleton reached through Instance.
 * StartGame clears the board and spawns a held fruit. The input script moves that fruit and calls
 * DropCurrentFruit, which releases it and spawns the next one a second later while the state is
 * still Playing. Touching fruits call MergeFruits, which scores the pair, plays effects, replaces
 * both with the next type and calls WinGame on the first watermelon. Update polls fruit heights
 * for game over.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HdGameManager : MonoBehaviour
{
    // 单例实例
    public static HdGameManager Instance { get; private set; }

    // 游戏状态
    public enum GameState
    {
        MainMenu,
        Playing,
        GameOver,
        WinGame
    }
    /// <summary>
    /// Set to MainMenu in Awake; only Playing lets delayed spawning, moving and the game-over check
    /// proceed.
    /// </summary>
    public GameState CurrentState { get; private set; }
    
    // 计分相关
    private int currentScore;
    
    // 水果预制体
    public GameObject[] fruitPrefabs;
    
    // 当前控制的水果
    private GameObject currentFruit;
    private HdFruit.FruitType currentFruitType;
    /// <summary>
    /// Type shown as the next-fruit preview. Awake stores the out-of-enum value 99 as a marker that
    /// no preview exists yet.
    /// </summary>
    private HdFruit.FruitType nextFruitType;

    // 顶部边界，水果超过此高度则游戏结束
    public float topBoundary = 7f; 

    // 水果生成位置
    public Transform spawnPoint;
    
    // UI相关引用
    public HdUIController uiController;
    
    // 分数管理器
    public HdScoreManager scoreManager;
    
    // 输入控制器引用
    public HdInputController inputController;
    
    // 音效
    public AudioClip mergeSound;
    public AudioClip gameOverSound;
    public AudioClip winSound;
    private AudioSource audioSource;
    
    // 标记是否已经生成过西瓜
    private bool watermelonCreated = false;
    
    /// <summary>
    /// Types that are always in the random pool.
    /// </summary>
    [Header("水果生成概率")]
    public HdFruit.FruitType[] initialFruitTypes = new HdFruit.FruitType[] { 
        HdFruit.FruitType.Grape, 
        HdFruit.FruitType.Cherry, 
        HdFruit.FruitType.Orange 
    };
    
    /// <summary>
    /// Pairs by index with unlockedFruitTypes: reaching scoreThresholds[i] adds
    /// unlockedFruitTypes[i], and extra entries in the longer array are ignored.
    /// </summary>
    public int[] scoreThresholds = new int[] {
        200,    // 达到200分解锁Lemon
        500     // 达到500分解锁Kiwi
    };
    
    public HdFruit.FruitType[] unlockedFruitTypes = new HdFruit.FruitType[] { 
        HdFruit.FruitType.Lemon, 
        HdFruit.FruitType.Kiwi 
    };
    
    // 连续生成类型记录
    private HdFruit.FruitType lastGeneratedType = HdFruit.FruitType.Grape;
    /// <summary>
    /// Streak counter that GetRandomFruitType uses to stop one type from coming up too often.
    /// </summary>
    private int sameTypeCount = 0;
    
    // 清理标记
    private bool isCleanedUp = false;
    
    // 缓存
    private List<HdFruit.FruitType> cachedAvailableFruits;
    private List<HdFruit.FruitType> cachedDifferentTypes;
    private HdFruit[] cachedFruitsArray;
    private int lastFruitCount = 0;
    private float lastGameOverCheckTime = 0f;
    /// <summary>
    /// Seconds between game-over scans, each of which searches the scene for every fruit.
    /// </summary>
    private float gameOverCheckInterval = 0.2f;     // 检查间隔
    
    void Awake()
    {
        // 单例模式
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A duplicate manager destroys its object and returns, so it never sets up audio or
            // lists, and the first instance stays as Instance.
            Destroy(gameObject);
            return;
        }
        
        
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        
        // 初始化游戏状态
        CurrentState = GameState.MainMenu;

        // 初始化下一个水果类型
        nextFruitType = (HdFruit.FruitType)99;
        
        // 初始化缓存
        InitializeCachedLists();
    }

    private void InitializeCachedLists()
    {
        cachedAvailableFruits = new List<HdFruit.FruitType>(10);
        cachedDifferentTypes = new List<HdFruit.FruitType>(10);
    }
    
    // 开始游戏
    public void StartGame()
    {
        CurrentState = GameState.Playing;
        currentScore = 0;
        watermelonCreated = false; // 重置西瓜生成标记
        lastGameOverCheckTime = Time.time; // 旧水果在本帧末才销毁，首次检查等一个间隔
        
        // 更新UI
        if (uiController != null)
        {
            uiController.UpdateScore(currentScore);
            uiController.ShowGamePanel();
        }
        else
        {
            // Without an assigned UI controller, one is looked up in the scene and kept for later
            // calls.
            uiController = FindObjectOfType<HdUIController>();
            if (uiController != null)
            {
                uiController.UpdateScore(currentScore);
                uiController.ShowGamePanel();
            }
        }
        
        // Removes leftover fruits and resets currentFruit so that SpawnNewFruit is not blocked by
        // an old held fruit.
        ClearAllFruits();
        SpawnNewFruit();
    }

    // 清除所有水果
    private void ClearAllFruits()
    {
        cachedFruitsArray = FindObjectsOfType<HdFruit>();
        for (int i = 0; i < cachedFruitsArray.Length; i++)
        {
            if (cachedFruitsArray[i] != null)
            {
                // Destroy takes effect at the end of the frame, so a scene search later in the
                // same frame still returns these fruits.
                Destroy(cachedFruitsArray[i].gameObject);
            }
        }
        currentFruit = null;
        cachedFruitsArray = null;
    }
    
    // 游戏结束
    public void GameOver()
    {
        CurrentState = GameState.GameOver;
        
        // 显示游戏结束面板
        if (uiController != null)
        {
            uiController.ShowGameOverPanel();
        }
        
        // 播放游戏结束音效
        if (audioSource != null && gameOverSound != null)
        {
            audioSource.PlayOneShot(gameOverSound);
        }
    }
    
    // 赢得游戏（达成西瓜）
    public void WinGame()
    {
        CurrentState = GameState.WinGame;
        
        if (uiController != null)
        {
            uiController.ShowWinPanel();
        }
        
        // 播放胜利音效
        if (audioSource != null && winSound != null)
        {
            audioSource.PlayOneShot(winSound);
        }
    }
    
    // 生成新水果
    public void SpawnNewFruit()
    {
        // Only one fruit is held at a time; a call while one is held does nothing.
        if (currentFruit != null) return;
        
        if (fruitPrefabs == null || fruitPrefabs.Length == 0)
        {
            Debug.LogError("没有设置水果预制体！");
            return;
        }
        
        if (spawnPoint == null)
        {
            Debug.LogError("没有设置水果生成点！");
            return;
        }

        // 如果没有下一个水果，随机生成当前水果
        if (nextFruitType == (HdFruit.FruitType)99)
        {
            // On the first spawn no preview exists, so the held type is drawn directly; after that
            // the previous preview becomes the held fruit. StartGame does not reset nextFruitType,
            // so after a restart the last preview is used.
            currentFruitType = GetRandomFruitType();
        }
        else
        {
            currentFruitType = nextFruitType;
        }

        // 随机生成下一个水果类型用于预显示
        nextFruitType = GetRandomFruitType();
        
        // 更新UI上的下一个水果显示
        if (uiController != null)
        {
            uiController.UpdateNextFruit(nextFruitType);
        }
        
        // 确保水果类型在预制体数组范围内
        int prefabIndex = (int)currentFruitType;
        // Prefabs are indexed by enum value. A type without a prefab spawns the first prefab, and
        // that prefab's own fruitType then decides how it merges.
        if (prefabIndex >= fruitPrefabs.Length)
        {
            prefabIndex = 0;
        }
        
        try
        {
            // 实例化新水果
            currentFruit = Instantiate(fruitPrefabs[prefabIndex], spawnPoint.position, Quaternion.identity);
            
            // 记录最后生成的水果类型
            lastGeneratedType = currentFruitType;
            
            // 获取水果脚本并设置为控制状态
            HdFruit fruitComponent = currentFruit.GetComponent<HdFruit>();
            if (fruitComponent != null)
            {
                // Freezes the new fruit at the spawn point until it is dropped.
                fruitComponent.SetControlled(true);
            }
        }
        catch (System.Exception e)
        {
            // Errors are logged, not thrown. If Instantiate fails, currentFruit stays null and the
            // next SpawnNewFruit call tries again.
            Debug.LogError("生成水果时发生错误: " + e.Message);
        }
    }
    
    // 获取随机水果类型
    private HdFruit.FruitType GetRandomFruitType()
    {
        // 重用列表而不是创建新列表
        cachedAvailableFruits.Clear();
        // The pool is rebuilt on every call from the current score; at 350 points it holds Grape,
        // Cherry, Orange and Lemon.
        cachedAvailableFruits.AddRange(initialFruitTypes);
        
        // 检查解锁条件并添加新水果类型
        for (int i = 0; i < scoreThresholds.Length && i < unlockedFruitTypes.Length; i++)
        {
            // Contains keeps a type listed in both arrays from being added twice.
            if (currentScore >= scoreThresholds[i] && !cachedAvailableFruits.Contains(unlockedFruitTypes[i]))
            {
                cachedAvailableFruits.Add(unlockedFruitTypes[i]);
            }
        }
        
        // 连续相同类型逻辑
        if (lastGeneratedType == nextFruitType)
        {
            // The streak grows when the last spawned type equals the current preview at the time
            // of the call, and resets to zero otherwise.
            sameTypeCount++;
        }
        else
        {
            sameTypeCount = 0;
        }
        
        // After three such repeats, and only when the pool has more than one type, the draw
        // excludes lastGeneratedType; otherwise the plain draw below runs.
        if (sameTypeCount >= 3 && cachedAvailableFruits.Count > 1)
        {
            cachedDifferentTypes.Clear();
            for (int i = 0; i < cachedAvailableFruits.Count; i++)
            {
                if (cachedAvailableFruits[i] != lastGeneratedType)
                {
                    cachedDifferentTypes.Add(cachedAvailableFruits[i]);
                }
            }
            
            if (cachedDifferentTypes.Count > 0)
            {
                return cachedDifferentTypes[UnityEngine.Random.Range(0, cachedDifferentTypes.Count)];
            }
        }
        
        // The integer overload of Random.Range excludes the upper bound, so the draw covers
        // exactly the indices of the pool.
        return cachedAvailableFruits[UnityEngine.Random.Range(0, cachedAvailableFruits.Count)];
    }
    
    // 放下当前水果
    public void DropCurrentFruit()
    {
        if (currentFruit == null) return;
        
        // 获取水果脚本并设置为释放状态
        HdFruit fruitComponent = currentFruit.GetComponent<HdFruit>();
        if (fruitComponent == null)
        {
            // A prefab without HdFruit cannot be released, so it is removed and replaced at once
            // without the delay.
            Destroy(currentFruit);
            currentFruit = null;
            SpawnNewFruit();
            return;
        }
        
        fruitComponent.SetControlled(false);
        
        // 播放掉落音效
        if (HdEffectsManager.Instance != null)
        {
            HdEffectsManager.Instance.PlayDropSound();
        }
        
        // Cleared before the delay, so moves and drops are ignored until the next fruit appears.
        currentFruit = null;
        
        // 1秒后生成新水果
        StartCoroutine(SpawnNewFruitWithDelay(1f));
    }
    
    // 延迟生成新水果
    private System.Collections.IEnumerator SpawnNewFruitWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // A game over or win during the delay cancels the spawn, and if a restart has already
        // spawned a fruit, SpawnNewFruit returns early.
        if (CurrentState == GameState.Playing)
        {
            SpawnNewFruit();
        }
    }
    
    // 合成水果
    public void MergeFruits(HdFruit fruit1, HdFruit fruit2)
    {
        if (fruit1 == null || fruit2 == null) return;
        
        // 计算合成点坐标
        Vector3 mergePosition = (fruit1.transform.position + fruit2.transform.position) / 2;
        
        // 获取合成前的水果类型和积分值
        HdFruit.FruitType oldType = fruit1.fruitType;
        // Score and effect use the old type: two Lemons (20 points in HdFruit's table) add 20 once
        // and make a Kiwi.
        HdFruit.FruitType newType = HdFruit.GetNextFruitType(oldType);
        int pointsEarned = fruit1.scoreValue;
        
        // 增加得分
        AddScore(pointsEarned);
        
        // 播放视觉效果
        if (HdEffectsManager.Instance != null)
        {
            HdEffectsManager.Instance.PlayMergeEffect(mergePosition, oldType);
        }
        
        // 销毁旧水果
        Destroy(fruit1.gameObject);
        Destroy(fruit2.gameObject);
        
        // 创建合成后的新水果，超出预制体范围时使用最后一个
        int newPrefabIndex = (int)newType;
        // A missing prefab here falls back to the last one, while SpawnNewFruit falls back to the
        // first.
        if (newPrefabIndex >= fruitPrefabs.Length)
        {
            newPrefabIndex = fruitPrefabs.Length - 1;
        }
        Instantiate(fruitPrefabs[newPrefabIndex], mergePosition, Quaternion.identity);
        
        if (HdEffectsManager.Instance != null) 
        {
            // 根据水果等级调整震动强度 - 等级越高震动越强
            float shakeMagnitude = 0.05f * ((int)newType + 1) * 0.1f;
            // Magnitude grows with the new level: Orange (2) gives 0.05 × 3 × 0.1 = 0.015, and
            // Watermelon (10) gives 0.055.
            HdEffectsManager.Instance.ShakeCamera(0.1f, shakeMagnitude);
        }
        
        // 如果生成了西瓜，游戏胜利
        if (newType == HdFruit.FruitType.Watermelon && !watermelonCreated)
        {
            // Only the first watermelon of a game wins, and StartGame resets the flag.
            watermelonCreated = true; // 标记已经生成过西瓜
            WinGame();
        }
    }
    
    // 增加分数
    public void AddScore(int points)
    {
        // The running total also drives fruit unlocks in GetRandomFruitType.
        currentScore += points;
        
        // 更新UI上的分数
        if (uiController != null)
        {
            uiController.UpdateScore(currentScore);
        }
        else
        {
            // 尝试重新查找UI控制器
            uiController = FindObjectOfType<HdUIController>();
            if (uiController != null)
            {
                uiController.UpdateScore(currentScore);
            }
        }
        
        // 更新分数管理器中的分数
        if (scoreManager != null)
        {
            scoreManager.UpdateScore(currentScore);
        }
    }
    
    // 重新开始游戏
    public void RestartGame()
    {
        // StartGame runs ClearAllFruits again itself.
        ClearAllFruits();
        StartGame();
    }
    
    // 移动当前水果
    public void MoveCurrentFruit(float horizontalInput)
    {
        if (currentFruit == null || CurrentState != GameState.Playing) return;
        
        // 计算移动后的位置
        Vector3 newPosition = currentFruit.transform.position;
        // Input is a speed in units per second. At 60 fps, 3 × 0.0167 s moves 0.05 units, and the
        // result is kept between x -4.5 and 4.5.
        newPosition.x += horizontalInput * Time.deltaTime;
        newPosition.x = Mathf.Clamp(newPosition.x, -4.5f, 4.5f); // 限制在游戏区域内
        currentFruit.transform.position = newPosition;
    }
    
    // 游戏结束检查
    public void CheckGameOver()
    {
        // Limits the scene search to once per gameOverCheckInterval.
        if (Time.time - lastGameOverCheckTime < gameOverCheckInterval) return;
        lastGameOverCheckTime = Time.time;

        cachedFruitsArray = FindObjectsOfType<HdFruit>();
        
        for (int i = 0; i < cachedFruitsArray.Length; i++)
        {
            // The held fruit is excluded, so only released fruits above topBoundary end the game,
            // and the first one found stops the scan.
            if (cachedFruitsArray[i].gameObject != currentFruit && 
                cachedFruitsArray[i].transform.position.y > topBoundary)
            {
                GameOver();
                return;
            }
        }
    }
    
    void Update()
    {
        if (CurrentState == GameState.Playing)
        {
            CheckGameOver();
        }
    }

    public GameObject GetCurrentFruit()
    {
        return currentFruit;
    }
    
    // 场景卸载时的清理
    private void OnDestroy()
    {
        CleanUp();
    }

    private void OnApplicationQuit()
    {
        CleanUp();
    }

    public void CleanUp()
    {
        if (isCleanedUp) return;
        isCleanedUp = true;

        // Cancels a pending delayed spawn.
        StopAllCoroutines();
        
        // Only the registered instance clears Instance.
        if (Instance == this)
        {
            Instance = null;
        }

        // 清理列表
        if (cachedAvailableFruits != null)
        {
            cachedAvailableFruits.Clear();
            cachedAvailableFruits = null;
        }

        if (cachedDifferentTypes != null)
        {
            cachedDifferentTypes.Clear();
            cachedDifferentTypes = null;
        }

        // 清理游戏对象
        ClearAllFruits();
        
        // 清理引用
        currentFruit = null;
        cachedFruitsArray = null;
    }
}
