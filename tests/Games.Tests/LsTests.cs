/*
 * Plays the Ls submarine game through HostRun and counts scored points, hearts and bomb icons in
 * the screen dumps, then checks how deep the submarines are placed.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LsTests
{
    /// <summary>
    /// The pattern is anchored at both ends in multiline mode, so only lines that are exactly the
    /// path count, not deeper paths beneath it.
    /// </summary>
    static int Count(string screen, string path) => Regex.Matches(screen, "^" + Regex.Escape(path) + "$", RegexOptions.Multiline).Count;

    [Fact]
    public void ChargesScoreByKindMissilesTakeHeartsToTheEndAndARestartRefillsTheBombs()
    {
        // a 300 and then a 100 submarine met under the ship; the ship steps right into a missile that takes its last heart
        var output = HostRun.Run("Ls", 13, "0.5 click startButton", "4.5 click fireButton", "5.33 click fireButton",
            "10 key RightArrow 0.2", "10.3 screen", "11.5 screen", "12 click restartButton", "12.5 click fireButton");
        var screens = output.Split("== screen");
        // The 300 submarine plus the 100 submarine give 400.
        Assert.Contains("Canvas/gamePanel/scoreText: 400", screens[1]);
        Assert.Equal(1, Count(screens[1], "Canvas/livesContainer/Heart(Clone)"));
        Assert.Contains("Canvas/gameOverPanel", screens[2]);
        Assert.Contains("Canvas/gamePanel/scoreText: 0", screens[3]);
        Assert.Equal(3, Count(screens[3], "Canvas/livesContainer/Heart(Clone)"));
        // The restart refills the bombs to four; the fire press at 12.5 s comes after the dump at
        // 12 s, so four icons still show.
        Assert.Equal(4, Object.FindObjectOfType<LsPlayer>().GetCurrentBombCount());
        Assert.Equal(4, Count(screens[3], "Canvas/bombsContainer/BombIcon(Clone)"));
    }

    [Fact]
    public void SubmarinesComeAtDifferentDepths()
    {
        HostRun.Run("Ls", 6, "0.5 click startButton");
        var depths = Object.FindObjectsOfType<LsSubmarine>().Select(s => s.transform.position.y).Distinct().ToArray();
        Assert.True(depths.Length > 1);
        // Every spawned submarine sits between y -3 and -1.5, and at least two distinct depths
        // appear.
        Assert.All(depths, y => Assert.InRange(y, -3f, -1.5f));
    }
}
