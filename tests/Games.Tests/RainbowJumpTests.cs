using System.Linq;
using UnityEngine;
using Xunit;

public class RainbowJumpTests
{
    [Fact]
    public void PassedRingsScoreAFallOrABlockEndsTheRunRestartStartsOverAndTheReturnLeavesNoCleanupBehind()
    {
        // the climb of host/input/RainbowJump.txt: taps timed to the rings' gaps
        var climb = new[] { 0.5, 0.75, 1.1, 1.35, 1.9, 2.55, 2.9, 3.45, 4.2, 4.45, 5, 5.25, 5.5 }.Select(t => $"{t} mouse 960 300");
        var output = HostRun.Run("RainbowJump", 13, new[] { "0.3 screen" }.Concat(climb).Concat(new[] { "5.6 screen", "7 screen",
            "7.5 mouse 960 300", "8 screen", "8.5 click RestartButton", "9 screen", "9.5 mouse 960 300", "9.7 mouse 960 300", "10 screen",
            "11.5 click TrReturnButton", "12 click confirmButton" }).ToArray());
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/StartTip: 点击屏幕开始", screens[1]);
        Assert.Contains("Canvas/ScoreText: 分数: 2", screens[2]);
        Assert.Contains("Canvas/GameOverPanel/FinalScoreText: 得分: 3", screens[3]);  // no more taps: the fall ends it
        Assert.Contains("Canvas/GameOverPanel/FinalScoreText: 得分: 3", screens[4]);  // a tap on the panel changes nothing
        Assert.Contains("Canvas/ScoreText: 分数: 0", screens[5]);
        Assert.Contains("Canvas/BestScoreText: 最高分: 3", screens[5]);
        Assert.Contains("Canvas/GameOverPanel/FinalScoreText: 得分: 0", screens[6]); // two quick taps into a block of the first ring
        Assert.Equal(3, PlayerPrefs.GetInt("RainbowJumpBestScore"));
        Assert.Contains("== scene MainScene", output);
        Assert.Null(Object.FindObjectOfType<RainbowJump.Scripts.SceneCleanup>());       // it stays with its own scene
    }
}
