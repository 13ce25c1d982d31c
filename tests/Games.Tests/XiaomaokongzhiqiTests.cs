using System.Linq;
using UnityEngine;
using Xunit;

public class XiaomaokongzhiqiTests
{
    static readonly string[] Round = { "0.5 click startButton", "8.8 mouse 1900 300 0.3", "10.5 screen", "11 click restartButton", "11.5 mouse 960 300 0.3" };

    [Fact]
    public void TheShieldKeepsTheCatSafeUntilMovedAwayThenAHitEndsTheRoundAndRestartCountsAgain()
    {
        // host/input/xiaomaokongzhiqi.txt: the shield in the middle stops the box at 5 s; moved to the edge, the stone at 9 s hits the cat
        var output = HostRun.Run("xiaomaokongzhiqi", 17.5f, Round.Concat(new[] { "16 screen", "16.5 click TrReturnButton", "17 click confirmButton" }).ToArray());
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/gameOverPanel/finalScoreText: 你保护了小猫 9 秒", screens[1]);
        Assert.Contains("Canvas/gamePanel/scoreText: 已保护：4秒", screens[2]);
        Assert.DoesNotContain("gameOverPanel", screens[2]);
        Assert.Contains("== scene MainScene", output);
    }

    [Fact]
    public void AfterARestartAReusedObstacleFallsItsFullTime()
    {
        // the obstacle spawned at 29.7 s was pooled at the restart; the timer of its first fall must not recycle it now
        HostRun.Run("xiaomaokongzhiqi", 30.5f, Round);
        Assert.True(xiaomaokongzhiqi.Instance.isGameStarted);
        Assert.Contains(Object.FindObjectsOfType<CircleCollider2D>(), c => c.transform.position.y > 0f);
    }
}
