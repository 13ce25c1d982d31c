/*
 * Plays the shouqianshou tile-joining game by drawing lines from tiles to their twins' screen
 * points. A line that runs into another tile fails the level; joining every pair wins it and leads
 * to level 2.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class ShouqianshouTests
{
    // a line from the tile to the screen point of its twin, with a touch held there for the release (see host/input/shouqianshou.txt)
    static string[] Line(double at, string tile, int x, int y) =>
        new[] { $"{at} mouse {x} {y} 0.3", $"{at + 0.05} down {tile}", $"{at + 0.1} drag {tile} {x} {y}", $"{at + 0.15} up {tile}" };

    [Fact]
    public void ATileThatRunsIntoAnotherFailsAndJoiningEveryPairWinsTheLevel()
    {
        // The second line, from 5 s, runs into another tile and fails the level; after the retry
        // at 8 s, three lines join every pair.
        var input = new[] { "0.5 click startButton" }
            .Concat(Line(1, "eldavioPattern_Type0_0", 1549, 239)).Concat(Line(5, "eldavioPattern_Type1_0", 97, 211))
            .Concat(new[] { "7.5 screen", "8 click retryButton" })
            .Concat(Line(9, "eldavioPattern_Type4_0", 1378, 763)).Concat(Line(10, "eldavioPattern_Type2_0", 1295, 279)).Concat(Line(12, "eldavioPattern_Type6_0", 65, 526))
            .Concat(new[] { "14 screen", "14.5 click nextLevelButton" });
        var screens = Regex.Split(HostRun.Run("shouqianshou", 15, input.ToArray()), "== screen").Skip(1).ToArray();
        Assert.Contains("Canvas/failPanel", screens[0]);
        Assert.Contains("Canvas/victoryPanel", screens[1]);
        // The verbatim string matches a literal backslash-n in the dumped level text.
        Assert.Contains(@"levelText: 第 2 关\n动物类型：4 种", screens[2]);
    }
}
