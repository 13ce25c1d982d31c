/*
 * Makes the start button switch to gameplay and begin a new level, but only when no shxqUIManager
 * is present. It also creates a game manager if none exists.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 开始游戏管理器类，负责处理开始游戏按钮的点击事件
/// </summary>
public class shxqStartGameManager : MonoBehaviour
{
    /// <summary>
    /// 开始游戏按钮引用
    /// </summary>
    [SerializeField] private Button startButton;

    /// <summary>
    /// 游戏开始时初始化，设置开始按钮点击事件监听
    /// </summary>
    private void Start()
    {
        // 检查UIManager是否存在，如果存在则禁用此脚本
        if (FindObjectOfType<shxqUIManager>() != null)
        {
            enabled = false;
            return;
        }
        
        // 检查GameManager是否存在，如果不存在则创建
        if (FindObjectOfType<shxqGameManager>() == null)
        {
            GameObject gameManagerObj = new GameObject("shxqGameManager");
            gameManagerObj.AddComponent<shxqGameManager>();
        }
        
        if (startButton != null)
        {
            // The panel switch records state 2 before the level starts. StartNewLevel spawns its
            // numbers after a 0.3 s delay, and nothing starts if no level manager is in the scene.
            startButton.onClick.AddListener(() =>
            {
                // 切换到游戏界面
                shxqGameManager.Instance.ShowGameplayPanel();
                
                // 开始新关卡
                shxqLevelManager levelManager = FindObjectOfType<shxqLevelManager>();
                if (levelManager != null)
                {
                    levelManager.StartNewLevel();
                }
            });
        }
    }

    /// <summary>
    /// 游戏结束时清理按钮点击事件监听
    /// </summary>
    private void OnDestroy()
    {
        if (startButton != null)
        {
            // Clears every listener on the button, not just the one added in Start.
            startButton.onClick.RemoveAllListeners();
        }
    }
}
