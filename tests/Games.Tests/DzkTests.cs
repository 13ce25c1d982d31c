/*
 * Plays dzk with paddle positions timed to each return until every brick breaks, then restarts,
 * loses a ball and returns to MainScene, checking the score and result text at each step.
 */
using Xunit;

public class DzkTests
{
    [Fact]
    public void OffCentreReturnsBreakEveryBrickToWinARestartResetsALostBallEndsAndReturnGoesBack()
    {
        // the paddle held off the ball's centre at each return (host/input/dzk.txt) breaks the ten bricks of 10
        var output = HostRun.Run("dzk", 19, "0.5 click btnStart", "1.83 mouse 901 100 0.40", "3.00 mouse 1735 100 0.45",
            "4.30 mouse 1078 100 0.41", "5.35 mouse 1467 100 0.39", "6.70 mouse 289 100 0.44", "7.77 mouse 795 100 0.39",
            "9.28 mouse 354 100 0.38", "11.15 mouse 1762 100 0.45", "13 screen", "13.5 click btnRestart", "14 screen",
            "14.5 click btnStart", "15.5 key LeftArrow 1", "17 screen", "17.5 click TrReturnButton", "18 click confirmButton");
        var screens = output.Split("== screen");
        // Ten bricks at 10 points each give 100, padded to six digits.
        Assert.Contains("txtScore: 000100", screens[1]);
        Assert.Contains("txtResult: 恭喜过关", screens[1]);
        Assert.Contains("txtScore: 000000", screens[2]);
        Assert.Contains("Canvas/startPanel", screens[2]);
        // Only one brick (10 points) falls before the ball is lost while the paddle is held left.
        Assert.Contains("txtScore: 000010", screens[3]);
        Assert.Contains("txtResult: 游戏结束", screens[3]);
        Assert.Contains("== scene MainScene", screens[3]);
    }
}
