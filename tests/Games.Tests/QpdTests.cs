using System.Linq;
using Xunit;

public class QpdTests
{
    [Fact]
    public void ALinedUpRowScoresAHundredAndTheRowAtTheTopEndsTheGameAtOnceThenItRestarts()
    {
        // the first row's odd icon turned into line; then a lined-up icon of the next row turned away
        var output = HostRun.Run("qpd", 24, "0.5 click StartGameButton", "1 click Level1Button", "2 mouse 465 340", "3.5 mouse 685 340", "4 screen", "22 screen");
        var screens = output.Split("== screen").Skip(1).ToArray();
        Assert.Contains("ScoreText: 100", screens[0]);
        Assert.Contains("[检查] 第 1 行方向不一致", output);
        // the fourth rise takes the first row to the top (400) at 21 s
        Assert.Contains("gameOverPanel/GameOverText: 游戏结束", screens[1]);
        Assert.Contains("ScoreText: 0", screens[2]);
        Assert.DoesNotContain("gameOverPanel", screens[2]);
    }
}
