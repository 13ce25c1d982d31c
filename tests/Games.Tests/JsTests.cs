using System.Linq;
using UnityEngine;
using Xunit;

public class JsTests
{
    [Fact]
    public void BallsOfThePlayersColourBuildTheComboAnotherColourEndsTheRunWithItsDistance()
    {
        // the lanes as host/input/jisuxiaoqiu.txt steers them: nine rows met on the player's colour, the tenth missed
        var output = HostRun.Run("jisuxiaoqiu", 24, "0.5 click startGameButton", "3.6 key RightArrow", "4.2 key LeftArrow", "4.3 key LeftArrow",
            "5.5 key RightArrow", "8 screen", "9.05 key RightArrow", "12.4 key LeftArrow", "12.5 key LeftArrow", "14 screen", "15 screen",
            "16 click restartButton", "16.1 key RightArrow", "16.2 key RightArrow", "16.3 screen", "19 screen", "19.5 click backToMenuButton",
            "20 screen", "20.5 click startGameButton", "21 screen", "22 click TrReturnButton", "22.5 click confirmButton");
        var screens = output.Split("== screen");
        Assert.Contains("distanceText: 65m", screens[1]);
        Assert.Contains("comboText: x4", screens[1]);
        Assert.Contains("comboText: x9", screens[2]);
        Assert.Contains("gameOverPanel/finalDistanceText: 131m", screens[3]);
        Assert.Contains("distanceText: 2m", screens[4]);
        // the restarted run met its first row on the right lane, then missed the next one
        Assert.Contains("finalDistanceText: 19m", screens[5]);
        Assert.Contains("mainMenuPanel/startGameButton", screens[6]);
        Assert.Contains("distanceText: 4m", screens[7]);
        Assert.Contains("== scene MainScene", output);
    }

    [Fact]
    public void TheMusicPlaysAgainWhenTheAppComesBackFromTheBackground()
    {
        HostRun.Run("jisuxiaoqiu", 1, "0.5 click startGameButton");
        var music = JsAudioManager.Instance.musicSource;
        Assert.True(music.isPlaying);
        // going to the background raises both focus lost and pause, coming back both focus and resume
        Runtime.ApplicationFocus(false);
        Assert.False(music.isPlaying);
        Runtime.ApplicationFocus(true);
        Assert.True(music.isPlaying);
    }
}
