/*
 * Plays the Gl driving scene from a scripted input list and checks its screen dumps: the distance
 * text, an achievement line, the game-over panel, and a run restarted from the beginning.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class GlTests
{
    [Fact]
    public void TheDistanceGrowsUnlocksItsAchievementACrashEndsTheRunAndARestartStartsAtZero()
    {
        // lane changes timed to the seeded cars (see host/input/Gl.txt), then the car is left in the way of one
        var output = HostRun.Run("Gl", 25, "0.5 click GlStartButton", "1.0 down GlRightButton", "1.9 up GlRightButton", "6 screen", "11 key LeftArrow",
            "15 click GlRightButton", "15.5 key RightArrow", "18 key LeftArrow", "21 screen", "24 screen", "24.5 click GlRestartButton");
        // Skip(1) drops the text before the first marker, so screens[0] is the dump taken at 6 s.
        var screens = Regex.Split(output, "== screen").Skip(1).ToArray();
        Assert.Contains("GlDistanceText: 行驶距离: 27米", screens[0]);
        Assert.Contains("GlAchievementText: 成就解锁：初级司机   行驶100米", screens[1]);
        Assert.Contains("Canvas/GlGameOverPanel", screens[2]);
        Assert.DoesNotContain("GlGamePanel", screens[2]);
        Assert.Contains("GlDistanceText: 行驶距离: 2米", screens[3]);
        // This is read after the run has ended, from the static instance, so the restart at 24.5 s
        // left the game in play.
        Assert.Equal(GlGameManager.GameState.Playing, GlGameManager.Instance.CurrentState);
    }
}
