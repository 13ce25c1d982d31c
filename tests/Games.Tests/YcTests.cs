/*
 * Runs the Yc game once for each eye button. After ten seconds it checks that circles with a red
 * dot are on the game area and have grown past scale 4, and that the background shaker is on. It
 * also checks that each UFO is the clone matched to the chosen eye.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class YcTests
{
    [Theory]
    [InlineData("leftEyeButton", "BlueUFO(Clone)")]
    [InlineData("rightEyeButton", "RedUFO(Clone)")]
    public void TheEyeSetsTheUfoColourAndCirclesGrowWhileTheBackgroundShakes(string eyeButton, string ufo)
    {
        var output = HostRun.Run("Yc", 10, "1 click " + eyeButton, "2 click startGameButton");
        Assert.Contains("Canvas/gamePanel/GameArea/Circle(Clone)/RedDot", output);
        Assert.True(YcGameManager.Instance.IsGameRunning());
        Assert.True(Object.FindObjectOfType<YcBackgroundShaker>().IsShakeEnabled());
        Assert.Contains(Object.FindObjectsOfType<YcCircleController>(), c => c.transform.localScale.x > 4f);
        var ufos = Object.FindObjectsOfType<YcUFOController>();
        Assert.NotEmpty(ufos);
        Assert.All(ufos, u => Assert.Equal(ufo, u.name));
    }
}
