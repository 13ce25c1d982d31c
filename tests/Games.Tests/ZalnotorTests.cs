/*
 * Plays the zalnotor picture game through HostRun. It checks that the Up answer at 2.5 s shows
 * success and raises the level to 2. It also checks that a later Down shows failure and drops the
 * level back to 1, with a level-1 sprite displayed.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ZalnotorTests
{
    [Fact]
    public void UpOnAVerticalPictureMovesUpALevelAndAWrongAnswerMovesDown()
    {
        var output = HostRun.Run("zalnotor", 8.5f, "0.3 click StartButton", "1 click UpButton", "1.5 screen", "2.5 click UpButton",
            "3 screen", "4.5 screen", "6.5 click DownButton", "7 screen");
        var s = output.Split("== screen");
        Assert.Contains("LevelText: 第 1 关", s[1]);
        Assert.DoesNotContain("Success", s[1]);
        Assert.Contains("Canvas/GamePanel/Success", s[2]);
        Assert.Contains("LevelText: 第 2 关", s[3]);
        Assert.Contains("Canvas/GamePanel/Fail", s[4]);
        Assert.Contains("LevelText: 第 1 关", s[5]);
        Assert.StartsWith("level1_", GameObject.Find("ImageDisplay").GetComponent<Image>().sprite.name);
    }
}
