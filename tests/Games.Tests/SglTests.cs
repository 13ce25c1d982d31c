/*
 * Plays the Sgl fruit-matching game: a three-of-a-kind drag scores 100, a mixed drag changes
 * nothing, and the return button loads MainScene. The other tests hook SceneManager.sceneLoaded
 * with Small, so the board is shrunk to 3x3 of one kind with no refills before play. That board
 * runs down to game over and a restart, including a restart while a score popup is still up.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SglTests
{
    [Fact]
    public void ThreeOfAKindInARowClearAndScoreTwoOrMixedKindsGoBackToSleepAndReturnGoesBack()
    {
        // the run's board (host/input/Sgl.txt): 0 0 0 across the top row, 2 2 2 up column 5, two 0s in column 0
        var output = HostRun.Run("Sgl", 8, "0.5 click startGameButton", "1.5 drag Fruit_0_6 830 930", "1.7 screen", "2.5 screen",
            "3 drag Fruit_5_2 1220 670", "4 screen", "5 drag Fruit_0_0 570 280", "5.5 drag Fruit_0_1 830 280", "6 screen",
            "6.5 click TrReturnButton", "7 click confirmButton");
        // screens[4] also holds everything after the last dump, including the scene change.
        var screens = output.Split("== screen");
        // At 1.7 s the fruit at column 2, row 6 carries a selection frame.
        Assert.Contains("gridContainer/Fruit_2_6/SelectionFrame", screens[1]);
        Assert.Contains("scoreText: 100", screens[2]);
        Assert.Contains("scoreText: 200", screens[3]);
        // The mixed-kind drags at 5 s and 5.5 s leave the score at 200 and clear every selection.
        Assert.Contains("scoreText: 200", screens[4]);
        Assert.DoesNotContain("SelectionFrame", screens[4]);
        Assert.Contains("== scene MainScene", screens[4]);
    }

    /// <summary>
    /// Runs on every scene load; scenes without an SglGameManager are left alone.
    /// </summary>
    static void Small(Scene s, LoadSceneMode m)
    {
        var gm = Object.FindObjectOfType<SglGameManager>();
        if (gm == null) return;
        // Three columns, three rows, one fruit kind, and no refills, so the board only shrinks.
        gm.gridWidth = gm.gridHeight = 3;
        gm.fruitTypes = 1;
        Object.FindObjectOfType<SglGridManager>().refillFruitCount = 0;
    }

    [Fact]
    public void FewerThanThreeFruitsLeftEndTheGameWithTheFinalScoreAndRestartDealsANewBoard()
    {
        // a 3x3 board of one kind and no refills: each bottom row cleared, the rows above fall; 0 left ends it
        var output = HostRun.RunIn(HostRun.NewDataDir(), () => SceneManager.sceneLoaded += Small, "Sgl", 7, "0.5 click startGameButton",
            "1.5 drag Fruit_0_0 1090 410", "3 drag Fruit_0_0 1090 410", "4.2 screen", "4.5 drag Fruit_0_0 1090 410", "5.5 screen",
            "6 click restartButton");
        var screens = output.Split("== screen");
        Assert.Contains("scoreText: 200", screens[1]);
        Assert.Contains("finalScoreText: 最终分数: 300", screens[2]);
        Assert.Contains("Canvas/gameOverPanel", screens[2]);
        Assert.Contains("scoreText: 0", screens[3]);
        // The restart deals a full 3x3 board again and puts the game back in the Playing state.
        Assert.Equal(9, Object.FindObjectOfType<SglGridManager>().GetFruitCount());
        Assert.Equal(SglGameManager.GameState.Playing, SglGameManager.Instance.currentGameState);
    }

    [Fact]
    public void ARestartWhileTheLastScorePopupShowsStartsAt0()
    {
        // the last match's "+100" popup is still up when the restart comes
        var output = HostRun.RunIn(HostRun.NewDataDir(), () => SceneManager.sceneLoaded += Small, "Sgl", 6, "0.5 click startGameButton",
            "1.5 drag Fruit_0_0 1090 410", "3 drag Fruit_0_0 1090 410", "4.5 drag Fruit_0_0 1090 410", "5.25 click restartButton", "5.9 screen");
        // The score popup is still up at 5.25 s, yet the score shown at 5.9 s is 0.
        Assert.Contains("scoreText: 0", output.Split("== screen")[1]);
    }
}
