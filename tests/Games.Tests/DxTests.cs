using System.Linq;
using UnityEngine;
using Xunit;

public class DxTests
{
    // the 18 pairs of the first board, tap by tap, as its shuffle lays them out (host/input/Dx.txt)
    const string Pairs = "562 938,562 620,721 938,880 779,880 938,1199 938,1040 938,1358 938,562 779,721 301,721 779,1358 779,1040 779,880 620,"
        + "1199 779,721 620,1040 620,1199 460,1199 620,1358 460,1358 620,562 460,721 460,880 460,1040 460,1199 142,562 301,1199 301,880 301,"
        + "721 142,1040 301,562 142,1358 301,880 142,1040 142,1358 142";

    [Fact]
    public void PairsVanishACleanBoardWinsAndTheNextLevelKeepsTheTileSize()
    {
        // a 0 then a 5 (no pair: the 5 stays selected), the 5 again (let go), then every pair
        var taps = new[] { "562 938", "721 938", "721 938" }.Concat(Pairs.Split(','));
        var input = new[] { "0.5 click startButton" }.Concat(taps.Select((p, i) => $"{1.5 + 0.2 * i:0.0} mouse {p}")).Concat(new[] { "10 screen", "12 screen" });
        var output = HostRun.Run("Dx", 12.5f, input.ToArray());
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/victoryPanel", screens[1]);
        Assert.Contains("levelText: 第 1 关", screens[1]);
        Assert.Contains("levelText: 第 2 关", screens[2]);
        Assert.DoesNotContain("victoryPanel", screens[2]);
        var tiles = Object.FindObjectsOfType<DxAnimal>().Where(a => a.transform.parent != null && a.transform.parent.name == "gameArea").ToList();
        Assert.Equal(36, tiles.Count);
        Assert.All(tiles, a => Assert.Equal(131.25f, ((RectTransform)a.transform).sizeDelta.x)); // 140 scaled to the 1800x1040 area, as on level 1
    }
}
