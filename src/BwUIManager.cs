using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 弓箭防守UI管理器 - 切换开始、游戏、胜利、失败面板，显示关卡
/// </summary>
public class BwUIManager : MonoBehaviour
{
    [Header("面板")]
    public GameObject startPanel;   // 开始面板
    public GameObject gamePanel;    // 游戏面板
    public GameObject winPanel;     // 胜利面板（1.5秒后自动进入下一关）
    public GameObject losePanel;    // 失败面板

    [Header("按钮")]
    public Button startButton;      // 开始游戏
    public Button restartButton;    // 重新开始

    [Header("文本")]
    public Text levelText;          // 关卡显示

    void Start()
    {
        // The buttons reach the manager through its Instance at click time, so their order of
        // Start with BwGameManager does not matter.
        if (startButton != null)
        {
            startButton.onClick.AddListener(() => BwGameManager.Instance.StartGame());
        }

        if (restartButton != null)
        {
            restartButton.onClick.AddListener(() => BwGameManager.Instance.RestartGame());
        }
    }

    public void ShowStartPanel()
    {
        ShowOnly(startPanel);
    }

    public void ShowGamePanel()
    {
        ShowOnly(gamePanel);
    }

    public void ShowWinPanel()
    {
        ShowOnly(winPanel);
    }

    public void ShowLosePanel()
    {
        ShowOnly(losePanel);
    }

    public void UpdateLevel(int level)
    {
        if (levelText != null)
        {
            levelText.text = "第" + level + "关";
        }
    }

    // 只显示一个面板
    void ShowOnly(GameObject panel)
    {
        foreach (GameObject p in new[] { startPanel, gamePanel, winPanel, losePanel })
        {
            if (p != null)
            {
                p.SetActive(p == panel);
            }
        }
    }
}
