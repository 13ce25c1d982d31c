using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class JpTests
{
    [Fact]
    public void ACaughtAppleAddsTenAMissedOneTakesFiveButNeverBelowZero()
    {
        // the apples as they fall (host/input/Jp.txt): a miss at 0, a catch, a miss, a catch with Space, a miss, a catch after a move
        var output = HostRun.Run("Jp", 17, "0.5 click startButton", "2 click CatchButton", "3.8 screen", "4.5 click CatchButton", "6 screen",
            "9 screen", "10.25 key Space", "11 screen", "12.6 down RightButton", "13.08 up RightButton", "14.3 click CatchButton", "16.5 screen");
        var scores = Regex.Matches(output, @"scoreText: 分数: (-?\d+)").Select(m => m.Groups[1].Value);
        Assert.Equal(new[] { "0", "10", "5", "15", "20", "20" }, scores);
    }
}
