/*
 * Coordinates the scene's board, UI, score, sound and screen adapter, looking up any reference not
 * assigned in the Inspector, and holds the current GameState. StartNewGame adapts the screen,
 * resets the board, enters Playing, resets the score, starts the music and spawns the first piece.
 * The board calls back into EndGame when a spawn fails and into OnLinesCleared with the number of
 * rows removed; these forward the result to the UI, score and sound. SetGameState switches panels
 * or sounds for each state and logs every transition.
 */
using UnityEngine;
using System;

// 游戏管理器类
public class elsGameManager : MonoBehaviour
{
    // 游戏组件引用
    [Header("游戏组件引用")]
    public Board gameBoard;
    public elsUIManager uiManager;
    public elsScoreManager scoreManager;
    public elsSoundManager soundManager;
    public ScreenAdapter screenAdapter;

    // 游戏初始化标记
    private bool isGameInitialized = false;
    
    // 游戏状态
    public enum GameState
    {
        MainMenu,
        Playing,
        GameOver
    }
    
    /// <summary>
    /// Holds the enum's first value, MainMenu, until Start sets it explicitly.
    /// </summary>
    public GameState CurrentState { get; private set; }
    
    private void Awake()
    {
        // 确保必要组件引用
        if (gameBoard == null)
        {
            // References set in the Inspector are kept; only missing ones are looked up in the
            // scene.
            gameBoard = FindObjectOfType<Board>();
            if (gameBoard == null)
            {
                Debug.LogError("游戏板未找到，请确保场景中存在游戏板对象。");
            }
        }
        
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<elsUIManager>();
            if (uiManager == null)
            {
                Debug.LogError("UI管理器未找到，请确保场景中存在UI管理器对象。");
            }
        }
        
        if (scoreManager == null)
        {
            scoreManager = FindObjectOfType<elsScoreManager>();
            if (scoreManager == null)
            {
                Debug.LogError("分数管理器未找到，请确保场景中存在分数管理器对象。");
            }
        }
        
        if (soundManager == null)
        {
            soundManager = FindObjectOfType<elsSoundManager>();
            if (soundManager == null)
            {
                Debug.LogError("声音管理器未找到，请确保场景中存在声音管理器对象。");
            }
        }

        if (screenAdapter == null)
        {
            screenAdapter = FindObjectOfType<ScreenAdapter>();
            if (screenAdapter == null)
            {
                Debug.LogWarning("屏幕适配器未找到，将跳过世界空间适配。");
            }
        }
    }
    
    private void Start()
    {
        // 初始设置为主菜单状态
        SetGameState(GameState.MainMenu);
    }

    // 销毁时清理资源
    private void OnDestroy()
    {
        // 清理资源
        CleanupResources();
    }

    // 应用暂停时保存数据
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // 应用被暂停时，确保保存数据
            if (scoreManager != null)
            {
                PlayerPrefs.Save();
            }
        }
    }

    // 应用退出时清理资源
    private void OnApplicationQuit()
    {
        // Both this and OnDestroy run the cleanup, so it can happen twice. Each step is null- or
        // state-guarded, so a second run repeats harmlessly.
        CleanupResources();
    }

    // 清理资源方法
    private void CleanupResources()
    {
        // 停止声音播放
        if (soundManager != null)
        {
            soundManager.StopBackgroundMusic();
        }

        // 保存游戏数据
        if (scoreManager != null)
        {
            PlayerPrefs.Save();
        }

        // 清理游戏板
        if (gameBoard != null)
        {
            gameBoard.ClearAllTiles();
        }

        // 重置游戏状态
        isGameInitialized = false;

        // 显式请求垃圾回收
        System.GC.Collect();
    }
    
    // 开始新游戏
    public void StartNewGame()
    {
        // 检查游戏板是否正确初始化
        if (gameBoard == null)
        {
            Debug.LogError("无法开始游戏：游戏板为空");
            return;
        }

        // 先调整游戏板大小和位置
        if (screenAdapter != null)
        {
            screenAdapter.AdaptToScreen();
        }

        // 重置游戏板
        gameBoard.ResetBoard();

        // 切换到游戏进行状态
        SetGameState(GameState.Playing);

        // 重置分数
        if (scoreManager != null)
        {
            scoreManager.ResetScore();
        }

        // 播放背景音乐
        if (soundManager != null)
        {
            soundManager.PlayBackgroundMusic();
        }

        // 开始生成第一个方块
        gameBoard.SpawnPiece();

        // 标记游戏已成功初始化
        isGameInitialized = true;

        Debug.Log("游戏成功初始化");
    }
    
    // 结束游戏
    public void EndGame()
    {
        if (CurrentState != GameState.Playing)
        {
            // Repeated or early calls are logged and ignored, so game over is processed once per
            // game.
            Debug.LogWarning($"尝试结束非进行状态的游戏。当前状态：{CurrentState}");
            return;
        }
        
        // 设置游戏状态
        SetGameState(GameState.GameOver);
        
        // 显示游戏结束界面
        if (uiManager != null && scoreManager != null)
        {
            // The game-over sound has already been triggered by SetGameState just above.
            uiManager.ShowGameOverPanel(scoreManager.CurrentScore);
        }
        
        Debug.Log("游戏结束！");
    }
    
    // 切换游戏状态
    public void SetGameState(GameState newState)
    {
        // Captured before the assignment only for the transition log.
        GameState oldState = CurrentState;
        CurrentState = newState;
        
        // 处理状态转换时的UI切换
        switch (newState)
        {
            case GameState.MainMenu:
                if (uiManager != null)
                {
                    uiManager.ShowMainMenu();
                }
                break;
                
            case GameState.Playing:
                if (uiManager != null)
                {
                    uiManager.ShowGameUI();
                }
                break;
                
            case GameState.GameOver:
                if (soundManager != null)
                {
                    soundManager.PlayGameOverSound();
                }
                break;
        }
        
        Debug.Log($"游戏状态从 {oldState} 变为 {newState}");
    }

    // 消行处理，由Board类调用
    public void OnLinesCleared(int linesCleared)
    {
        // 增加分数
        if (scoreManager != null)
        {
            // The count goes straight to the score table, while the sound plays once however many
            // lines were cleared.
            scoreManager.AddScore(linesCleared);
        }
        
        // 播放消行音效
        if (soundManager != null)
        {
            soundManager.PlayLineClearSound();
        }
    }
}
