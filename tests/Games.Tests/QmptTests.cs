using Xunit;

public class QmptTests
{
    [Fact]
    public void TheGoalWinsTheGroundLosesARestartReplaysAndTheReturnButtonLeavesForMainScene()
    {
        // level 1 is won over the gap; in level 2 the ball rolls off the left edge (a mid-air jump does nothing),
        // is restarted and won over the swinging platform; then the menu and the way out
        var output = HostRun.Run("qmpt", 14, "0.5 click LevelButton1", "1 key RightArrow 2", "2.05 key Space", "3.6 screen",
            "4 click ContinueButton", "4.5 key LeftArrow 0.7", "5.6 key Space", "6.5 screen", "7 click RestartButton", "7.5 screen",
            "7.6 key RightArrow 2.8", "8.3 key Space", "9.6 key Space", "11 screen", "11.5 click MenuButton", "12 screen",
            "12.5 click TrReturnButton", "13 click confirmButton");
        var s = output.Split("== screen");
        Assert.Contains("win-ui/WinText: 过关！", s[1]);
        Assert.Contains("lose-ui/LoseText: 小球落地了", s[2]);
        Assert.DoesNotContain("win-ui", s[2]);
        Assert.Contains("Canvas/UISystem/game-ui", s[3]);
        Assert.DoesNotContain("lose-ui", s[3]);
        Assert.Contains("Canvas/UISystem/win-ui", s[4]);
        Assert.Contains("MainMenu/LevelButton1", s[5]);
        Assert.DoesNotContain("win-ui", s[5]);
        Assert.Contains("== scene MainScene", s[5]);
    }
}
