/*
 * Drives the ljfl game through HostRun, then checks the trash items shown, the success panel and
 * the new round, and that a focus loss and return mid-round leaves the game active with items to
 * sort.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LjflTests
{
    /// <summary>
    /// Counts how many trash items a screen dump lists under the spawn area.
    /// </summary>
    static int Items(string screen) => Regex.Matches(screen, @"TrashSpawnArea/TrashItem\(Clone\)").Count;

    [Fact]
    public void AWrongBinSendsTheItemBackAndAllSortedShowsSuccessThenANewRound()
    {
        // the round holds kitchen, other, harmful, kitchen, other; the first goes to the recyclable bin first
        var output = HostRun.Run("ljfl", 6.5f, "0.3 click StartGameButton", "1.5 drag TrashItem(Clone) 760 150", "2 screen",
            "2.5 drag TrashItem(Clone) 360 150", "3 drag TrashItem(Clone) 1560 150", "3.5 drag TrashItem(Clone) 1160 150",
            "4 drag TrashItem(Clone) 360 150", "4.5 drag TrashItem(Clone) 1560 150", "5 screen", "6 click SuccessImage");
        // s[0] holds the text before the first dump, so s[1] is the dump at 2 s.
        var s = output.Split("== screen");
        Assert.Equal(5, Items(s[1]));
        Assert.DoesNotContain("SuccessImage", s[1]);
        Assert.Equal(0, Items(s[2]));
        Assert.Contains("SuccessImage/Text: 分类成功！", s[2]);
        Assert.True(Items(s[3]) >= 5);
        Assert.DoesNotContain("SuccessImage", s[3]);
        Assert.True(ljflGameManager.instance.isGameActive);
    }

    [Fact]
    public void GoingToTheBackgroundMidRoundLeavesItemsToSortWhenTheAppComesBack()
    {
        HostRun.Run("ljfl", 1, "0.3 click StartGameButton");
        // Focus goes off and back on, a frame apart.
        Runtime.ApplicationFocus(false);
        Runtime.Frame(1 / 60f);
        Runtime.ApplicationFocus(true);
        Runtime.Frame(1 / 60f);
        Assert.True(ljflGameManager.instance.isGameActive);
        Assert.True(Object.FindObjectsOfType<ljflTrashItem>().Length >= 5);
    }
}
