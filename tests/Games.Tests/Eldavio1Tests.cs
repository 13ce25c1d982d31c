using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class Eldavio1Tests
{
    [Fact]
    public void AMissCostsABulletATimedHitClearsLevelOneAndTenMissesFailLevelTwo()
    {
        var fire = new[] { 7.5, 7.7, 7.9, 8.1, 8.3, 8.5, 9, 10.6, 10.7, 10.8, 10.9 }.Select(t => $"{t} click eldavioFireButton");
        var output = HostRun.Run("eldavio1", 13, new[] { "0.5 click eldavioStartButton", "1 click eldavioFireButton", "1.2 mouse 1500 300", "1.5 screen",
            "5.9 click eldavioFireButton", "6.5 screen", "7 click eldavioNextLevelButton", "9.5 screen", "12 screen", "12.5 click eldavioRestartButton" }.Concat(fire).ToArray());
        var screens = Regex.Split(output, "== screen").Skip(1).ToArray();
        Assert.Contains("eldavioBulletCountText: 剩余子弹：8", screens[0]);       // a click on the field, through the HUD, fires too
        Assert.Contains("Canvas/eldavioWinPanel", screens[1]);
        Assert.Contains("eldavioLevelText: 第2关", screens[2]);
        Assert.Contains("eldavioBulletCountText: 剩余子弹：4", screens[2]);   // six shots, then the reload spin ignores the seventh
        Assert.Contains("Canvas/eldavioFailPanel", screens[3]);
        Assert.Contains("eldavioLevelText: 第1关", screens[4]);
        Assert.Contains("eldavioBulletCountText: 剩余子弹：10", screens[4]);
    }
}
