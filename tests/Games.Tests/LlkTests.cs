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
        var screens = output.Split("== screen");
        Assert.Contains("timerText: 02:57", screens[1]);
        Assert.Contains("Canvas/levelWinPanel", screens[2]);
        Assert.Contains("levelText: 关卡: 2", screens[3]);
        Assert.Contains("gameOverText: 游戏失败", screens[4]);
        Assert.Contains("levelText: 关卡: 2", screens[5]);
        var gm = Object.FindObjectOfType<LlkGameManager>();
        Assert.True(gm.IsGameActive());
        var cards = gm.uiManager.cardContainer.GetComponentsInChildren<LlkAnimalCard>();
        Assert.Equal(8, cards.Length);
        Assert.All(cards, c => Assert.False(c.isMatched || c.isSelected));
    }
}
