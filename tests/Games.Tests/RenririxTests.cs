using System.Linq;
using Xunit;

public class RenririxTests
{
    // when the turning frog faces each insect of waves 1..6 (one to six insects), then an insect and the bomb of the last wave come again
    static readonly string[] Taps = { "2.98", "4.98", "6.98", "9.65", "10.98", "12.32", "13.98", "14.98", "15.98", "16.98", "18.98", "20.58",
        "21.38", "22.18", "23.78", "25.84", "26.98", "28.13", "29.27", "31.55", "32.70", "34.98", "38.41" };

    [Fact]
    public void EachInsectAddsOneTheLastWaveEndsWithItsBombLeftTheBombTakesOneAndTheStartTapShootsNothing()
    {
        var input = Taps.Select(t => t + " mouse 960 300")
            .Concat(new[] { "0.5 click StartButton", "33.9 screen", "38 screen", "39.3 screen", "39.5 click BackButton", "42.98 click StartButton" });
        var output = HostRun.Run("renririxMainGame", 44, input.ToArray());
        var scores = output.Split('\n').Where(l => l.Contains("ScoreText")).Select(l => l.Trim()).ToArray();
        Assert.Equal(new[] { "21", "22", "21", "0" }, scores.Select(l => l.Substring(l.LastIndexOf(' ') + 1)));
    }
}
