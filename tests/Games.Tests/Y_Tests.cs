using UnityEngine;
using Xunit;

public class Y_Tests
{
    [Fact]
    public void TheRightCountWinsAndTheNextLevelFollowsAWrongOneEndsTheGameAndRestartGoesBackToLevelOne()
    {
        // host/input/Y_.txt: two people at level 1 (the fourth option), still two at level 2, where 3 is picked
        var output = HostRun.Run("Y_", 23.5f, "0.5 click startButton", "8.5 click answerButton3", "9 screen", "12 screen", "20 screen",
            "20.5 click answerButton2", "21 screen", "21.5 click restartButton", "22 screen", "22.5 click TrReturnButton", "23 click confirmButton");
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/victoryPanel", screens[1]);
        Assert.Contains("levelText: 第2关", screens[2]);
        Assert.Contains("Canvas/selectPanel/answerButton2/Text: 3", screens[3]);
        Assert.Contains("Canvas/selectPanel/answerButton3/Text: 2", screens[3]);
        Assert.Contains("Canvas/gameOverPanel/resultText: 正确人数: 2", screens[4]);
        Assert.Contains("levelText: 第1关", screens[5]);
        Assert.Contains("== scene MainScene", output);
    }

    [Fact]
    public void StartingAgainWhilePeopleWalkInShowsEveryoneOfTheNewRound()
    {
        // back to the start page while people walk in, then a new round: its row must stay shown
        HostRun.Run("Y_", 8, "0.5 click startButton", "6 key Escape", "6.2 click startButton");
        int shown = 0;
        foreach (Transform figure in GameObject.Find("Characters").transform) if (figure.gameObject.activeSelf) shown++;
        Assert.Equal(Object.FindObjectOfType<Y_CharacterController>().GetPeopleCount(), shown);
    }
}
