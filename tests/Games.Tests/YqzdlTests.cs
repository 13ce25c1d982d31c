/*
 * Runs the yqzdl game on its easy setting through HostRun. One test taps a sheep and then the
 * wolf, expecting the wolf count to drop only on the wolf tap and victory to follow. The other
 * test lets the timer run out and retries.
 */
using Xunit;

public class YqzdlTests
{
    /// <summary>
    /// The start button, then the easy difficulty; both tests use them.
    /// </summary>
    static readonly string[] Start = { "0.3 click StartButton", "0.6 click easyButton" };

    [Fact]
    public void ASheepTappedByMistakeLeavesTheWolfCountAndTheWolfWins()
    {
        var output = HostRun.Run("yqzdl", 3, Start[0], Start[1], "1.5 mouse 1375 548", "2 screen", "2.5 mouse 597 545");
        var sections = output.Split("== screen");
        Assert.Contains("remainingWolvesText: 剩余狼：1 只", sections[1]);
        Assert.DoesNotContain("VictoryPanel", sections[1]);
        Assert.Contains("remainingWolvesText: 剩余狼：0 只", sections[2]);
        Assert.Contains("Canvas/VictoryPanel", sections[2]);
    }

    [Fact]
    public void TimeOutFailsAndRetryStartsTheRoundAgain()
    {
        // By 31 s the round's timer shows 0 and the fail panel is up. After the retry it reads 30s
        // again.
        var output = HostRun.Run("yqzdl", 32, Start[0], Start[1], "31 screen", "31.5 click retryButtonFail");
        var sections = output.Split("== screen");
        Assert.Contains("timerText: 0s", sections[1]);
        Assert.Contains("Canvas/FailPanel", sections[1]);
        Assert.Contains("timerText: 30s", sections[2]);
        Assert.DoesNotContain("FailPanel", sections[2]);
    }
}
