using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LanbevelTests
{
    [Fact]
    public void MovesAndGravityFlipsSlideTheBlockOntoEachFlagSpikesRestartTheLevelAndNextGoesOneLevelOn()
    {
        // host/input/lanbevel.txt: level 1 walked (down gravity refused, the wall stops a step), level 2 with gravity up and
        // screen-left now world +x, level 3 first into the spikes, then round them
        var output = HostRun.Run("lanbevel", 12.8f, "0.5 click StartButton", "1 click LevelButton(Clone)", "1.5 click GravityDownButton",
            "2 click MoveLeftButton", "2.5 click MoveRightButton", "3 click MoveRightButton", "3.5 click MoveRightButton", "4 click MoveRightButton",
            "4.5 screen", "5 click NextLevelButton", "5.5 key W", "6 click MoveLeftButton", "6.5 click MoveLeftButton", "7 click MoveLeftButton",
            "7.5 screen", "8 click NextLevelButton", "8.5 click GravityUpButton", "9 screen", "9.5 key RightArrow", "10 key RightArrow",
            "10.5 key RightArrow", "11 key RightArrow", "11.5 key RightArrow", "12 click GravityUpButton", "12.5 screen");
        var screens = Regex.Split(output, "== screen").Skip(1).ToArray();
        Assert.Contains("LevelText: 关卡 1", screens[0]);
        Assert.Contains("Canvas/WinPanel\n", screens[0]);
        Assert.Contains("LevelText: 关卡 2", screens[1]);   // next goes one level on, however many levels were played
        Assert.Contains("Canvas/WinPanel\n", screens[1]);
        Assert.Equal(2, Regex.Matches(output, "准备开始关卡 2").Count);   // the spikes started level 3 over
        Assert.DoesNotContain("Canvas/WinPanel\n", screens[2]);
        Assert.Contains("Canvas/WinPanel\n", screens[3]);
        Assert.DoesNotContain("NextLevelButton", screens[3]);   // the last level
        Assert.Equal(new[] { 2, 2, 2 }, Enumerable.Range(0, 3).Select(i => PlayerPrefs.GetInt("Level" + i)));

        var gm = Object.FindObjectOfType<lanbevelGameManager>();
        Assert.Equal(GravityDirection.South, gm.gravityDirection);
        Assert.Equal(180f, gm.cameraController.transform.eulerAngles.z, 1);
        Assert.Equal(new Vector3(63f, 36f, 0f), gm.player.transform.position);   // on the flag at file (6,3)

        output = HostRun.Run("lanbevel", 2, "0.5 click TrReturnButton", "1 click confirmButton");
        Assert.Contains("== scene MainScene", output);
    }
}
