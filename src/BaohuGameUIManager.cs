/*
 * Keeps at most one of a start, a play and an end panel active, and forwards the start and restart
 * buttons to xiaomaokongzhiqi. GameOver is called with a score, shows the end panel and writes the
 * score into the end text. The first instance keeps Instance, and any later one destroys its own
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 保护小猫UI管理器：开始、游戏、结束面板；按钮调用 xiaomaokongzhiqi 开始和重新开始
/// </summary>
public class BaohuGameUIManager : MonoBehaviour
{
    public static BaohuGameUIManager Instance { get; private set; }

    [Header("面板")]
    public GameObject startPanel;
    public GameObject gamePanel;
    public GameObject gameOverPanel;

    [Header("按钮")]
    public Button startButton;
    public Button restartButton;

    [Header("文本")]
    public Text finalScoreText;   // 结束时显示保护的秒数

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void Start()
    {
        ShowOnly(startPanel);
        if (startButton != null)
        {
            startButton.onClick.AddListener(OnStartClicked);
        }
        if (restartButton != null)
        {
            restartButton.onClick.AddListener(OnRestartClicked);
        }
    }

    void OnStartClicked()
    {
        ShowOnly(gamePanel);
        // xiaomaokongzhiqi.Instance is read without a null check, so that object must exist by the
        // time the button is clicked.
        xiaomaokongzhiqi.Instance.StartGame();
    }

    // 重新开始：清除障碍物、小猫复位
    void OnRestartClicked()
    {
        ShowOnly(gamePanel);
        xiaomaokongzhiqi.Instance.RestartGame();
    }

    public void GameOver(int score)
    {
        ShowOnly(gameOverPanel);
        if (finalScoreText != null)
        {
            finalScoreText.text = "你保护了小猫 " + score + " 秒";
        }
    }

    void ShowOnly(GameObject panel)
    {
        // Unassigned panels are skipped; passing null hides all three, since no panel equals it.
        foreach (GameObject p in new[] { startPanel, gamePanel, gameOverPanel })
        {
            if (p != null)
            {
                p.SetActive(p == panel);
            }
        }
    }

    void OnDestroy()
    {
        // Clears the static reference only if it is this object, so a duplicate destroyed in Awake
        // does not clear the kept instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
