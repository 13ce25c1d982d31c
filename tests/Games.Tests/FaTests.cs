using System.Linq;
using UnityEngine;
using Xunit;

public class FaTests
{
    [Fact]
    public void ThreeAlikeClearAnEmptyBoardWinsAndUnlocksTheNextLevelAFullTrayLosesAndTheRetryDealsItAgain()
    {
        // the same play as host/input/Fa.txt: level buttons at (960 + 150 (n - 1 - 4.5), 840), tiles as its comments say
        var input = new[] { "0.5 click startButton", "1 mouse 435 840", "1.5 mouse 285 840" }
            .Concat(new[] { "710 690", "810 690", "1110 690", "910 690", "1210 690", "710 590", "1010 690", "810 590", "910 590" }
                .Select((p, i) => $"{2 + 0.5 * i} mouse {p}"))
            .Concat(new[] { "7 screen", "9 mouse 900 660" })
            .Concat(new[] { "760 740", "860 740", "1260 740", "760 640", "960 740", "1060 740", "710 590" }.Select((p, i) => $"{9.5 + 0.5 * i} mouse {p}"))
            .Concat(new[] { "13.5 screen", "14 click retryButton", "14.5 screen", "15 click TrReturnButton", "15.5 click confirmButton" });
        var output = HostRun.Run("Fa", 17, input.ToArray());
        var screens = output.Split("== screen");
        Assert.Contains("winPanel/winText: 过关！", screens[1]);
        Assert.Equal(2, PlayerPrefs.GetInt("HighestLevel"));
        Assert.Equal(90, PlayerPrefs.GetInt("Level1Score"));
        // level 2: the covered tile stayed, seven tiles fill the tray
        Assert.Contains("levelText: 关卡: 2", screens[2]);
        Assert.Contains("gameOverText: 插槽已满，游戏结束", screens[2]);
        Assert.Contains("SlotManager/Slot7/Type1", screens[2]);
        Assert.Equal(7, screens[2].Split('\n').Count(l => l.Contains("BlockContainer/Row0/")));
        // the retry: an empty tray and the full board of level 2
        Assert.DoesNotContain("SlotManager/Slot", screens[3]);
        Assert.Equal(15, screens[3].Split('\n').Count(l => l.Contains("BlockContainer/Row")));
        Assert.Contains("== scene MainScene", output);
    }
}
