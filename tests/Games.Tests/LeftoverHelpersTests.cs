using UnityEngine;
using Xunit;

/// <summary>The small helpers that nothing calls, each in the scene of a game it fits (TextMesh Pro's dropdown example in its own).</summary>
public class LeftoverHelpersTests
{
    [Fact]
    public void TheBackgroundOfYuzhoudazhanScrollsDownHalfATextureASecond()
    {
        HostRun.Run("yuzhoudazhan", 1.5f);
        var offset = Object.FindObjectOfType<background>().GetComponent<Renderer>().material.mainTextureOffset;
        Assert.Equal(0f, offset.x);
        Assert.InRange(offset.y, 0.7f, 0.8f);
    }

    [Fact]
    public void TheTipOfDormetoStaysUntilTheFirstTapAndFadesOutAfterIt()
    {
        // the bird holds the game's clock until the first tap; the tip goes 1.5 s and a fade after it
        var screens = HostRun.Run("dormeto", 4.5f, "1.8 screen", "2 mouse 960 540", "3.2 screen", "4.3 screen").Split("== screen");
        Assert.Contains("Canvas/TipPanel", screens[1]);
        Assert.Contains("Canvas/TipPanel", screens[2]);
        Assert.DoesNotContain("TipPanel", screens[3]);
    }

    [Fact]
    public void ButtonRestartLoadsXxsjAnewSoTheStartIsLevelOneAgain()
    {
        var output = HostRun.Run("xxsj", 5, "0.5 click startButton", "1 mouse 1356 547", "1.5 mouse 1431 326", "2 click continueButton",
            "2.5 screen", "3 click restartButton", "3.5 screen", "4 click startButton", "4.5 screen");
        var screens = output.Split("== screen");
        Assert.Contains("levelText: 第2关", screens[1]);
        Assert.Contains("Canvas/startPanel", screens[2]);
        Assert.Contains("levelText: 第1关", screens[3]);
        Assert.Equal(2, output.Split("== scene xxsj").Length - 1);
    }

    [Fact]
    public void DropdownSampleAsksForAChoiceUntilThePlaceholderDropdownHasOneThenShowsBoth()
    {
        var screens = HostRun.Run("DropdownSample", 3.5f, "0.5 click Button", "1 screen", "1.5 pick dropdownWithPlaceholder 2",
            "2 pick dropdownWithoutPlaceholder 1", "2.5 click Button", "3 screen").Split("== screen");
        Assert.Contains("Canvas/Text: Error: Please make a selection", screens[1]);
        Assert.Contains("Canvas/Text: Selected values:\\n1 - 2", screens[2]);
    }
}
