using System.Linq;
using UnityEngine;
using Xunit;

public class QpdTests
{
    // the first row's odd icon turned into line; then a lined-up icon of the next row turned away
    static readonly string[] FirstRowCleared = { "0.5 click StartGameButton", "1 click Level1Button", "2 mouse 465 340", "3.5 mouse 685 340" };

    static void AssertThreeRowsOfTenOneSpacingApart() =>
        Assert.Equal(new[] { (-200f, 10), (-50f, 10), (100f, 10) }, Object.FindObjectsOfType<RectTransform>().Where(r => r.name == "IconParent(Clone)")
            .GroupBy(r => Mathf.Round(r.anchoredPosition.y)).Select(g => (g.Key, g.Count())).OrderBy(g => g.Key));

    [Fact]
    public void ALinedUpRowScoresAHundredTheRowAtTheTopEndsTheGameAtOnceThenItRestartsAndARefillRowTakesItsOwnPlace()
    {
        var output = HostRun.Run("qpd", 24, FirstRowCleared.Concat(new[] { "4 screen", "22 screen" }).ToArray());
        var screens = output.Split("== screen").Skip(1).ToArray();
        Assert.Contains("ScoreText: 100", screens[0]);
        Assert.Contains("[检查] 第 1 行方向不一致", output);
        // the fourth rise takes the first row to the top (400) at 21 s
        Assert.Contains("gameOverPanel/GameOverText: 游戏结束", screens[1]);
        Assert.Contains("ScoreText: 0", screens[2]);
        Assert.DoesNotContain("gameOverPanel", screens[2]);

        // the third row cleared above the bottom one at 12.5 s: the refill lifts the rows, each row of ten at a height of its own
        HostRun.Run("qpd", 14, FirstRowCleared.Concat(new[] { "12 mouse 1125 490", "12.5 mouse 1125 490" }).ToArray());
        AssertThreeRowsOfTenOneSpacingApart();
    }

    [Fact]
    public void ARowClearedWhileTheRowsRiseLetsTheRowsAboveItDropFromWhereTheRiseEndsOneRowSpacingApart()
    {
        // the bottom row's odd icon (the row of 11 s) is lined up at 15.8 s; its row clears at 16.1 s, inside the 0.3 s rise that began at 16.05 s
        HostRun.Run("qpd", 17, FirstRowCleared.Append("15.8 mouse 905 340").ToArray());
        AssertThreeRowsOfTenOneSpacingApart();
    }
}
