/*
 * Runs a pair-matching level loop as a scene singleton. StartNewGame, StartNextLevel and
 * RestartCurrentLevel all go through StartLevel, which clears the previous level, derives the type
 * count and scale from the level number, spawns two pattern objects per chosen sprite and spreads
 * them out without overlap. Patterns report back through IsValidConnection and
 * OnPatternsConnected, which count pairs and switch to Victory once the count reaches the pair
 * total; OnGameFailed is the other way out of Playing. Both end states stop coroutines, stop the
 * line manager's drawing and hand off to the UI manager, while one AudioSource plays effects and a
 * child AudioSource loops the music.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 游戏流程管理者
/// 核心控制器，管理游戏状态、物体生成和碰撞交互
/// </summary>
public class eldavioGameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake and cleared in OnDestroy; any later copy destroys its
    /// own GameObject.
    /// </summary>
    public static eldavioGameManager Instance { get; private set; }

    [Header("图案设置")]
    [SerializeField] private GameObject patternPrefab; // 图案预制体
    [SerializeField] private Transform patternContainer; // 图案容器
    /// <summary>
    /// Each array index becomes the type id handed to a pattern, so the array length also caps how
    /// many types a level can use.
    /// </summary>
    [SerializeField] private Sprite[] animalSprites; // 动物精灵数组（至少8个）
    /// <summary>
    /// Level 1 uses this many types; each later level adds typesIncreasePerLevel, capped by the
    /// sprite count and by 8.
    /// </summary>
    [SerializeField] private int basePatternTypesCount = 3; // 基础关卡的图案种类数量
    [SerializeField] private float basePatternScale = 1.0f; // 基础关卡的图案缩放大小（以1.0为基准）

    [Header("布局设置")]
    [SerializeField] private Vector2 gameAreaSize = new Vector2(20f, 10f);
    /// <summary>
    /// Minimum centre-to-centre distance between random positions; a value too large for the area
    /// pushes placement into the grid fallback.
    /// </summary>
    [SerializeField] private float patternSpacing = 2.5f;
    /// <summary>
    /// Random tries per pattern before GenerateRandomPosition gives up and uses a grid slot
    /// instead.
    /// </summary>
    [SerializeField] private int maxRandomAttempts = 100;
    /// <summary>
    /// Trimmed from each side only when the area comes from the camera, never from a manually set
    /// gameAreaSize.
    /// </summary>
    [SerializeField] private float areaMargin = 1.0f;

    [Header("游戏设置")]
    [SerializeField] private float patternMoveSpeed = 5f; // 图案移动速度
    [SerializeField] private float rotationSpeed = 360f; // 图案旋转速度

    [Header("关卡设置")]
    [SerializeField] private int typesIncreasePerLevel = 1; // 每关增加的图案种类数量
    /// <summary>
    /// With base 1.0 and 0.05 per level, level 5 gives 1.0 - 4 * 0.05 = 0.8; the scale reaches the
    /// 0.5 floor at level 11 and stays there.
    /// </summary>
    [SerializeField] private float scaleDecreasePerLevel = 0.05f; // 每关缩小的尺寸（用于增加难度）
    [SerializeField] private float minPatternScale = 0.5f; // 图案最小缩放（防止过小）

    [Header("音效设置")]
    [SerializeField] private AudioClip connectSound; // 连接音效
    [SerializeField] private AudioClip failSound; // 失败音效
    [SerializeField] private AudioClip victorySound; // 胜利音效
    [SerializeField] private AudioClip backgroundMusic; // 背景音乐
    [Range(0f, 1f)]
    [SerializeField] private float bgmVolume = 0.5f; // 背景音乐音量

    // 游戏状态管理
    public enum GameState { Menu, Playing, Victory, Failed }
    /// <summary>
    /// Menu until a level starts, Playing while pairs are matched, then Victory or Failed; Cleanup
    /// puts it back to Menu.
    /// </summary>
    private GameState currentState;

    // 存储场景中的图案信息
    private List<eldavioPattern> allPatterns = new List<eldavioPattern>();
    /// <summary>
    /// Groups the two spawned patterns under their sprite index; rebuilt in GeneratePatterns and
    /// emptied in Cleanup.
    /// </summary>
    private Dictionary<int, List<eldavioPattern>> patternsByType = new Dictionary<int, List<eldavioPattern>>();

    // 音效播放器
    private AudioSource audioSource; // 音效（一次性播放）
    private AudioSource bgmAudioSource; // 背景音乐（循环播放）

    // 游戏进度追踪
    private int connectedPairsCount = 0;
    /// <summary>
    /// Equals the number of types spawned, since each type yields exactly one pair.
    /// </summary>
    private int totalPairsCount = 0;
    private int patternTypesCount = 0; // 当前关卡的图案种类数量
    private float currentPatternScale = 1.0f; // 当前关卡的图案缩放大小
    /// <summary>
    /// Survives Cleanup, so RestartCurrentLevel replays the same level; only StartNewGame sets it
    /// back to 1.
    /// </summary>
    private int currentLevel = 1; // 当前关卡编号（从1开始）

    /// <summary>
    /// The singleton check comes first so a duplicate returns before it creates a second pair of
    /// audio sources.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Reuses an AudioSource already on this object for one-shot effects, adding one only if
        // none exists.
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        // 创建背景音乐播放器
        GameObject bgmObject = new GameObject("BGM_AudioSource");
        // The music source sits on a child object so its looping and volume stay apart from the
        // effects source, and it is destroyed along with this manager.
        bgmObject.transform.SetParent(transform);
        bgmAudioSource = bgmObject.AddComponent<AudioSource>();
        bgmAudioSource.loop = true;
        bgmAudioSource.playOnAwake = false;
        bgmAudioSource.volume = bgmVolume;
    }

    private void Start()
    {
        // Nothing is spawned until one of the public start methods is called.
        currentState = GameState.Menu;
    }

    #region 游戏流程管理

    /// <summary>
    /// 开始新游戏（从第1关开始）
    /// </summary>
    public void StartNewGame()
    {
        currentLevel = 1; // 重置关卡
        StartLevel(currentLevel);
    }

    /// <summary>
    /// 进入下一关
    /// </summary>
    public void StartNextLevel()
    {
        // No upper bound here; the raised number goes straight into CalculateLevelDifficulty,
        // which clamps the type count and scale.
        currentLevel++;
        StartLevel(currentLevel);
    }

    /// <summary>
    /// 重新开始当前关卡
    /// </summary>
    public void RestartCurrentLevel()
    {
        StartLevel(currentLevel);
    }

    /// <summary>
    /// 开始指定关卡
    /// </summary>
    private void StartLevel(int level)
    {
        // 先清理旧关卡的物体，避免叠加
        Cleanup();
        
        // 根据关卡计算难度参数
        CalculateLevelDifficulty(level);

        // 生成图案
        GeneratePatterns();

        // Playing is set only after spawning and layout, and OnPatternsConnected and OnGameFailed
        // act only in Playing.
        currentState = GameState.Playing;
        connectedPairsCount = 0;

        // 开始播放背景音乐
        PlayBackgroundMusic();

        // 更新UI显示当前关卡
        if (eldavioUIManager.Instance != null)
        {
            // Passes the clamped type count worked out by CalculateLevelDifficulty.
            eldavioUIManager.Instance.UpdateLevelInfo(currentLevel, patternTypesCount);
        }
    }

    /// <summary>
    /// 计算关卡难度（图案数量和缩放大小）
    /// </summary>
    private void CalculateLevelDifficulty(int level)
    {
        // 计算图案种类数量：基础数量 + (关卡-1) * 每关增加数量
        // 确保不超过可用的图案数量（有几个图案预制体就最多几种）
        patternTypesCount = basePatternTypesCount + (level - 1) * typesIncreasePerLevel;
        
        // 确保不超过实际可用的图案数量
        if (animalSprites != null && animalSprites.Length > 0)
        {
            // Example: base 3 with +1 per level at level 7 gives 3 + 6 = 9, cut to 8 when eight
            // sprites are assigned, and held at 8 by the fixed cap below in any case.
            patternTypesCount = Mathf.Min(patternTypesCount, animalSprites.Length);
        }
        
        // 设置合理的上限（比如最多8种）
        patternTypesCount = Mathf.Min(patternTypesCount, 8);

        // 计算图案缩放：基础大小 - (关卡-1) * 每关缩小量
        // 使用Mathf.Max确保不会小于最小值
        currentPatternScale = Mathf.Max(
            basePatternScale - (level - 1) * scaleDecreasePerLevel,
            minPatternScale
        );
    }

    /// <summary>
    /// 随机生成图案（确保成对数量）
    /// </summary>
    private void GeneratePatterns()
    {
        // Returns before spawning anything; StartLevel still goes on to set Playing with no
        // patterns and a pair total of zero.
        if (patternPrefab == null || animalSprites == null || animalSprites.Length == 0)
        {
            Debug.LogError("[eldavioGameManager] 图案预制体或精灵数组未设置！");
            return;
        }

        // 根据关卡难度决定使用的图案种类数量
        int typesToUse = Mathf.Min(patternTypesCount, animalSprites.Length);

        // 随机选择要使用的图案类型索引（不能重复）
        List<int> selectedTypeIndices = new List<int>();
        List<int> availableIndices = new List<int>();
        for (int i = 0; i < animalSprites.Length; i++)
        {
            availableIndices.Add(i);
        }

        for (int i = 0; i < typesToUse; i++)
        {
            // Draws without replacement: each pick removes its index, so the selected sprite
            // indices are distinct and in random order.
            int randomIndex = Random.Range(0, availableIndices.Count);
            selectedTypeIndices.Add(availableIndices[randomIndex]);
            availableIndices.RemoveAt(randomIndex);
        }

        // 清理旧的图案
        allPatterns.Clear();
        patternsByType.Clear();

        // 为每个选中的类型生成成对图案
        totalPairsCount = selectedTypeIndices.Count;

        // Each selected index produces two objects, so totalPairsCount is the selected count and
        // allPatterns holds twice that, with both copies of a type next to each other.
        foreach (int typeIndex in selectedTypeIndices)
        {
            // 生成两个相同的图案（一对）

            for (int i = 0; i < 2; i++)
            {                 // 实例化图案预制体
                // Parents the clone under patternContainer when one is assigned; otherwise it sits
                // at the scene root.
                GameObject patternObj = patternContainer != null
                    ? Instantiate(patternPrefab, patternContainer)
                    : Instantiate(patternPrefab);

                // The name holds the sprite index and the copy number 0 or 1, for example
                // eldavioPattern_Type5_1.
                patternObj.name = $"eldavioPattern_Type{typeIndex}_{i}";

                // Adds the pattern component at runtime if the prefab lacks it, so the rest of the
                // loop can rely on it.
                eldavioPattern pattern = patternObj.GetComponent<eldavioPattern>();
                if (pattern == null)
                {
                    pattern = patternObj.AddComponent<eldavioPattern>();
                }

                // 初始化图案
                pattern.Initialize(typeIndex, animalSprites[typeIndex], this);

                // 应用当前关卡的缩放大小
                pattern.transform.localScale = Vector3.one * currentPatternScale;

                // LayoutPatterns assigns positions by index into this list, so list order is spawn
                // order, but the positions themselves are random.
                allPatterns.Add(pattern);

                // 按类型分组存储
                if (!patternsByType.ContainsKey(typeIndex))
                {
                    patternsByType[typeIndex] = new List<eldavioPattern>();
                }
                patternsByType[typeIndex].Add(pattern);
            }
        }

        // 随机布局图案位置
        LayoutPatterns();
    }

    /// <summary>
    /// 将图案随机布局在场景中
    /// </summary>
    private void LayoutPatterns()
    {
        // Every position is generated before any is applied, and each new one is checked against
        // all earlier ones.
        int totalPatterns = allPatterns.Count;
        List<Vector2> generatedPositions = new List<Vector2>();

        // 随机分布策略：在边界内随机生成，保证不重叠
        for (int i = 0; i < totalPatterns; i++)
        {
            Vector2 randomPos = GenerateRandomPosition(generatedPositions);
            generatedPositions.Add(randomPos);
        }

        // 应用位置
        for (int i = 0; i < allPatterns.Count && i < generatedPositions.Count; i++)
        {
            // Assigning a Vector2 sets the world z to 0, whatever the container's depth.
            allPatterns[i].transform.position = generatedPositions[i];
        }
    }

    /// <summary>
    /// 获取实际使用的游戏区域大小（如果未设置则从相机获取）
    /// </summary>
    private Vector2 GetActualGameAreaSize()
    {
        // 如果手动设置了有效的大小，直接使用
        if (gameAreaSize.x > 0 && gameAreaSize.y > 0)
        {
            // A manually set size is returned untouched, with no margin taken off.
            return gameAreaSize;
        }

        // 尝试从主相机获取
        Camera mainCam = Camera.main;
        if (mainCam != null)
        {
            // 正交相机：根据orthographicSize计算显示区域
            float height = mainCam.orthographicSize * 2f;
            // Example: orthographicSize 5 and a 16:9 aspect give a height of 10 and a width of
            // about 17.78, and a margin of 1 trims this to about 15.78 by 8. Only the size comes
            // from the camera; positions stay centred on the world origin.
            float width = height * mainCam.aspect;
            
            // 稍微缩小一点，避免图案靠近边缘
            return new Vector2(width - areaMargin * 2f, height - areaMargin * 2f);
        }

        // 如果无法获取，返回默认值
        return new Vector2(18f, 10f); // 默认值
    }

    /// <summary>
    /// 在区域内生成不重叠的随机位置
    /// </summary>
    private Vector2 GenerateRandomPosition(List<Vector2> existingPositions)
    {
        // 获取实际游戏区域大小
        Vector2 actualAreaSize = GetActualGameAreaSize();
        
        Vector2 randomPos;
        int attempts = 0;
        bool validPosition;

        // Samples uniformly in the area around the origin and accepts the first point that is at
        // least patternSpacing from every existing point, for up to maxRandomAttempts tries.
        do
        {
            // 随机生成位置
            float x = Random.Range(-actualAreaSize.x / 2f, actualAreaSize.x / 2f);
            float y = Random.Range(-actualAreaSize.y / 2f, actualAreaSize.y / 2f);
            randomPos = new Vector2(x, y);

            // 检查是否与已有位置重叠
            validPosition = true;
            foreach (Vector2 existing in existingPositions)
            {
                float distance = Vector2.Distance(randomPos, existing);
                // Only a distance strictly below the spacing fails, so a point exactly
                // patternSpacing away is accepted.
                if (distance < patternSpacing)
                {
                    validPosition = false;
                    break;
                }
            }

            attempts++;
        } while (!validPosition && attempts < maxRandomAttempts);

        // Once the tries run out, the last random sample is dropped and the grid slot for this
        // pattern's index is used; that slot is not checked against the points placed earlier.
        if (!validPosition)
        {
            // 如果尝试多次后仍无法找到有效位置，使用网格化策略
            Vector2 gridPos = GenerateGridPosition(existingPositions.Count);
            return gridPos;
        }

        return randomPos;
    }

    /// <summary>
    /// 网格布局策略：按索引在区域内均匀排列
    /// </summary>
    private Vector2 GenerateGridPosition(int index)
    {
        // 获取实际游戏区域大小
        Vector2 actualAreaSize = GetActualGameAreaSize();
        
        // 计算网格参数
        int totalPatterns = allPatterns.Count;
        // Both axes are split by the same column count, so 6 patterns give ceil(sqrt(6)) = 3
        // columns, and a 20 by 10 area gives cells of about 6.67 by 3.33.
        int patternsPerRow = Mathf.CeilToInt(Mathf.Sqrt(totalPatterns)); // 每行图案数量
        
        // Example with 3 columns: index 4 gives row 1, column 1.
        int row = index / patternsPerRow;
        int col = index % patternsPerRow;
        
        float spacingX = actualAreaSize.x / patternsPerRow;
        float spacingY = actualAreaSize.y / patternsPerRow;
        
        // Cell centres, continuing the example: column 1, row 1 gives x = 1.5 * 6.67 - 10 = 0 and
        // y = 1.5 * 3.33 - 5 = 0.
        float x = (col + 0.5f) * spacingX - actualAreaSize.x / 2f;
        float y = (row + 0.5f) * spacingY - actualAreaSize.y / 2f;

        return new Vector2(x, y);
    }

    #endregion

    #region 碰撞与连接逻辑

    /// <summary>
    /// 检查两个图案是否可以连接
    /// </summary>
    public bool IsValidConnection(eldavioPattern pattern1, eldavioPattern pattern2)
    {
        // Rejects a missing pattern, a pattern paired with itself and any pattern already
        // connected, then compares type ids.
        if (pattern1 == null || pattern2 == null) return false;
        if (pattern1 == pattern2) return false;
        if (pattern1.IsConnected() || pattern2.IsConnected()) return false;

        return pattern1.GetPatternType() == pattern2.GetPatternType();
    }

    /// <summary>
    /// 处理两个图案的连接
    /// </summary>
    public void OnPatternsConnected(eldavioPattern pattern1, eldavioPattern pattern2)
    {
        // Ignored outside Playing, so a connection reported after victory or failure neither plays
        // a sound nor counts.
        if (currentState != GameState.Playing) return;

        // 播放连接音效
        PlaySound(connectSound);

        // 执行旋转、变大变小逻辑
        StartCoroutine(RotatePatternsCoroutine(pattern1, pattern2));

        // 标记为已连接
        connectedPairsCount++;

        // 检查是否完成所有连接
        if (connectedPairsCount >= totalPairsCount)
        {
            // Victory fires on the call that brings the count to totalPairsCount; this method does
            // not record which pair was reported, so each pair must be reported once.
            OnGameVictory();
        }
    }

    /// <summary>
    /// 图案旋转协程
    /// </summary>
    private System.Collections.IEnumerator RotatePatternsCoroutine(eldavioPattern pattern1, eldavioPattern pattern2)
    {
        yield return new WaitForSeconds(0.1f);
    }

    #endregion

    #region 游戏状态管理

    /// <summary>
    /// 处理游戏失败
    /// </summary>
    public void OnGameFailed()
    {
        // 方案一：如果已经失败或胜利，直接返回
        if (currentState == GameState.Failed || currentState == GameState.Victory)
        {
            return;
        }

        // Any state other than Playing returns here, so failure is handled at most once until the
        // next StartLevel.
        if (currentState != GameState.Playing)
        {
            return;
        }

        // Set before the steps below, so any call back into this method or OnGameVictory from them
        // returns early.
        currentState = GameState.Failed;

        // 方案三：停止所有协程（在设置状态后立即执行，确保所有正在运行的Update循环停止）
        StopAllCoroutines();

        // 方案一：停止所有图案的移动协程（兼容性检查）
        foreach (eldavioPattern pattern in allPatterns)
        {
            // The call above stops only coroutines started by this manager; each pattern that
            // reports IsMoving has its own coroutines stopped here.
            if (pattern != null && pattern.IsMoving())
            {
                pattern.StopAllCoroutines();
            }
        }

        // 停止绘制
        if (eldavioLineManager.Instance != null)
        {
            eldavioLineManager.Instance.StopDrawing();
        }

        // 播放失败音效
        if (failSound != null)
        {
            PlaySound(failSound);
        }

        // UI 面板显示逻辑
        if (eldavioUIManager.Instance != null)
        {
            eldavioUIManager.Instance.ShowFailPanel();
        }
        else
        {
            Debug.LogError("[eldavioGameManager] 错误：eldavioUIManager.Instance 为 null！请确保场景中存在 eldavioUIManager 对象，并且其 Awake() 方法已执行。");
        }
    }

    /// <summary>
    /// 处理游戏胜利
    /// </summary>
    private void OnGameVictory()
    {
        // 方案一：如果已经失败或胜利，直接返回
        if (currentState == GameState.Failed || currentState == GameState.Victory)
        {
            return;
        }

        if (currentState != GameState.Playing)
        {
            return;
        }

        // Uses the same Playing-only guard as failure, so whichever end state is reached first
        // blocks the other.
        currentState = GameState.Victory;

        // 方案三：停止所有协程
        StopAllCoroutines();

        // 隐藏所有已连接的图案
        foreach (eldavioPattern pattern in allPatterns)
        {
            // Only connected patterns are hidden; unconnected ones are left as they are.
            if (pattern != null && pattern.IsConnected())
            {
                pattern.HidePattern();
            }
        }

        // 停止绘制（不淡出，直接隐藏）
        if (eldavioLineManager.Instance != null)
        {
            eldavioLineManager.Instance.StopDrawing();
        }

        // 播放胜利音效
        if (victorySound != null)
        {
            PlaySound(victorySound);
        }

        // UI 面板显示逻辑
        if (eldavioUIManager.Instance != null)
        {
            // The UI receives the level just cleared; currentLevel moves up only when
            // StartNextLevel is called.
            eldavioUIManager.Instance.ShowVictoryPanel(currentLevel);
        }
        else
        {
            Debug.LogError("[eldavioGameManager] 错误：eldavioUIManager.Instance 为 null！请确保场景中存在 eldavioUIManager 对象，并且其 Awake() 方法已执行。");
        }
    }

    /// <summary>
    /// 获取当前关卡编号
    /// </summary>
    public int GetCurrentLevel()
    {
        return currentLevel;
    }

    #endregion

    #region 音效管理

    /// <summary>
    /// 播放音效
    /// </summary>
    private void PlaySound(AudioClip clip)
    {
        // A missing clip is skipped without error, so the effect clips are optional.
        if (audioSource != null && clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }

    /// <summary>
    /// 播放背景音乐
    /// </summary>
    private void PlayBackgroundMusic()
    {
        // The same-clip check skips a restart, but StartLevel calls Cleanup first, which stops the
        // music, so each level start plays the clip from the beginning.
        if (bgmAudioSource != null && backgroundMusic != null)
        {
            // 如果已经在播放且是同一个音乐，不重新播放
            if (bgmAudioSource.isPlaying && bgmAudioSource.clip == backgroundMusic)
            {
                return;
            }

            bgmAudioSource.clip = backgroundMusic;
            bgmAudioSource.volume = bgmVolume;
            bgmAudioSource.Play();
        }
    }

    /// <summary>
    /// 停止背景音乐
    /// </summary>
    private void StopBackgroundMusic()
    {
        if (bgmAudioSource != null && bgmAudioSource.isPlaying)
        {
            bgmAudioSource.Stop();
        }
    }

    #endregion

    #region 辅助方法

    /// <summary>
    /// 获取图案移动速度
    /// </summary>
    public float GetPatternMoveSpeed()
    {
        return patternMoveSpeed;
    }

    /// <summary>
    /// 获取当前游戏状态
    /// </summary>
    public GameState GetCurrentState()
    {
        return currentState;
    }

    /// <summary>
    /// 检查移动的图案与目标图案的碰撞
    /// </summary>
    /// <param name="movingPattern">正在移动的图案</param>
    /// <param name="position">移动图案的当前位置</param>
    /// <param name="targetPattern">连线终点的图案</param>
    [System.Obsolete("碰撞检测已改为使用 Unity 物理系统（OnTriggerEnter2D），不再需要此方法")]
    public eldavioPattern CheckPatternCollisionWithType(eldavioPattern movingPattern, Vector2 position, eldavioPattern targetPattern)
    {
        // 碰撞检测通过 Unity 触发器系统自动处理
        // 此方法保留用于向后兼容，但不再被使用
        return null;
    }

    #endregion

    #region 清理与销毁

    /// <summary>
    /// 清理游戏状态和所有图案
    /// 方案一：确保在场景切换时正确清理
    /// </summary>
    public void Cleanup()
    {
        // 停止所有协程
        StopAllCoroutines();

        // 停止背景音乐
        StopBackgroundMusic();

        // 清理图案列表，避免在销毁时访问已销毁对象
        foreach (eldavioPattern pattern in allPatterns)
        {
            // Destroy takes effect at the end of the frame, so the old objects linger briefly
            // while StartLevel spawns the new set; the lists are emptied right away regardless.
            if (pattern != null)
            {
                Destroy(pattern.gameObject);
            }
        }

        allPatterns.Clear();
        patternsByType.Clear();
        connectedPairsCount = 0;
        totalPairsCount = 0;
        // Menu blocks connection and failure handling until StartLevel sets Playing again.
        currentState = GameState.Menu;
    }

    /// <summary>
    /// 场景销毁时清理资源
    /// </summary>
    private void OnDestroy()
    {
        // 停止背景音乐
        StopBackgroundMusic();

        // Clears the static only if it points here, so a duplicate destroyed in Awake leaves the
        // live instance registered.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    #endregion
}
