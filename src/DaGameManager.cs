/*
 * Runs a level-based car-clearing game as a singleton state machine with four states: start menu,
 * playing, win and lose. SetGameState is the one entry point that switches the UI panels and
 * starts the matching action. Entering Playing asks the sibling DaCarGenerator for a level-scaled
 * number of cars and starts a countdown. Each OnCarRemoved call lowers the remaining count, and
 * reaching zero moves to Win, which raises the level and schedules the next one after 1.5 seconds,
 * while the timer reaching zero moves to Lose. An isDestroyed flag set in OnDestroy makes later
 * calls return early.
 */
using UnityEngine;
using UnityEngine.UI;

public class DaGameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake, so other scripts such as DaUIManager can reach the
    /// manager, and cleared again in OnDestroy.
    /// </summary>
    public static DaGameManager Instance { get; private set; }
    
    [Header("UI面板")]
    public GameObject startPanel;
    public GameObject gamePanel;
    public GameObject winPanel;
    public GameObject failPanel;
    
    [Header("UI文本")]
    public Text levelText;          // 关卡文本
    public Text timerText;          // 计时器文本
    
    [Header("胜利面板UI")]
    public Text winText;            // 胜利文本
    
    [Header("失败面板UI")]
    public Button retryButton;        // 重试按钮
    
    [Header("游戏设置")]
    public Transform carsParent;
    /// <summary>
    /// Passed unchanged to the generator; ValidateReferences logs an error when it is null or
    /// empty.
    /// </summary>
    public GameObject[] carPrefabs;

    [Header("返回键设置")]
    public bool enableBackKeyExit = true;  // 启用返回键退出
    
    // 车辆数量计算：
    // 公式：第N关基础数量 = min(MIN + (N-1) * INCREASE, MAX)
    [Header("关卡设置")]
    public int minCarsPerLevel = 5;
    /// <summary>
    /// Upper bound applied after the linear growth; with the defaults (5 to start, +3 per level)
    /// level 26 is the first to reach 80.
    /// </summary>
    public int maxCarsPerLevel = 80;
    public int carsIncreasePerLevel = 3;
    private int currentLevel = 1;
    /// <summary>
    /// Set from the generator's return value rather than the requested count, and decremented by
    /// OnCarRemoved; zero or below means the level is won.
    /// </summary>
    private int remainingCars; // 剩余车辆数
    
    // 计时器相关
    [Header("时间设置")]
    public float levelTimeLimit = 180f; // 每关时间限制 3分钟 = 180秒
    /// <summary>
    /// Counts down from levelTimeLimit in UpdateTimer and is clamped to zero once the time runs
    /// out.
    /// </summary>
    private float remainingTime;
    /// <summary>
    /// Update advances the countdown only while this is true and the state is Playing; the start
    /// menu, win and lose all clear it.
    /// </summary>
    private bool isTimerRunning;
    
    // 游戏状态
    public enum GameState
    {
        StartMenu,
        Playing,
        Win,
        Lose
    }
    public GameState CurrentState { get; private set; }
    /// <summary>
    /// Looked up on the same GameObject in Awake; without it no cars are generated and
    /// remainingCars keeps its previous value.
    /// </summary>
    private DaCarGenerator carGenerator;

    // 序列协程：保存引用以便在销毁时取消等待
    private Coroutine nextLevelCoroutine;
    /// <summary>
    /// Set in OnDestroy; the public entry points, state handlers and panel helpers check it and
    /// return early.
    /// </summary>
    private bool isDestroyed = false;

    // 返回键相关变量
    private float lastBackKeyTime;
    private float backKeyDoubleClickTime = 2f; // 连续点击返回键的时间窗口
    /// <summary>
    /// Makes the exit hint appear once per visit to the start menu; ShowStartMenu resets it.
    /// </summary>
    private bool hasShownExitTip = false;
    
    void Awake()
    {
        // 单例设置
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second manager destroys its own GameObject; its OnDestroy then finds Instance !=
            // this and leaves the first instance registered.
            Destroy(gameObject);
            return;
        }

        // 获取组件引用
        carGenerator = GetComponent<DaCarGenerator>();
        if (carGenerator == null)
        {
            Debug.LogError("未找到 DaCarGenerator 组件！");
        }
        
        // 设置手机游戏基础设置
        Application.targetFrameRate = 60; // 设置目标帧率为60
        Screen.sleepTimeout = SleepTimeout.NeverSleep; // 防止屏幕休眠
    }
    
    // 清理按钮事件
    void CleanupButtonEvents()
    {
        // 仅保留重试按钮，其余按钮迁移到外部管理
        if (retryButton != null)
        {
            // RemoveAllListeners drops only listeners added from script, so callbacks assigned in
            // the Inspector stay on the button.
            retryButton.onClick.RemoveAllListeners();
        }
    }
    
    // 初始化按钮事件
    void InitializeButtonEvents()
    {
        // 为失败面板按钮添加监听
        if (retryButton != null)
        {
            retryButton.onClick.AddListener(OnRetryButtonClick);
        }
    }
    
    void Start()
    {
        ValidateReferences();
        CleanupButtonEvents(); // 先清理之前的事件
        InitializeButtonEvents(); // 然后添加新的事件
        
        // Play begins only when StartNewGame or RestartLevel is called, for example by
        // DaUIManager's buttons.
        SetGameState(GameState.StartMenu);
    }
    
    void Update()
    {
        // 处理Android返回键
        HandleAndroidBackKey();
        
        // 确保对象未被销毁时才更新
        if (!isDestroyed && isTimerRunning && CurrentState == GameState.Playing)
        {
            // Runs after the back-key handling, so a back press that leaves Playing in this frame
            // also stops the countdown.
            UpdateTimer();
        }
    }
    
    void OnDestroy()
    {
        // 标记为已销毁，防止后续操作
        isDestroyed = true;
        
        // 停止所有协程
        StopAllCoroutines();

        // Uses the same removal as Start, so the retry button keeps no listener pointing at this
        // destroyed manager.
        CleanupButtonEvents();
        
        // 停止计时器
        isTimerRunning = false;
        
        // 清理单例引用
        if (Instance == this)
        {
            Instance = null;
        }
    
        // 清理组件引用
        carGenerator = null;
        nextLevelCoroutine = null;
    }

    // 处理Android返回键按下事件
    void HandleAndroidBackKey()
    {
        if (!enableBackKeyExit) return;
        
        // 检测返回键按下
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Playing, win and lose all return to the start menu; only the start menu itself can
            // quit.
            switch (CurrentState)
            {
                case GameState.StartMenu:
                    // 在开始菜单连续按两下退出游戏
                    HandleBackKeyInStartMenu();
                    break;
                case GameState.Playing:
                    // 游戏中按下返回键，回到开始菜单
                    SetGameState(GameState.StartMenu);
                    break;
                case GameState.Win:
                case GameState.Lose:
                    // 在胜利/失败界面按下返回键，回到开始菜单
                    SetGameState(GameState.StartMenu);
                    break;
            }
        }
    }
    
    // 在开始菜单处理返回键
    void HandleBackKeyInStartMenu()
    {
        // Time.time is scaled game time. A press less than 2 s after the last recorded one quits:
        // presses at 10.0 s and 11.2 s quit, while 10.0 s and 12.5 s only record 12.5 s.
        float currentTime = Time.time;
        
        // 检查是否是连续按下（在时间窗口内）
        if (currentTime - lastBackKeyTime < backKeyDoubleClickTime)
        {
            // 第二次按下，退出游戏
            Application.Quit();
        }
        else
        {
            // 第一次按下，显示提示
            lastBackKeyTime = currentTime;
            // The flag stops the hint from being logged again on later first presses during the
            // same menu visit.
            if (!hasShownExitTip)
            {
                ShowExitTip();
                hasShownExitTip = true;
            }
        }
    }

    // 显示退出提示
    void ShowExitTip()
    {
        Debug.Log("再按一次返回键退出游戏");
    }

    /// <summary>
    /// The state is assigned before dispatching. Calling this with the current state reruns that
    /// state's entry action, so Playing again regenerates cars and restarts the timer.
    /// </summary>
    public void SetGameState(GameState newState)
    {
        if (isDestroyed) return;
        
        CurrentState = newState;
        
        switch (CurrentState)
        {
            case GameState.StartMenu:
                ShowStartMenu();
                break;
            case GameState.Playing:
                StartGame();
                break;
            case GameState.Win:
                OnLevelComplete();
                break;
            case GameState.Lose:
                OnGameFailed();
                break;
        }
    }

    void ShowStartMenu()
    {
        if (isDestroyed) return;
        
        SetPanelActive(startPanel, true);
        SetPanelActive(gamePanel, false);
        SetPanelActive(winPanel, false);
        SetPanelActive(failPanel, false);
        isTimerRunning = false;
        hasShownExitTip = false; // 重置退出提示状态
    }

    void StartGame()
    {
        if (isDestroyed) return;
        
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(winPanel, false);
        SetPanelActive(failPanel, false);
        // Cars are generated before the timer starts; the level does not end until as many
        // OnCarRemoved calls arrive as the generator reported.
        GenerateCarsForCurrentLevel();
        StartTimer();
        UpdateUI();
    }

    void OnLevelComplete()
    {
        if (isDestroyed) return;
        
        isTimerRunning = false;

        ShowWinPanel();
        // Raised after ShowWinPanel so the win text names the level just finished; the next entry
        // into Playing builds the higher level.
        currentLevel++;
        // 胜利1.5秒后自动开始下一关
        if (nextLevelCoroutine != null)
        {
            StopCoroutine(nextLevelCoroutine);
        }
        nextLevelCoroutine = StartCoroutine(StartNextLevelAfterDelay(1.5f));
    }

    void OnGameFailed()
    {
        if (isDestroyed) return;
        
        isTimerRunning = false;

        ShowFailPanel();
    }

    void ShowFailPanel()
    {
        if (isDestroyed) return;
        
        // Only activates the fail panel; the game panel stays visible under it, while the other
        // transitions set all four panels.
        if (failPanel != null)
        {
            failPanel.SetActive(true);
        }
    }
    
    void ShowWinPanel()
    {
        if (isDestroyed) return;
        
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(winPanel, true);
        SetPanelActive(failPanel, false);
        
        if (winText != null)
        {
            winText.text = $"第{currentLevel}关完成！\n1.5秒后开始下一关..."; // 可自定义文本
        }
    }

    void SetPanelActive(GameObject panel, bool active)
    {
        // Skips null panels; winPanel and failPanel are not checked by ValidateReferences and may
        // be left unassigned.
        if (panel != null && !isDestroyed)
        {
            panel.SetActive(active);
        }
    }

    void StartTimer()
    {
        remainingTime = levelTimeLimit;
        isTimerRunning = true;
    }

    void UpdateTimer()
    {
        remainingTime -= Time.deltaTime;
        // On time-out the state switches to Lose, which stops the timer, and the display still
        // refreshes to show 00:00.
        if (remainingTime <= 0)
        {
            remainingTime = 0;
            // 时间结束，游戏失败
            SetGameState(GameState.Lose);
        }
        UpdateTimerDisplay();
    }

    void UpdateTimerDisplay()
    {
        if (timerText != null && !isDestroyed)
        {
            // For example, 125.7 s gives 2 minutes and 5 seconds, shown as 02:05; the text turns
            // red from 30 s down.
            int minutes = Mathf.FloorToInt(remainingTime / 60);
            int seconds = Mathf.FloorToInt(remainingTime % 60);
            timerText.text = $"{minutes:00}:{seconds:00}";
            
            // 时间太短时变红提示
            if (remainingTime <= 30) 
            {
                timerText.color = Color.red;
            }
            else
            {
                timerText.color = Color.white;
            }
        }
    }

    void GenerateCarsForCurrentLevel()
    {
        if (isDestroyed || carGenerator == null) return;

        int carCount = CalculateCarCountForLevel(currentLevel);
        remainingCars = carGenerator.GenerateCars(carCount, carPrefabs, carsParent);
    }

    int CalculateCarCountForLevel(int level)
    {
        // Level 1 gives 5 and level 4 gives 5 + 3*3 = 14, while level 30 would give 92 and is cut
        // to 80 with the defaults.
        return Mathf.Min(minCarsPerLevel + (level - 1) * carsIncreasePerLevel, maxCarsPerLevel);
    }

    public void OnCarRemoved()
    {
        if (isDestroyed) return;
        
        // Each call lowers the count by one, and the Win transition fires once it reaches zero or
        // below.
        remainingCars--;
        if (remainingCars <= 0)
        {
            SetGameState(GameState.Win);
        }
    }

    void UpdateUI()
    {
        if (isDestroyed) return;
        
        if (levelText != null)
        {
            levelText.text = $"第{currentLevel}关";
        }
        UpdateTimerDisplay();
    }

    // 按钮点击回调方法
    public void OnRetryButtonClick()
    {
        if (isDestroyed) return;
        RestartLevel();
    }
    
    // 提供公共访问点给外部管理器使用
    public void StartNewGame()
    {
        if (isDestroyed) return;
        currentLevel = 1;
        SetGameState(GameState.Playing);
    }
    
    /// <summary>
    /// Keeps currentLevel, so after a loss the same level is rebuilt with a full timer;
    /// StartNewGame differs only by first resetting to level 1.
    /// </summary>
    public void RestartLevel()
    {
        if (isDestroyed) return;
        SetGameState(GameState.Playing);
    }
    
    void ValidateReferences()
    {
        // These checks only log; missing references do not stop the game, and winPanel, failPanel,
        // levelText, winText and retryButton are not checked here.
        if (startPanel == null) Debug.LogError("StartPanel 引用为空！");
        if (gamePanel == null) Debug.LogError("GamePanel 引用为空！");
        if (carsParent == null) Debug.LogError("CarsParent 引用为空！");
        if (carPrefabs == null || carPrefabs.Length == 0) Debug.LogError("CarPrefabs 数组为空或未设置！");
        if (timerText == null) Debug.LogError("TimerText 引用为空！");
    }

    System.Collections.IEnumerator StartNextLevelAfterDelay(float delay)
    {
        // WaitForSeconds uses scaled time.
        yield return new WaitForSeconds(delay);
        // The level advances only if the state is still Win, so a back press to the menu during
        // the delay cancels the advance.
        if (!isDestroyed && CurrentState == GameState.Win)
        {
            SetGameState(GameState.Playing);
        }
        // Cleared so OnLevelComplete sees that no advance is pending.
        nextLevelCoroutine = null;
    }
}
