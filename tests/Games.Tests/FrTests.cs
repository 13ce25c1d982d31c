using Xunit;

public class FrTests
{
    [Fact]
    public void AMatchScoresTenAFruitItsComboHitsTheBossOnceTheNextTurnBeatsItTheNextBossComesARestartResetsAndReturnGoesBack()
    {
        // host/input/Fr.txt: first a swap that lines up nothing, then one that lines up three and cascades into a 2-combo
        var output = HostRun.Run("Fr", 14, "1 mouse 390 710", "1.3 mouse 450 710", "2 screen", "2.5 mouse 687 532", "2.8 mouse 747 532",
            "3.2 screen", "4.5 screen", "5.5 screen", "6.5 screen", "7.5 mouse 568 472", "7.8 mouse 628 472", "11.5 screen",
            "12 click RestartButton", "12.5 screen", "13 click TrReturnButton", "13.5 click confirmButton");
        var s = output.Split("== screen");
        Assert.Contains("无匹配，交换回原位", s[0]);
        Assert.Contains("ScoreText: 分数: 0", s[1]);
        Assert.Contains("ScoreText: 分数: 30", s[2]);
        Assert.Contains("ScoreText: 分数: 60", s[3]);
        Assert.Contains("ComboText: 2 连击!", s[3]);
        // one skill a turn, cast once the cascade has settled: 20 HP off the first boss, not 20 twice
        Assert.Contains("HealthText: 10/30", s[5]);
        Assert.Contains("HealthText: 60/60", s[6]);
        Assert.Contains("ScoreText: 分数: 0", s[7]);
        Assert.Contains("HealthText: 30/30", s[7]);
        Assert.Contains("== scene MainScene", s[7]);
    }
}
