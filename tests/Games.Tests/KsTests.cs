using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class KsTests
{
    [Fact]
    public void TheHeavierSideGetsACheckTheLighterACrossAndTapsBeforeARoundStandsAreIgnored()
    {
        // seeded rounds: 3 left and 4 right, then 3 left and 2 right; each tap before its round stands would have judged the old one
        var output = HostRun.Run("Ks", 9, "0.5 click startButton", "0.8 click leftAnimalButton", "0.9 screen", "1.5 click rightAnimalButton", "1.7 screen",
            "3.7 click rightAnimalButton", "4.5 click rightAnimalButton", "4.7 screen", "7.5 key Escape", "8 screen", "8.5 click startButton");
        var screens = Regex.Split(output, "== screen").Skip(1).ToArray();
        Assert.DoesNotContain("successImage", screens[0]);
        Assert.DoesNotContain("failImage", screens[0]);
        Assert.Contains("Canvas/gamePanel/successImage", screens[1]);
        Assert.Contains("Canvas/gamePanel/failImage", screens[2]);
        Assert.DoesNotContain("successImage", screens[2]);
        Assert.Contains("Canvas/startPanel", screens[3]);
        Assert.Contains("Canvas/gamePanel", screens[4]);
    }
}
