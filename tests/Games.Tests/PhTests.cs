using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.U2D;
using Xunit;

public class PhTests
{
    [Fact]
    public void TheBikeDrivesOverHillsMadeAheadUntilItsBodyHitsACrestThenRestartsAtTheStart()
    {
        // host/input/ph.txt: forward, then the backward key slows the bike on a crest, where its body scrapes the ground
        var output = HostRun.Run("ph", 10.6f, "0.5 key RightArrow 0.3", "1.5 click StartButton", "2 down ForwardButton", "3 screen",
            "3.5 key DownArrow 0.5", "7 screen", "8 click RestartButton", "9 key RightArrow 1", "10.5 screen");
        var screens = Regex.Split(output, "== screen").Skip(1).ToArray();
        Assert.Contains("DistanceText: 距离: 15", screens[0]);
        Assert.Contains("FinalScoreText: 最终距离: 75", screens[1]);
        Assert.Contains("Canvas/GameOverPanel", screens[1]);
        Assert.Contains("DistanceText: 距离: 15", screens[2]);   // from the start again

        var bike = GameObject.FindWithTag("Player").transform;
        Assert.InRange(bike.position.x, 10f, 20f);
        // the reset snapped the wheels to the body's centre; the joint holds them at their anchors again
        Assert.True((bike.Find("BackWheel").localPosition - new Vector3(-0.8f, -0.5f)).magnitude < 0.01f);
        // the ground was made again from the start, as far ahead of the bike as the generator keeps it
        var spline = Object.FindObjectOfType<SpriteShapeController>().spline;
        Assert.InRange(spline.GetPosition(spline.GetPointCount() - 2).x, bike.position.x + 40f, bike.position.x + 60f);

        output = HostRun.Run("ph", 3, "0.5 click StartButton", "1 click TrReturnButton", "1.5 click confirmButton");
        Assert.Contains("== scene MainScene", output);
    }

    [Fact]
    public void BackFromTheGameOverPanelThenStartPutsTheBikeAtTheStartAgain()
    {
        // the crash of the first test; Back shows the start panel, and its start button begins a run from the start
        var output = HostRun.Run("ph", 9.6f, "1.5 click StartButton", "2 down ForwardButton", "3.5 key DownArrow 0.5", "7 screen",
            "7.5 key Escape", "8.5 click StartButton", "9.5 screen");
        var screens = Regex.Split(output, "== screen").Skip(1).ToArray();
        Assert.Contains("FinalScoreText: 最终距离: 75", screens[0]);
        Assert.Contains("DistanceText: 距离: 17", screens[1]);
        Assert.InRange(GameObject.FindWithTag("Player").transform.position.x, 5f, 25f);
    }
}
