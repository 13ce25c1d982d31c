/*
 * Plays the Yb hop game through HostRun with the one- and two-step buttons on a fixed row of
 * platforms. It checks the score after landings, and that a tap made in mid-air is ignored. It
 * also checks that stepping onto empty space ends the game and that restart resets the score.
 */
using Xunit;

public class YbTests
{
    [Fact]
    public void HopsOntoPlatformsCollectCoinsAMidAirTapIsIgnoredAStepOntoNothingEndsTheGameAndRestartStartsAtZero()
    {
        // this run's row (host/input/Yb.txt): x = -6, -4 coin, 0, 4, 6, 8, 12, 14 coin, 16, 20
        var output = HostRun.Run("Yb", 15, "0.5 click StartButton", "1 click OneStepButton", "1.2 click TwoStepButton", "2 screen",
            "2.5 click TwoStepButton", "3.5 click TwoStepButton", "4.5 click OneStepButton", "5.5 click OneStepButton", "6.5 click TwoStepButton",
            "7.5 click OneStepButton", "8.5 click OneStepButton", "9.3 screen", "9.5 click OneStepButton", "11 screen",
            "11.5 click RestartButton", "12 click OneStepButton", "13 screen", "13.5 click TrReturnButton", "14 click confirmButton");
        // The two-step tap at 1.2 s comes while the hop started at 1 s is still in the air, so the
        // score at 2 s reflects a single hop.
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/GamePanel/ScoreText: 分数: 1", screens[1]);
        Assert.Contains("Canvas/GamePanel/ScoreText: 分数: 2", screens[2]);
        // The final score equals the last running score, 2.
        Assert.Contains("Canvas/GameOverPanel/FinalScoreText: 最终得分: 2", screens[3]);
        // After the restart the score reads 0 again and the game-over panel is gone.
        Assert.Contains("Canvas/GamePanel/ScoreText: 分数: 0", screens[4]);
        Assert.DoesNotContain("GameOverPanel", screens[4]);
        Assert.Contains("== scene MainScene", output);
    }
}
