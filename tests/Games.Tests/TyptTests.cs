using System.Linq;
using UnityEngine;
using Xunit;

public class TyptTests
{
    [Fact]
    public void TheWhaleWinsOnTheLastMatchingPlatformAndAWrongLandingFailsAndRetriesTheLevel()
    {
        // level 1: one step, one step; level 2: one step, then one onto a platform of another depth; the new level 2: two steps, one
        var output = HostRun.Run("typt", 13.5f, "0.5 click startButton", "1.5 click oneStepButton", "2.5 click oneStepButton", "3.5 screen",
            "5.5 click oneStepButton", "6.5 click oneStepButton", "7.5 screen", "9.5 click twoStepButton", "10.5 click oneStepButton", "11.5 screen");
        var screens = output.Split("== screen").Skip(1).ToArray();
        Assert.Contains("Canvas/gamePanel/win", screens[0]);
        Assert.Contains("levelText: 第2关", screens[1]);
        Assert.Contains("Canvas/gamePanel/fail", screens[1]);
        Assert.DoesNotContain("Canvas/gamePanel/win", screens[1]);
        Assert.Contains("Canvas/gamePanel/win", screens[2]);
        Assert.Contains("levelText: 第3关", screens[3]);
        Assert.DoesNotContain("Canvas/gamePanel/fail", screens[3]);
        Assert.Equal(5, Object.FindObjectsOfType<typtPlatform>().Length);
    }
}
