using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GyTests
{
    // level 1 as host/input/Gy.txt plays it: a locked level, a swap without a match, a restart, then the matches;
    // grid cell (x, y) at screen (710 + 100 x, 90 + 100 y)
    static readonly string[] Level1 = { "0.5 click startButton", "1 click Level2", "1.5 click Level1", "2 mouse 710 90", "2.3 mouse 710 190",
        "2.8 screen", "3 click restartButton", "4.5 mouse 910 390", "4.7 mouse 1010 390", "5.5 mouse 910 290", "5.7 mouse 910 390",
        "6.7 mouse 810 90", "6.9 mouse 910 90" };
    // and its last match: the victory, with level 2 due 1.5 s later
    static readonly string[] Won = Level1.Concat(new[] { "7.7 mouse 910 390", "7.9 mouse 1010 390" }).ToArray();

    [Fact]
    public void MatchesCastSkillsThatClearTheWavesForTheNextLevelAndNoHealthLeftEndsIt()
    {
        var output = HostRun.Run("Gy", 28, Won.Concat(new[] { "9 screen", "11 screen",
            "21 screen", "24 screen", "24.5 click retryButton", "25 screen", "26 click TrReturnButton", "26.5 click confirmButton" }).ToArray());
        var screens = output.Split("== screen");
        // level 2 was locked; the swap without a match went back: (0,0) and (0,1) are listed first
        Assert.Contains("levelText: 第1关 初次遭遇", screens[1]);
        var grid = screens[1].Split('\n').Where(l => l.Contains("/Grid/")).ToList();
        Assert.EndsWith("/Grid/Hurricane", grid[0]);
        Assert.EndsWith("/Grid/Water", grid[1]);
        Assert.Contains("victoryText: 胜利！", screens[2]);
        Assert.Equal(2, PlayerPrefs.GetInt("MaxUnlockedLevel"));
        Assert.Contains("levelText: 第2关 小试牛刀", screens[3]);
        Assert.Contains("healthText: 生命: 60/100", screens[4]);
        Assert.Contains("defeatText: 失败", screens[5]);
        Assert.Contains("healthText: 生命: 100/100", screens[6]);
        Assert.Contains("levelText: 第2关", screens[6]);
        Assert.Contains("== scene MainScene", output);
    }

    [Fact]
    public void ARestartSendsTheWaveAgainAndAHurricaneHitsAnEnemyOnce()
    {
        HostRun.Run("Gy", 7.5f, Level1);
        Assert.Equal(GyGameManager.GameState.InGame, GyGameManager.Instance.GetCurrentState());
        Assert.False(PlayerPrefs.HasKey("MaxUnlockedLevel"));
        // the cascade's Hurricane (30) met the second enemy (40) once
        var alive = Object.FindObjectsOfType<GyEnemy>().Where(e => !e.IsDead()).ToList();
        Assert.Equal(10, Assert.Single(alive).currentHealth);
    }

    [Fact]
    public void BackOnTheVictoryPanelStaysOnLevelSelectWithoutTheNextLevelStartingLater()
    {
        HostRun.Run("Gy", 11.5f, Won.Append("9 key Escape").ToArray());
        Assert.Equal(GyGameManager.GameState.LevelSelect, GyGameManager.Instance.GetCurrentState());
    }

    [Fact]
    public void ReloadingTheSceneKeepsTheUnlockedLevelsThatTheDuplicateManagerNeverLoaded()
    {
        HostRun.Run("Gy", 9, Won);
        // the scene loads in one frame, its duplicate manager is destroyed in the next
        SceneManager.LoadScene("Gy");
        Runtime.Frame(1 / 60f);
        Runtime.Frame(1 / 60f);
        Assert.Equal(2, PlayerPrefs.GetInt("MaxUnlockedLevel"));
    }

    [Fact]
    public void BackDuringALevelEndsItsWavesSoNoDefeatComesOverTheMainMenu()
    {
        HostRun.Run("Gy", 30, "0.5 click startButton", "1 click Level1", "4 key Escape");
        Assert.Equal(GyGameManager.GameState.MainMenu, GyGameManager.Instance.GetCurrentState());
        Assert.Empty(Object.FindObjectsOfType<GyEnemy>());
    }
}
