using Xunit;

public class FrTests
{
    [Fact]
    public void AMatchScoresTenAFruitItsComboBeatsTheBossTheNextComesARestartResetsAndReturnGoesBack()
    {
        // host/input/Fr.txt: first a swap that lines up nothing, then one that lines up three and cascades into a 2-combo
        var output = HostRun.Run("Fr", 10, "1 mouse 390 710", "1.3 mouse 450 710", "2 screen", "2.5 mouse 687 532", "2.8 mouse 747 532",
            "3.2 screen", "4.5 screen", "5.5 screen", "6.5 screen", "7 click RestartButton", "7.5 screen", "8 click TrReturnButton", "8.5 click confirmButton");
        var s = output.Split("== screen");
        Assert.Contains("无匹配，交换回原位", s[0]);
        Assert.Contains("ScoreText: 分数: 0", s[1]);
        Assert.Contains("ScoreText: 分数: 30", s[2]);
        Assert.Contains("ScoreText: 分数: 60", s[3]);
        Assert.Contains("ComboText: 2 连击!", s[3]);
        Assert.Contains("HealthText: 10/30", s[4]);
        Assert.Contains("HealthText: 60/60", s[5]);
        Assert.Contains("ScoreText: 分数: 0", s[6]);
        Assert.Contains("HealthText: 30/30", s[6]);
        Assert.Contains("== scene MainScene", s[6]);
    }
}
