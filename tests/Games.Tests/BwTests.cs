/*
 * Runs Bw through a scripted sweep-and-shoot timeline that clears two waves, loses in the third
 * and restarts, checking each panel and the enemy count left after the restart.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class BwTests
{
    [Fact]
    public void ClearedWavesWinTheNextLevelAnEnemyArrowLosesAndARestartBeginsWaveOneOfFive()
    {
        // sweep up and down while clicking to shoot through waves 1 and 2, then stand still in wave 3
        var input = new List<string> { "0.5 click startButton", "1 key UpArrow 0.6" };
        // Nine holds of 1.2 s alternate DownArrow and UpArrow every 1.22 s, from 1.62 s (down) to
        // 11.38 s (down again).
        for (int i = 0; i < 9; i++) input.Add($"{1.62 + 1.22 * i:0.00} key {(i % 2 == 0 ? "DownArrow" : "UpArrow")} 1.2");
        // 37 clicks at the screen centre every 0.32 s fire from 1.00 s to 12.52 s (1 + 0.32 × 36).
        input.AddRange(Enumerable.Range(0, 37).Select(i => $"{1 + 0.32 * i:0.00} mouse 960 540"));
        input.AddRange(new[] { "5.2 screen", "14.5 screen", "24 screen", "24.5 click restartButton", "24.6 key UpArrow 0.6" });
        var screens = HostRun.Run("Bw", 27.5f, input.ToArray()).Split("== screen");
        Assert.Contains("Canvas/winPanel/winText: 胜利！", screens[1]);
        Assert.Contains("Canvas/gamePanel/levelText: 第3关", screens[2]);
        Assert.Contains("Canvas/losePanel", screens[3]);
        Assert.Contains("Canvas/gamePanel/levelText: 第1关", screens[4]);
        Assert.Equal(BwGameManager.GameState.Playing, BwGameManager.Instance.currentState);
        // After the restart the first wave has all five enemies.
        Assert.Equal(5, BwLevelManager.Instance.GetEnemiesRemaining());
    }
}
