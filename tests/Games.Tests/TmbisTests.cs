/*
 * Clicks horses in the tmbis scene at screen points. A wrong horse must leave the win panel
 * hidden, the right one shows it, and continue moves to level 2. A wrong pick there must play the
 * error clip and leave all three horses clickable.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TmbisTests
{
    [Fact]
    public void TheWidestApartHorseWinsTheLevelAndAWrongOnePlaysTheErrorAndLetsThePlayerTryAgain()
    {
        // level 1: the middle horse (wrong), then the left (right); level 2: the left (wrong)
        var output = HostRun.Run("tmbis", 7.5f, "0.5 click startButton", "1.5 mouse 960 540", "2.5 screen", "3 mouse 480 540", "4 screen",
            "4.5 click continueButton", "5.5 mouse 480 540");
        var screens = output.Split("== screen").Skip(1).ToArray();
        Assert.DoesNotContain("Canvas/winPanel", screens[0]);
        Assert.Contains("Canvas/winPanel", screens[1]);
        Assert.Contains("levelText: 第2关", screens[2]);
        Assert.DoesNotContain("Canvas/winPanel", screens[2]);
        // The sfx source is read by field name through Host.Kit.Get; lastOneShot gives the clip
        // last played as a one-shot.
        var sfx = (AudioSource)Host.Kit.Get(Object.FindObjectOfType<tmbisAudioManager>(), "sfxSource");
        Assert.Equal("errorClip", sfx.lastOneShot.name);
        var horses = Object.FindObjectsOfType<tmbisHorse>();
        Assert.Equal(3, horses.Length);
        Assert.All(horses, h => Assert.True(h.GetComponent<Button>().interactable));
    }
}
