using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LsTests
{
    static int Count(string screen, string path) => Regex.Matches(screen, "^" + Regex.Escape(path) + "$", RegexOptions.Multiline).Count;

    [Fact]
    public void ChargesScoreByKindMissilesTakeHeartsToTheEndAndARestartRefillsTheBombs()
    {
        var output = HostRun.Run("Ls", 14.5f, "0.5 click startButton", "4.4 click fireButton", "11 key RightArrow 0.84",
            "11 click fireButton", "11.1 click fireButton", "11.2 click fireButton", "11.3 click fireButton", "11.4 click fireButton",
            "11.5 click fireButton", "12 screen", "13 screen", "13.5 click restartButton", "14 click fireButton");
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/gamePanel/scoreText: 800", screens[1]);
        Assert.Equal(1, Count(screens[1], "Canvas/livesContainer/Heart(Clone)"));
        Assert.Contains("Canvas/gameOverPanel", screens[2]);
        Assert.Contains("Canvas/gamePanel/scoreText: 0", screens[3]);
        Assert.Equal(3, Count(screens[3], "Canvas/livesContainer/Heart(Clone)"));
        Assert.Equal(4, Object.FindObjectOfType<LsPlayer>().GetCurrentBombCount());
        Assert.Equal(4, Count(screens[3], "Canvas/bombsContainer/BombIcon(Clone)"));
    }
}
