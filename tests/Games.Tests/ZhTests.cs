/*
 * Runs the Zh training timer through HostRun. It checks the training countdown, that Escape goes
 * back to the start panel, and that a second Escape prompts for exit. It also checks the rest
 * countdown before training resumes and the ball's progress between its target points.
 */
using UnityEngine;
using Xunit;

public class ZhTests
{
    [Fact]
    public void TrainingCountsDownThenRestThenTrainsAgainAndTheBackKeyReturnsToStart()
    {
        var output = HostRun.Run("Zh", 121, "1 click StartButton", "20 screen", "25 key Escape", "26 screen", "27 key Escape",
            "28 click StartButton", "100 screen", "120 screen");
        var screens = output.Split("== screen");
        // Training starts at 1 s; 19 s later the timer reads 41, so a round counts down from 60.
        Assert.Contains("GamePanel/GameTimerText: 训练时间：41秒", screens[1]);
        Assert.Contains("Canvas/StartPanel", screens[2]);
        Assert.Contains("再次按返回键退出应用", output);
        Assert.Contains("RestPanel/RestTimerText: 距离下次训练：18秒", screens[3]);
        Assert.Contains("GamePanel/GameTimerText: 训练时间：58秒", screens[4]);
        Assert.Equal(ZhGameManager.GameState.Playing, ZhGameManager.Instance.currentState);
        // The ball is no longer at its starting point, so it is moving again.
        Assert.NotEqual(new Vector3(-2.8f, 0f, 0f), Object.FindObjectOfType<ZhBallMovement>().transform.position);
    }

    [Fact]
    public void TheBallCrossesFromLeftToRightAtItsSpeed()
    {
        // 5.6 units at 2 units a second take 2.8 s, so 3.2 s after the start the ball heads for the bottom point
        HostRun.Run("Zh", 4.2f, "1 click StartButton");
        Assert.Equal(2, Object.FindObjectOfType<ZhBallMovement>().GetCurrentTargetIndex());
    }
}
