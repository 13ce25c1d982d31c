using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class Eldavio1Tests
{
    [Fact]
    public void AMissCostsABulletATimedHitClearsLevelOneAndTenMissesFailLevelTwo()
    {
        var fire = new[] { 13.5, 13.7, 13.9, 14.1, 14.3, 14.5, 15, 16.6, 16.7, 16.8, 16.9 }.Select(t => $"{t} click eldavioFireButton");
        // the one target of level 1 turns at 30 degrees a second with the turntable: a shot at 5.9 meets it half a turn
        // away, one at 11.9 meets it a whole turn on
        var output = HostRun.Run("eldavio1", 19, new[] { "0.5 click eldavioStartButton", "1 click eldavioFireButton", "1.2 mouse 1500 300", "1.5 screen",
            "5.9 click eldavioFireButton", "6.5 screen", "11.9 click eldavioFireButton", "12.5 screen", "13 click eldavioNextLevelButton", "15.5 screen",
            "18 screen", "18.5 click eldavioRestartButton" }.Concat(fire).ToArray());
        var screens = Regex.Split(output, "== screen").Skip(1).ToArray();
        Assert.Contains("eldavioBulletCountText: 剩余子弹：8", screens[0]);       // a click on the field, through the HUD, fires too
        Assert.DoesNotContain("Canvas/eldavioWinPanel", screens[1]);
        Assert.Contains("eldavioBulletCountText: 剩余子弹：7", screens[1]);
        Assert.Contains("Canvas/eldavioWinPanel", screens[2]);
        Assert.Contains("eldavioLevelText: 第2关", screens[3]);
        Assert.Contains("eldavioBulletCountText: 剩余子弹：4", screens[3]);   // six shots, then the reload spin ignores the seventh
        Assert.Contains("Canvas/eldavioFailPanel", screens[4]);
        Assert.Contains("eldavioLevelText: 第1关", screens[5]);
        Assert.Contains("eldavioBulletCountText: 剩余子弹：10", screens[5]);
    }
}
