/*
 * Runs one color-matching run at a time. StartGame clears the previous run, shows the game panel,
 * starts track generation and gives the player a random color. JsPlayerController reports each
 * platform and ball it passes. A platform switches the player to a different color. For a ball,
 * only the first hit in each group counts: a matching color adds to the combo, while any other
 * color calls GameOver, which stops the player and generator and shows the distance.
 * Time.timeScale is zeroed on app pause and restored by ResumeGame or ClearRun.
 */
using UnityEngine;

/// <summary>
/// 极速小球游戏管理器 - 开始、重来、回主菜单、暂停与继续；规则：越过平台时玩家换成另一种颜色，
/// 每排小球只能碰一个，碰到同色的连击加一（x2起显示），碰到别的颜色游戏结束，结算跑过的距离。
/// </summary>
public class JsGameManager : MonoBehaviour
{
    public static JsGameManager Instance { get; private set; }

    [Header("颜色")]
    public Color greenColor = new Color(0.2f, 0.8f, 0.2f);
    public Color blueColor = new Color(0.2f, 0.4f, 1f);
    public Color purpleColor = new Color(0.6f, 0.2f, 0.8f);

    [Header("引用")]
    public JsPlayerController playerController;
    public JsTrackGenerator trackGenerator;
    public JsUIManager uiManager;

    private int nextBallGroupId;
    /// <summary>
    /// Starts at -1 so that no real group id matches before the first hit, since ids start at 0.
    /// </summary>
    private int lastHitGroupId = -1;
    private int combo;
    private bool isPlaying;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void Update()
    {
        if (isPlaying)
        {
            uiManager.UpdateDistanceText(playerController.Distance);
        }
    }

    // 切到后台时暂停
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus && isPlaying)
        {
            Time.timeScale = 0f;
            uiManager.ShowPausePanel();
        }
    }

    public int GetNextBallGroupId()
    {
        // Post-increment hands out 0, 1, 2 and so on; ClearRun does not reset this counter, so ids
        // keep growing across runs.
        return nextBallGroupId++;
    }

    public void StartGame()
    {
        ClearRun();
        isPlaying = true;
        uiManager.ShowGamePanel();
        trackGenerator.StartGeneration();
        // The first color may be any of the three, as long as none of them equals Color.clear.
        playerController.StartRunning(RandomColor(Color.clear));
        if (JsAudioManager.Instance != null)
        {
            JsAudioManager.Instance.PlayBackgroundMusic();
        }
    }

    public void RestartGame()
    {
        StartGame();
    }

    // 回到主菜单
    public void ResetGame()
    {
        ClearRun();
        uiManager.ShowMainMenuPanel();
    }

    public void ResumeGame()
    {
        Time.timeScale = 1f;
    }

    // 玩家越过平台：换成另一种颜色
    public void OnPlatformEntered(JsPlatform platform)
    {
        // The new color excludes the player's current one, so passing a platform changes the
        // player's color.
        Color color = RandomColor(playerController.CurrentColor);
        platform.SetColor(color);
        playerController.SetColor(color);
        if (JsAudioManager.Instance != null)
        {
            JsAudioManager.Instance.PlayPlatformCollisionSound();
        }
    }

    // 玩家碰到小球：同一排只算第一个
    public void OnBallHit(JsTargetBall ball)
    {
        // A repeated group is ignored, so only the first ball touched in a row counts, even if the
        // player overlaps a second one.
        if (!isPlaying || ball.ballGroupId == lastHitGroupId)
        {
            return;
        }
        // Recorded before the color check, so after a wrong-color hit the rest of that row is
        // ignored as well.
        lastHitGroupId = ball.ballGroupId;

        if (ball.ballColor == playerController.CurrentColor)
        {
            combo++;
            ball.gameObject.SetActive(false);
            if (JsAudioManager.Instance != null)
            {
                JsAudioManager.Instance.PlayBallCollisionSound();
            }
            // Combo text appears from the second matching hit onward; combo is only reset in
            // ClearRun.
            if (combo > 1)
            {
                uiManager.ShowComboText(combo);
            }
        }
        else
        {
            GameOver();
        }
    }

    private void GameOver()
    {
        isPlaying = false;
        playerController.StopRunning();
        trackGenerator.StopGeneration();
        if (JsAudioManager.Instance != null)
        {
            JsAudioManager.Instance.PlayGameOverSound();
        }
        uiManager.ShowGameOverPanel(playerController.Distance);
    }

    private void ClearRun()
    {
        Time.timeScale = 1f;
        isPlaying = false;
        combo = 0;
        lastHitGroupId = -1;
        trackGenerator.ResetTrack();
        playerController.ResetPlayer();
    }

    // 三种颜色中随机一种（不同于except）
    private Color RandomColor(Color except)
    {
        Color[] colors = { greenColor, blueColor, purpleColor };
        Color color;
        do
        {
            color = colors[Random.Range(0, colors.Length)];
        }
        while (color == except);
        return color;
    }
}
