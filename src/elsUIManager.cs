/*
 * Drives the menus and on-screen touch controls. It switches among the main menu, in-game and
 * game-over panels, showing one at a time. It displays the score and forwards button presses to
 * the board's active piece through Piece's public move methods. Left, right and down set held
 * flags on pointer down and up, and Update turns these into repeats every repeatDelay seconds;
 * rotate fires once per click. Escape steps back to the menu or quits from it, and start and
 * restart both call StartNewGame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// 游戏UI管理器
public class elsUIManager : MonoBehaviour
{
    [Header("UI面板")]
    public GameObject mainMenuPanel;
    public GameObject gameUIPanel;
    public GameObject gameOverPanel;

    [Header("UI元素")]
    public Button startGameButton;
    public Button restartButton;
    public Text scoreText;
    public Text finalScoreText;

    [Header("安卓触摸控制按钮")]
    public Button leftButton;
    public Button rightButton;
    public Button rotateButton;
    public Button downButton;

    // 游戏管理器实例
    private elsGameManager gameManager;
    // 当前可控制的方块
    private Piece currentPiece;
    // 按钮状态
    private bool isLeftPressed = false;
    private bool isRightPressed = false;
    private bool isDownPressed = false;
    // 按钮重复触发间隔
    private float repeatDelay = 0.15f;
    // 按钮重复计时器
    private float leftRepeatTime = 0f;
    private float rightRepeatTime = 0f;
    private float downRepeatTime = 0f;

    private void Awake()
    {
        // 查找游戏管理器
        gameManager = FindObjectOfType<elsGameManager>();
        if (gameManager == null)
        {
            Debug.LogError("游戏管理器不存在，请确保场景中存在GameManager对象");
        }
        
        // 检查关键UI元素是否设置
        if (mainMenuPanel == null || gameUIPanel == null || gameOverPanel == null)
        {
            Debug.LogError("UI面板未全部设置，请在Inspector中设置所有UI面板");
        }
        
        // 初始化当前方块引用
        RefreshPieceReference();
    }

    private void Start()
    {
        // 设置按钮事件
        SetupButtonEvents();
        // 显示主菜单
        ShowMainMenu();
    }

    private void Update()
    {
        // 处理安卓返回按键
        HandleAndroidBackKey();
        
        // 处理按钮重复触发
        HandleButtonRepeat();
    }
    
    // 处理安卓返回按键
    private void HandleAndroidBackKey()
    {
        // Unity reports the Android back button as KeyCode.Escape, so this one switch serves both
        // the desktop escape key and the phone's back button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // 根据当前游戏状态处理返回按键
            switch (gameManager.CurrentState)
            {
                case elsGameManager.GameState.Playing:
                    // 游戏中返回主菜单
                    gameManager.SetGameState(elsGameManager.GameState.MainMenu);
                    break;
                case elsGameManager.GameState.GameOver:
                    // 游戏结束返回主菜单
                    gameManager.SetGameState(elsGameManager.GameState.MainMenu);
                    break;
                case elsGameManager.GameState.MainMenu:
                    // 主菜单按返回键退出游戏
                    Application.Quit();
                    break;
            }
        }
    }
    
    // 处理按钮重复触发
    private void HandleButtonRepeat()
    {
        // Repeats happen only during play. currentPiece is refreshed only when a button goes down,
        // so a held button keeps acting on the Piece instance captured at press time.
        if (gameManager.CurrentState != elsGameManager.GameState.Playing || currentPiece == null)
            return;
        
        // 处理左按钮重复
        if (isLeftPressed && Time.time >= leftRepeatTime)
        {
            // Example: left pressed at 2.00 moves once in OnLeftButtonDown, then repeats here at
            // 2.15, 2.30 and so on until release.
            currentPiece.MoveLeft();
            leftRepeatTime = Time.time + repeatDelay;
        }
        
        // 处理右按钮重复
        if (isRightPressed && Time.time >= rightRepeatTime)
        {
            currentPiece.MoveRight();
            rightRepeatTime = Time.time + repeatDelay;
        }
        
        // 处理下按钮重复
        if (isDownPressed && Time.time >= downRepeatTime)
        {
            currentPiece.SoftDrop();
            downRepeatTime = Time.time + repeatDelay;
        }
    }
    
    // 设置按钮事件
    private void SetupButtonEvents()
    {
        // 主菜单开始按钮事件
        if (startGameButton != null)
        {
            // Clearing first keeps a second call from attaching the same handler twice, which
            // would run it twice per click.
            startGameButton.onClick.RemoveAllListeners();
            startGameButton.onClick.AddListener(OnStartGameClicked);
        }
        
        // 游戏结束重启按钮事件
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
            restartButton.onClick.AddListener(OnRestartGameClicked);
        }
        
        // 安卓触摸控制按钮事件
        SetupTouchControlButtons();
    }
    
    // 设置安卓触摸控制按钮事件
    private void SetupTouchControlButtons()
    {
        // 左按钮 - 按下和释放事件
        if (leftButton != null)
        {
            // Held buttons need separate press and release events, which Button.onClick does not
            // give, so an EventTrigger is reused or added on the button's object. New entries are
            // appended to its existing triggers rather than replacing them.
            EventTrigger leftTrigger = leftButton.gameObject.GetComponent<EventTrigger>();
            if (leftTrigger == null)
            {
                leftTrigger = leftButton.gameObject.AddComponent<EventTrigger>();
            }
            
            // 按下事件
            EventTrigger.Entry leftDownEntry = new EventTrigger.Entry();
            leftDownEntry.eventID = EventTriggerType.PointerDown;
            // The event data argument is ignored; the handlers read everything from this
            // component's state.
            leftDownEntry.callback.AddListener((data) => { OnLeftButtonDown(); });
            leftTrigger.triggers.Add(leftDownEntry);
            
            // 释放事件
            EventTrigger.Entry leftUpEntry = new EventTrigger.Entry();
            leftUpEntry.eventID = EventTriggerType.PointerUp;
            leftUpEntry.callback.AddListener((data) => { OnLeftButtonUp(); });
            leftTrigger.triggers.Add(leftUpEntry);
        }
        
        // 右按钮 - 按下和释放事件
        if (rightButton != null)
        {
            EventTrigger rightTrigger = rightButton.gameObject.GetComponent<EventTrigger>();
            if (rightTrigger == null)
            {
                rightTrigger = rightButton.gameObject.AddComponent<EventTrigger>();
            }
            
            // 按下事件
            EventTrigger.Entry rightDownEntry = new EventTrigger.Entry();
            rightDownEntry.eventID = EventTriggerType.PointerDown;
            rightDownEntry.callback.AddListener((data) => { OnRightButtonDown(); });
            rightTrigger.triggers.Add(rightDownEntry);
            
            // 释放事件
            EventTrigger.Entry rightUpEntry = new EventTrigger.Entry();
            rightUpEntry.eventID = EventTriggerType.PointerUp;
            rightUpEntry.callback.AddListener((data) => { OnRightButtonUp(); });
            rightTrigger.triggers.Add(rightUpEntry);
        }
        
        // 旋转按钮
        if (rotateButton != null)
        {
            // Rotate uses onClick because it acts once per tap and never repeats.
            rotateButton.onClick.RemoveAllListeners();
            rotateButton.onClick.AddListener(OnRotateButtonClicked);
        }
        
        // 下按钮 - 按下和释放事件
        if (downButton != null)
        {
            EventTrigger downTrigger = downButton.gameObject.GetComponent<EventTrigger>();
            if (downTrigger == null)
            {
                downTrigger = downButton.gameObject.AddComponent<EventTrigger>();
            }
            
            // 按下事件
            EventTrigger.Entry downDownEntry = new EventTrigger.Entry();
            downDownEntry.eventID = EventTriggerType.PointerDown;
            downDownEntry.callback.AddListener((data) => { OnDownButtonDown(); });
            downTrigger.triggers.Add(downDownEntry);
            
            // 释放事件
            EventTrigger.Entry downUpEntry = new EventTrigger.Entry();
            downUpEntry.eventID = EventTriggerType.PointerUp;
            downUpEntry.callback.AddListener((data) => { OnDownButtonUp(); });
            downTrigger.triggers.Add(downUpEntry);
        }
    }
    
    // 左按钮按下事件
    private void OnLeftButtonDown()
    {
        // Checked before the flag is set, so presses outside play neither move the piece nor start
        // a repeat.
        if (gameManager.CurrentState != elsGameManager.GameState.Playing)
            return;
        
        // Re-read before acting so the press targets whichever piece is active now, not one cached
        // earlier.
        RefreshPieceReference();
        if (currentPiece != null)
        {
            currentPiece.MoveLeft();
            isLeftPressed = true;
            // The first repeat waits a full repeatDelay after the immediate move, so a quick tap
            // moves exactly once.
            leftRepeatTime = Time.time + repeatDelay;
        }
    }
    
    // 左按钮释放事件
    private void OnLeftButtonUp()
    {
        // Cleared regardless of game state, so a release after the state changes still ends the
        // hold.
        isLeftPressed = false;
    }
    
    // 右按钮按下事件
    private void OnRightButtonDown()
    {
        if (gameManager.CurrentState != elsGameManager.GameState.Playing)
            return;
        
        RefreshPieceReference();
        if (currentPiece != null)
        {
            currentPiece.MoveRight();
            isRightPressed = true;
            rightRepeatTime = Time.time + repeatDelay;
        }
    }
    
    // 右按钮释放事件
    private void OnRightButtonUp()
    {
        isRightPressed = false;
    }
    
    // 旋转按钮点击事件
    private void OnRotateButtonClicked()
    {
        if (gameManager.CurrentState != elsGameManager.GameState.Playing)
            return;
        
        RefreshPieceReference();
        if (currentPiece != null)
        {
            currentPiece.RotatePiece();
        }
    }
    
    // 下按钮按下事件
    private void OnDownButtonDown()
    {
        // Soft drop follows the same check, refresh, immediate action and delayed repeat pattern
        // as the left and right buttons.
        if (gameManager.CurrentState != elsGameManager.GameState.Playing)
            return;
        
        RefreshPieceReference();
        if (currentPiece != null)
        {
            currentPiece.SoftDrop();
            isDownPressed = true;
            downRepeatTime = Time.time + repeatDelay;
        }
    }
    
    // 下按钮释放事件
    private void OnDownButtonUp()
    {
        isDownPressed = false;
    }
    
    // 刷新当前方块引用
    private void RefreshPieceReference()
    {
        // When the manager or its board is missing, the previous reference is kept unchanged.
        if (gameManager != null && gameManager.gameBoard != null)
        {
            currentPiece = gameManager.gameBoard.activePiece;
        }
    }

    // 显示主菜单
    public void ShowMainMenu()
    {
        // All three panels are required; if any is missing nothing is toggled, so the screens
        // never end up half switched.
        if (mainMenuPanel == null || gameUIPanel == null || gameOverPanel == null)
        {
            Debug.LogError("无法显示主菜单：UI面板未全部设置");
            return;
        }
        
        mainMenuPanel.SetActive(true);
        gameUIPanel.SetActive(false);
        gameOverPanel.SetActive(false);
        
        // 停止按钮重复触发
        StopButtonRepeat();
    }

    // 显示游戏UI
    public void ShowGameUI()
    {
        if (mainMenuPanel == null || gameUIPanel == null || gameOverPanel == null)
        {
            Debug.LogError("无法显示游戏UI：UI面板未全部设置");
            return;
        }
        
        mainMenuPanel.SetActive(false);
        gameUIPanel.SetActive(true);
        gameOverPanel.SetActive(false);
        // A new round's display starts at zero before any score update arrives.
        UpdateScoreDisplay(0);
        
        // 刷新当前方块引用
        RefreshPieceReference();
    }

    // 显示游戏结束面板
    public void ShowGameOverPanel(int finalScore)
    {
        if (mainMenuPanel == null || gameUIPanel == null || gameOverPanel == null)
        {
            Debug.LogError("无法显示游戏结束面板：UI面板未全部设置");
            return;
        }
        
        mainMenuPanel.SetActive(false);
        gameUIPanel.SetActive(false);
        gameOverPanel.SetActive(true);
        
        // finalScoreText is optional; the panel still switches without it.
        if (finalScoreText != null)
        {
            finalScoreText.text = $"最终得分: {finalScore}";
        }
        
        // 停止按钮重复触发
        StopButtonRepeat();
    }
    
    // 停止按钮重复触发
    private void StopButtonRepeat()
    {
        // Clears the held flags directly, so a hold still flagged when the panel changes cannot
        // resume repeating once the next game is playing.
        isLeftPressed = false;
        isRightPressed = false;
        isDownPressed = false;
    }

    // 更新分数显示
    public void UpdateScoreDisplay(int score)
    {
        if (scoreText != null)
        {
            scoreText.text = $"分数: {score}";
        }
    }

    // 点击开始游戏按钮
    public void OnStartGameClicked()
    {
        // If Awake found no manager, the scene is searched again here, so the button still works
        // when the manager exists by the time it is clicked. Restart follows the same path and
        // calls the same StartNewGame.
        if (gameManager != null)
        {
            gameManager.StartNewGame();
        }
        else
        {
            // 尝试重新查找游戏管理器
            gameManager = FindObjectOfType<elsGameManager>();
            if (gameManager != null)
            {
                gameManager.StartNewGame();
            }
            else
            {
                Debug.LogError("无法开始游戏：游戏管理器实例不存在");
            }
        }
    }

    // 点击重新开始按钮
    public void OnRestartGameClicked()
    {
        if (gameManager != null)
        {
            gameManager.StartNewGame();
        }
        else
        {
            // 尝试重新查找游戏管理器
            gameManager = FindObjectOfType<elsGameManager>();
            if (gameManager != null)
            {
                gameManager.StartNewGame();
            }
            else
            {
                Debug.LogError("无法重新开始游戏：游戏管理器实例不存在");
            }
        }
    }
}
