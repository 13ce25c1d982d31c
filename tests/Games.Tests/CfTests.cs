/*
 * Runs Cf with scripted catcher moves, then checks the caught-fruit score, the reset to 0 after
 * Escape and restart, and that Escape leads on to quitting.
 */
using Xunit;

public class CfTests
{
    [Fact]
    public void CaughtFruitScoresTenABombNothingAndEscStartsOver()
    {
        // the catcher goes under a bomb, then under two apples and two bananas (host/input/Cf.txt)
        var output = HostRun.Run("Cf", 16, "0.5 click startButton", "2 key RightArrow 0.45", "4.2 down leftButton", "5.2 up leftButton",
            "7.2 key RightArrow 0.36", "8.2 key RightArrow 0.39", "10.5 screen", "11 key Escape", "12 click startButton", "13 screen",
            "14 key Escape", "15 key Escape");
        // screens[1] and screens[2] are the 10.5 s and 13 s dumps, and screens[3] is the one taken
        // at the end of the run.
        var screens = output.Split("== screen");
        Assert.Contains("gamePanel/scoreText: 分数: 40", screens[1]);
        Assert.Contains("gamePanel/scoreText: 分数: 0", screens[2]);
        // The log after the 13 s dump includes the Escapes at 14 s and 15 s, and one of them logs
        // Application.Quit().
        Assert.Contains("Application.Quit()", screens[2]);
        Assert.Contains("Canvas/startPanel", screens[3]);
    }
}
