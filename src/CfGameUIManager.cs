using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// 游戏主UI管理器
/// 负责管理开始界面、游戏界面的切换
/// </summary>
public class CfGameUIManager : MonoBehaviour
{
    [Header("UI设置")]
    public GameObject startPanel;  // 开始界面面板
    public GameObject gamePanel;   // 游戏界面面板
    public Button startButton;     // 开始游戏按钮
    
    [Header("游戏控制按钮")]
    public CfButtonController leftButton;   // 左移动按钮
    public CfButtonController rightButton;  // 右移动按钮
    
    [Header("游戏管理")]
    public CfFruitSpawner fruitSpawner;  // 水果生成器

    [Header("平台设置")]
    public bool enableAndroidBackKey = true; // 是否启用安卓返回键

    // 游戏状态枚举
    private enum GameState
    {
        StartMenu,    // 开始菜单
        Playing,      // 游戏进行中
        Paused        // 游戏暂停
    }

    private GameState currentGameState;  // 当前游戏状态

    void Start()
    {
        // 初始化｜Initialize
        InitializeUI();

        // 绑定按钮事件
        if (startButton != null)
        {
            startButton.onClick.AddListener(StartGame);
        }
    }

    void Update()
    {
        // 处理安卓返回键
        HandleAndroidBackKey();
    }

    /// <summary>
    /// 初始化UI状态
    /// </summary>
    private void InitializeUI()
    {
        // 显示开始界面
        if (startPanel != null)
        {
            startPanel.SetActive(true);
        }

        // 隐藏游戏界面
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }

        // 停止水果生成
        if (fruitSpawner != null)
        {
            fruitSpawner.StopSpawning();
        }

        // 禁用移动按钮
        SetMovementButtonsEnabled(false);
        currentGameState = GameState.StartMenu;
    }

    /// <summary>
    /// 设置移动按钮启用状态
    /// </summary>
    /// <param name="enabled">是否启用</param>
    private void SetMovementButtonsEnabled(bool enabled)
    {
        if (leftButton != null)
        {
            leftButton.SetButtonEnabled(enabled);
        }

        if (rightButton != null)
        {
            rightButton.SetButtonEnabled(enabled);
        }
    }

    /// <summary>
    /// 处理安卓返回键
    /// </summary>
    private void HandleAndroidBackKey()
    {
        if (!enableAndroidBackKey)
        {
            return;
        }

        // 安卓返回键映射为Escape键
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ProcessBackKeyPress();
        }
    }

    /// <summary>
    /// 处理返回键按下事件
    /// </summary>
    private void ProcessBackKeyPress()
    {
        switch (currentGameState)
        {
            case GameState.StartMenu:
                // 在开始界面按返回键退出游戏
                QuitGame();
                break;
            case GameState.Playing:
                // 在游戏界面按返回键返回到开始界面
                ReturnToStartMenu();
                break;
            case GameState.Paused:
                // 在暂停界面按返回键恢复游戏
                ResumeGame();
                break;
        }
    }

    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame()
    {
        // 隐藏开始界面
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }

        // 显示游戏界面
        if (gamePanel != null)
        {
            gamePanel.SetActive(true);
        }

        // 启用移动按钮
        SetMovementButtonsEnabled(true);

        // 开始生成水果
        if (fruitSpawner != null)
        {
            fruitSpawner.StartSpawning();
        }

        currentGameState = GameState.Playing;
    }

    /// <summary>
    /// 返回到开始菜单
    /// </summary>
    public void ReturnToStartMenu()
    {
        // 恢复时间
        Time.timeScale = 1f;

        // 停止水果生成
        if (fruitSpawner != null)
        {
            fruitSpawner.StopSpawning();
            fruitSpawner.ClearAllFruits();
        }

        // 禁用移动按钮
        SetMovementButtonsEnabled(false);

        // 重置分数
        if (CfGameManager.Instance != null)
        {
            CfGameManager.Instance.ResetScore();
        }

        // 隐藏游戏界面
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }

        // 显示开始界面
        if (startPanel != null)
        {
            startPanel.SetActive(true);
        }

        currentGameState = GameState.StartMenu;
    }

    /// <summary>
    /// 暂停游戏
    /// </summary>
    public void PauseGame()
    {
        if (currentGameState != GameState.Playing)
        {
            return;
        }

        // 停止水果生成
        if (fruitSpawner != null)
        {
            fruitSpawner.StopSpawning();
        }

        // 禁用移动按钮
        SetMovementButtonsEnabled(false);

        // 暂停时间
        Time.timeScale = 0f;
        currentGameState = GameState.Paused;
    }

    /// <summary>
    /// 恢复游戏
    /// </summary>
    public void ResumeGame()
    {
        if (currentGameState != GameState.Paused)
        {
            return;
        }

        // 恢复时间
        Time.timeScale = 1f;

        // 启用移动按钮
        SetMovementButtonsEnabled(true);

        // 恢复水果生成
        if (fruitSpawner != null)
        {
            fruitSpawner.StartSpawning();
        }

        currentGameState = GameState.Playing;
    }

    /// <summary>
    /// 重新开始游戏
    /// </summary>
    public void RestartGame()
    {
        // 恢复时间
        Time.timeScale = 1f;

        // 重置分数
        if (CfGameManager.Instance != null)
        {
            CfGameManager.Instance.ResetScore();
        }

        // 启用移动按钮
        SetMovementButtonsEnabled(true);

        // 重启水果生成
        if (fruitSpawner != null)
        {
            fruitSpawner.StopSpawning();
            fruitSpawner.ClearAllFruits();
            fruitSpawner.StartSpawning();
        }

        currentGameState = GameState.Playing;
    }

    /// <summary>
    /// 退出游戏
    /// </summary>
    public void QuitGame()
    {
        // 清理资源
        CleanupBeforeQuit();

        // 退出游戏
        Application.Quit();

        // 在编辑器中的退出逻辑
        #if UNITY_EDITOR
        UnityEditor.EditorApplication.isPlaying = false;
        #endif
    }

    /// <summary>
    /// 退出前清理资源
    /// </summary>
    private void CleanupBeforeQuit()
    {
        // 停止所有操作
        if (fruitSpawner != null)
        {
            fruitSpawner.StopSpawning();
            fruitSpawner.ClearAllFruits();
        }

        SetMovementButtonsEnabled(false);
        Time.timeScale = 1f;
    }

    /// <summary>
    /// 检查游戏是否正在进行中
    /// </summary>
    /// <returns>是否在游戏中</returns>
    public bool IsGamePlaying()
    {
        return currentGameState == GameState.Playing;
    }

    /// <summary>
    /// 检查游戏是否已暂停
    /// </summary>
    /// <returns>是否已暂停</returns>
    public bool IsGamePaused()
    {
        return currentGameState == GameState.Paused;
    }

    void OnDestroy()
    {
        // 恢复时间缩放
        Time.timeScale = 1f;

        // 清理按钮事件监听
        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
        }

        // 清理引用
        leftButton = null;
        rightButton = null;
    }
}
