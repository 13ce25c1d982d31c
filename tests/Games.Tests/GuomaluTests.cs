using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class GuomaluTests
{
    static string[] Taps(params double[] at) => at.Select(t => $"{t} mouse 960 300").ToArray();

    [Fact]
    public void EightTapsOnBlueCrossTheRoadAndTheGameStartsOverTwoSecondsLater()
    {
        // the light turns blue 3.5 s after the start click, for 3 s
        var output = HostRun.Run("Guomalu", 9.2f, new[] { "0.5 click startGameButton", "7 screen", "9 screen" }.Concat(Taps(4.3, 4.6, 4.9, 5.2, 5.5, 5.8, 6.1, 6.4)).ToArray());
        var screens = Regex.Split(output, "== screen").Skip(1).ToArray();
        Assert.DoesNotContain("countdownPanel", screens[0]);
        Assert.Contains("countdownText: 3", screens[1]);
        var gm = Object.FindObjectOfType<GuomaluGameManager>();
        Assert.True(gm.isGameStarted);
        Assert.Equal(new Vector3(-4f, -2f), gm.playerController.transform.position);
    }

    [Fact]
    public void ATapOnRedSendsTheWalkerBackToTheStart()
    {
        // one tap on the red of the 3-2-1, three on blue, one on red, two on the next blue
        HostRun.Run("Guomalu", 11, new[] { "0.5 click startGameButton" }.Concat(Taps(1.5, 4.5, 5, 5.5, 8, 10.3, 10.6)).ToArray());
        var gm = Object.FindObjectOfType<GuomaluGameManager>();
        Assert.Equal(new Vector3(-2f, -2f), gm.playerController.transform.position);
    }

    [Fact]
    public void AfterThePauseTheLightGoesOnSwitchingAndTheRoundGoesOn()
    {
        // the light is blue from 4 s; the pause stops its cycle, the resume starts a new 3 s phase
        HostRun.Run("Guomalu", 5, "0.5 click startGameButton");
        var gm = Object.FindObjectOfType<GuomaluGameManager>();
        Runtime.ApplicationFocus(false);
        for (int i = 0; i < 60; i++) Runtime.Frame(1 / 60f);
        Runtime.ApplicationFocus(true);
        Assert.True(gm.isGameStarted);
        Assert.True(gm.canPlayerMove);
        for (int i = 0; i < 200; i++) Runtime.Frame(1 / 60f);
        Assert.False(gm.canPlayerMove);
    }
}
