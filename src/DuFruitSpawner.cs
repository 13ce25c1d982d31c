/*
 * Runs a round of play. A coroutine spawns fruits at the spawner's position under the canvas.
 * Update raises the fall speed and recomputes the spawn interval once per second. Fruit
 * controllers report back through OnFruitDestroyed and ShowMatchEffect, which keeps the combo
 * count, shows a pooled correct or wrong effect for one second and asks DuGameManager for a sound.
 * StartSpawning resets the per-round values, and StopSpawning ends the coroutine and destroys the
 * fruits on screen, so each start begins again from the initial speed and interval. The first
 * instance becomes the shared Instance; later ones destroy their own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class DuFruitSpawner : MonoBehaviour
{
    // 单例模式实现
    public static DuFruitSpawner Instance { get; private set; }

    [Header("生成设置")]
    public GameObject fruitPrefab;     // 水果预制体
    public float initialSpawnInterval = 2f;  // 初始生成间隔
    public float initialFallingSpeed = 0.8f; // 初始下落速度
    public bool randomSpawn = true;    // 是否随机生成水果

    [Header("难度设置")]
    public float speedIncreaseRate = 0.1f;  // 速度增加比率
    public float maxFallingSpeed = 3f;      // 最大下落速度
    public float minSpawnInterval = 1.2f;   // 最小生成间隔
    public float safeDistanceMultiplier = 1.5f;  // 安全距离倍数
    /// <summary>
    /// Also marks where the speed ramp begins: speed rises over the remaining 60 minus this many
    /// seconds of UpdateDifficulty's fixed 60-second span.
    /// </summary>
    public float speedStabilityTime = 10f;  // 速度稳定时间（前10秒速度不变）
    
    [Header("效果预制体")]
    public GameObject correctEffectPrefab; // 正确效果预制体
    public GameObject wrongEffectPrefab;   // 错误效果预制体

    [Header("连击设置")]
    public Text comboText;           // 连击数文本
    public float comboBounceScale = 1.3f; // 连击动效缩放
    public float comboBounceSpeed = 5f;   // 连击动效速度
    
    [Header("Canvas引用")]
    public Canvas gameCanvas;        // 游戏Canvas引用

    [Header("性能优化设置")]
    public int maxActiveFruits = 8;  // 最大活跃水果数量
    /// <summary>
    /// The pool holds this many of each effect; while all of one kind are still showing, further
    /// effects of that kind are skipped until one hides.
    /// </summary>
    public int effectPoolSize = 5;   // 每种效果的对象池大小

    private bool isSpawning = false;
    private Coroutine spawnCoroutine; // 生成协程
    private float gameTimer = 0f;    // 游戏计时器
    private float currentFallingSpeed; // 当前实际下落速度
    private float currentSpawnInterval; // 当前实际生成间隔

    private int comboCount = 0;      // 当前连击数
    private Coroutine comboAnimationCoroutine; // 连击动效协程
    private Vector3 comboBaseScale = Vector3.one; // 连击文本原始缩放
    /// <summary>
    /// Raised in SpawnFruit and lowered by OnFruitDestroyed; the spawn loop compares it with
    /// maxActiveFruits.
    /// </summary>
    private int activeFruitCount = 0; // 当前活跃水果数量
    
    // 性能优化 - 效果对象池
    private GameObject[] effectPool;
    private int effectPoolIndex = 0;
    
    // 性能优化 - 难度缓存
    private float lastDifficultyUpdateTime = 0f;
    private const float DIFFICULTY_UPDATE_INTERVAL = 1f; // 每秒更新一次难度

    void Awake()
    {
        // 实现单例模式
        if (Instance == null)
        {
            Instance = this;
            // The pool is built only by the instance that claims the singleton, and before the
            // Canvas check below, which is why InitializeEffectPool looks up a Canvas on its own.
            InitializeOptimizations();
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // 验证Canvas引用
        if (gameCanvas == null)
        {
            gameCanvas = FindObjectOfType<Canvas>();
            if (gameCanvas == null)
            {
                Debug.LogError("无法找到Canvas，请手动设置");
            }
        }

        // 初始化下落速度为初始值
        currentFallingSpeed = initialFallingSpeed;
        currentSpawnInterval = initialSpawnInterval;
                
        if (comboText != null)
        {
            // The authored scale is captured before any bounce, so each animation returns to it
            // even when the previous one was cut off halfway.
            comboBaseScale = comboText.transform.localScale;
            comboText.gameObject.SetActive(false);
        }
    }
    
    private void InitializeOptimizations()
    {
        InitializeEffectPool(); // 初始化对象池
    }
    
    private void InitializeEffectPool()
    {
        // 只有在预制体存在时才初始化对象池
        if (correctEffectPrefab == null || wrongEffectPrefab == null)
        {
            return;
        }

        if (gameCanvas == null)
        {
            gameCanvas = FindObjectOfType<Canvas>();
            if (gameCanvas == null)
            {
                return;
            }
        }
        
        // Correct effects sit at 0 to size-1 and wrong effects at size to 2*size-1; with the
        // default 5 that is 0-4 and 5-9.
        effectPool = new GameObject[effectPoolSize * 2]; // 正确和错误效果各一半
        
        // 预实例化效果对象
        for (int i = 0; i < effectPoolSize; i++)
        {
            if (correctEffectPrefab != null)
            {
                effectPool[i] = Instantiate(correctEffectPrefab, gameCanvas.transform);
                effectPool[i].SetActive(false);
            }
            
            if (wrongEffectPrefab != null)
            {
                effectPool[i + effectPoolSize] = Instantiate(wrongEffectPrefab, gameCanvas.transform);
                effectPool[i + effectPoolSize].SetActive(false);
            }
        }
    }
    
    void OnDestroy()
    {
        // 清理资源和引用
        if (Instance == this)
        {
            // StopSpawning destroys live fruits, StopAllCoroutines ends pending hide-effect and
            // combo animations, then the pooled effects are destroyed.
            StopSpawning();
            StopAllCoroutines();
            CleanupEffectPool();
            Instance = null;
        }
    }
    
    private void CleanupEffectPool()
    {
        if (effectPool != null)
        {
            for (int i = 0; i < effectPool.Length; i++)
            {
                if (effectPool[i] != null)
                {
                    Destroy(effectPool[i]);
                }
            }
            effectPool = null;
        }
    }
    
    void OnApplicationQuit()
    {
        // 应用退出时清理
        StopSpawning();
    }
    
    void OnApplicationPause(bool pauseStatus)
    {
        // 应用暂停时停止生成，避免后台资源消耗
        if (pauseStatus && isSpawning)
        {
            // Stopping also destroys every fruit, so a later StartSpawning begins a fresh round
            // rather than resuming this one.
            StopSpawning();
        }
    }

    // 开始生成水果
    public void StartSpawning()
    {
        if (!isSpawning)
        {
            isSpawning = true;
            gameTimer = 0f; // 重置计时器
            currentFallingSpeed = initialFallingSpeed; // 重置速度
            currentSpawnInterval = initialSpawnInterval; // 重置生成间隔
            comboCount = 0; // 重置连击数
            activeFruitCount = 0; // 重置活跃水果计数
            // Time.time counts from application start, so with this stamp at zero the first
            // difficulty pass runs on the next frame unless the app started less than a second
            // ago.
            lastDifficultyUpdateTime = 0f; // 重置难度更新时间

            if (comboText != null)
            {
                comboText.gameObject.SetActive(false);
            }

            // The coroutine spawns its first fruit at once, before its first wait.
            spawnCoroutine = StartCoroutine(SpawnFruits()); // 启动生成协程
        }
    }

    // 停止生成水果
    public void StopSpawning()
    {
        if (isSpawning)
        {
            if (spawnCoroutine != null)
            {
                StopCoroutine(spawnCoroutine);
                spawnCoroutine = null;
            }
            
            isSpawning = false;

            // 清理现有水果对象
            CleanupExistingFruits();
        }
    }
    
    private void CleanupExistingFruits()
    {
        // 清理所有现有的水果对象
        DuFruitController[] existingFruits = FindObjectsOfType<DuFruitController>();
        if (existingFruits != null && existingFruits.Length > 0)
        {
            foreach (DuFruitController fruit in existingFruits)
            {
                if (fruit != null)
                {
                    // These fruits are destroyed directly rather than through
                    // DuFruitController.DestroyFruit, so OnFruitDestroyed is not called and the
                    // count is reset by hand below.
                    Destroy(fruit.gameObject);
                }
            }
        }
        
        activeFruitCount = 0;
    }

    void Update()
    {
        // Update方法主要用于难度调整，不处理生成逻辑
        if (!isSpawning)
            return;

        // 只更新游戏计时器
        gameTimer += Time.deltaTime;
        
        // 性能优化 - 只在必要时更新难度
        if (Time.time - lastDifficultyUpdateTime > DIFFICULTY_UPDATE_INTERVAL)
        {
            UpdateDifficulty();
            lastDifficultyUpdateTime = Time.time;
        }
    }

    /// <summary>
    /// Called about once per second from Update. Fall speed comes from elapsed time; the spawn
    /// interval is the larger of a speed-based safe gap and a linear 60-second ramp from
    /// initialSpawnInterval to minSpawnInterval. Example with default fields at 35 s: speed 1.9,
    /// average 1.9 * 1.75 = 3.325, safe gap 1.5 / 3.325 ≈ 0.45 s, ramp Lerp(2, 1.2, 0.583) ≈ 1.53
    /// s, so 1.53 s is used. The final clamp only matters when initialSpawnInterval is set below
    /// minSpawnInterval.
    /// </summary>
    void UpdateDifficulty()
    {
        // 性能优化 - 缓存计算并优化难度调整逻辑
        float gameProgress = Mathf.Min(gameTimer / 60f, 1f);
        
        // 速度逻辑：前10秒固定为初始速度，10秒后开始增加
        if (gameTimer < speedStabilityTime)
        {
            // 前10秒：速度保持不变
            currentFallingSpeed = initialFallingSpeed;
        }
        else
        {
            // 10秒后：根据剩余时间计算速度增加
            float remainingTime = 60f - speedStabilityTime;
            // With the default 10 s stability time the ramp spans 50 s; at gameTimer = 35 progress
            // is 0.5, giving 0.8 + 0.5 * (3 - 0.8) = 1.9, and from 60 s on speed stays at
            // maxFallingSpeed.
            float progressAfterStability = Mathf.Min((gameTimer - speedStabilityTime) / remainingTime, 1f);
            float speedIncrease = progressAfterStability * (maxFallingSpeed - initialFallingSpeed);
            currentFallingSpeed = initialFallingSpeed + speedIncrease;
        }
        
        // 使用平均速度进行难度计算
        float averageSpeed = currentFallingSpeed * 1.75f; // 水果平均速度倍数
        
        // 动态计算安全间隔时间，确保水果之间有足够距离
        float safeInterval = safeDistanceMultiplier / averageSpeed; // 安全间隔时间
        
        // 随着游戏时间增加，逐渐减少生成间隔（增加生成频率）
        float timeBasedInterval = Mathf.Lerp(initialSpawnInterval, minSpawnInterval, gameProgress);
        
        // 取两者中较大的值，确保安全间隔
        currentSpawnInterval = Mathf.Max(safeInterval, timeBasedInterval);
        
        // 确保生成间隔不小于最小值
        currentSpawnInterval = Mathf.Max(currentSpawnInterval, minSpawnInterval);
    }

    IEnumerator SpawnFruits()
    {
        int fruitIndex = 0;
        
        // The interval is read at each wait, so a difficulty change applies from the next wait; at
        // the fruit cap nothing spawns but the loop still waits a full interval before checking
        // again.
        while (isSpawning)
        {
            // 只有当活跃水果数量少于最大值时才生成新水果
            if (activeFruitCount < maxActiveFruits)
            {
                // 选择水果
                if (randomSpawn)
                {
                    // The int overload excludes the upper bound, giving 0 to 3.
                    fruitIndex = Random.Range(0, 4);
                }
                else
                {
                    // Starting from 0, the order is 1, 2, 3, 0, 1 and so on.
                    fruitIndex = (fruitIndex + 1) % 4;
                }

                SpawnFruit(fruitIndex);
            }
            
            // 使用当前动态计算的生成间隔
            yield return new WaitForSeconds(currentSpawnInterval);
        }
    }

    // 生成水果
    void SpawnFruit(int fruitIndex)
    {
        // 检查预制体、游戏管理器和Canvas
        if (fruitPrefab == null || DuGameManager.Instance == null || gameCanvas == null)
        {
            Debug.LogError("水果预制体、游戏管理器或Canvas为空");
            return;
        }

        // 实例化水果
        GameObject fruit = Instantiate(fruitPrefab, gameCanvas.transform);
        
        // 设置水果位置
        RectTransform fruitRect = fruit.GetComponent<RectTransform>();
        if (fruitRect != null)
        {
            RectTransform spawnerRect = GetComponent<RectTransform>();
            if (spawnerRect != null)
            {
                // Every fruit starts at the spawner's own world position.
                fruitRect.position = spawnerRect.position;
            }
            else
            {
                fruitRect.position = transform.position;
            }
        }

        // 设置水果图片
        Image fruitImage = fruit.GetComponent<Image>();
        if (fruitImage != null)
        {
            fruitImage.sprite = DuGameManager.Instance.GetFruitSprite(fruitIndex);
        }

        // 设置水果控制器参数
        DuFruitController fruitController = fruit.GetComponent<DuFruitController>();
        if (fruitController == null)
        {
            // Adds a controller when the prefab has none, so each spawned fruit still moves and
            // gets counted.
            fruitController = fruit.AddComponent<DuFruitController>();
        }
        // The fruit keeps this speed as its base; later difficulty changes only reach fruits
        // spawned afterwards.
        fruitController.Initialize(fruitIndex, currentFallingSpeed);
        
        // 增加活跃水果计数
        activeFruitCount++;
    }

    public void OnFruitDestroyed()
    {
        // 当水果被销毁时减少活跃水果计数
        if (activeFruitCount > 0)
        {
            activeFruitCount--;
        }
    }

    // 显示匹配效果
    public void ShowMatchEffect(bool isMatch, Vector3 position)
    {
        if (isMatch)
        {
            // A match extends the streak and restarts the bounce; a miss drops it to zero and
            // hides the counter.
            comboCount++;
            UpdateComboDisplay();
        }
        else
        {
            comboCount = 0;
            if (comboText != null)
            {
                comboText.gameObject.SetActive(false);
            }
        }

        // 使用对象池显示效果
        ShowEffectFromPool(isMatch, position);

        // 播放音效
        if (DuGameManager.Instance != null)
        {
            if (isMatch)
                DuGameManager.Instance.PlayCorrectSound();
            else
                DuGameManager.Instance.PlayWrongSound();
        }
    }
    
    private void ShowEffectFromPool(bool isMatch, Vector3 position)
    {
        if (effectPool == null) return;
        
        // 查找可用的效果对象
        GameObject availableEffect = null;
        // Each kind searches only its own half of the pool and takes the first inactive entry.
        int startIndex = isMatch ? 0 : effectPoolSize;
        int endIndex = isMatch ? effectPoolSize : effectPoolSize * 2;
        
        for (int i = startIndex; i < endIndex; i++)
        {
            if (effectPool[i] != null && !effectPool[i].activeInHierarchy)
            {
                availableEffect = effectPool[i];
                break;
            }
        }
        
        // 如果找到可用效果，显示它
        if (availableEffect != null)
        {
            RectTransform effectRect = availableEffect.GetComponent<RectTransform>();
            if (effectRect != null)
            {
                effectRect.position = position;
            }
            availableEffect.SetActive(true);
            
            // 启动协程显示效果并在完成后隐藏
            StartCoroutine(HideEffectAfterDelay(availableEffect, 1f));
        }
    }
    
    private IEnumerator HideEffectAfterDelay(GameObject effect, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (effect != null)
        {
            effect.SetActive(false);
        }
    }

    // 更新连击显示
    void UpdateComboDisplay()
    {
        if (comboText == null)
            return;

        // Shows, for example, ×3 after three matches in a row.
        comboText.text = "×" + comboCount;
        comboText.gameObject.SetActive(true);

        if (comboAnimationCoroutine != null)
        {
            // Stopping the running bounce first keeps two coroutines from writing the scale
            // together; the new one starts from the base scale.
            StopCoroutine(comboAnimationCoroutine);
        }
        comboAnimationCoroutine = StartCoroutine(PlayComboAnimation());
    }

    // 播放连击动效
    IEnumerator PlayComboAnimation()
    {
        float time = 0f;
        Vector3 originalScale = comboBaseScale;
        Vector3 targetScale = originalScale * comboBounceScale;

        // 放大阶段
        while (time < 0.5f)
        {
            time += Time.deltaTime;
            // Each phase lasts 0.5 s; with comboBounceScale 1.3 the text grows to 1.3 times its
            // base and shrinks back.
            float progress = Mathf.Min(time / 0.5f, 1f);
            comboText.transform.localScale = Vector3.Lerp(originalScale, targetScale, progress);
            yield return null;
        }

        // 缩小阶段
        time = 0f;
        while (time < 0.5f)
        {
            time += Time.deltaTime;
            float progress = Mathf.Min(time / 0.5f, 1f);
            comboText.transform.localScale = Vector3.Lerp(targetScale, originalScale, progress);
            yield return null;
        }

        comboText.transform.localScale = originalScale;
    }
} 
