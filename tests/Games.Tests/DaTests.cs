using UnityEngine;
using Xunit;

public class DaTests
{
    [Fact]
    public void TappedCarsDriveOffABlockedOneStaysTheLastOffWinsAndTheClockRunningOutFails()
    {
        var output = HostRun.Run("Da", 195, "0.5 click startGameButton", "1 click Car_2", "1.5 click Car_4", "2 click Car_1", "2.5 click Car_5",
            "3 click Car_3", "5 screen", "5.5 click Car_2", "8 screen", "10 screen", "190 screen", "191 click retryButton", "192 screen");
        var screens = output.Split("== screen");
        Assert.DoesNotContain("winPanel", screens[1]); // Car_2, blocked at 1 s, is still on the board
        Assert.Contains("winText: 第1关完成！", screens[2]);
        Assert.Contains("levelText: 第2关", screens[3]);
        Assert.DoesNotContain("failPanel", screens[3]);
        Assert.Contains("Canvas/failPanel", screens[4]);
        Assert.Contains("timerText: 00:00", screens[4]);
        Assert.Contains("timerText: 02:59", screens[5]);
        Assert.DoesNotContain("failPanel", screens[5]);
        // the board fills from its centre: the first car stands on the centre cell's column, its footprint across the middle
        Assert.Equal(new Vector2(-0.25f, 0f), (Vector2)GameObject.Find("Car_1").transform.position);
    }
}
