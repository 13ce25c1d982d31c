/*
 * OneLine builds a timed input script that steers the fixed piece sequence into one full bottom
 * row. The test then adds a long DownArrow hold until a spawn is blocked, and checks the row
 * score, the stored high score and the reset after restart.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

public class ElsTests
{
    // the run's fixed piece order is I I S J S S O: moved so, they fill the bottom row; each is held down till it locks
    static string[] OneLine()
    {
        var lines = new List<string> { "0.2 click startGameButton" };
        // The first move comes 0.15 s after the start click; every key press or click then adds
        // 0.1 s.
        float t = 0.35f;
        foreach (var moves in new[] { "LeftArrow*7", "LeftArrow*1", "rotate,RightArrow*1", "RightArrow*4", "LeftArrow*4", "LeftArrow*1", "rightButton*6" })
        {
            foreach (var part in moves.Split(','))
            {
                // A rotate is a single click of rotateButton taking one 0.1 s step.
                if (part == "rotate") { lines.Add(At(t) + " click rotateButton"); t += 0.1f; continue; }
                // "LeftArrow*7" means seven LeftArrow key presses 0.1 s apart; names ending in
                // "Button" are clicked instead of pressed.
                var kv = part.Split('*');
                for (int i = 0; i < int.Parse(kv[1]); i++, t += 0.1f)
                    lines.Add(At(t) + (kv[0].EndsWith("Button") ? " click " : " key ") + kv[0]);
            }
            // Holding downButton for 3 s drops the piece until it locks; the 3.45 s step leaves
            // 0.45 s before the next piece's moves.
            lines.Add(At(t) + " down downButton");
            lines.Add(At(t + 3f) + " up downButton");
            t += 3.45f;
        }
        return lines.ToArray();
    }
    /// <summary>
    /// The invariant culture keeps '.' as the decimal separator whatever the machine's locale,
    /// since the script times are parsed as text.
    /// </summary>
    static string At(float t) => t.ToString("0.00", CultureInfo.InvariantCulture);

    [Fact]
    public void AFullRowScores100ABlockedSpawnEndsTheGameAndRestartBeginsAt0()
    {
        // Holding DownArrow for 40 s from 27.3 s stacks pieces until a new one cannot spawn,
        // before the 70 s dump.
        var lines = new List<string>(OneLine()) { "27.3 screen", "27.3 key DownArrow 40", "70 screen", "70.5 click restartButton" };
        var output = HostRun.Run("els", 71, lines.ToArray());
        var screens = output.Split("== screen");
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("scoreText: 分数: 100", screens[1]);
        Assert.Contains("gameOverPanel/finalScoreText: 最终得分: 100", screens[2]);
        Assert.Equal(100, PlayerPrefs.GetInt("HighScore"));
        Assert.Contains("gameUIPanel/scoreText: 分数: 0", screens[3]);
        Assert.Equal(elsGameManager.GameState.Playing, Object.FindObjectOfType<elsGameManager>().CurrentState);
    }
}
