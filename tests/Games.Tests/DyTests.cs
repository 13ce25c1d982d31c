using UnityEngine;
using Xunit;

public class DyTests
{
    [Fact]
    public void SmallFishScoreAndGrowTheFishABiggerOneEndsTheGameRestartBeginsAgainAndReturnGoesBack()
    {
        // the fish spawn in a fixed order in the run (host/input/dy.txt): a level-1 fish high up, small ones through
        // the centre, a level-3 one low on the right at 30 s
        var output = HostRun.Run("dy", 34, "0.5 click startButton", "1.5 mouse 1284 823 1.5", "6 screen",
            "6.5 mouse 960 540 1.5", "25 screen", "26 mouse 960 1079 1.5", "28.3 mouse 1176 422 1.5", "31 screen", "31.5 click restartButton",
            "32 screen", "32.5 click TrReturnButton", "33 click confirmButton");
        var screens = output.Split("== screen");
        Assert.Contains("scoreText: 分数: 1", screens[1]);
        Assert.Contains("levelText: 等级: 1", screens[1]);
        Assert.Contains("scoreText: 分数: 6", screens[2]);
        Assert.Contains("levelText: 等级: 2", screens[2]);
        Assert.Contains("finalScoreText: 最终分数: 7", screens[3]);
        Assert.Contains("Canvas/gameOverPanel", screens[3]);
        Assert.Contains("scoreText: 分数: 0", screens[4]);
        Assert.Contains("levelText: 等级: 1", screens[4]);
        Assert.Contains("== scene MainScene", screens[4]);
    }

    [Fact]
    public void TheHeldJoystickSwimsTheFishItsWayAndTurnsItThatWay()
    {
        // the stick's centre is at the screen point (200, 200): held right of it, then left of it
        HostRun.Run("dy", 1.6f, "0.5 click startButton", "0.6 mouse 290 200 0.5");
        var fish = Object.FindObjectOfType<dyPlayerFish>().transform;
        Assert.True(fish.position.x > 1f && Mathf.Abs(fish.position.y) < 0.01f, $"fish at {fish.position}");
        HostRun.Run("dy", 1.6f, "0.5 click startButton", "0.6 mouse 110 200 0.5");
        fish = Object.FindObjectOfType<dyPlayerFish>().transform;
        Assert.True(fish.position.x < -1f && fish.localScale.x < 0f, $"fish at {fish.position}, scale {fish.localScale}");
    }
}
