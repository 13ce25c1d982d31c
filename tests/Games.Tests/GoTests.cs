/*
 * Drives the Go scene through the host with timed clicks and board taps, splits the printed output
 * at each screen dump to check panels and texts, then reads the game and sound singletons the run
 * left behind.
 */
using System.Collections.Generic;
using Xunit;

public class GoTests
{
    // a black stone a second from 2 s; cell (x, z) is at screen (960 + 72 (x - 6), 540 + 72 (z - 6))
    static IEnumerable<string> Stones(int from, string cells)
    {
        foreach (var c in cells.Split(' '))
        {
            var xz = c.Split(',');
            // Each stone takes the next whole second, so "6,6 7,6" from 2 gives "2 mouse 960 540"
            // then "3 mouse 1032 540".
            yield return $"{from++} mouse {960 + 72 * (int.Parse(xz[0]) - 6)} {540 + 72 * (int.Parse(xz[1]) - 6)}";
        }
    }

    [Fact]
    public void FiveInARowWinsTheLevelATakenPointIsRefusedAndTheAICanWin()
    {
        // The tap at 2.5 s lands on cell (6,6), which the first stone took at 2 s.
        var lines = new List<string> { "0.5 click startButton", "2.5 mouse 960 540", "16.5 screen", "25 screen", "25.5 click loseRestartButton" };
        // Fifteen stones at 2 to 16 s, all before the screen at 16.5 s.
        lines.AddRange(Stones(2, "6,6 7,6 8,6 9,6 8,7 4,7 9,8 10,9 9,7 9,9 8,5 10,8 8,9 11,9 12,10"));
        // Six stones at 19 to 24 s, before the screen at 25 s; cell (0,0) is screen (528, 108).
        lines.AddRange(Stones(19, "0,0 12,0 0,12 12,12 0,2 2,0"));
        var screens = HostRun.Run("Go", 26, lines.ToArray()).Split("== screen");
        Assert.Contains("Canvas/gamePanel/winImage", screens[1]);
        Assert.Contains("levelText: 挑战：1", screens[1]);
        Assert.Contains("gameStateText: 你输了！", screens[2]);
        Assert.Contains("levelText: 挑战：2", screens[3]);
        var gm = GoGameManager.Instance;
        Assert.Equal(GoGameManager.GameState.Playing, gm.CurrentGameState);
        Assert.Equal(2, gm.CurrentLevel);
        Assert.Equal((GoGameManager.Player)0, gm.GetPieceAt(6, 6));
        // the AI's winning stone and the lose sound come in one frame: both are played
        var sound = GoSoundManager.Instance;
        Assert.Contains(sound.GetComponents<UnityEngine.AudioSource>(), a => a.lastOneShot == sound.loseSound);
    }
}
