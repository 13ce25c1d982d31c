/*
 * Runs the Ya game and checks its countdown, the pause that holds it, the rest panel that replaces
 * the game panel, the return to the start panel, and where the dot stands.
 */
using UnityEngine;
using Xunit;

public class YaTests
{
    [Fact]
    public void TheDotCirclesForSixtySecondsThenRestsTenAndAPauseHoldsTheClock()
    {
        var output = HostRun.Run("Ya", 91, "1 click StartButton", "20 screen", "25 click PauseButton", "30 screen", "30 click PauseButton",
            "70 screen", "80 screen", "85 click ReturnButton", "86 screen", "87 click StartButton");
        var screens = output.Split("== screen");
        // Started at 1 s, the clock has run 19 s by the dump at 20 s: 60 − 19 = 41.
        Assert.Contains("GamePanel/TimerText: 00:41", screens[1]);
        Assert.Contains("GamePanel/TimerText: 00:35", screens[2]);
        Assert.Contains("RestPanel/RestTimerText: 7", screens[3]);
        Assert.DoesNotContain("GamePanel", screens[3]);
        Assert.Contains("GamePanel/TimerText: 00:56", screens[4]);
        Assert.Contains("Canvas/StartPanel", screens[5]);
        Assert.DoesNotContain("GamePanel", screens[5]);
        Assert.Contains("GamePanel/TimerText: 00:56", screens[6]);
        var dot = (RectTransform)Object.FindObjectOfType<YaDotMovement>().transform;
        Assert.Equal(330f, dot.anchoredPosition.y, 2);
        Assert.InRange(dot.anchoredPosition.x, 0f, 330f);
    }

    [Fact]
    public void TheDotMovesAgainAfterAReturnWhilePausedAndStaysStillWhenTheRestEndsDuringAPause()
    {
        HostRun.Run("Ya", 80, "1 click StartButton", "5 click PauseButton", "6 click ReturnButton", "7 click StartButton", "67.2 click PauseButton");
        var dot = (RectTransform)Object.FindObjectOfType<YaDotMovement>().transform;
        var at = dot.anchoredPosition;
        // The dot has moved off the point (-330, 330) before the pause.
        Assert.NotEqual(new Vector2(-330f, 330f), at);
        // A further second of frames, 60 of 1/60 s, with the game paused; the dot must not move.
        for (int i = 0; i < 60; i++) Runtime.Frame(1 / 60f);
        Assert.Equal(at, dot.anchoredPosition);
    }
}
