/*
 * Plays the szxq board with a start click and timed taps on cells. It counts the piece clones in
 * each dump to check the score for a line of three, the end panel once the board fills, and a
 * restart that clears both score and board.
 */
using System.Text.RegularExpressions;
using Xunit;

public class SzxqTests
{
    /// <summary>
    /// Counts whole lines that name a piece clone directly under BoardArea; Multiline makes ^ and $
    /// match at each line, so deeper children are not counted.
    /// </summary>
    static int Pieces(string screen) => Regex.Matches(screen, "^Canvas/gamePanel/BoardArea/Piece\\(Clone\\)$", RegexOptions.Multiline).Count;

    [Fact]
    public void TwoMovesLineUpThreeForThirtyThenTheFullBoardEndsItAndRestartClearsIt()
    {
        // host/input/szxq.txt: a click on an empty cell with nothing selected, then two moves into row 2
        var output = HostRun.Run("szxq", 110, "0.5 click startButton", "27.8 mouse 910 490", "28 mouse 710 690", "28.2 mouse 1010 590",
            "28.4 mouse 1110 790", "28.6 mouse 1210 590", "29.5 screen", "107 screen", "107.5 click restartButton", "108.5 screen",
            "109 click TrReturnButton", "109.5 click confirmButton");
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/gamePanel/scoreText: 30", screens[1]);
        Assert.Equal(11, Pieces(screens[1]));  // 5 + 9 spawned - 3 cleared
        Assert.Contains("Canvas/endPanel", screens[2]);
        // 36 pieces is the full board at 107 s, when the end panel shows; after the restart only
        // the 5 starting pieces remain.
        Assert.Equal(36, Pieces(screens[2]));
        Assert.Contains("Canvas/gamePanel/scoreText: 0", screens[3]);
        Assert.Equal(5, Pieces(screens[3]));
        Assert.DoesNotContain("Canvas/endPanel", screens[3]);
        Assert.Contains("== scene MainScene", output);
    }
}
