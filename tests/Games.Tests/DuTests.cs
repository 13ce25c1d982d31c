/*
 * Checks Du's fruit-matching combo through a scripted run, then drives Runtime frames directly to
 * show that focus loss stops the falling fruit and regaining focus brings it back.
 */
using UnityEngine;
using Xunit;

public class DuTests
{
    [Fact]
    public void MatchingFruitBuildsTheComboAndAMismatchResetsIt()
    {
        // the fruits fall as 0, 0, 3, 2, 3 (host/input/Du.txt)
        var output = HostRun.Run("Du", 13, "0.5 click leftEyeButton", "1 click startButton", "2 click fruitButton0", "6 click fruitButton3",
            "8 screen", "10 screen", "12 screen", "12.5 click exitButton");
        // screens[1] to [3] are the 8, 10 and 12 s dumps; screens[4] is the dump at the end of the
        // run, after exitButton.
        var screens = output.Split("== screen");
        Assert.Contains("gamePanel/comboText: ×3", screens[1]);
        Assert.DoesNotContain("comboText", screens[2]);
        Assert.Contains("gamePanel/comboText: ×1", screens[3]);
        Assert.Contains("Canvas/selectPanel", screens[4]);
        // Exiting to the select panel leaves no fruit clones behind.
        Assert.DoesNotContain("Fruit(Clone)", screens[4]);
    }

    [Fact]
    public void LosingFocusStopsTheFruitAndComingBackDropsFruitAgain()
    {
        HostRun.Run("Du", 2, "0.5 click leftEyeButton", "1 click startButton");
        // Continues the scene the 2 s run left running: 30 frames of 1/60 s (0.5 s) pass with no
        // fruit present.
        Runtime.ApplicationFocus(false);
        for (int i = 0; i < 30; i++) Runtime.Frame(1 / 60f);
        Assert.Empty(Object.FindObjectsOfType<DuFruitController>());

        Runtime.ApplicationFocus(true);
        // 180 frames (3 s) with focus back are enough for fruit to appear again.
        for (int i = 0; i < 180; i++) Runtime.Frame(1 / 60f);
        Assert.NotEmpty(Object.FindObjectsOfType<DuFruitController>());
    }
}
