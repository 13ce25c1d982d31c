/*
 * Drives one scripted run of the WJ game through HostRun and checks the screen dumps it prints.
 * The dumps show the score while playing, the score after coins are collected, the final score
 * after a hit, and the score again after a restart. The run then returns to the main scene.
 */
using Xunit;

public class WJTests
{
    [Fact]
    public void TheScoreGrowsWithTimeCoinsAndPassedObstaclesAHitEndsTheRunAndRestartStartsOver()
    {
        // host/input/WJ.txt: out of the middle lane past the first obstacle, back in for two coins, then a hit
        var output = HostRun.Run("WJ", 23.5f, "0.5 click StartGameButton", "3 screen", "16.3 key LeftArrow", "16.9 key LeftArrow",
            "17.4 click RightButton", "19 screen", "21 screen", "21.5 click RestartButton", "22 screen", "22.5 click TrReturnButton",
            "23 click confirmButton");
        // Splitting on the marker leaves the text before the first dump at index 0, so screens[1]
        // is the dump taken at 3 s and screens[4] is the one taken at 22 s.
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/GamePanel/ScoreText: 分数: 25", screens[1]);
        Assert.Contains("Canvas/GamePanel/ScoreText: 分数: 217", screens[2]);
        Assert.Contains("Achievement(Clone): 收集了一枚金币! +10分", screens[2]);
        Assert.Contains("Canvas/GameOverPanel/FinalScoreText:  248", screens[3]);
        // The hit hides the game panel, so no path under it appears in the dump taken at 21 s.
        Assert.DoesNotContain("Canvas/GamePanel", screens[3]);
        // A small score half a second after the restart shows the count began again rather than
        // going on from 248.
        Assert.Contains("Canvas/GamePanel/ScoreText: 分数: 4", screens[4]);
        Assert.Contains("== scene MainScene", output);
    }
}
