/*
 * Builds a 4x4 TileGrid by hand. It checks that cells are indexed row by row with (x, y)
 * coordinates, that neighbours follow the direction with up meaning the row above, that lookups
 * off the board give null, and that the random empty cell is the only free cell, or null when none
 * is free.
 */
using UnityEngine;
using Xunit;

public class TileGridTests
{
    [Fact]
    public void CellsGetRowByRowCoordinatesNeighboursFollowTheDirectionAndTheRandomEmptyCellIsAFreeOne()
    {
        // a 4x4 grid as the 2048 board holds it: four rows of four cells under the grid
        Runtime.Reset();
        var root = new GameObject("Grid");
        // The root stays inactive while rows and cells are added; Unity holds back Awake on an
        // inactive object until activation, so the grid sees the complete hierarchy.
        root.SetActive(false);
        for (int y = 0; y < 4; y++)
        {
            var row = new GameObject("Row" + y);
            row.transform.SetParent(root.transform);
            for (int x = 0; x < 4; x++) new GameObject("Cell", typeof(TileCell)).transform.SetParent(row.transform);
            row.AddComponent<TileRow>();
        }
        var grid = root.AddComponent<TileGrid>();
        root.SetActive(true);

        Assert.Equal(4, grid.Width);
        var cell = grid.GetCell(1, 2);
        // The index is y * width + x: 2 * 4 + 1 = 9.
        Assert.Same(grid.cells[9], cell);
        Assert.Equal(new Vector2Int(1, 2), cell.coordinates);
        Assert.Same(grid.GetCell(1, 1), grid.GetAdjacentCell(cell, Vector2Int.up));     // up is the row above
        Assert.Same(grid.GetCell(2, 2), grid.GetAdjacentCell(cell, Vector2Int.right));
        Assert.Null(grid.GetAdjacentCell(grid.GetCell(0, 3), Vector2Int.down));         // off the board
        Assert.Null(grid.GetCell(4, 0));

        // Marks every cell occupied except (3, 0), which must then be the only cell that can be
        // picked.
        foreach (var c in grid.cells) c.Occupied = c != grid.GetCell(3, 0);
        Assert.Same(grid.GetCell(3, 0), grid.GetRandomEmptyCell());
        grid.GetCell(3, 0).Occupied = true;
        Assert.Null(grid.GetRandomEmptyCell());                                          // a full board
    }
}
