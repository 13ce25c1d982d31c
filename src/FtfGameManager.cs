/*
 * Runs a timed level loop for finding target flags. StartLevel sizes the level, has the generator
 * lay out the flags and starts the countdown that Update runs. Taps arrive through OnFlagClicked:
 * a wrong one only plays a sound, and the last target found stops the clock and, after
 * nextLevelDelay, starts the next level. Running out of time ends the game and shows the panel;
 * StartGame goes back to level 1. IsGameActive gates both the countdown and the taps.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// FtfGameManager - 找国旗游戏管理器
///
/// - 每关在一片相似的国旗中找出全部目标国旗，关卡越高国旗越多、目标越多
/// - 点对：目标国旗消失，全部找到即过关进入下一关
/// - 点错：国旗自己闪红，可继续寻找（这里只播放错误音效）
/// - 每关限时，时间到游戏结束，可重新开始
/// FtfFlag reports taps through OnFlagClicked and reads IsGameActive.
/// </summary>
public class FtfGameManager : MonoBehaviour
{
    public static FtfGameManager Instance { get; private set; }

    [Header("组件引用")]
    public FtfFlagGenerator flagGenerator;

    [Header("关卡设置")]
    public int baseFlagCount = 20;      // 第一关国旗数
    public int flagsPerLevel = 10;      // 每关增加的国旗数
    public int maxFlagCount = 50;
    public int maxTargetCount = 5;
    public float levelTime = 30f;       // 每关限时（秒）
    public float nextLevelDelay = 1.5f;

    [Header("UI")]
    public Text levelText;
    public Text remainingText;
    public Text timeText;
    public Text messageText;
    public GameObject gameOverPanel;
    public Button restartButton;

    public bool IsGameActive { get; private set; }

    private int level;
    private int targetCount;
    private int foundCount;
    private float timeLeft;

    private void Awake()
    {
        // Set without a check, so the latest Awake wins; OnDestroy clears it only while it still
        // points here.
        Instance = this;
    }

    private IEnumerator Start()
    {
        if (restartButton != null)
        {
            restartButton.onClick.AddListener(StartGame);
        }
        // 等生成器的Start加载完国旗图片
        yield return null;
        StartGame();
    }

    private void Update()
    {
        if (!IsGameActive) return;

        // Time runs only while a level is active, so the pause between levels and the game-over
        // state leave the clock stopped.
        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f)
        {
            // Clamped so the display reads 0 rather than a negative number.
            timeLeft = 0f;
            GameOver();
        }
        UpdateUI();
    }

    // 从第一关开始
    public void StartGame()
    {
        // Stopping coroutines cancels a pending NextLevel, so a restart during the pass delay does
        // not raise the level afterwards.
        StopAllCoroutines();
        if (gameOverPanel != null) gameOverPanel.SetActive(false);
        level = 1;
        StartLevel();
    }

    private void StartLevel()
    {
        // With the defaults: level 1 has 20 flags and 1 target, level 3 has 40 and 3; flags reach
        // 50 at level 4 and targets reach 5 at level 5.
        int total = Mathf.Min(baseFlagCount + (level - 1) * flagsPerLevel, maxFlagCount);
        targetCount = Mathf.Min(level, maxTargetCount);
        foundCount = 0;
        timeLeft = levelTime;
        flagGenerator.GenerateFlags(total, targetCount);
        if (messageText != null) messageText.text = "";
        IsGameActive = true;
        UpdateUI();
    }

    // FtfFlag 点击回调
    public void OnFlagClicked(bool isCorrect)
    {
        if (!IsGameActive) return;

        if (!isCorrect)
        {
            if (FtfAudioManager.Instance != null) FtfAudioManager.Instance.PlayFlagWrongSound();
            return;
        }

        foundCount++;
        if (FtfAudioManager.Instance != null) FtfAudioManager.Instance.PlayFlagCorrectSound();
        UpdateUI();
        // The level ends as soon as the found count reaches the target count; marking it inactive
        // stops both taps and the countdown during the pause.
        if (foundCount >= targetCount)
        {
            // 过关
            IsGameActive = false;
            if (FtfAudioManager.Instance != null) FtfAudioManager.Instance.PlayLevelCompleteSound();
            if (messageText != null) messageText.text = "过关！";
            StartCoroutine(NextLevel());
        }
    }

    private IEnumerator NextLevel()
    {
        yield return new WaitForSeconds(nextLevelDelay);
        // level rises only after the delay, so the finished level's number stays on screen during
        // the pause.
        level++;
        StartLevel();
    }

    private void GameOver()
    {
        IsGameActive = false;
        if (FtfAudioManager.Instance != null) FtfAudioManager.Instance.PlayGameOverSound();
        if (messageText != null) messageText.text = "时间到！";
        if (gameOverPanel != null) gameOverPanel.SetActive(true);
    }

    private void UpdateUI()
    {
        if (levelText != null) levelText.text = "第" + level + "关";
        if (remainingText != null) remainingText.text = "还剩" + (targetCount - foundCount) + "面";
        // CeilToInt rounds up, so 0.3 seconds left still shows 1.
        if (timeText != null) timeText.text = "时间: " + Mathf.CeilToInt(timeLeft);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
