/*
 * Plays GuitusaiPao through a scripted run and checks the score, the warning and game-over panel
 * after the hits, and the state after a restart.
 */
using System.Collections.Generic;
using System.Linq;
using GuitusaiPao;
using Host;
using UnityEngine;
using Xunit;

public class GuitusaiPaoTests
{
    [Fact]
    public void TheTurtleScoresPassedObstaclesUntilTwoHitsBringTheRabbitUpThenRestarts()
    {
        var output = HostRun.Run("GuitusaiPao", 22, "0.5 click rightEyeButton", "1 click startGameButton",
            "6 click moveDownButton", "8 click moveUpButton", "12 click moveUpButton", "12.2 click moveUpButton",
            "13.5 screen", "20 screen", "20.5 click restartButton");
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/scoreText: Score: 6", screens[1]);
        Assert.Contains("WarningText(Clone): 我要追上你了！", screens[2]);
        Assert.Contains("Canvas/gameOverPanel", screens[2]);
        // After the restart at 20.5 s, the score is back to 0.
        Assert.Contains("Canvas/scoreText: Score: 0", screens[3]);
        var gm = Object.FindObjectOfType<GuitusaiPao.TrGameManager>();
        Assert.Equal(GuitusaiPao.TrGameManager.GameState.Playing, gm.currentState);
        // Reads the private popup pool; equal counts mean no popup object is queued in it twice.
        var popups = (Queue<GameObject>)Kit.Get(gm, "scorePopupPool");
        Assert.Equal(popups.Count, popups.Distinct().Count());
    }
}
