/*
 * Scripts basketball shots as a press at a screen point followed by a release over the hoop. It
 * checks the score, remaining balls, combos, the result line and the grade after ten shots, then
 * the restart and both ways back to MainScene. The first test builds its timetable in a loop from
 * a string of hits and misses; the second fires ten hits and leaves through the game's own button.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class TlToulanGameTests
{
    // a shot from the screen point (x, 648), let go over the hoop at (1392, 648): 6 world units (648 px) left is a basket, 7.3 too strong a throw
    static IEnumerable<string> Shot(double t, int x) => new[] { $"{t:0.0} mouse {x} 648 1", $"{t + 0.2:0.0} mouse 1392 648 0.1" };

    [Fact]
    public void BasketsScoreAndBuildCombosAMissEndsThemTenBallsGiveTheGradeARestartStartsOverAndReturnGoesBack()
    {
        // host/input/tlToulanGame.txt: three baskets (a drag while the second flies), a miss, six baskets
        var input = new List<string> { "1 click startButton" };
        // The first shot is pressed at 2 s.
        double t = 2;
        foreach (var hit in "HHHMHHHHHH")
        {
            // H shoots from x = 744, which is 648 px left of the hoop at 1392; M shoots from 600,
            // which is 792 px away.
            input.AddRange(Shot(t, hit == 'H' ? 744 : 600));
            // t is 4.5 only at the second shot (2, then 4.5), so an extra drag is pressed while
            // that ball flies and a dump follows at 6.3 s.
            if (t == 4.5) input.AddRange(new[] { "5.1 mouse 744 648 0.3", "6.3 screen" });
            // The miss at 9.5 s gets a dump at 13.7 s, inside its longer 5.5 s slot.
            if (hit == 'M') input.Add($"{t + 4.2:0.0} screen");
            // Hits are spaced 2.5 s apart and the miss 5.5 s, so the six last hits fall at 15,
            // 17.5 ... 27.5 s, before the 30 s dump.
            t += hit == 'H' ? 2.5 : 5.5;
        }
        input.AddRange(new[] { "30 screen", "30.5 click restartButton", "31 screen", "31.5 click TrReturnButton", "32 click confirmButton" });
        var s = HostRun.Run("tlToulanGame", 33, input.ToArray()).Split("== screen");
        // s[1] is the 6.3 s dump, s[2] the 13.7 s dump, s[3] the 30 s dump and s[4] the rest.
        Assert.Contains("scoreText: 得分: 2", s[1]);
        Assert.Contains("ballCountText: 剩余: 8/10", s[1]);
        Assert.Contains("comboEffectText: 2 连击!", s[1]);
        Assert.Contains("comboText: 连击: 0", s[2]);
        Assert.DoesNotContain("comboEffect", s[2]);
        Assert.Contains("resultText: 命中: 9/10  未中: 1  最高连击: 6", s[3]);
        Assert.Contains("gradeText: 评级: A", s[3]);
        Assert.Contains("ballCountText: 剩余: 10/10", s[4]);
        Assert.Contains("scoreText: 得分: 0", s[4]);
        Assert.Contains("== scene MainScene", s[4]);
    }

    [Fact]
    public void TenBasketsGiveTheGradeSAndTheGameOwnBackButtonReachesMainScene()
    {
        // Ten hits at 2, 4.5 ... 24.5 s, with the start click and the closing actions appended;
        // each action carries its own time.
        var input = Enumerable.Range(0, 10).SelectMany(i => Shot(2 + 2.5 * i, 744)).Concat(new[] { "1 click startButton", "26.5 screen", "27 click mainMenuButton" });
        var s = HostRun.Run("tlToulanGame", 29, input.ToArray()).Split("== screen");
        Assert.Contains("resultText: 命中: 10/10  未中: 0  最高连击: 10", s[1]);
        Assert.Contains("gradeText: 评级: S", s[1]);
        Assert.Contains("== scene MainScene", s[1]);
    }
}
