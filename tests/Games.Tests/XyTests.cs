/*
 * Plays the Xy spelling game through HostRun in blue mode. It checks a wrong first letter, the
 * spelled word with its translation, and the next word. It also checks that red mode starts again
 * with letters coloured red; a second run leaves through the return confirmation.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class XyTests
{
    [Fact]
    public void LettersInOrderSpellTheWordAndShowItsMeaningAWrongOneShowsAndRedModeRestarts()
    {
        // E first is the wrong letter, so the answer stays blank; A, P, P, L, E then fill it in.
        var screens = HostRun.Run("Xy", 9.5f, "0.5 click blueModeButton", "1.5 click Letter_E", "1.6 screen", "3 click Letter_A", "3.2 click Letter_P",
            "3.4 click Letter_P", "3.6 click Letter_L", "3.8 click Letter_E", "4.5 screen", "7 screen", "8 click backButton", "9 click redModeButton",
            "9.4 screen").Split("== screen");
        Assert.Contains("answerText: _____\n", screens[1]);
        Assert.Contains("messageText: 选错了，再试试", screens[1]);
        Assert.Contains("answerText: APPLE\n", screens[2]);
        Assert.Contains("translationText: APPLE：苹果", screens[2]);
        // By 7 s the game has moved on to the next word, with a fresh blank answer.
        Assert.Contains("wordText: JUICE", screens[3]);
        Assert.Contains("answerText: _____\n", screens[3]);
        Assert.Contains("wordText: CAT", screens[4]);
        // Red mode starts its count of completed words from zero.
        Assert.Equal(0, XyGameManager.Instance.wordsCompleted);
        Assert.All(Object.FindObjectsOfType<XyLetterController>(), l => Assert.Equal(Color.red, l.letterText.color));

        Assert.Contains("== scene MainScene", HostRun.Run("Xy", 1.5f, "0.5 click TrReturnButton", "1 click confirmButton"));
    }
}
