/*
 * Plays the wujinxialuo game with timed button presses and checks the floor and coin counters, the
 * game-over text, that input after the end changes nothing, the restart from floor 0, the stored
 * best floor and the return to MainScene.
 */
using UnityEngine;
using Xunit;

public class WujinxialuoTests
{
    [Fact]
    public void RisingPlatformsCountFloorsACoinCountsTheCeilingAndADeadlyPlatformEndTheGameAndRestartStartsOver()
    {
        // the route of host/input/wujinxialuo.txt through this run's platforms: plain, bouncy, the plain one with a coin
        var output = HostRun.Run("wujinxialuo", 19, "1.8 down LeftButton", "2.0 down LeftButton", "3.5 down RightButton", "3.7 down RightButton",
            "5.7 down LeftButton", "5.9 down LeftButton", "6.7 down LeftButton", "6.9 down LeftButton", "8.2 down RightButton", "8.4 down RightButton",
            "10 screen", "13.9 screen", "14.0 down LeftButton", "14.3 screen", "14.5 click RestartButton", "14.8 screen",
            "15.0 down LeftButton", "15.2 down LeftButton", "16.0 down RightButton", "16.2 down RightButton", "17.5 screen",
            "18 click TrReturnButton", "18.5 click confirmButton");
        // screens[1] to screens[5] are the dumps at 10, 13.9, 14.3, 14.8 and 17.5 s.
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/FloorText: 第 8 层", screens[1]);
        Assert.Contains("Canvas/CoinText: 金币: 1", screens[1]);
        Assert.Contains("Canvas/GameOverPanel/FinalText: 到达第 11 层  金币 1  最高第 11 层", screens[2]);  // carried into the ceiling
        Assert.Equal(screens[2], screens[3]);                                                          // a tap after the end changes nothing
        // The restart clears the floor count.
        Assert.Contains("Canvas/FloorText: 第 0 层", screens[4]);
        Assert.Contains("Canvas/GameOverPanel/FinalText: 到达第 1 层  金币 0  最高第 11 层", screens[5]);   // the deadly platform
        // The second run reached floor 1, yet the stored best stays 11: a lower result does not
        // replace it.
        Assert.Equal(11, PlayerPrefs.GetInt("NsBestFloor"));
        Assert.Contains("== scene MainScene", output);
    }
}
