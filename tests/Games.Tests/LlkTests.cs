/*
 * Drives the Llk matching game through HostRun with timed clicks and mouse presses, then checks
 * the screen dumps and the objects the run leaves behind. The first test covers a mismatch, three
 * matched pairs that clear level 1, the level-2 timeout and a retry. The second test checks that a
 * level cleared seconds before the limit still advances.
 */
using UnityEngine;
using Xunit;

public class LlkTests
{
    [Fact]
    public void PairsVanishDifferentCardsStayAllPairsGoToTheNextLevelAndTheTimeOutEndsIt()
    {
        // level 1 holds animals 2 1 0 1 2 0 in this run's shuffle; card i lies at (960 + 160 (i % 6 - 2.5), 860)
        var output = HostRun.Run("Llk", 195, "0.5 click startButton",
            "1.5 mouse 560 860", "2 mouse 720 860", "3 screen",               // two different animals
            "4 mouse 560 860", "4.5 mouse 1200 860", "5.5 mouse 720 860", "6 mouse 1040 860",
            "7 mouse 880 860", "7.5 mouse 1360 860", "8.8 screen", "11 screen", "191 screen", "192 click retryButton",
            "193 mouse 560 860", "193.5 mouse 720 860");                        // animals 2 and 3 of the replayed level 2
        // Splitting on the marker leaves the text before the first dump at index 0, so screens[1]
        // is the dump taken at 3 s.
        var screens = output.Split("== screen");
        // The game starts at 0.5 s and the dump comes at 3 s, 2.5 s later; 180 s minus 2.5 s is
        // 177.5 s, which shows as 02:57.
        Assert.Contains("timerText: 02:57", screens[1]);
        // The last pair is pressed at 7.5 s, so the dump at 8.8 s still shows the level-win panel.
        Assert.Contains("Canvas/levelWinPanel", screens[2]);
        Assert.Contains("levelText: 关卡: 2", screens[3]);
        Assert.Contains("gameOverText: 游戏失败", screens[4]);
        Assert.Contains("levelText: 关卡: 2", screens[5]);
        // The scene's objects outlive the run, so these lookups read the state after the last
        // press at 193.5 s.
        var gm = Object.FindObjectOfType<LlkGameManager>();
        Assert.True(gm.IsGameActive());
        var cards = gm.uiManager.cardContainer.GetComponentsInChildren<LlkAnimalCard>();
        // Level 2 has eight cards; the two different animals pressed after the retry are neither
        // matched nor left selected.
        Assert.Equal(8, cards.Length);
        Assert.All(cards, c => Assert.False(c.isMatched || c.isSelected));
    }

    [Fact]
    public void ALevelClearedInItsLastSecondsGoesOnToTheNextLevelWithoutAGameOver()
    {
        // level 1 cleared with about 1.5 s left: the win delay of 2.5 s must not run the timer out
        var output = HostRun.Run("Llk", 183, "0.5 click startButton", "177.5 mouse 560 860", "177.7 mouse 1200 860",
            "177.9 mouse 720 860", "178.1 mouse 1040 860", "178.3 mouse 880 860", "178.5 mouse 1360 860", "180.8 screen", "182.5 screen");
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/levelWinPanel", screens[1]);
        Assert.DoesNotContain("游戏失败", screens[1]);
        Assert.Contains("levelText: 关卡: 2", screens[2]);
        Assert.DoesNotContain("gameOverPanel", screens[2]);
    }
}
