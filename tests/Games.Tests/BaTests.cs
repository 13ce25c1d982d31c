/*
 * Drives the Ba game through a timed script of clicks and screen dumps, then checks the dumped UI
 * text, the stored achievement flags, the games-played count and the return to MainScene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BaTests
{
    [Fact]
    public void BlocksDroppedOverTheTowerBuildFloorsAMissEndsTheGameWithItsAchievementsAndRestartBuildsAnew()
    {
        var output = HostRun.Run("Ba", 11, "0.3 screen", "0.5 click StartButton", "1.29 click DropButton", "1.39 click DropButton",
            "2.35 click DropButton", "3.38 click DropButton", "4.38 click DropButton", "5.35 click DropButton", "5.87 screen",
            "5.97 click DropButton", "7.17 screen", "7.67 click RestartButton", "8.45 click DropButton", "9.17 screen",
            "9.67 click TrReturnButton", "10.17 click confirmButton");
        // Piece 0 holds the output before the first dump, so screens[1] to screens[4] are the
        // dumps taken at 0.3, 5.87, 7.17 and 9.17.
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/MenuPanel", screens[1]);
        Assert.Contains("Canvas/GamePanel/CurrentLevelText: 当前层数: 5", screens[2]);
        Assert.Contains("Canvas/GameOverPanel/FinalScoreText: 你建造了 5 层楼！", screens[3]);
        Assert.Contains("Canvas/GamePanel/CurrentLevelText: 当前层数: 1", screens[4]);
        Assert.Contains("Canvas/GamePanel/HighestLevelText: 历史最高: 5", screens[4]);
        Assert.Equal(new[] { 1, 1, 0, 0, 0 }, new[] { 0, 1, 2, 3, 4 }.Select(i => PlayerPrefs.GetInt("Achievement_" + i)));
        Assert.Equal(1, PlayerPrefs.GetInt("TotalGamesPlayed"));
        Assert.Contains("== scene MainScene", output);
    }
}
