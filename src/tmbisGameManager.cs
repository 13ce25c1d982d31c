/*
 * Runs a three-horse lasso mini-game. Start shows the menu and starts music, and the start and
 * continue buttons call StartGame and LoadNextLevel. Each level spawns three horse prefabs at
 * fixed slots, each with a shuffled rank. A horse click locks every horse and sends the lasso to
 * that horse's center, telling it whether the click was the rank-0 horse. The lasso then calls
 * OnLassoHitHorse through the static Instance. That either shows the win panel or unlocks the
 * horses after one second. The spawned list, the rank-0 horse and the active flag are the state
 * these steps share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class tmbisGameManager : MonoBehaviour
{
    // 马匹数量 (固定为3)
    [SerializeField] private int horseCount = 3;
    
    // 固定的马匹生成位置 (可在Inspector中预设或自动计算)
    [Header("生成位置设置")]
    [SerializeField] private Vector2[] fixedHorsePositions = new Vector2[3];
    
    [Header("核心面板")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject gamePanel;
    [SerializeField] private GameObject winPanel;

    [Header("按钮与文字")]
    [SerializeField] private Button startButton;
    [SerializeField] private Button continueButton;
    [SerializeField] private TextMeshProUGUI levelText;

    [Header("马生成区域")]
    [SerializeField] private RectTransform horseArea;
    [SerializeField] private GameObject horsePrefab;

    [Header("套马杆")]
    [SerializeField] private tmbisLasso lasso;

    [Header("系统组件")]
    [SerializeField] private tmbisAudioManager audioManager;

    /// <summary>
    /// Horses of the current level, kept so clicks can be locked and unlocked together and so
    /// ClearHorses can unsubscribe and destroy them.
    /// </summary>
    private readonly List<tmbisHorse> _spawnedHorses = new List<tmbisHorse>();
    /// <summary>
    /// The horse given rank 0; a click on it is the correct answer.
    /// </summary>
    private tmbisHorse _nearestHorse;
    /// <summary>
    /// Starts at 1, is reset by StartGame and is raised by LoadNextLevel with no upper bound.
    /// </summary>
    private int _currentLevel = 1;
    /// <summary>
    /// True from LoadLevel until a correct hit, the start menu or CleanupRuntime; horse clicks are
    /// ignored while it is false.
    /// </summary>
    private bool _isGameActive;

    /// <summary>
    /// Set in Awake by the first manager; the lasso reports hits through it.
    /// </summary>
    public static tmbisGameManager Instance { get; private set; }

    private void Awake()
    {
        // 单例模式
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void OnEnable()
    {
        // Listeners are added here and removed in OnDisable in matching pairs, so re-enabling the
        // component does not register StartGame or LoadNextLevel twice.
        if (startButton != null)
        {
            startButton.onClick.AddListener(StartGame);
        }

        if (continueButton != null)
        {
            continueButton.onClick.AddListener(LoadNextLevel);
        }
    }

    private void OnDisable()
    {
        if (startButton != null)
        {
            startButton.onClick.RemoveListener(StartGame);
        }

        if (continueButton != null)
        {
            continueButton.onClick.RemoveListener(LoadNextLevel);
        }
    }

    private void Start()
    {
        ShowStartPanel();
        audioManager?.PlayBgm();
        // Slots are filled here, before any level is generated from a button click.
        InitializeFixedPositions();
    }

    private void InitializeFixedPositions()
    {
        // 如果Inspector中没有设置固定位置，则自动计算
        if (fixedHorsePositions == null || fixedHorsePositions.Length != 3)
        {
            fixedHorsePositions = new Vector2[3];
        }

        // 检查是否需要自动计算位置
        bool needsAutoCalculation = fixedHorsePositions[0] == Vector2.zero && 
                                   fixedHorsePositions[1] == Vector2.zero && 
                                   fixedHorsePositions[2] == Vector2.zero;

        if (needsAutoCalculation && horseArea != null)
        {
            // Slots sit 30% of the area width to each side of center: a 1000-wide area gives x =
            // -300, 0 and 300, all at y = 0.
            Vector2 areaSize = horseArea.rect.size;
            float horizontalOffset = areaSize.x * 0.3f;
            float verticalPosition = 0f; // 垂直居中

            fixedHorsePositions[0] = new Vector2(-horizontalOffset, verticalPosition); // 左
            fixedHorsePositions[1] = new Vector2(0f, verticalPosition);                  // 中
            fixedHorsePositions[2] = new Vector2(horizontalOffset, verticalPosition);   // 右
        }
    }

    // 开始游戏
    public void StartGame()
    {
        // A new game always restarts from level 1, even after a win.
        _currentLevel = 1;
        winPanel.SetActive(false);
        startPanel.SetActive(false);
        gamePanel.SetActive(true);
        LoadLevel(_currentLevel);
    }

    // 进入下一关
    public void LoadNextLevel()
    {
        _currentLevel++;
        winPanel.SetActive(false);
        LoadLevel(_currentLevel);
    }

    // 核心方法：按关卡加载逻辑
    private void LoadLevel(int levelIndex)
    {
        levelText.text = $"第{levelIndex}关";

        winPanel.SetActive(false);
        gamePanel.SetActive(true);
        // Clicks are accepted again from here; GenerateHorses also resets the lasso, so a throw
        // left from the previous level does not carry on.
        _isGameActive = true;

        GenerateHorses(levelIndex);
    }

    // 生成3匹马（使用固定位置，随机打乱马头位置）
    private void GenerateHorses(int level)
    {
        // Old horses go first, so the list, the rank-0 reference and the click subscriptions
        // belong only to the new level.
        ClearHorses();

        if (horseArea == null || horsePrefab == null)
        {
            Debug.LogError("马生成区域或预制体未配置。");
            return;
        }

        CalculateDifficultyOffset(level, out float minOffset, out float maxOffset);

        // 随机打乱马头位置的分配顺序
        List<int> headPositionOrder = new List<int> { 0, 1, 2 };
        
        // 打乱分配顺序
        for (int i = 0; i < headPositionOrder.Count; i++)
        {
            // Fisher–Yates shuffle: Random.Range with int bounds excludes the upper bound, so slot
            // i swaps with a slot from i to the end, making all six rank orders equally likely.
            int randomIndex = UnityEngine.Random.Range(i, headPositionOrder.Count);
            (headPositionOrder[i], headPositionOrder[randomIndex]) = (headPositionOrder[randomIndex], headPositionOrder[i]);
        }

        // 使用固定位置生成固定的3匹马
        for (int i = 0; i < horseCount && i < fixedHorsePositions.Length; i++)
        {
            GameObject horseObject = Instantiate(horsePrefab, horseArea);
            // A prefab without tmbisHorse is destroyed and skipped, leaving that slot empty for
            // the level.
            if (!horseObject.TryGetComponent<tmbisHorse>(out var horse))
            {
                Debug.LogError("马预制体缺少 tmbisHorse 组件。");
                Destroy(horseObject);
                continue;
            }

            int headPosition = headPositionOrder[i];
            // Positions stay fixed per slot while the rank, and with it the correct horse, moves
            // between slots from level to level.
            Vector2 horsePosition = fixedHorsePositions[i];
            
            // 计算马头位置偏移（使用统一的偏移规则）
            float headOffsetRatio;
            // Rank 0 maps to +maxOffset, rank 1 to 0 and rank 2 to -maxOffset. At level 5
            // (maxOffset 50) the blue images shift by 50, 0 and -50 along x.
            switch (headPosition)
            {
                case 1: headOffsetRatio = 0.5f; break;
                case 0: headOffsetRatio = 1.0f; break;
                default: headOffsetRatio = 0.0f; break;
            }
            float horizontalOffset = Mathf.Lerp(-maxOffset, maxOffset, headOffsetRatio);
            Vector2 blueOffset = new Vector2(horizontalOffset, 0f);
            
            horse.Initialize(headPosition, horsePosition, blueOffset);
            // Subscribed here and unsubscribed in ClearHorses.
            horse.OnHorseClicked += HandleHorseClicked;
            _spawnedHorses.Add(horse);

            // 记录最近的马用于在点击时进行匹配
            if (headPosition == 0)
            {
                // When all three horses spawn, exactly one has rank 0, and it is the horse a click
                // must hit to win.
                _nearestHorse = horse;
            }
        }

        if (lasso != null)
        {
            // Returning the lasso to its spawn point also stops any throw still running from the
            // previous level.
            lasso.ResetLasso();
        }
    }

    // 根据关卡动态计算3匹马的头部偏移量（统一使用的偏移规则）
    private void CalculateDifficultyOffset(int level, out float minOffset, out float maxOffset)
    {
        // Levels 1-3 give 50/80, levels 4-6 give 30/50 and level 7 onward gives 15/30, so the blue
        // offsets shrink as levels rise.
        if (level <= 3)
        {
            minOffset = 50f;
            maxOffset = 80f;
            return;
        }

        if (level <= 6)
        {
            minOffset = 30f;
            maxOffset = 50f;
            return;
        }

        minOffset = 15f;
        maxOffset = 30f;
    }

    // 处理马的点击事件（使用固定位置）
    private void HandleHorseClicked(tmbisHorse clickedHorse)
    {
        if (!_isGameActive || lasso == null)
        {
            return;
        }

        // 禁用所有马的点击，防止重复点击
        foreach (var horse in _spawnedHorses)
        {
            if (horse != null)
            {
                horse.SetClickable(false);
            }
        }

        // Horses stay locked until ReenableHorsesAfterDelay after a miss, or until the next level
        // replaces them after a hit. If a RectTransform lookup below fails, they stay locked and
        // no throw happens.
        RectTransform horseRect = clickedHorse.GetComponent<RectTransform>();
        if (horseRect == null)
        {
            return;
        }

        RectTransform lassoRect = lasso.GetComponent<RectTransform>();
        RectTransform panelRect = gamePanel.GetComponent<RectTransform>();

        if (lassoRect == null || panelRect == null)
        {
            return;
        }

        // 计算马的中心位置
        Vector2 horseCenterLocal = GetHorseCenterOnGamePanel(horseRect);
        
        // 转换到世界坐标
        Vector3 worldPos = panelRect.TransformPoint(horseCenterLocal);
        
        // 转换为Lasso的本地坐标
        Vector2 lassoTargetPos = lassoRect.InverseTransformPoint(worldPos);

        // The horse center goes from panel-local to world space, then into the lasso's own local
        // space, and is passed as the lasso's anchored target. The second argument is true only
        // for the rank-0 horse.
        lasso.ThrowLasso(lassoTargetPos, clickedHorse == _nearestHorse);
    }

    // 当套马杆击中时调用
    public void OnLassoHitHorse(bool isCorrect)
    {
        // The lasso calls this at most once per throw, when it has covered 90% of its path.
        if (isCorrect)
        {
            audioManager?.PlaySuccessClickSfx();
            audioManager?.PlayWinSfx();
            // On a correct hit the horses stay locked; new clickable horses arrive only when a
            // level is loaded again.
            winPanel.SetActive(true);
            _isGameActive = false;
            return;
        }

        audioManager?.PlayErrorSfx();
        // 等待一小段时间再解锁马匹
        StartCoroutine(ReenableHorsesAfterDelay(1f));
    }

    /// <summary>
    /// Waits the given time, then ResetLasso snaps the lasso home, stopping its return if that is
    /// still running, before every horse is unlocked.
    /// </summary>
    private IEnumerator ReenableHorsesAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (lasso != null)
        {
            lasso.ResetLasso();
        }

        foreach (var horse in _spawnedHorses)
        {
            if (horse != null)
            {
                horse.SetClickable(true);
            }
        }
    }

    // 显示主菜单面板
    private void ShowStartPanel()
    {
        // Called only from Start; only the menu panel stays visible, and clicks are ignored.
        startPanel.SetActive(true);
        winPanel.SetActive(false);
        gamePanel.SetActive(false);
        _isGameActive = false;
    }

    // 清理马
    private void ClearHorses()
    {
        // Horses already destroyed compare equal to null in Unity and are skipped; live ones are
        // unsubscribed before Destroy, so no handler stays attached.
        foreach (var horse in _spawnedHorses)
        {
            if (horse == null)
            {
                continue;
            }

            horse.OnHorseClicked -= HandleHorseClicked;
            Destroy(horse.gameObject);
        }

        _spawnedHorses.Clear();
        _nearestHorse = null;
    }

    // 公开的清理方法，供外部调用
    public void CleanupRuntime()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 清理马的事件订阅
        ClearHorses();
        
        // 停止音频
        audioManager?.StopAllAudio();
        
        // 重置游戏状态
        _isGameActive = false;
    }

    // 辅助方法：
    private bool TryGetPointerPositionOnGamePanel(out Vector2 localPosition)
    {
        // Reports false with a zero position when the panel or its RectTransform is missing.
        // Otherwise it returns the conversion's result, passing null as the camera as a Screen
        // Space - Overlay canvas expects.
        localPosition = Vector2.zero;

        if (gamePanel == null)
        {
            return false;
        }

        RectTransform panelRect = gamePanel.GetComponent<RectTransform>();
        if (panelRect == null)
        {
            return false;
        }

        Vector2 screenPosition = GetLatestPointerScreenPosition();
        return RectTransformUtility.ScreenPointToLocalPointInRectangle(panelRect, screenPosition, null, out localPosition);
    }

    private Vector2 GetLatestPointerScreenPosition()
    {
        // The first touch takes priority, so the mouse position is read only when no finger is
        // down.
        if (Input.touchCount > 0)
        {
            return Input.GetTouch(0).position;
        }

        return Input.mousePosition;
    }

    private Vector2 GetHorseCenterOnGamePanel(RectTransform horseRect)
    {
        if (horseRect == null || gamePanel == null)
        {
            return Vector2.zero;
        }

        RectTransform panel = gamePanel.GetComponent<RectTransform>();

        if (panel == null)
        {
            return Vector2.zero;
        }

        // The pivot's world position is taken to screen space and back into panel-local space,
        // both with a null camera. It is the center only when the horse's pivot is centered. A
        // missing panel gives zero.
        Vector2 worldToScreenPoint = RectTransformUtility.WorldToScreenPoint(null, horseRect.position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(panel, worldToScreenPoint, null, out Vector2 centerLocal);
        return centerLocal;
    }
}
