using UnityEngine;
using Xunit;

public class ShuangqiuTests
{
    [Fact]
    public void ATapStandsTheBallsUpPassedObstaclesScoreGoldAddsCoinsAHitEndsRestartAndReturn()
    {
        // the run's fixed drops (host/input/shuangqiu.txt): a tap before the start is ignored, one tap in play stands the balls up
        var output = HostRun.Run("shuangqiu", 23.5f, "0.5 mouse 960 300", "1 click PlayButton", "4.2 mouse 960 300",
            "20 screen", "20.5 click RestartButton", "22 screen", "22.5 click TrReturnButton", "23 click confirmButton");
        var screens = output.Split("== screen");
        Assert.Contains("Header/ScoreText: 6", screens[1]);
        Assert.Contains("Header/CoinText: 3", screens[1]);
        Assert.Contains("NewBestScore: 新纪录!", screens[1]);
        Assert.Contains("RestartButton", screens[1]);
        Assert.Equal(6, PlayerPrefs.GetInt("sqtzHighScore"));
        Assert.Contains("Header/ScoreText: 0", screens[2]);
        Assert.DoesNotContain("PlayButton", screens[2]);
        Assert.Contains("== scene MainScene", screens[2]);
    }
}
