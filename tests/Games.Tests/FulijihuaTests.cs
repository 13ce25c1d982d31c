using Xunit;

public class FulijihuaTests
{
    [Fact]
    public void ThePoppedBalloonWinsTheGroundLosesRetryReplaysTheLevelsGoRoundAndTheReturnButtonLeaves()
    {
        // level 1: a tap on the cube does nothing, one balloon popped in time sinks it into the line; level 2: both popped,
        // the sphere falls; retried and left alone it drifts in; level 1 comes round again and, left alone, meets the blade
        var output = HostRun.Run("fulijihua", 33, "0.5 click Level1Button", "2 click Cube", "2.5 screen", "5.25 click Balloon2", "8.5 screen",
            "9 click NextButton", "9.5 click Balloon1", "9.6 click Balloon2", "12 screen", "12.5 click RetryButton", "13 screen", "20 screen",
            "20.5 click NextButton", "30 screen", "30.5 click LoseMenuButton", "31 screen", "31.5 click TrReturnButton", "32 click confirmButton");
        var s = output.Split("== screen");
        Assert.Contains("Canvas/UISystem/fljhgame-ui", s[1]);
        Assert.Contains("fljhwin-ui/WinText: 过关！", s[2]);
        Assert.DoesNotContain("fljhgame-ui", s[2]);
        Assert.Contains("fljhlose-ui/LoseText: 失败了", s[3]);
        Assert.Contains("Canvas/UISystem/fljhgame-ui", s[4]);
        Assert.DoesNotContain("fljhlose-ui", s[4]);
        Assert.Contains("Canvas/UISystem/fljhwin-ui", s[5]);
        Assert.Contains("Canvas/UISystem/fljhlose-ui", s[6]);
        Assert.Contains("Canvas/UISystem/telvevanMainMenu", s[7]);
        Assert.DoesNotContain("fljhlose-ui", s[7]);
        Assert.Contains("== scene MainScene", s[7]);
    }
}
