/*
 * Drives the Ys level screens through HostRun. Choosing the intermediate level shows Group1's
 * images swapping every half second, with Group2 shown by 4.2 s. The exit and zhongdeng buttons
 * switch the background panel, and the choice is stored in PlayerPrefs.
 */
using UnityEngine;
using Xunit;

public class YsTests
{
    [Fact]
    public void TheChosenLevelFlipsItsImagePairsEveryHalfSecondAndTheEasyMediumHardChoiceIsKept()
    {
        var output = HostRun.Run("Ys", 7, "1 click intermediateButton", "1.2 screen", "1.7 screen", "4.2 screen",
            "5 click tuichuButton", "6 click zhongdengButton", "6.5 screen");
        var screens = output.Split("== screen");
        // The dumps at 1.2 s and 1.7 s are half a second apart, so each shows a different image of
        // Group1.
        Assert.Contains("Canvas/IntermediatePanel/Group1/Image1", screens[1]);
        Assert.Contains("Canvas/IntermediatePanel/Group1/Image2", screens[2]);
        Assert.Contains("Canvas/IntermediatePanel/Group2/Image1", screens[3]);
        Assert.DoesNotContain("Group1", screens[3]);
        Assert.DoesNotContain("SelectionPanel", screens[1]);
        Assert.DoesNotContain("BeginnerPanel", screens[1]);
        // The qiehuanbeijing panel shows xuanze at 4.2 s; after zhongdeng it shows image06
        // instead.
        Assert.Contains("Canvas/qiehuanbeijing/xuanze", screens[3]);
        Assert.Contains("Canvas/qiehuanbeijing/image06", screens[4]);
        Assert.DoesNotContain("xuanze", screens[4]);
        Assert.Equal("zhongdeng", PlayerPrefs.GetString("LastSelection"));
    }
}
