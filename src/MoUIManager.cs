/*
 * Shows either the start panel or the game panel and writes the score text, with the start button
 * calling MoGameManager.Instance.StartGame. Instance is set in Awake and cleared on destroy only
 * if it still points to this object.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 打地鼠UI管理器 - 切换开始、游戏面板，显示分数
/// </summary>
public class MoUIManager : MonoBehaviour
{
    public static MoUIManager Instance { get; private set; }

    [Header("面板")]
    [SerializeField] private GameObject startPanel;  // 开始面板
    [SerializeField] private GameObject gamePanel;   // 游戏面板

    [Header("界面元素")]
    [SerializeField] private Button startButton;     // 开始游戏
    [SerializeField] private Text scoreText;         // 分数显示

    private void Awake()
    {
        Instance = this;
        if (startButton != null)
        {
            // The game manager is looked up on click, not in Awake, so it only has to exist by the
            // time the button is pressed.
            startButton.onClick.AddListener(() => MoGameManager.Instance.StartGame());
        }
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void ShowStartPanel()
    {
        if (startPanel != null) startPanel.SetActive(true);
        if (gamePanel != null) gamePanel.SetActive(false);
    }

    public void ShowGamePanel()
    {
        if (startPanel != null) startPanel.SetActive(false);
        if (gamePanel != null) gamePanel.SetActive(true);
    }

    public void UpdateScoreText(int score)
    {
        if (scoreText != null) scoreText.text = "分数: " + score;
    }
}
