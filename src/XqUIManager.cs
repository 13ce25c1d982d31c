/*
 * Drives a Chinese chess game's panels, turn display and check warnings from the events of an
 * XqGameManager. Awake resolves the manager and fills any unassigned UI references by name or by
 * button caption. Start then subscribes to the state, turn and check events, rebinds the buttons
 * and builds a warning text if none exists. Every state change runs UpdateUI, which picks the
 * visible panel and decides win or loss from the human player's side, found through any
 * XqAIPlayer. Coroutines time the warning display, the restart after a win and a startup check
 * that starts the game when the board is empty.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class XqUIManager : MonoBehaviour
{
    [Header("游戏状态UI")]
    [SerializeField] private GameObject gameStartPanel;
    [SerializeField] private GameObject gamePlayingPanel;
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private GameObject gameWinPanel;
    [SerializeField] private GameObject gameLosePanel;
    
    [Header("回合信息")]
    [SerializeField] private Text turnText;
    [SerializeField] private Image turnIndicator;
    
    [Header("将军提示")]
    [SerializeField] private Text checkWarningText;
    [SerializeField] private Color redColor = Color.red;
    [SerializeField] private Color blackColor = Color.black;
    [SerializeField] private float checkWarningDuration = 1.0f;
    /// <summary>
    /// Handle to the running warning coroutine, kept so a new check can stop the old timer before
    /// it hides the text early.
    /// </summary>
    private Coroutine checkWarningCoroutine;
    
    [Header("游戏结果")]
    [Header("按钮")]
    [SerializeField] private Button startButton;
    [SerializeField] private Button restartButton;
    [SerializeField] private Button losePlayAgainButton;
    [Header("自动开始设置")]
    [SerializeField] private float autoRestartDelay = 1.5f;
    /// <summary>
    /// Handle to the pending restart after a win, kept so a later state change can cancel it.
    /// </summary>
    private Coroutine autoRestartCoroutine;
    
    /// <summary>
    /// Resolved in Awake and again in Start if still null; every handler checks it for null before
    /// use.
    /// </summary>
    private XqGameManager gameManager;
    
    private void Awake()
    {
        // 获取游戏管理器引用
        gameManager = XqGameManager.Instance;
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<XqGameManager>();
            if (gameManager == null)
            {
                // Only logs here; Start tries the lookup again, so the manager may still be found
                // if it starts later.
                Debug.LogError("无法找到XqGameManager！请确保场景中存在此组件。");
            }
        }
        
        // 尝试自动查找UI组件引用（如果在Inspector中没有分配）
        TryFindUIReferences();
        
        // 添加按钮事件监听器
        if (startButton != null)
            startButton.onClick.AddListener(OnStartButtonClicked);
            
        if (restartButton != null)
            restartButton.onClick.AddListener(OnRestartButtonClicked);
            
        if (losePlayAgainButton != null)
            losePlayAgainButton.onClick.AddListener(OnLosePlayAgainButtonClicked);
    }
    
    /// <summary>
    /// 尝试自动查找UI组件引用
    /// </summary>
    private void TryFindUIReferences()
    {
        // 查找各个UI面板
        if (gameStartPanel == null)
        {
            // GameObject.Find only returns active objects, so a panel that starts inactive is not
            // found and must be assigned in the Inspector.
            gameStartPanel = GameObject.Find("GameStartPanel");
        }
        
        if (gamePlayingPanel == null)
        {
            gamePlayingPanel = GameObject.Find("GamePlayingPanel");
        }
        
        if (gameOverPanel == null)
        {
            gameOverPanel = GameObject.Find("GameOverPanel");
        }
        
        if (gameWinPanel == null)
        {
            gameWinPanel = GameObject.Find("GameWinPanel");
        }
        
        if (gameLosePanel == null)
        {
            gameLosePanel = GameObject.Find("GameLosePanel");
        }
        
        // 查找文本元素
        if (turnText == null && gamePlayingPanel != null)
        {
            // Transform.Find with a plain name searches only direct children, so the text must sit
            // right under the panel.
            turnText = gamePlayingPanel.transform.Find("TurnText")?.GetComponent<Text>();
        }
        
        if (turnIndicator == null && gamePlayingPanel != null)
        {
            turnIndicator = gamePlayingPanel.transform.Find("TurnIndicator")?.GetComponent<Image>();
        }
        
        // 查找按钮
        if (startButton == null && gameStartPanel != null)
        {
            startButton = gameStartPanel.transform.Find("StartButton")?.GetComponent<Button>();
            
            // 如果没找到，直接在游戏开始面板下查找
            if (startButton == null)
            {
                // This overload skips inactive children, unlike the restart search below, which
                // passes true.
                Button[] buttons = gameStartPanel.GetComponentsInChildren<Button>();
                foreach (Button btn in buttons)
                {
                    // Matches a button by the caption of its first child Text, in the order the
                    // buttons are returned.
                    if (btn.GetComponentInChildren<Text>() != null && 
                        (btn.GetComponentInChildren<Text>().text == "开始游戏" || 
                         btn.GetComponentInChildren<Text>().text == "开始"))
                    {
                        startButton = btn;
                        break;
                    }
                }
                
                // 如果还是没找到，使用第一个按钮
                if (startButton == null && buttons.Length > 0)
                {
                    // Last fallback: takes whichever button comes first, so on a panel with
                    // several buttons this may bind the wrong one.
                    startButton = buttons[0];
                }
            }
        }
        
        // Looks by name under the playing panel first, then the game over panel; only if both fail
        // does it fall back to matching captions.
        if (restartButton == null)
        {
            // 首先在游戏中面板内查找
            Transform restartObj = gamePlayingPanel?.transform.Find("RestartButton");
            
            // 如果在 GamePlayingPanel 中没找到，在 GameOverPanel 中查找
            if (restartObj == null)
            {
                restartObj = gameOverPanel?.transform.Find("RestartButton");
            }
            
            if (restartObj != null)
            {
                restartButton = restartObj.GetComponent<Button>();
            }
            else
            {
                // 全面搜索所有面板中的按钮
                Button[] gamePlayingButtons = gamePlayingPanel?.GetComponentsInChildren<Button>(true) ?? new Button[0];
                // A null panel gives an empty array, so the merge below still works when one or
                // both panels are missing.
                Button[] gameOverButtons = gameOverPanel?.GetComponentsInChildren<Button>(true) ?? new Button[0];
                
                // 合并按钮数组
                Button[] allButtons = new Button[gamePlayingButtons.Length + gameOverButtons.Length];
                gamePlayingButtons.CopyTo(allButtons, 0);
                gameOverButtons.CopyTo(allButtons, gamePlayingButtons.Length);
                
                foreach (Button btn in allButtons)
                {
                    if (btn == null) continue;
                    
                    Text btnText = btn.GetComponentInChildren<Text>();
                    if (btnText != null && 
                        (btnText.text == "重新开始" || 
                         btnText.text == "重开" || 
                         btnText.text == "重来"))
                    {
                        restartButton = btn;
                        break;
                    }
                }
            }
        }
        
        // Same three steps as the start button: child name, then caption, then the first button.
        if (losePlayAgainButton == null && gameLosePanel != null)
        {
            losePlayAgainButton = gameLosePanel.transform.Find("PlayAgainButton")?.GetComponent<Button>();
            
            // 如果没找到，直接在游戏失败面板下查找
            if (losePlayAgainButton == null)
            {
                Button[] buttons = gameLosePanel.GetComponentsInChildren<Button>();
                foreach (Button btn in buttons)
                {
                    if (btn.GetComponentInChildren<Text>() != null && 
                        (btn.GetComponentInChildren<Text>().text == "再来一局" || 
                         btn.GetComponentInChildren<Text>().text == "再玩一次" || 
                         btn.GetComponentInChildren<Text>().text == "重新开始"))
                    {
                        losePlayAgainButton = btn;
                        break;
                    }
                }
                
                // 如果还是没找到，使用第一个按钮
                if (losePlayAgainButton == null && buttons.Length > 0)
                {
                    losePlayAgainButton = buttons[0];
                }
            }
        }
    }
    
    /// <summary>
    /// Events are subscribed here and not in Awake, so the manager found by the later lookup also
    /// gets the handlers.
    /// </summary>
    private void Start()
    {
        // 如果在Awake中还没找到gameManager，尝试再次查找
        if (gameManager == null)
        {
            gameManager = XqGameManager.Instance;
            
            if (gameManager == null)
            {
                gameManager = FindObjectOfType<XqGameManager>();
            }
        }
        
        // 注册事件监听
        RegisterEvents();
        
        // 确保按钮监听器已添加 - 在Start方法中再次设置，确保组件已完全加载
        SetupButtonListeners();
        
        // 查找或创建将军警告文本
        FindCheckWarningElements();
        
        // 确保UI状态与游戏状态一致
        UpdateUI();
        
        // 在短暂延迟后检查游戏状态，确保启动时UI正确显示
        StartCoroutine(DelayedGameStateCheck());
    }
    
    /// <summary>
    /// Undoes the subscriptions from RegisterEvents so the manager holds no handler on a destroyed
    /// component.
    /// </summary>
    private void OnDestroy()
    {
        // 取消事件监听，避免内存泄漏
        if (gameManager != null)
        {
            gameManager.OnGameStateChanged -= OnGameStateChanged;
            gameManager.OnTurnChanged -= OnTurnChanged;
            gameManager.OnCheck -= OnCheckReceived;
        }
        
        // 取消按钮事件监听
        if (startButton != null)
            startButton.onClick.RemoveListener(OnStartButtonClicked);
            
        if (restartButton != null)
            restartButton.onClick.RemoveListener(OnRestartButtonClicked);
            
        if (losePlayAgainButton != null)
            losePlayAgainButton.onClick.RemoveListener(OnLosePlayAgainButtonClicked);
        
        // Stops the warning, restart and startup coroutines, so a pending RestartGame call cannot
        // run after destruction.
        StopAllCoroutines();
    }
    
    /// <summary>
    /// Runs from Start and again from ShowCheckWarning when the text is still missing; it does
    /// nothing without a playing panel.
    /// </summary>
    private void FindCheckWarningElements()
    {
        // 如果没有指定将军提示文本，尝试查找或创建
        if (checkWarningText == null)
        {
            // 先尝试在游戏中UI查找
            checkWarningText = gamePlayingPanel?.transform.Find("CheckWarningText")?.GetComponent<Text>();
            
            // 如果仍未找到，创建一个新的文本对象
            if (checkWarningText == null && gamePlayingPanel != null)
            {
                // The created object only shows if the playing panel sits under a Canvas.
                GameObject warningObj = new GameObject("CheckWarningText");
                warningObj.transform.SetParent(gamePlayingPanel.transform);
                
                checkWarningText = warningObj.AddComponent<Text>();
                // Uses the built-in font because a new Text has none and would draw nothing.
                checkWarningText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                checkWarningText.fontSize = 48;
                checkWarningText.fontStyle = FontStyle.Bold;
                checkWarningText.alignment = TextAnchor.MiddleCenter;
                checkWarningText.color = Color.red;
                
                // 设置位置和大小
                checkWarningText.text = "将军!";
                // A 200 by 80 box anchored at the panel's center with zero offset, so the warning
                // sits in the middle of the panel.
                RectTransform rt = warningObj.GetComponent<RectTransform>();
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(200, 80);
                rt.anchoredPosition = Vector2.zero;
                
                // 默认隐藏
                warningObj.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// 处理将军事件
    /// </summary>
    private void OnCheckReceived(XqPieceColor checkedColor)
    {
        // 判断是否需要显示将军提示
        bool shouldShowWarning = false;
        
        // 检查AIPlayer是否存在并检查与当前玩家颜色
        XqAIPlayer aiPlayer = FindObjectOfType<XqAIPlayer>();
        // With an AI present, a check is shown only when it falls on the other side; for example,
        // AI plays Black and Red is checked, so the warning shows.
        if (aiPlayer != null)
        {
            // 只有非AI一方被将军时才显示
            shouldShowWarning = (aiPlayer.AIColor != checkedColor);
        }
        else
        {
            // 如果没有AI控制者，仅在红方被将军时显示
            shouldShowWarning = (checkedColor == XqPieceColor.Red);
        }
        
        // 如果不想显示，退出
        if (!shouldShowWarning)
            return;
            
        // 显示将军警告
        ShowCheckWarning(checkedColor);
    }
    
    /// <summary>
    /// 显示将军警告
    /// </summary>
    private void ShowCheckWarning(XqPieceColor checkedColor)
    {
        // Retries the lookup in case the playing panel was only found or created after Start.
        if (checkWarningText == null)
        {
            // 尝试重新查找警告文本
            FindCheckWarningElements();
        }
        
        // 如果仍然找不到警告文本，则退出
        if (checkWarningText == null)
            return;
            
        // 设置提示文本和颜色
        if (checkWarningText != null)
        {
            // Any color other than Red is treated as Black for both the text and its tint.
            string colorName = checkedColor == XqPieceColor.Red ? "红方" : "黑方";
            checkWarningText.text = colorName + "被将军!";
            checkWarningText.color = checkedColor == XqPieceColor.Red ? redColor : blackColor;
        }
        
        // 停止现有协程（如果有）
        if (checkWarningCoroutine != null)
        {
            // Restarting the timer means a second check within checkWarningDuration keeps the text
            // up for a full period from the newer check.
            StopCoroutine(checkWarningCoroutine);
        }
        
        // 启动新协程
        checkWarningCoroutine = StartCoroutine(ShowCheckWarningCoroutine());
    }
    
    /// <summary>
    /// 显示将军警告协程
    /// </summary>
    private IEnumerator ShowCheckWarningCoroutine()
    {
        // 显示警告
        checkWarningText.gameObject.SetActive(true);
        
        // 播放将军音效（如果有）
        if (XqAudioManager.Instance != null)
        {
            // Reuses the capture sound from the audio manager as the check sound.
            XqAudioManager.Instance.PlayCaptureSound();
        }
        
        // 等待指定时间
        yield return new WaitForSeconds(checkWarningDuration);
        
        // 隐藏警告
        checkWarningText.gameObject.SetActive(false);
        // Cleared so ShowCheckWarning does not stop a coroutine that has already finished.
        checkWarningCoroutine = null;
    }

    /// <summary>
    /// The new state itself is not read; it relies on UpdateUI, which reads CurrentState from the
    /// manager.
    /// </summary>
    private void OnGameStateChanged(XqGameManager.GameState newState)
    {
        // 更新UI以反映新的游戏状态
        UpdateUI();

        // 检查是否是玩家方赢了
        if (gameWinPanel != null && gameWinPanel.activeSelf)
        {
            // 取消之前的协程（如果有）
            if (autoRestartCoroutine != null)
            {
                // Stops any earlier timer so only one restart is pending.
                StopCoroutine(autoRestartCoroutine);
            }
            // 启动新的协程
            autoRestartCoroutine = StartCoroutine(AutoRestartAfterWin());
        }
        else
        {
            // 如果不是胜利状态，确保协程已停止
            if (autoRestartCoroutine != null)
            {
                StopCoroutine(autoRestartCoroutine);
                autoRestartCoroutine = null;
            }
        }
    }
    
    /// <summary>
    /// 协程：玩家胜利后自动重开游戏
    /// </summary>
    private IEnumerator AutoRestartAfterWin()
    {
        // With the default 1.5 s the game restarts on its own 1.5 seconds after the win panel
        // appears, unless a state change cancels it first.
        yield return new WaitForSeconds(autoRestartDelay);
        if (gameManager != null)
        {
            gameManager.RestartGame();
        }
        autoRestartCoroutine = null;
    }
    
    private void OnTurnChanged(XqPieceColor newTurn)
    {
        UpdateTurnInfo(newTurn);
    }
    
    /// <summary>
    /// Each panel is shown only when CurrentState matches its state, so at most one of the start,
    /// playing and draw panels is active at a time.
    /// </summary>
    private void UpdateUI()
    {
        if (gameManager == null)
            return;
            
        // 更新各个UI面板的显示状态
        if (gameStartPanel != null)
            gameStartPanel.SetActive(gameManager.CurrentState == XqGameManager.GameState.Start);
            
        if (gamePlayingPanel != null)
            gamePlayingPanel.SetActive(gameManager.CurrentState == XqGameManager.GameState.Playing);
            
        // The game over panel is used only for a draw; wins and losses go to their own panels.
        if (gameOverPanel != null)
            gameOverPanel.SetActive(gameManager.CurrentState == XqGameManager.GameState.Draw);
            
        // 检查是否是玩家胜利 - 需要考虑真正的胜负双方
        if (gameWinPanel != null)
        {
            // Example: AI plays Black and the state is RedWin, so IsAIControllingRed is false and
            // playerWon is true; with no AI at all, Red counts as the player.
            bool playerWon = false;
            
            // 检查是哪方赢了
            if (gameManager.CurrentState == XqGameManager.GameState.RedWin)
            {
                // 如果AI控制红方，则红方胜利是电脑赢；如果AI控制黑方，则红方胜利是玩家赢
                playerWon = !IsAIControllingRed();
            }
            else if (gameManager.CurrentState == XqGameManager.GameState.BlackWin)
            {
                // 如果AI控制黑方，则黑方胜利是电脑赢；如果AI控制红方，则黑方胜利是玩家赢
                playerWon = IsAIControllingRed();
            }
            
            gameWinPanel.SetActive(playerWon);
        }
            
        // 检查是否是玩家失败 - 需要考虑真正的胜负双方
        if (gameLosePanel != null)
        {
            // Mirrors the win check; for a given state this is true exactly when playerWon is
            // false, so under RedWin or BlackWin exactly one result panel is shown.
            bool playerLost = false;
            
            // 检查玩家是否输了
            if (gameManager.CurrentState == XqGameManager.GameState.BlackWin)
            {
                // 如果AI控制黑方，则黑方胜利（红方失败）时玩家输了
                playerLost = !IsAIControllingRed();
            }
            else if (gameManager.CurrentState == XqGameManager.GameState.RedWin)
            {
                // 如果AI控制红方，则红方胜利（黑方失败）时玩家输了
                playerLost = IsAIControllingRed();
            }
            
            gameLosePanel.SetActive(playerLost);
        }
        
        // Refreshes the turn display on every UI update as well as on turn events.
        UpdateTurnInfo(gameManager.CurrentTurn);
    }
    
    private void UpdateTurnInfo(XqPieceColor turn)
    {
        if (turnText != null)
        {
            // Any color other than Red shows the Black turn text.
            turnText.text = turn == XqPieceColor.Red ? "红方回合" : "黑方回合";
        }
        
        if (turnIndicator != null)
        {
            turnIndicator.color = turn == XqPieceColor.Red ? redColor : blackColor;
        }
    }
    
    public void OnStartButtonClicked()
    {
        if (gameManager != null)
        {
            gameManager.StartGame();
        }
    }
    
    /// <summary>
    /// Both restart handlers call RestartGame and differ only in which button binds them.
    /// </summary>
    public void OnRestartButtonClicked()
    {
        if (gameManager != null)
        {
            gameManager.RestartGame();
        }
    }
    
    public void OnLosePlayAgainButtonClicked()
    {
        if (gameManager != null)
        {
            gameManager.RestartGame();
        }
    }
    
    // 辅助方法：检查AI是否控制红方
    private bool IsAIControllingRed()
    {
        // 判断AI是否控制红方
        XqAIPlayer aiPlayer = FindObjectOfType<XqAIPlayer>();
        // Searches the scene on each call, so changing or removing the AI at runtime changes the
        // result right away.
        return aiPlayer != null && aiPlayer.AIColor == XqPieceColor.Red;
    }

    // 单独处理按钮监听器设置
    private void SetupButtonListeners()
    {
        // Runs after Awake has already added listeners; removing the listeners first keeps each
        // handler bound once.
        if (startButton != null)
        {
            // 确保不重复添加事件
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(OnStartButtonClicked);
        }
            
        if (restartButton != null)
        {
            // 确保不重复添加事件
            restartButton.onClick.RemoveAllListeners();
            restartButton.onClick.AddListener(OnRestartButtonClicked);
        }
            
        if (losePlayAgainButton != null)
        {
            // 确保不重复添加事件
            losePlayAgainButton.onClick.RemoveAllListeners();
            losePlayAgainButton.onClick.AddListener(OnLosePlayAgainButtonClicked);
        }
    }

    // 提取事件注册为单独方法以便重用
    private void RegisterEvents()
    {
        // Skipped when no manager was found, in which case the UI never receives state, turn or
        // check events.
        if (gameManager != null)
        {
            gameManager.OnGameStateChanged += OnGameStateChanged;
            gameManager.OnTurnChanged += OnTurnChanged;
            gameManager.OnCheck += OnCheckReceived; // 添加对将军事件的监听
        }
    }

    // 延迟检查游戏状态的协程
    private IEnumerator DelayedGameStateCheck()
    {
        // Waits 0.2 s so the board and manager can finish their own setup before the check.
        yield return new WaitForSeconds(0.2f);
        
        // 如果状态为Start，尝试开始游戏，确保能看到棋子
        if (gameManager != null && gameManager.CurrentState == XqGameManager.GameState.Start)
        {
            // 检查棋盘上是否有棋子
            XqBoardManager boardManager = FindObjectOfType<XqBoardManager>();
            if (boardManager != null)
            {
                bool hasPieces = false;
                // Scans the 9 by 10 board and stops at the first piece found; the loop conditions
                // test hasPieces so both loops end early.
                for (int x = 0; x < 9 && !hasPieces; x++)
                {
                    for (int y = 0; y < 10 && !hasPieces; y++)
                    {
                        if (boardManager.GetPieceAt(new Vector2Int(x, y)) != null)
                        {
                            hasPieces = true;
                        }
                    }
                }
                
                // 如果没有棋子，开始游戏
                if (!hasPieces)
                {
                    Debug.Log("[XqUIManager] 自动开始游戏以显示棋子");
                    // Starts the game through the same path as the start button when the board is
                    // empty, which leaves the start screen.
                    OnStartButtonClicked();
                }
            }
        }
    }
} 
