/*
 * Plays the Mo mole game through HostRun: hits, the Esc end, the start panel, a restart from zero
 * and the return to MainScene. The second test steps frames itself and checks that no two moles
 * ever share a hole.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MoTests
{
    [Fact]
    public void AMoleScores100ASpecialOne200EscEndsTheGameARestartCountsFromZeroAndReturnGoesBack()
    {
        // the moles as they come up in this run (host/input/Mo.txt); a click on an empty hole between
        var output = HostRun.Run("Mo", 9, "0.5 click startButton", "1.7 mouse 960 702", "1.8 screen", "2.2 mouse 960 486",
            "3 mouse 1284 540", "3.1 screen", "4 key Escape", "4.5 screen", "5 click cancelButton",
            "5.5 click startButton", "5.6 screen", "6 mouse 1284 540", "6.1 screen", "7 click TrReturnButton", "7.5 click confirmButton");
        var s = output.Split("== screen");
        Assert.Contains("GameManager/FloatingScore: +200", s[1]);
        // In order: the special mole gives 200, a regular one adds 100 for 300, the restart shows
        // 0, and another special mole gives 200.
        Assert.Equal(new[] { "200", "300", "0", "200" }, Regex.Matches(output, @"scoreText: 分数: (\d+)").Select(m => m.Groups[1].Value));
        Assert.Contains("Canvas/startPanel\n", s[3]);
        // Esc ends the game: the start panel shows and the game panel is gone.
        Assert.DoesNotContain("Canvas/gamePanel\n", s[3]);
        Assert.DoesNotContain("confirmMessageText", s[4]);   // the return's confirm, cancelled, is gone with its panel
        Assert.Contains("== scene MainScene", output);
    }

    [Fact]
    public void AMoleNeverComesUpInAHoleThatHoldsOne()
    {
        HostRun.Run("Mo", 1, "0.5 click startButton");
        // 60 × 300 = 18000 frames of 1/60 s, about 300 s of play, with a check after each frame
        // that no two moles share a position.
        for (int i = 0; i < 60 * 300; i++)
        {
            Runtime.Frame(1 / 60f);
            var at = Object.FindObjectsOfType<MoMole>().Select(m => m.transform.position).ToList();
            Assert.Equal(at.Count, at.Distinct().Count());
        }
    }
}
