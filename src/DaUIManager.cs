/*
 * Connects a start button and a restart button to the game manager singleton. Start calls
 * StartNewGame, which resets to level 1, and restart calls RestartLevel, which replays the current
 * level. Both go through DaGameManager.Instance at click time, so a missing manager only logs an
 * error. Listeners are added in Start and removed in OnDestroy, and the other methods let callers
 * toggle the buttons' visibility and interactability.
 */
using UnityEngine;
using UnityEngine.UI;

public class DaUIManager : MonoBehaviour
{
    [Header("UI按钮")]
    public Button startGameButton;    // 开始游戏按钮
    public Button restartButton;      // 重新开始按钮
    
    private bool isDestroyed = false;
    
    void Start()
    {
        InitializeButtonEvents();
    }
    
    void OnDestroy()
    {
        isDestroyed = true;
        CleanupButtonEvents();
    }
    
    // 初始化按钮事件
    void InitializeButtonEvents()
    {
        // Clearing first keeps a repeated call from adding each callback twice.
        CleanupButtonEvents();
        
        // 为开始游戏按钮添加监听
        if (startGameButton != null)
        {
            startGameButton.onClick.AddListener(OnStartGameButtonClick);
        }
        
        // 为重新开始按钮添加监听
        if (restartButton != null)
        {
            restartButton.onClick.AddListener(OnRestartButtonClick);
        }
    }
    
    // 清理按钮事件
    void CleanupButtonEvents()
    {
        if (startGameButton != null)
        {
            startGameButton.onClick.RemoveAllListeners();
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
        }
    }
    
    // 开始游戏按钮点击回调
    public void OnStartGameButtonClick()
    {
        // The flag set in OnDestroy makes a click that arrives during teardown do nothing.
        if (isDestroyed) return;
        
        // 调用游戏管理器开始新游戏
        if (DaGameManager.Instance != null)
        {
            DaGameManager.Instance.StartNewGame();
        }
        else
        {
            Debug.LogError("DaGameManager.Instance 为空，无法开始游戏！");
        }
    }
    
    // 重新开始按钮点击回调
    public void OnRestartButtonClick()
    {
        if (isDestroyed) return;
        
        // 调用游戏管理器重新开始当前关卡
        if (DaGameManager.Instance != null)
        {
            DaGameManager.Instance.RestartLevel();
        }
        else
        {
            Debug.LogError("DaGameManager.Instance 为空，无法重新开始游戏！");
        }
    }
    
    // 设置按钮交互性
    public void SetButtonsInteractable(bool interactable)
    {
        // Applies the same setting to both buttons; an unassigned button is skipped.
        if (isDestroyed) return;
        
        if (startGameButton != null)
        {
            startGameButton.interactable = interactable;
        }
        
        if (restartButton != null)
        {
            restartButton.interactable = interactable;
        }
    }
    
    // 显示/隐藏按钮
    public void ShowStartGameButton(bool show)
    {
        if (isDestroyed) return;
        
        if (startGameButton != null)
        {
            startGameButton.gameObject.SetActive(show);
        }
    }
    
    public void ShowRestartButton(bool show)
    {
        if (isDestroyed) return;
        
        if (restartButton != null)
        {
            restartButton.gameObject.SetActive(show);
        }
    }
}
