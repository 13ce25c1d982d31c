using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class XxsjTests
{
    [Fact]
    public void StarsTappedNearestFirstWinTheLevelTheNextHasOneMoreAndAWrongTapFlashesTheStar()
    {
        // level 1: the farther star (wrong), the nearer, the farther; level 2: the nearest, the nearest again (wrong: it flashes and
        // keeps its mark), then the farthest (wrong)
        var output = HostRun.Run("xxsj", 5.1f, "0.5 click startButton", "1.5 mouse 1431 326", "2 mouse 1356 547", "2.5 mouse 1431 326", "3 screen",
            "3.5 click continueButton", "4.5 mouse 797 358", "4.6 mouse 797 358", "5 mouse 434 694");
        var screens = output.Split("== screen").Skip(1).ToArray();
        Assert.Contains("Canvas/winPanel", screens[0]);
        Assert.Contains("levelText: 第2关", screens[1]);
        Assert.DoesNotContain("Canvas/winPanel", screens[1]);
        var stars = Object.FindObjectsOfType<xxsjStar>();
        Assert.Equal(3, stars.Length);
        Assert.Single(stars, s => ((Image)Host.Kit.Get(s, "correctSymbolImage")).gameObject.activeSelf);
        var flashed = stars.Single(s => s.DistanceRank == 2);
        Assert.True(((Image)Host.Kit.Get(flashed, "redStarImage")).color.a < 1f);
        var sfx = (AudioSource)Host.Kit.Get(Object.FindObjectOfType<xxsjAudioManager>(), "sfxSource");
        Assert.Equal("errorClip", sfx.lastOneShot.name);
    }
}
