/*
 * Switches among the start, game and game-over panels, shows the remaining time and the level, and
 * plays connection and level-complete sounds through one AudioSource. Awake finds LiGameManager in
 * the scene and wires the start and restart buttons to it. It also adds an AudioSource when none
 * is assigned. All sounds are one-shots on that shared source, so StopAllSounds cuts every clip
 * playing through it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI管理器 - 负责连线游戏的界面切换、倒计时与关卡显示、过关图片和音效
/// </summary>
public class LiUIManager : MonoBehaviour
{
    [Header("面板")]
    public GameObject startPanel;
    public GameObject gamePanel;
    public GameObject gameOverPanel;

    [Header("界面元素")]
    public Button startButton;
    public Button restartButton;
    public Text timeText;
    public Text levelText;
    public Text gameOverText;
    public GameObject levelCompleteImage;

    [Header("音效")]
    public AudioSource audioSource;
    public AudioClip connectSound;
    public AudioClip nodePassSound;
    public AudioClip levelCompleteSound;

    private LiGameManager gameManager;

    void Awake()
    {
        // The button lambdas use this reference, so a LiGameManager must already be in the scene
        // when Awake runs.
        gameManager = FindObjectOfType<LiGameManager>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        if (startButton != null)
        {
            startButton.onClick.AddListener(() => gameManager.StartGame());
        }
        if (restartButton != null)
        {
            // 从上次失败的关卡继续
            restartButton.onClick.AddListener(() => gameManager.RestartGame());
        }
    }

    // 显示开始界面
    public void ShowStartPanel()
    {
        SetPanels(true, false, false);
        HideLevelCompleteImage();
    }

    // 显示游戏界面
    public void ShowGamePanel()
    {
        SetPanels(false, true, false);
        HideLevelCompleteImage();
    }

    // 显示游戏结束界面
    public void ShowGameOverPanel(bool isWin)
    {
        // The level-complete image is left as it is here; only ShowStartPanel and ShowGamePanel
        // hide it.
        SetPanels(false, false, true);
        if (gameOverText != null)
        {
            gameOverText.text = isWin ? "恭喜过关！" : "时间到，游戏结束";
        }
    }

    void SetPanels(bool start, bool game, bool gameOver)
    {
        if (startPanel != null) startPanel.SetActive(start);
        if (gamePanel != null) gamePanel.SetActive(game);
        if (gameOverPanel != null) gameOverPanel.SetActive(gameOver);
    }

    // 更新倒计时，格式 mm:ss，不足一秒按一秒显示
    public void UpdateTimeText(float remainingTime)
    {
        if (timeText == null) return;
        // Negative time shows 00:00 and fractions round up, e.g. 61.2 s becomes 62 and shows
        // 01:02.
        int seconds = Mathf.CeilToInt(Mathf.Max(remainingTime, 0f));
        timeText.text = $"{seconds / 60:00}:{seconds % 60:00}";
    }

    // 更新关卡显示
    public void UpdateLevelText(int level)
    {
        if (levelText != null)
        {
            levelText.text = $"关卡: {level}";
        }
    }

    // 显示过关图片并播放过关音效
    public void ShowLevelCompleteImage()
    {
        if (levelCompleteImage != null)
        {
            levelCompleteImage.SetActive(true);
        }
        PlaySound(levelCompleteSound);
    }

    public void HideLevelCompleteImage()
    {
        if (levelCompleteImage != null)
        {
            levelCompleteImage.SetActive(false);
        }
    }

    // 连线成功音效
    public void PlayConnectSound()
    {
        PlaySound(connectSound);
    }

    // 连线经过网格节点的音效
    public void PlayNodePassSound()
    {
        PlaySound(nodePassSound);
    }

    // 停止所有音效（切换关卡、结束游戏时）
    public void StopAllSounds()
    {
        if (audioSource != null)
        {
            audioSource.Stop();
        }
    }

    void PlaySound(AudioClip clip)
    {
        // A missing clip or source is skipped silently.
        if (audioSource != null && clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }
}
