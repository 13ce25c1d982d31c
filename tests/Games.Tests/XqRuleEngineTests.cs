/*
 * Exercises the Xq rule engine directly, without the host runner. A fresh board is built with its
 * piece prefab injected by reflection. The tests then ask the engine for the moves of pieces on
 * their opening squares and on a hand-edited copy of the board.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class XqRuleEngineTests
{
    static XqBoardManager NewBoard()
    {
        Runtime.Reset();
        var prefab = new GameObject("PiecePrefab", typeof(SpriteRenderer));
        // Both objects stay inactive while being wired. The private piecePrefab field is set by
        // reflection before the board is activated, so the prefab is in place before Unity runs
        // the board's activation callbacks.
        prefab.SetActive(false);
        var piece = prefab.AddComponent<XqPiece>();
        var go = new GameObject("Board");
        go.SetActive(false);
        var board = go.AddComponent<XqBoardManager>();
        typeof(XqBoardManager).GetField("piecePrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(board, piece);
        go.SetActive(true);
        board.InitializeBoard();
        return board;
    }

    /// <summary>
    /// Looks up the piece at column x, row y and returns the engine's move list for it.
    /// </summary>
    static List<Vector2Int> Moves(XqBoardManager b, int x, int y) => b.GetRuleEngine().GetPossibleMoves(b.GetPieceAt(new Vector2Int(x, y)));

    [Fact]
    public void OpeningMovesFollowEachPiecesShape()
    {
        var b = NewBoard();
        // The list is sorted because the engine's order isn't relied on. The horse at (1,0)
        // reaches only (0,2) and (2,2); its other targets are off the board or blocked.
        Assert.Equal(new[] { new Vector2Int(0, 2), new Vector2Int(2, 2) }, Sorted(Moves(b, 1, 0)));      // horse
        Assert.Equal(new[] { new Vector2Int(0, 4) }, Moves(b, 0, 3));                                     // soldier before the river
        Assert.Equal(new[] { new Vector2Int(4, 1) }, Moves(b, 3, 0));                                     // advisor in the palace
        // Going up its column, the cannon first meets the piece at (1,7), which acts as the screen
        // for the capture at (1,9).
        var cannon = Moves(b, 1, 2);
        Assert.Contains(new Vector2Int(1, 9), cannon);      // captures over one screen
        Assert.DoesNotContain(new Vector2Int(1, 7), cannon); // no capture without a screen
        Assert.DoesNotContain(new Vector2Int(1, 8), cannon); // no plain move past a piece
        Assert.Equal(new[] { new Vector2Int(0, 1), new Vector2Int(0, 2) }, Sorted(Moves(b, 0, 0))); // chariot up to its own soldier
    }

    [Fact]
    public void TheRiverAndOwnPiecesBoundTheMoves()
    {
        var b = NewBoard();
        var engine = b.GetRuleEngine();
        // an elephant never crosses the river
        Assert.DoesNotContain(Moves(b, 2, 0), m => m.y > 4);
        // a soldier over the river may step sideways
        var board = b.GetBoardCopy();
        // Moves the soldier from (0,3) to (0,5), across the river, on a copy. The piece's own
        // BoardPosition is updated as well, so the grid and the piece agree.
        board[0, 5] = board[0, 3]; board[0, 3] = null; board[0, 5].BoardPosition = new Vector2Int(0, 5);
        // SetBoard installs the edited grid so later queries see it.
        b.SetBoard(board);
        Assert.Equal(new[] { new Vector2Int(0, 6), new Vector2Int(1, 5) }, Sorted(Moves(b, 0, 5)));
        Assert.False(engine.IsInCheck(XqPieceColor.Red));
        // With (0,3) now empty, the chariot at (0,0) slides up to (0,4). It is stopped at (0,5) by
        // its own soldier.
        Assert.True(engine.IsValidMove(b.GetPieceAt(new Vector2Int(0, 0)), new Vector2Int(0, 4)));
        Assert.False(engine.IsValidMove(b.GetPieceAt(new Vector2Int(0, 0)), new Vector2Int(0, 5))); // own piece
    }

    /// <summary>
    /// Orders the moves by x, then by y, so lists compare with Assert.Equal whatever order the
    /// engine used. It sorts the list in place.
    /// </summary>
    static Vector2Int[] Sorted(List<Vector2Int> l) { l.Sort((a, c) => a.x != c.x ? a.x.CompareTo(c.x) : a.y.CompareTo(c.y)); return l.ToArray(); }
}
