/*
 * Runs an 8×8 match-three board whose matches fire a skill at the boss object. A tap goes to
 * OnFruitSelected, which selects a fruit or swaps it with an adjacent one. StartSwap then animates
 * the swap and calls CheckForMatches, which either swaps back or starts RemoveMatchedFruits.
 * Removal leads to FallFruitsCoroutine, which compacts and refills the board and checks again, so
 * one turn can chain into several cascades. The isProcessing flag stays set for the whole turn and
 * blocks taps until SwapBack, CastMagicSkill or the fall pass clears it. Fruit and skill objects
 * are reused through two queues instead of being destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;

public class FrGameManager : MonoBehaviour
{
    [Header("游戏设置")]
    public const int BOARD_SIZE = 8;
    /// <summary>
    /// Base spacing between fruit centres in world units. GetWorldPosition lays cells out at
    /// (cellSize - 0.1) times the aspect scale, so 0.65 gives 0.55 on a 16:9 screen.
    /// </summary>
    public float cellSize = 0.65f;
    public float swapSpeed = 0.3f;
    public float fallSpeed = 0.5f;

    [Header("预制体引用")]
    public GameObject fruitPrefab;
    public Sprite[] fruitSprites;

    [Header("水果外观设置")]
    [Range(0.5f, 1.5f)]
    public float fruitScale = 1f;

    // 对象池相关变量
    private Queue<GameObject> fruitPool = new Queue<GameObject>();
    private Queue<GameObject> skillPool = new Queue<GameObject>();
    /// <summary>
    /// Twenty fruits are made up front, but the board holds 64, so the first fill also creates 44
    /// more through the fallback in GetFruitFromPool.
    /// </summary>
    private const int INITIAL_POOL_SIZE = 20;

    [Header("其他引用")]
    public Transform boardTransform;
    public TextMeshProUGUI scoreText;

    /// <summary>
    /// Indexed [row, column]. Row 0 is the bottom of the board because world Y grows with row, and
    /// falling fruit moves toward row 0.
    /// </summary>
    private FrFruit[,] gameBoard;
    private int currentScore = 0;
    private FrFruit selectedFruit;
    /// <summary>
    /// Counts removals within one turn. It is reset to zero on each tap and raised by one for each
    /// round RemoveMatchedFruits handles, so the first cascade after a swap makes it 2.
    /// </summary>
    private int comboCount; // 连击次数计数变量
    /// <summary>
    /// Set for the whole turn, from the start of a swap to its end. Taps, the back key and
    /// RestartGame all return early while it is set.
    /// </summary>
    private bool isProcessing = false;

    [Header("技能设置")]
    public GameObject skillPrefab; // 魔法技能预制体
    public Transform skillSpawnPoint; // 技能释放点

    // 可重用集合
    private List<DG.Tweening.Tween> reusableTweenList = new List<DG.Tweening.Tween>();
    private List<GameObject> reusableGameObjectList = new List<GameObject>();

    [Header("连击设置")]
    [Range(0f, 1f)]
    public float comboBoostProbability = 0.3f; // 连击时后续水果帮助连击的概率
    [Range(2, 5)]
    public int comboThresholdForBoost = 2; // 从几连击开始提高匹配概率

    [Header("触摸优化设置")]
    [Range(0.1f, 2f)]
    public float touchSensitivity = 1f; // 触摸灵敏度调节因子

    /// <summary>
    /// Points at the most recent manager to run Awake. It is cleared in OnDestroy only if it still
    /// refers to this one.
    /// </summary>
    public static FrGameManager Instance { get; private set; }

    private Camera mainCamera;
    /// <summary>
    /// Shared by taps and the back key, so both inputs together obey one 0.1 second cooldown.
    /// </summary>
    private float lastTouchTime;
    private const float TOUCH_COOLDOWN = 0.1f;

    void Awake()
    {
        // Set up DOTween only if nothing has started it yet, with room for 200 tweeners and 25
        // sequences.
        if (!DOTween.instance)
        {
            DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
            DOTween.SetTweensCapacity(200, 25);
        }

        Instance = this;
        gameBoard = new FrFruit[BOARD_SIZE, BOARD_SIZE];
        mainCamera = Camera.main;

        // Falls back to any camera in the scene when none is tagged as main. mainCamera may still
        // be null, and the combo text position handles that case.
        if (mainCamera == null)
        {
            mainCamera = FindObjectOfType<Camera>();
        }

        // 初始化对象池
        InitializePools();

        ConfigureForPerformance();
    }

    void ConfigureForPerformance()
    {
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        System.GC.Collect();

        Debug.Log("FrGameManager: 性能优化配置已应用");
    }

    void Start()
    {
        // If either skill reference is missing, Start stops before building the board, so no
        // fruit, score text or grid appears.
        if (skillPrefab == null)
        {
            Debug.LogError("技能预制体未赋值，请在Inspector面板中设置Skill Prefab");
            return;
        }

        if (skillSpawnPoint == null)
        {
            Debug.LogError("技能发射点未赋值，请在Inspector面板中设置Skill Spawn Point");
            return;
        }

        InitializeBoard();
        UpdateScoreText();
        CreateBackgroundGrid();
    }

    void Update()
    {
        HandleAndroidBackKey();
    }

    void HandleAndroidBackKey()
    {
        // Order matters here. The cooldown comes first, then the busy check; during a turn the key
        // does nothing. Otherwise it first cancels a selection, and only a second press with
        // nothing selected reaches the menu branch.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (Time.time - lastTouchTime < TOUCH_COOLDOWN)
            {
                return;
            }
            lastTouchTime = Time.time;

            if (isProcessing)
            {
                return;
            }

            if (selectedFruit != null)
            {
                selectedFruit.ToggleSelected(false);
                selectedFruit = null;
                return;
            }

            Debug.Log("Android Back Key Pressed - 可以显示暂停菜单或返回主菜单");
        }
    }

    private void InitializePools()
    {
        // 创建水果对象池
        for (int i = 0; i < INITIAL_POOL_SIZE; i++)
        {
            // If no fruit prefab is set, no fruits are pooled here. GetFruitFromPool would then
            // try to instantiate a null prefab.
            if (fruitPrefab != null)
            {
                GameObject fruitObj = Instantiate(fruitPrefab);
                fruitObj.SetActive(false);
                fruitPool.Enqueue(fruitObj);
            }
        }

        // 创建技能对象池
        if (skillPrefab != null)
        {
            for (int i = 0; i < 5; i++)
            {
                GameObject skillObj = Instantiate(skillPrefab);
                skillObj.SetActive(false);
                skillPool.Enqueue(skillObj);
            }
        }
    }

    // 从对象池获取水果
    private GameObject GetFruitFromPool()
    {
        // When the queue is empty, a fresh copy is made. That copy joins the pool later, when it
        // is returned.
        if (fruitPool.Count > 0)
        {
            GameObject fruit = fruitPool.Dequeue();
            fruit.SetActive(true);
            return fruit;
        }
        else
        {
            return Instantiate(fruitPrefab);
        }
    }

    // 将水果返回对象池
    private void ReturnFruitToPool(GameObject fruit)
    {
        if (fruit != null)
        {
            // Returned objects are deactivated and detached from the board. CreateFruitAt and the
            // refill step set parent, position, rotation and scale again on reuse.
            fruit.SetActive(false);
            fruit.transform.SetParent(null);
            fruitPool.Enqueue(fruit);
        }
    }

    // 从对象池获取技能
    private GameObject GetSkillFromPool()
    {
        if (skillPool.Count > 0)
        {
            GameObject skill = skillPool.Dequeue();
            skill.SetActive(true);
            return skill;
        }
        else
        {
            return Instantiate(skillPrefab);
        }
    }

    // 将技能返回对象池
    private void ReturnSkillToPool(GameObject skill)
    {
        if (skill != null)
        {
            skill.SetActive(false);
            skill.transform.SetParent(null);
            skillPool.Enqueue(skill);
        }
    }

    void InitializeBoard()
    {
        // 使用普通循环创建水果
        for (int row = 0; row < BOARD_SIZE; row++)
        {
            for (int col = 0; col < BOARD_SIZE; col++)
            {
                CreateFruitAt(row, col);
            }
        }
    }

    void CreateFruitAt(int row, int col)
    {
        Vector3 position = GetWorldPosition(row, col);

        // 从对象池获取水果而不是实例化
        GameObject fruitObj = GetFruitFromPool();
        // The position is set before parenting, so the world position is kept and the local values
        // are adjusted to match.
        fruitObj.transform.position = position;
        fruitObj.transform.rotation = Quaternion.identity;
        fruitObj.transform.SetParent(boardTransform);
        fruitObj.transform.localScale = Vector3.one * fruitScale;

        FrFruit fruit = fruitObj.GetComponent<FrFruit>();

        FrFruitType fruitType;
        int attempts = 0;
        // Draws a type from 0 to 5, up to ten times, until it would not complete a line of three.
        // After the tenth draw the last type is kept either way. During the first fill only cells
        // to the left and below are filled, so only those can cause a rejection.
        do
        {
            fruitType = (FrFruitType)Random.Range(0, 6);
            attempts++;
        } while (WouldCauseMatch(row, col, fruitType) && attempts < 10);

        // Types go up to 5 here, so fruitSprites needs at least six entries.
        fruit.SetFruitType(fruitType, fruitSprites[(int)fruitType]);
        fruit.SetGridPosition(row, col);
        gameBoard[row, col] = fruit;
    }

    /// <summary>
    /// Counts same-type neighbours up to two cells away in each direction, stopping at the first
    /// empty or different cell, and counts the candidate itself. The combo early return applies
    /// only when the caller passes true.
    /// </summary>
    bool WouldCauseMatch(int row, int col, FrFruitType type, bool allowMatchInCombo = false)
    {
        // 如果我们处于连击状态且允许匹配，则不检查匹配
        if (allowMatchInCombo && comboCount >= comboThresholdForBoost)
        {
            return false;
        }

        // 检查水平方向
        int horizontalCount = 1;
        // For example, if both cells to the left already hold the type, horizontalCount becomes 3
        // and the method reports a match. A single left neighbour plus a single right neighbour
        // also reaches 3.
        for (int c = col - 1; c >= 0 && c >= col - 2; c--)
        {
            if (gameBoard[row, c] != null && gameBoard[row, c].fruitType == type)
                horizontalCount++;
            else
                break;
        }

        for (int c = col + 1; c < BOARD_SIZE && c <= col + 2; c++)
        {
            if (gameBoard[row, c] != null && gameBoard[row, c].fruitType == type)
                horizontalCount++;
            else
                break;
        }

        // 检查垂直方向
        int verticalCount = 1;
        for (int r = row - 1; r >= 0 && r >= row - 2; r--)
        {
            if (gameBoard[r, col] != null && gameBoard[r, col].fruitType == type)
                verticalCount++;
            else
                break;
        }

        for (int r = row + 1; r < BOARD_SIZE && r <= row + 2; r++)
        {
            if (gameBoard[r, col] != null && gameBoard[r, col].fruitType == type)
                verticalCount++;
            else
                break;
        }

        return horizontalCount >= 3 || verticalCount >= 3;
    }

    /// <summary>
    /// Picks the type that occurs most often among the up to eight neighbours of (row, col). It
    /// falls back to a random type only when no neighbour exists.
    /// </summary>
    private FrFruitType GetComboFriendlyFruitType(int row, int col)
    {
        // 分析当前盘面，选择有助于连击的水果类型
        Dictionary<FrFruitType, int> nearbyTypeCounts = new Dictionary<FrFruitType, int>();

        // 统计周围8个方向上的水果类型
        for (int dr = -1; dr <= 1; dr++)
        {
            for (int dc = -1; dc <= 1; dc++)
            {
                if (dr != 0 || dc != 0) // 跳过中心位置
                {
                    int nr = row + dr;
                    int nc = col + dc;

                    if (nr >= 0 && nr < BOARD_SIZE && nc >= 0 && nc < BOARD_SIZE)
                    {
                        if (gameBoard[nr, nc] != null)
                        {
                            FrFruitType type = gameBoard[nr, nc].fruitType;
                            if (nearbyTypeCounts.ContainsKey(type))
                                nearbyTypeCounts[type]++;
                            else
                                nearbyTypeCounts[type] = 1;
                        }
                    }
                }
            }
        }

        // 随机选择一个有助于连击的类型（即周围已有较多相同类型的）
        FrFruitType bestType = (FrFruitType)Random.Range(0, fruitSprites.Length);
        int maxCount = 0;

        // Only a strictly greater count replaces the best type, so in a tie the type met first
        // during enumeration wins.
        foreach (var kvp in nearbyTypeCounts)
        {
            if (kvp.Value > maxCount)
            {
                maxCount = kvp.Value;
                bestType = kvp.Key;
            }
        }

        return bestType;
    }

    Vector3 GetWorldPosition(int row, int col)
    {
        // 获取屏幕适配比例
        float aspectScale = 1f;
        // The scale is the screen aspect divided by 16:9, clamped to 0.7–1.3. A 4:3 screen gives
        // 1.333 / 1.778 ≈ 0.75, which shrinks both the spacing and the leftward shift.
        if (FrUIAdapter.Instance != null)
        {
            var screenInfo = FrUIAdapter.GetScreenInfo();
            // 调整网格大小以适应屏幕
            aspectScale = Mathf.Clamp(screenInfo.screenAspect / (16f / 9f), 0.7f, 1.3f);
        }

        // 调整网格位置，增加水平位移，让水果网格向左移动
        float startX = -(BOARD_SIZE * cellSize) / 2 + cellSize / 2 - 3f * aspectScale;
        // The start points use the unadjusted cellSize, but the spacing below uses the adjusted
        // size. With 0.65 and scale 1, cell (0,0) sits at (-5.275, -2.275) and column 7 at x =
        // -1.425.
        float startY = -(BOARD_SIZE * cellSize) / 2 + cellSize / 2;

        // 根据比例调整网格大小
        float adjustedCellSize = (cellSize - 0.1f) * aspectScale;

        return new Vector3(col * adjustedCellSize + startX, row * adjustedCellSize + startY, 0);
    }

    void UpdateScoreText()
    {
        if (scoreText != null)
        {
            scoreText.text = $"分数: {currentScore}";
        }
    }

    public void OnFruitSelected(FrFruit fruit)
    {
        if (Time.time - lastTouchTime < TOUCH_COOLDOWN)
        {
            return;
        }
        lastTouchTime = Time.time;

        if (isProcessing) return;

        // A new tap starts a new combo count, even when it only selects or deselects a fruit.
        comboCount = 0;

        if (selectedFruit == null)
        {
            selectedFruit = fruit;
            fruit.ToggleSelected(true);
        }
        else
        {
            if (selectedFruit == fruit)
            {
                fruit.ToggleSelected(false);
                selectedFruit = null;
            }
            else if (IsAdjacent(selectedFruit, fruit))
            {
                // The swap is started with the old selection before it is cleared. StartSwap has
                // already set isProcessing, so further taps are ignored until the turn ends.
                StartSwap(selectedFruit, fruit);
                selectedFruit.ToggleSelected(false);
                selectedFruit = null;
            }
            else
            {
                // Tapping a non-adjacent fruit moves the selection to that fruit instead of
                // clearing it.
                selectedFruit.ToggleSelected(false);
                selectedFruit = fruit;
                fruit.ToggleSelected(true);
            }
        }
    }

    bool IsAdjacent(FrFruit fruit1, FrFruit fruit2)
    {
        int rowDiff = Mathf.Abs(fruit1.row - fruit2.row);
        int colDiff = Mathf.Abs(fruit1.column - fruit2.column);
        // Only orthogonal neighbours count. A diagonal pair has both differences equal to 1 and is
        // rejected.
        return (rowDiff == 1 && colDiff == 0) || (rowDiff == 0 && colDiff == 1);
    }

    /// <summary>
    /// Updates the board array and the grid indices at once, then animates the two fruits into each
    /// other's old world positions. The match check therefore runs on the already-swapped board
    /// when the tweens finish.
    /// </summary>
    void StartSwap(FrFruit fruit1, FrFruit fruit2)
    {
        isProcessing = true;

        Vector3 pos1 = fruit1.transform.position;
        Vector3 pos2 = fruit2.transform.position;

        int tempRow = fruit1.row;
        int tempCol = fruit1.column;

        // Both array writes read each fruit's old row and column. The grid positions must change
        // after them, otherwise the second write would use the new indices.
        gameBoard[fruit1.row, fruit1.column] = fruit2;
        gameBoard[fruit2.row, fruit2.column] = fruit1;

        fruit1.SetGridPosition(fruit2.row, fruit2.column);
        fruit2.SetGridPosition(tempRow, tempCol);

        var seq1 = fruit1.MoveTo(pos2, swapSpeed);
        var seq2 = fruit2.MoveTo(pos1, swapSpeed);

        Sequence swapSequence = DOTween.Sequence();
        swapSequence.Join(seq1);
        swapSequence.Join(seq2);
        swapSequence.OnComplete(() =>
        {
            // A match hands the turn to RemoveMatchedFruits and the fall chain, which clear
            // isProcessing later. No match leads to SwapBack, which clears it itself.
            if (CheckForMatches())
            {
                Debug.Log("FrGameManager: 交换成功，检测到匹配");
            }
            else
            {
                Debug.Log("FrGameManager: 无匹配，交换回原位");
                SwapBack(fruit1, fruit2);
            }
        });
    }

    /// <summary>
    /// Reverses the swap the same way StartSwap made it. The targets are recomputed from grid
    /// positions, so each fruit lands exactly on its cell's computed position.
    /// </summary>
    void SwapBack(FrFruit fruit1, FrFruit fruit2)
    {
        int tempRow = fruit1.row;
        int tempCol = fruit1.column;

        gameBoard[fruit1.row, fruit1.column] = fruit2;
        gameBoard[fruit2.row, fruit2.column] = fruit1;

        fruit1.SetGridPosition(fruit2.row, fruit2.column);
        fruit2.SetGridPosition(tempRow, tempCol);

        Vector3 pos1 = GetWorldPosition(fruit1.row, fruit1.column);
        Vector3 pos2 = GetWorldPosition(fruit2.row, fruit2.column);

        var seq1 = fruit1.MoveTo(pos1, swapSpeed);
        var seq2 = fruit2.MoveTo(pos2, swapSpeed);

        Sequence swapBackSequence = DOTween.Sequence();
        swapBackSequence.Join(seq1);
        swapBackSequence.Join(seq2);
        swapBackSequence.OnComplete(() =>
        {
            isProcessing = false;
        });
    }

    /// <summary>
    /// Collects every cell in a horizontal or vertical run of three or more, removes them all in
    /// one call, and reports whether anything was found.
    /// </summary>
    bool CheckForMatches()
    {
        List<Vector2Int> matchedPositions = new List<Vector2Int>();

        // 检查水平方向
        for (int row = 0; row < BOARD_SIZE; row++)
        {
            for (int col = 0; col <= BOARD_SIZE - 3; col++) // 只需要检查到倒数第三个位置，因为至少要3个相连
            {
                if (gameBoard[row, col] != null &&
                    gameBoard[row, col + 1] != null &&
                    gameBoard[row, col + 2] != null)
                {
                    FrFruitType type = gameBoard[row, col].fruitType;

                    if (gameBoard[row, col + 1].fruitType == type &&
                        gameBoard[row, col + 2].fruitType == type)
                    {
                        // 查找所有连续的匹配
                        int endCol = col + 2;
                        // Extends the run to its end. Five in a row at columns 2–6 are all added
                        // from column 2, and the later starts at columns 3 and 4 find the same
                        // cells again.
                        while (endCol + 1 < BOARD_SIZE && 
                               gameBoard[row, endCol + 1] != null && 
                               gameBoard[row, endCol + 1].fruitType == type)
                        {
                            endCol++;
                        }

                        // 添加所有连续的相同类型水果位置
                        for (int c = col; c <= endCol; c++)
                        {
                            Vector2Int pos = new Vector2Int(row, c);
                            // The Contains check keeps a cell from being counted twice when runs
                            // overlap, including a cell shared by a row and a column. This keeps
                            // the score from being doubled for it. Positions are stored as (row,
                            // column) in x and y.
                            if (!matchedPositions.Contains(pos))
                                matchedPositions.Add(pos);
                        }
                    }
                }
            }
        }

        // 检查垂直方向
        for (int col = 0; col < BOARD_SIZE; col++)
        {
            for (int row = 0; row <= BOARD_SIZE - 3; row++)
            {
                if (gameBoard[row, col] != null &&
                    gameBoard[row + 1, col] != null &&
                    gameBoard[row + 2, col] != null)
                {
                    FrFruitType type = gameBoard[row, col].fruitType;

                    if (gameBoard[row + 1, col].fruitType == type &&
                        gameBoard[row + 2, col].fruitType == type)
                    {
                        // 查找所有连续的匹配
                        int endRow = row + 2;
                        while (endRow + 1 < BOARD_SIZE && 
                               gameBoard[endRow + 1, col] != null && 
                               gameBoard[endRow + 1, col].fruitType == type)
                        {
                            endRow++;
                        }

                        // 添加所有连续的相同类型水果位置
                        for (int r = row; r <= endRow; r++)
                        {
                            Vector2Int pos = new Vector2Int(r, col);
                            if (!matchedPositions.Contains(pos))
                                matchedPositions.Add(pos);
                        }
                    }
                }
            }
        }

        if (matchedPositions.Count > 0)
        {
            Debug.Log($"FrGameManager: 找到{matchedPositions.Count}个匹配水果");
            RemoveMatchedFruits(matchedPositions);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Empties the matched cells right away while their shrink animations play, then adds the score
    /// and shows combo feedback. A short delay later it starts the fall pass.
    /// </summary>
    void RemoveMatchedFruits(List<Vector2Int> matchedPositions)
    {
        int matchedCount = matchedPositions.Count;

        Vector3 avgPosition = Vector3.zero;
        foreach (Vector2Int pos in matchedPositions)
        {
            if (gameBoard[pos.x, pos.y] != null)
            {
                avgPosition += gameBoard[pos.x, pos.y].transform.position;
            }
        }
        // Divides by the number of matched positions, which CheckForMatches only passes when it is
        // above zero. The average gives the screen point for the combo text.
        avgPosition /= matchedCount;

        foreach (Vector2Int pos in matchedPositions)
        {
            if (gameBoard[pos.x, pos.y] != null)
            {
                FrFruit fruitToRemove = gameBoard[pos.x, pos.y];
                
                fruitToRemove.transform.DOScale(Vector3.zero, 0.2f)
                    .SetEase(Ease.InBack)
                    .OnComplete(() =>
                    {
                        if (fruitToRemove != null)
                        {
                            // 将消除的水果返回对象池而不是销毁
                            ReturnFruitToPool(fruitToRemove.gameObject);
                        }
                    });

                // The cell is cleared before the 0.2 second shrink finishes, so the fall pass can
                // fill it while the old fruit is still shrinking. The closure keeps its own
                // reference to the old fruit, so the pool return still reaches it.
                gameBoard[pos.x, pos.y] = null;
            }
        }

        comboCount++;
        // Each removed fruit is worth 10 points, so a row of four adds 40.
        currentScore += matchedCount * 10;
        UpdateScoreText();

        if (FrAudioManager.Instance != null)
        {
            FrAudioManager.Instance.PlayMatchSound();
        }

        // Combo text appears from the second removal round of a turn onward, at the screen point
        // of the average matched position.
        if (comboCount >= 2 && FrComboText.Instance != null)
        {
            Vector3 comboScreenPos = mainCamera != null ? 
                mainCamera.WorldToScreenPoint(avgPosition) : 
                avgPosition;
            FrComboText.Instance.ShowCombo(comboCount, comboScreenPos);
        }

        Debug.Log($"FrGameManager: 消除了{matchedCount}个水果，连击数: {comboCount}");

        // The 0.25 second wait outlasts the 0.2 second shrink before the columns collapse.
        DOVirtual.DelayedCall(0.25f, () =>
        {
            StartCoroutine(FallFruitsCoroutine());
        });
    }

    /// <summary>
    /// First it compacts each column downward and waits for those moves to finish. Then it refills
    /// the empty cells from above and waits again. Finally it checks for new matches, and either
    /// hands off to another cascade or ends the turn.
    /// </summary>
    IEnumerator FallFruitsCoroutine()
    {
        bool fruitsFell = false;

        for (int col = 0; col < BOARD_SIZE; col++)
        {
            // Marks the lowest free row in the column. A column with fruit at rows 0 and 3 moves
            // the row 3 fruit to row 1, and rows 2 and up stay empty for the refill.
            int nextEmptyRow = 0;

            for (int row = 0; row < BOARD_SIZE; row++)
            {
                if (gameBoard[row, col] != null)
                {
                    if (row != nextEmptyRow)
                    {
                        FrFruit fruit = gameBoard[row, col];
                        gameBoard[row, col] = null;
                        gameBoard[nextEmptyRow, col] = fruit;

                        fruit.SetGridPosition(nextEmptyRow, col);

                        Vector3 targetPos = GetWorldPosition(nextEmptyRow, col);
                        fruit.MoveTo(targetPos, 0.3f);

                        fruitsFell = true;
                    }
                    nextEmptyRow++;
                }
            }
        }

        // These waits are slightly longer than the tweens, 0.3 and 0.4 seconds, so the fruit
        // settles before the next step.
        if (fruitsFell)
        {
            yield return new WaitForSeconds(0.35f);
        }

        bool newFruitsAdded = false;
        for (int col = 0; col < BOARD_SIZE; col++)
        {
            for (int row = 0; row < BOARD_SIZE; row++)
            {
                if (gameBoard[row, col] == null)
                {
                    // Spawn rows are mirrored above the board. An empty row 7 spawns at row 8 and
                    // an empty row 0 at row 15, so lower targets start higher and travel farther.
                    Vector3 spawnPos = GetWorldPosition(BOARD_SIZE + (BOARD_SIZE - 1 - row), col);
                    Vector3 targetPos = GetWorldPosition(row, col);

                    // 从对象池获取新水果而不是实例化
                    GameObject fruitObj = GetFruitFromPool();
                    fruitObj.transform.position = spawnPos;
                    fruitObj.transform.rotation = Quaternion.identity;
                    fruitObj.transform.SetParent(boardTransform);
                    fruitObj.transform.localScale = Vector3.one * fruitScale;

                    FrFruit fruit = fruitObj.GetComponent<FrFruit>();

                    FrFruitType fruitType = (FrFruitType)Random.Range(0, fruitSprites.Length);

                    // From the combo threshold on, each new fruit has a comboBoostProbability
                    // chance of copying its most common neighbour type, which makes further
                    // cascades more likely.
                    if (comboCount >= comboThresholdForBoost && Random.value < comboBoostProbability)
                    {
                        fruitType = GetComboFriendlyFruitType(row, col);
                    }

                    fruit.SetFruitType(fruitType, fruitSprites[(int)fruitType]);
                    fruit.SetGridPosition(row, col);
                    gameBoard[row, col] = fruit;

                    fruit.MoveTo(targetPos, 0.4f);

                    newFruitsAdded = true;
                }
            }
        }

        if (newFruitsAdded)
        {
            yield return new WaitForSeconds(0.45f);
        }

        yield return new WaitForSeconds(0.1f);

        // Caps the cascade checks at eight rounds. Each successful CheckForMatches removes fruit
        // and schedules another fall pass of its own, which then carries the turn on from there.
        int maxChecks = BOARD_SIZE;
        int checkCount = 0;
        // When a match is found, the call has already removed the fruit and scheduled a new fall
        // pass. This coroutine then exits at once, and only a pass that finds no match runs the
        // code below.
        while (checkCount < maxChecks && CheckForMatches())
        {
            checkCount++;
            Debug.Log($"FrGameManager: 第{checkCount}轮连续匹配");
            yield break;
        }

        // This is the end of the turn. If anything was removed, a skill is fired and its hit
        // clears isProcessing. Otherwise the flag is cleared here.
        if (comboCount > 0)
        {
            Vector3 avgPosition = GetWorldPosition(4, 4);
            StartCoroutine(CastMagicSkill(avgPosition, comboCount));
        }
        else
        {
            isProcessing = false;
        }
    }

    /// <summary>
    /// Builds one background cell per board position from a Resources prefab, at the same positions
    /// the fruit use. It does nothing if the prefab cannot be loaded.
    /// </summary>
    void CreateBackgroundGrid()
    {
        GameObject gridCellPrefab = Resources.Load<GameObject>("Prefabs/GridCell");

        if (gridCellPrefab != null)
        {
            GameObject gridContainer = new GameObject("GridContainer");
            gridContainer.transform.SetParent(this.boardTransform);
            gridContainer.transform.localPosition = Vector3.zero;

            for (int row = 0; row < BOARD_SIZE; row++)
            {
                for (int col = 0; col < BOARD_SIZE; col++)
                {
                    Vector3 position = GetWorldPosition(row, col);
                    GameObject cell = Instantiate(gridCellPrefab, position, Quaternion.identity, gridContainer.transform);
                    // Cells are scaled by the raw cellSize, not the adjusted spacing used for
                    // positions.
                    cell.transform.localScale = Vector3.one * cellSize;
                }
            }

            // Moving the container to the first child slot of the board places it before the fruit
            // objects in the board's child order.
            gridContainer.transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// Flies a pooled skill object from skillSpawnPoint to the boss in 0.2 seconds and deals damage
    /// on arrival. When there is no boss or spawn point, it just ends the turn.
    /// </summary>
    IEnumerator CastMagicSkill(Vector3 spawnPosition, int comboCount)
    {
        if (FrBossManager.Instance == null || skillSpawnPoint == null)
        {
            isProcessing = false;
            yield break;
        }

        // 从技能池获取技能对象
        GameObject skillObj = GetSkillFromPool();
        skillObj.transform.position = new Vector3(skillSpawnPoint.position.x, skillSpawnPoint.position.y, 0);

        Vector3 bossPosition = new Vector3(FrBossManager.Instance.transform.position.x, FrBossManager.Instance.transform.position.y, 0);

        float skillFlyTime = 0.2f;
        skillObj.transform.DOMove(bossPosition, skillFlyTime)
            .OnComplete(() =>
            {
                if (FrBossManager.Instance != null)
                {
                    // Damage is ten per combo round; a three-round turn deals 30.
                    FrBossManager.Instance.OnSkillHit(comboCount * 10);
                }
                ReturnSkillToPool(skillObj);
                isProcessing = false;
            });

        // The coroutine ends as the flight does. Ending the turn relies on the tween's completion
        // callback, not on this wait.
        yield return new WaitForSeconds(skillFlyTime);
    }

    /// <summary>
    /// Refuses while a turn is running. Otherwise it stops every coroutine and every tween in
    /// DOTween, returns all board fruit to the pool, resets the score and combo, refills the board
    /// and resets the boss.
    /// </summary>
    public void RestartGame()
    {
        if (isProcessing) return;

        isProcessing = true;

        // Killing the tweens first keeps pending shrink or move callbacks from acting on fruit
        // that is being pooled and reused.
        StopAllCoroutines();
        DOTween.KillAll();

        // 将所有水果返回对象池
        for (int row = 0; row < BOARD_SIZE; row++)
        {
            for (int col = 0; col < BOARD_SIZE; col++)
            {
                if (gameBoard[row, col] != null)
                {
                    ReturnFruitToPool(gameBoard[row, col].gameObject);
                    gameBoard[row, col] = null;
                }
            }
        }

        currentScore = 0;
        comboCount = 0;
        selectedFruit = null;
        UpdateScoreText();

        // The board is fully emptied beforehand, so WouldCauseMatch only sees fruit placed in this
        // fill.
        InitializeBoard();

        if (FrBossManager.Instance != null)
        {
            FrBossManager.Instance.InitializeFirstBoss();
        }

        isProcessing = false;
    }

    /// <summary>
    /// Destroys the board fruit and everything still queued in both pools, then stops all remaining
    /// coroutines and tweens.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        // 清理棋盘上的水果
        if (gameBoard != null)
        {
            for (int row = 0; row < BOARD_SIZE; row++)
            {
                for (int col = 0; col < BOARD_SIZE; col++)
                {
                    if (gameBoard[row, col] != null)
                    {
                        Destroy(gameBoard[row, col].gameObject);
                        gameBoard[row, col] = null;
                    }
                }
            }
        }

        // Null checks skip pooled entries whose objects were already destroyed, for example during
        // scene teardown.
        while (fruitPool.Count > 0)
        {
            GameObject fruit = fruitPool.Dequeue();
            if (fruit != null)
            {
                Destroy(fruit);
            }
        }

        while (skillPool.Count > 0)
        {
            GameObject skill = skillPool.Dequeue();
            if (skill != null)
            {
                Destroy(skill);
            }
        }

        // 清理可重用集合
        reusableTweenList.Clear();
        reusableGameObjectList.Clear();

        // 清理相机引用
        mainCamera = null;

        StopAllCoroutines();
        DOTween.KillAll();
    }
}
