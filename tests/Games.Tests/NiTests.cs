using UnityEngine;
using Xunit;

public class NiTests
{
    [Fact]
    public void CowsReachingTheRimScoreInCombosAWalkingCowHittingARiderEndsTheGameAndRestartClears()
    {
        var output = HostRun.Run("Ni", 9, "0.3 mouse 960 300", "0.5 screen", "1 click StartButton",
            "1.5 mouse 960 300", "2 mouse 960 300", "2.5 mouse 960 300", "3 mouse 960 300", "4 screen",
            "4.5 mouse 960 300", "4.65 mouse 960 300", "5.5 screen", "6 click RestartButton", "6.5 mouse 960 300", "7.5 screen",
            "8 click TrReturnButton", "8.5 click confirmButton");
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/ScoreText: 得分: 0", screens[1]);      // the tap before the start sent nothing
        Assert.Contains("Canvas/ScoreText: 得分: 10", screens[2]);
        Assert.Contains("Canvas/ComboText: 连击 x4", screens[2]);
        Assert.Contains("Canvas/GameOverPanel/FinalScoreText: 得分: 11", screens[3]);
        Assert.DoesNotContain("ComboText", screens[3]);
        Assert.Contains("Canvas/ScoreText: 得分: 1", screens[4]);
        Assert.DoesNotContain("GameOverPanel", screens[4]);
        Assert.Equal(11, PlayerPrefs.GetInt("NiBestScore"));
        Assert.Contains("== scene MainScene", output);
    }

    [Fact]
    public void TwoCowsWhosePinHeadsTouchOnTheWayEndTheGame()
    {
        // a cow sent 0.05 s behind another: on the way neither rides the rim yet, but their pin heads touch; JfGameManager
        // ends the game before either scores, and both cows stay
        var output = HostRun.Run("Ni", 2, "0.5 click StartButton", "1 mouse 960 300", "1.05 mouse 960 300");
        Assert.Contains("Canvas/GameOverPanel/FinalScoreText: 得分: 0", output);
        Assert.Equal(2, Object.FindObjectsOfType<NiCattleController>().Length);
    }
}
