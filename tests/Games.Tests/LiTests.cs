using Xunit;

public class LiTests
{
    [Fact]
    public void JoiningEveryColourMovesToTheNextLevelAndTheTimeOutEndsTheGame()
    {
        // a drag: the first point held, presses while it is down move the finger, the last one lets go there
        var output = HostRun.Run("Li", 191, "0.5 click startButton",
            "2 mouse 744 756 2", "2.1 mouse 852 756 2", "2.2 mouse 960 756 0.1",                           // red, level 1
            "5 mouse 744 432 2", "5.1 mouse 852 432 2", "5.2 mouse 960 432 2", "5.3 mouse 1068 432 2", "5.4 mouse 1176 432 0.1",   // blue
            "6 screen", "8 screen", "188 screen", "189 click restartButton");
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/gamePanel/levelCompleteImage", screens[1]);
        Assert.Contains("levelText: 关卡: 1", screens[1]);
        Assert.Contains("timeText: 03:00", screens[2]);
        Assert.Contains("levelText: 关卡: 2", screens[2]);
        Assert.Contains("gameOverText: 时间到，游戏结束", screens[3]);
        Assert.Contains("levelText: 关卡: 2", screens[4]);
        Assert.True(LiGameManager.Instance.isGameActive);
        Assert.Equal(2, LiGameManager.Instance.currentLevel);
    }
}
