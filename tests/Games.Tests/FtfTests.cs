/*
 * Plays two Ftf levels by clicking the dealt target flags, lets the clock run out, restarts, and
 * checks the counters, the messages and the flag counts. A second test checks a wrong flag's
 * colour after two quick taps.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FtfTests
{
    [Fact]
    public void AWrongFlagCountsNothingTheTargetsCompleteALevelTimeOutEndsTheGameAndRestartGoesBackToLevelOne()
    {
        // in this deal the target of level 1 is Flag_10, those of level 2 Flag_7 and Flag_15
        var screens = HostRun.Run("Ftf", 34.5f, "1 click Flag_3", "1.2 screen", "1.5 click Flag_10", "2 screen", "3.5 screen", "4 click Flag_7",
            "4.5 screen", "33.5 screen", "34 click restartButton").Split("== screen");
        // A wrong flag at 1 s leaves one flag to find.
        Assert.Contains("remainingText: 还剩1面", screens[1]);
        Assert.Contains("messageText: 过关！", screens[2]);
        // The found target disappears from the dump.
        Assert.DoesNotContain("Flag_10\n", screens[2]);
        Assert.Contains("levelText: 第2关", screens[3]);
        Assert.Contains("remainingText: 还剩2面", screens[3]);
        // Level 2 lays out 30 flags.
        Assert.Equal(30, screens[3].Split('\n').Count(l => l.StartsWith("Canvas/FlagsContainer/Flag_")));
        Assert.Contains("remainingText: 还剩1面", screens[4]);
        Assert.Contains("messageText: 时间到！", screens[5]);
        Assert.Contains("Canvas/gameOverPanel\n", screens[5]);
        // After the restart, play is active again with the 20 flags of level 1.
        Assert.True(FtfGameManager.Instance.IsGameActive);
        Assert.Equal(20, Object.FindObjectsOfType<FtfFlag>().Length);

        Assert.Contains("== scene MainScene", HostRun.Run("Ftf", 1.5f, "0.5 click TrReturnButton", "1 click confirmButton"));
    }

    [Fact]
    public void AWrongFlagTappedAgainMidFlashEndsWhiteNotRed()
    {
        // Two taps on the same wrong flag 0.05 s apart; by the end of the 1.5 s run its colour
        // must be white.
        HostRun.Run("Ftf", 1.5f, "1 click Flag_3", "1.05 click Flag_3");
        var flag = GameObject.Find("Flag_3").GetComponent<UnityEngine.UI.Image>();
        Assert.Equal(Color.white, flag.color);
    }
}
