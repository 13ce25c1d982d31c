/*
 * Flies the dormeto bird with centre taps until it passes one column and hits the ground, then
 * checks the score, the game-over text and the high score, and checks that a restart by tap or by
 * button plays again.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DormetoTests
{
    /// <summary>
    /// One tap at 0.5 s, then eleven taps 0.8 s apart from 0.6 s to 8.6 s, then any extra lines.
    /// </summary>
    static string[] Flaps(params string[] more) =>
        new[] { "0.5 mouse 960 540" }.Concat(Enumerable.Range(0, 11).Select(i => $"{0.6 + 0.8 * i:0.0} mouse 960 540")).Concat(more).ToArray();

    [Fact]
    public void ABirdPastOneColumnScoresOneThenTheGroundEndsTheRunAndATapRestarts()
    {
        var output = HostRun.Run("dormeto", 12, Flaps("10.5 screen", "11 mouse 960 540"));
        // Everything before the last marker, including the 10.5 s dump; the last marker starts the
        // dump taken at the end of the run.
        var atDeath = output.Substring(0, output.LastIndexOf("== screen"));
        Assert.Contains("ScoreText: 得分: 1", atDeath);
        Assert.Contains("GameOverText: 游戏结束", atDeath);
        var end = output.Substring(output.LastIndexOf("== screen"));
        Assert.Contains("HighScoreText: High Score: 1", end);
        Assert.DoesNotContain("GameOverText", end);
        // The value stored under this key equals the high score of 1 shown on the end dump.
        Assert.Equal(1, PlayerPrefs.GetInt("点击屏幕重新开始"));
        // two more flaps: the bird dies at the second column; after the restart button the new bird passes a column again
        var again = HostRun.Run("dormeto", 19.5f, Flaps(new[] { "9.4", "10.2", "12.5" }.Concat(Enumerable.Range(0, 9).Select(i => $"{12.6 + 0.8 * i:0.0}"))
            .Select(t => t + " mouse 960 540").Append("12 click RestartButton").ToArray()));
        // The extra taps come at 9.4 s and 10.2 s, then at 12.5 s and every 0.8 s from 12.6 s to
        // 19.0 s, around the RestartButton click at 12 s.
        Assert.Contains("ScoreText: 得分: 1", again.Substring(again.LastIndexOf("== screen")));
    }
}
