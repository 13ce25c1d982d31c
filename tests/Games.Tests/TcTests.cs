/*
 * Taps the Tc scene at one screen point and reads every score and difficulty text the dumps print,
 * in order. It checks that five escapes raise the difficulty to 2, that a hit resets both values,
 * and that a tap during the restart delay is not counted.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class TcTests
{
    [Fact]
    public void EscapesScoreFiveRaiseTheDifficultyAHitFailsAndTheRoundRestartsFromZeroThenReturnGoesBack()
    {
        // host/input/Tc.txt: five taps clear of the disc, one into the level-2 disc, one during the restart delay, one more escape
        var output = HostRun.Run("Tc", 12, "0.3 mouse 960 200", "1 click startButton", "1.5 screen", "2 mouse 960 200", "2.3 mouse 960 200",
            "2.6 mouse 960 200", "2.9 mouse 960 200", "3.2 mouse 960 200", "4 screen", "7.2 mouse 960 200", "7.5 screen", "8 mouse 960 200",
            "9 screen", "9.5 mouse 960 200", "10 screen", "10.5 click TrReturnButton", "11 click confirmButton");
        // The five dumps in order give 0 at 1.5 s, 5 after five taps, still 5 at 7.5 s after the
        // hit, 0 at 9 s once restarted, and 1 after a single escape.
        Assert.Equal(new[] { "0", "5", "5", "0", "1" }, Regex.Matches(output, @"scoreText: 分数: (\d+)").Select(m => m.Groups[1].Value));
        Assert.Equal(new[] { "1", "2", "2", "1", "1" }, Regex.Matches(output, @"difficultyText: 难度: (\d+)").Select(m => m.Groups[1].Value));
        // The difficulty-raise message must be logged exactly once in the whole run.
        Assert.Single(Regex.Matches(output, "难度提升到: 2"));
        Assert.Contains("== scene MainScene", output);
    }
}
