/*
 * Wires the two eye-mode buttons. Each click saves the mode, resets the level to 1 and switches to
 * the start-game screen through the game manager. This acts only when no shxqUIManager is in the
 * scene, and then ensures a game manager exists first.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 选择管理器类，负责处理游戏模式选择逻辑
/// </summary>
public class shxqSelectionManager : MonoBehaviour
{
    /// <summary>
    /// 左眼模式按钮引用
    /// </summary>
    [SerializeField] private Button leftEyeButton;
    
    /// <summary>
    /// 右眼模式按钮引用
    /// </summary>
    [SerializeField] private Button rightEyeButton;

    /// <summary>
    /// 游戏开始时初始化，设置按钮点击事件监听
    /// </summary>
    private void Start()
    {
        // 检查UIManager是否存在，如果存在则禁用此脚本
        if (FindObjectOfType<shxqUIManager>() != null)
        {
            // Returning here is what keeps the buttons from getting these listeners.
            enabled = false;
            return;
        }
        
        // 检查GameManager是否存在，如果不存在则创建
        if (FindObjectOfType<shxqGameManager>() == null)
        {
            // AddComponent runs Awake at once, so shxqGameManager.Instance is ready for the
            // listeners.
            GameObject gameManagerObj = new GameObject("shxqGameManager");
            gameManagerObj.AddComponent<shxqGameManager>();
        }
        
        if (leftEyeButton != null)
        {
            // The lambda reads Instance at click time, so it uses whichever game manager is live
            // then.
            leftEyeButton.onClick.AddListener(() =>
            {
                // 设置左眼模式
                shxqGameManager.Instance.SetGameMode(0);
                // 重置关卡到第一关
                shxqGameManager.Instance.ResetLevel();
                // 切换到开始游戏界面
                shxqGameManager.Instance.ShowStartGamePanel();
            });
        }

        if (rightEyeButton != null)
        {
            rightEyeButton.onClick.AddListener(() =>
            {
                // 设置右眼模式
                shxqGameManager.Instance.SetGameMode(1);
                // 重置关卡到第一关
                shxqGameManager.Instance.ResetLevel();
                // 切换到开始游戏界面
                shxqGameManager.Instance.ShowStartGamePanel();
            });
        }
    }

    /// <summary>
    /// 游戏结束时清理按钮点击事件监听
    /// </summary>
    private void OnDestroy()
    {
        if (leftEyeButton != null)
        {
            // RemoveAllListeners also clears listeners that other code added to these buttons.
            leftEyeButton.onClick.RemoveAllListeners();
        }
        
        if (rightEyeButton != null)
        {
            rightEyeButton.onClick.RemoveAllListeners();
        }
    }
}
