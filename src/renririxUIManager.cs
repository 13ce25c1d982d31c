/*
 * Scene-wide singleton that switches between a start panel and a game panel, shows the score, and
 * forwards start button clicks to renririxGameManager.StartGame. Start binds the button and shows
 * the start panel. The panel and score methods skip any Inspector field left unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class renririxUIManager : MonoBehaviour
{
    public static renririxUIManager Instance { get; private set; }

    [Header("UI面板")]
    public GameObject startPanel;
    public GameObject gamePanel;

    [Header("UI元素")]
    public Text scoreText;
    public Button startButton;

    void Awake()
    {
        // The first instance to wake becomes Instance; any later copy destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // 绑定开始按钮事件
        if (startButton != null)
        {
            // The listener is added once per Start, so OnStartButtonClick runs on each click.
            startButton.onClick.AddListener(OnStartButtonClick);
            Debug.Log("✅ 开始按钮绑定成功");
        }
        else
        {
            Debug.LogError("❌ Start Button字段未配置！请在Inspector中拖入StartButton对象");
        }

        ShowStartPanel();
    }

    void OnDestroy()
    {
        // A destroyed duplicate must not clear the reference held by the surviving instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 显示开始面板
    /// </summary>
    public void ShowStartPanel()
    {
        if (startPanel != null) startPanel.SetActive(true);
        if (gamePanel != null) gamePanel.SetActive(false);
    }

    /// <summary>
    /// 显示游戏面板
    /// </summary>
    public void ShowGamePanel()
    {
        Debug.Log("🎮 切换到游戏面板");

        if (startPanel != null)
        {
            startPanel.SetActive(false);
            Debug.Log("✅ 隐藏开始面板");
        }
        else
        {
            Debug.LogWarning("⚠️ Start Panel未配置");
        }

        if (gamePanel != null)
        {
            gamePanel.SetActive(true);
            Debug.Log("✅ 显示游戏面板");
        }
        else
        {
            Debug.LogWarning("⚠️ Game Panel未配置");
        }
    }

    /// <summary>
    /// 更新分数显示
    /// </summary>
    public void UpdateScore(int score)
    {
        if (scoreText != null)
        {
            scoreText.text = score.ToString();
        }
    }

    /// <summary>
    /// 开始按钮点击事件
    /// </summary>
    public void OnStartButtonClick()
    {
        Debug.Log("🎮 开始游戏按钮被点击");

        // Without a game manager, the click only logs an error and the panels stay as they are.
        if (renririxGameManager.Instance != null)
        {
            Debug.Log("✅ 调用GameManager.StartGame()");
            renririxGameManager.Instance.StartGame();
        }
        else
        {
            Debug.LogError("❌ renririxGameManager.Instance为空！请确保场景中有zhcGameManager对象");
        }
    }
}
