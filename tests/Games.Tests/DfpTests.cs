using UnityEngine;
using Xunit;

public class DfpTests
{
    [Fact]
    public void TapsOnDiscsScoreTenAMissedDiscStartsTheNextRoundAndAfterThirtySecondsDiscsFlyFaster()
    {
        var screens = HostRun.Run("Dfp", 34.5f, "0.5 click leftEyeButton", "1 click startGameButton", "2 screen",
            "5 mouse 960 900", "5.75 mouse 928 261", "6.5 screen", "19.77 mouse 917 693", "20 screen", "33.27 mouse 917 229").Split("== screen");
        Assert.Contains("Canvas/gamePanel/countdownText: 3", screens[1]);
        Assert.Contains("Canvas/gamePanel/scoreText: 10", screens[2]);
        Assert.Contains("Canvas/gamePanel/popupObject1", screens[2]);
        Assert.Contains("Canvas/gamePanel/scoreText: 20", screens[3]);
        // the last disc, at 1.5 times the speed, is where the tap lands only if the multiplier is applied
        Assert.Contains("Canvas/gamePanel/scoreText: 30", screens[4]);
        Assert.Equal(1.5f, PlayerPrefs.GetFloat("DiscSpeedMultiplier"));
    }
}
