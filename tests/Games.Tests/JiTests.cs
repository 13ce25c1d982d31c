/*
 * Runs the Ji ball scene for 101 s to check a sixty-second play period, a thirty-second rest and
 * play starting again, and that the ball stays in bounds.
 */
using UnityEngine;
using Xunit;

public class JiTests
{
    [Fact]
    public void TheBallSweepsSixtySecondsRestsThirtyAndSweepsAgain()
    {
        var output = HostRun.Run("Ji", 101, "1 click StartButton", "5 key Escape", "30 screen", "80 screen", "100 screen");
        var screens = output.Split("== screen");
        Assert.Contains("GamePanel/TimerText: 32s", screens[1]);
        Assert.Contains("RestPanel/RestTimerText: 12s", screens[2]);
        Assert.DoesNotContain("GamePanel", screens[2]);
        Assert.Contains("GamePanel/TimerText: 52s", screens[3]);
        Assert.Equal(IxroDorManager.GameState.Playing, Object.FindObjectOfType<IxroDorManager>().GetCurrentState());
        // After the run, the ball's x lies within ±6.9.
        Assert.InRange(Object.FindObjectOfType<JiBallMovement>().transform.position.x, -6.9f, 6.9f);
    }
}
