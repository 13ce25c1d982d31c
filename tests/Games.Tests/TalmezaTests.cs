using UnityEngine;
using Xunit;

public class TalmezaTests
{
    [Fact]
    public void JumpsScoreObstaclesAndCoinsAHitEndsTheRoundThenRestartMenuAndReturn()
    {
        // one jump over an obstacle into the coin, a low one passes, a double jump over the next into the new coin, then a hit
        var output = HostRun.Run("talmeza", 28, "0.5 click startButton", "3.8 mouse 960 540", "8.7 mouse 960 540", "8.9 mouse 960 540",
            "9.1 mouse 960 540", "16 screen", "16.5 click restartButton", "17 screen", "25.8 screen", "26 click menuButton", "26.5 screen",
            "27 click TrReturnButton", "27.5 click confirmButton");
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/gameOverPanel/finalScoreText: 分数: 26", screens[1]);
        Assert.Contains("Canvas/gamePanel/scoreText: 分数: 0", screens[2]);
        Assert.Contains("Canvas/gameOverPanel/finalScoreText: 分数: 2", screens[3]);
        Assert.Contains("Canvas/gameOverPanel/highScoreText: 最高分: 26", screens[3]);
        Assert.Contains("Canvas/mainMenuPanel", screens[4]);
        Assert.Equal(26, PlayerPrefs.GetInt("HighScore"));
        Assert.Contains("== scene MainScene", output);
    }
}
