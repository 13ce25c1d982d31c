using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class FiTests
{
    [Fact]
    public void FindingEveryTargetGoesToAHarderLevelAndTheClockRunningOutFails()
    {
        // the three targets of the seeded layout of level 1, after a tap on a picture that is not one
        var output = HostRun.Run("Fi", 131, "0.5 click startButton", "3 mouse 482 689", "3.5 mouse 1386 747", "4 mouse 758 671", "4.5 screen",
            "5 mouse 1200 330", "7 screen", "130 screen", "130.5 click restartButton");
        var screens = Regex.Split(output, "== screen").Skip(1).ToArray();
        Assert.Contains("remainingText: 还剩余1个", screens[0]);
        Assert.Matches(@"timerText: 1:5\d", screens[0]);
        Assert.Contains("levelText: 第 2 关", screens[1]);
        Assert.Contains("taskText: 请找出4个", screens[1]);
        Assert.Contains("Canvas/failPanel", screens[2]);
        Assert.Contains("levelText: 第 2 关", screens[3]);
        Assert.DoesNotContain("failPanel", screens[3]);
    }
}
