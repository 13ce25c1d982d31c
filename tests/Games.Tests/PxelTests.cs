using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PxelTests
{
    [Fact]
    public void ThePaddleCatchesCoinsAndStarsMoreFallAsTimeGoesOnAndReturnGoesBack()
    {
        // a star (20), then a star and a coin (10) caught after moves (host/input/pxel.txt); then the paddle waits
        var output = HostRun.Run("pxel", 34.2f, "0.5 click StartButton", "1 down RightButton", "1.33 up RightButton", "7 key LeftArrow 0.77",
            "15.5 screen", "34 screen");
        var scores = Regex.Matches(output, @"ScoreText: (分数：\d{3})").Select(m => m.Groups[1].Value);
        Assert.Equal(new[] { "分数：050", "分数：080", "分数：080" }, scores);
        Assert.True(Object.FindObjectsOfType<pxelFallingItem>().Length >= 4); // one at a time at first, up to five after 32 s

        output = HostRun.Run("pxel", 2, "0.5 click StartButton", "1 click ReturnButton");
        Assert.Contains("== scene MainScene", output);
    }
}
