/*
 * Steers the Sn snake with arrow keys and one joystick drag along a fixed path to its food. At
 * each dump it checks the score, the level, the level-up effect, the game-over panel after a
 * crash, a restart back to score 0 at level 1, and the return to MainScene.
 */
using Xunit;

public class SnTests
{
    [Fact]
    public void FoodScoresGrowsAndLevelsTheSnakeItsBodyOrAWallEndsTheGameRestartBeginsAt0AndReturnGoesBack()
    {
        // the foods of this run lie where host/input/Sn.txt steers the snake (keys, one joystick drag, the wraps)
        var output = HostRun.Run("Sn", 14, "0.5 key LeftArrow", "1.8 key DownArrow", "3.32 key LeftArrow", "4.65 drag joystickArea 200 300",
            "5.45 key LeftArrow", "7.32 key DownArrow", "7.6 screen", "8.45 key RightArrow", "9.45 key DownArrow", "9.7 key LeftArrow",
            "9.95 key UpArrow", "10.5 screen", "11 click restartButton", "11.3 key UpArrow", "11.5 screen", "12 screen",
            "12.5 click TrReturnButton", "13 click confirmButton");
        // Index 1 is the 7.6 s dump, 2 the 10.5 s dump, 3 the 11.5 s dump, and 4 everything from
        // the 12 s dump on, including the scene change.
        var screens = output.Split("== screen");
        Assert.Contains("scoreText:  50", screens[1]);
        Assert.Contains("levelDisplayText: Level: 2", screens[1]);
        Assert.Contains("Canvas/levelUpEffect", screens[1]);
        Assert.Contains("scoreText:  60", screens[2]);
        Assert.Contains("Canvas/gameOverPanel", screens[2]);
        Assert.Contains("scoreText:  0", screens[3]);
        Assert.Contains("levelDisplayText: Level: 1", screens[3]);
        Assert.DoesNotContain("gameOverPanel", screens[3]);
        // By the 12 s dump the restarted round has ended again, after the single UpArrow at 11.3
        // s.
        Assert.Contains("Canvas/gameOverPanel", screens[4]);
        Assert.Contains("== scene MainScene", screens[4]);
    }
}
