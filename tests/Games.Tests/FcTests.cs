/*
 * Plays the 8-card Fc deal pair by pair through clicks and dumps and checks the flip state, the
 * pair and move counters, the reshuffled deal after restart, and the return to MainScene. A second
 * test steps frames by hand to check when a turning card shows its face.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FcTests
{
    [Fact]
    public void TwoDifferentCardsTurnBackAPairStaysUpAllPairsWinAndPlayAgainDealsAnew()
    {
        // the deal puts the pairs at cards 0-7, 3-4, 2-5 and 1-6
        var screens = HostRun.Run("Fc", 11.5f, "1 click Card0", "1.5 click Card1", "2.2 screen", "3.2 screen", "3.5 click Card0", "3.8 click Card0",
            "4 click Card7", "4.2 click Card2", "5 screen", "5.5 click Card3", "6 click Card4", "7 click Card2", "7.5 click Card5", "8.5 click Card1",
            "9 click Card6", "10.5 screen", "11 click restartButton").Split("== screen");
        Assert.Contains("Card1/Front\n", screens[1]);
        // A mismatched pair is turned back by the 3.2 s dump.
        Assert.Contains("Card0/Back\n", screens[2]);
        Assert.Contains("Card1/Back\n", screens[2]);
        Assert.Contains("pairsText: 配对: 1/4", screens[3]);
        // The second click on Card0 and the click on Card2 at 4.2 s leave the count at two moves.
        Assert.Contains("movesText: 步数: 2", screens[3]);
        Assert.Contains("Card7/Front\n", screens[3]);
        Assert.Contains("Card2/Back\n", screens[3]);
        Assert.Contains("pairsText: 配对: 4/4", screens[4]);
        Assert.Contains("Canvas/winPanel\n", screens[4]);
        // After restartButton there are still eight cards, all face down and unmatched, each
        // cardId held by exactly two cards.
        var cards = Object.FindObjectsOfType<FcCard>();
        Assert.Equal(8, cards.Length);
        Assert.All(cards, c => Assert.False(c.isFlipped || c.isMatched));
        Assert.All(cards.GroupBy(c => c.cardId), g => Assert.Equal(2, g.Count()));

        Assert.Contains("== scene MainScene", HostRun.Run("Fc", 1.5f, "0.5 click TrReturnButton", "1 click confirmButton"));
    }

    [Fact]
    public void ATurningCardShowsItsFaceOnTheSecondHalfOfTheTurnAtAnyFrameRate()
    {
        // the turn takes 0.3 s; at 25 frames a second the fifth frame is past its middle (0.59) and skips 0.50-0.52
        HostRun.Run("Fc", 0.5f);
        var card = GameObject.Find("Card0").GetComponent<FcCard>();
        // Starts the turn directly rather than through a click.
        card.FlipCard(true);
        for (int i = 0; i < 5; i++) Runtime.Frame(0.04f);
        // Past the turn's middle the front is active and the back hidden.
        Assert.True(card.transform.Find("Front").gameObject.activeSelf);
        Assert.False(card.transform.Find("Back").gameObject.activeSelf);
    }
}
