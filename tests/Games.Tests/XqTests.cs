/*
 * Plays a scripted Xq match through HostRun by turning move strings into timed mouse taps. It then
 * checks the win and check messages, the saved AI difficulty, and the final board after a refused
 * move.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

public class XqTests
{
    // red moves 3 s apart from 'from', each two taps where the cells are drawn on the board scaled by 0.88
    static IEnumerable<string> Moves(float from, string moves)
    {
        // Each space-separated move is written "x,y>x,y". Each cell becomes one tap half a second
        // after the one before, and two more seconds pass before the next move.
        foreach (var m in moves.Split(' '))
        {
            foreach (var cell in m.Split('>'))
            {
                var xy = cell.Split(',');
                // For column 4, x = 960 + 108·(−4 + 3.52) = 908.16, which rounds to 908. For row
                // 2, y = 540 + 108·(−4.5 + 1.76) = 244.08, which rounds to 244.
                yield return string.Format(CultureInfo.InvariantCulture, "{0} mouse {1} {2}", from,
                    Mathf.RoundToInt(960 + 108 * (-4 + 0.88f * int.Parse(xy[0]))), Mathf.RoundToInt(540 + 108 * (-4.5f + 0.88f * int.Parse(xy[1]))));
                from += 0.5f;
            }
            from += 2f;
        }
    }

    [Fact]
    public void DoubleCannonMatesTwiceThenTheMediumAIChecksAndAMoveLeavingCheckIsRefused()
    {
        // The dump at 18.3 s follows the first sequence's last tap at 17.5 s. The dump at 48.2 s
        // follows the third sequence's last tap at 46.5 s.
        var lines = new List<string> { "1 click StartButton", "18.3 screen", "48.2 screen" };
        // The first sequence without its blocked second move.
        const string mate = "7,0>6,2 1,2>4,2 4,2>4,6 7,2>7,4 7,4>4,4";
        lines.AddRange(Moves(2, "7,0>6,2 7,2>4,2 1,2>4,2 4,2>4,6 7,2>7,4 7,4>4,4"));   // the second move is blocked by the horse
        lines.AddRange(Moves(21, mate));
        lines.AddRange(Moves(37, "7,0>6,2 1,2>4,2 4,2>4,6 4,6>3,6"));
        lines.AddRange(Moves(49, "0,3>0,4 2,0>4,2"));   // the soldier step leaves red in check
        var screens = HostRun.Run("Xq", 54, lines.ToArray()).Split("== screen");
        Assert.Contains("GameWinPanel/WinText: 你赢了！", screens[1]);
        Assert.Contains("CheckWarningText: 红方被将军!", screens[2]);
        Assert.Equal(2, PlayerPrefs.GetInt("AIDifficulty"));
        var board = Object.FindObjectOfType<XqBoardManager>();
        // The soldier is still on (0,3) because its step was refused; the elephant move after it
        // went through.
        Assert.Equal(XqPieceType.Soldier, board.GetPieceAt(new Vector2Int(0, 3)).PieceType);
        var elephant = board.GetPieceAt(new Vector2Int(4, 2));
        Assert.Equal(XqPieceType.Elephant, elephant.PieceType);
        var drawn = Camera.main.WorldToScreenPoint(elephant.transform.position);
        Assert.Equal((908, 244), (Mathf.RoundToInt(drawn.x), Mathf.RoundToInt(drawn.y)));   // drawn where it was tapped
        Assert.Equal(XqPieceColor.Red, XqGameManager.Instance.CurrentTurn);
        Assert.Equal(XqGameManager.GameState.Playing, XqGameManager.Instance.CurrentState);
    }
}
