/*
 * Opens training panels in MainScene for a signed-in user whose panels the TrServerRun configures
 * per key. It checks that panels with no minutes, or with today's minutes used up, show a mask and
 * do not load their games. It also checks that a weekly_random panel shows the number of games it
 * is set to.
 */
using System.Linq;
using Xunit;

public class PanelTests
{
    /// <summary>
    /// Signs in on the server, then plays MainScene for 4 s with a fresh data directory and the
    /// user set before the scene starts.
    /// </summary>
    static string Run(TrServerRun server, params string[] input)
    {
        var (user, cookie) = server.SignedIn();
        return HostRun.RunIn(HostRun.NewDataDir(), () => TrUserManager.Instance.SetUser(user, cookie), "MainScene", 4, input);
    }

    [Fact]
    public void PanelsShowTheirServerMinutesAsMasksAndRefuseToLaunch()
    {
        using var server = new TrServerRun();
        // Zero minutes closes a panel; rongheshi is left unset, so it stays open.
        server.Server.SetPanel(7, "naoshijue", 0);
        server.Server.SetPanel(7, "litishi", 0);
        var output = Run(server, "1 click startTrainingButton", "1.2 click litishiButton", "1.3 screen", "1.4 click rongheshiButton", "1.5 screen",
            "1.6 click naoshijueButton", "2 click dormetoButton", "3 screen");
        var shown = output.Split("== screen");
        Assert.Contains("MainCanvas/LitiPanel/PanelMask_Fallback/MessageText: 该训练项目暂未开放", shown[1]);
        // The rongheshi panel, which has no setting, shows no closed mask.
        Assert.DoesNotContain("暂未开放", shown[2]);
        Assert.Contains("MainCanvas/NaoshijuePanel/PanelMask_Fallback/MessageText: 该训练项目暂未开放", shown[3]);
        // A game button in a closed panel loads no scene.
        Assert.DoesNotContain("== scene dormeto", output);
    }

    [Fact]
    public void UsedUpMinutesRefuseAndWeeklyRandomShowsSceneCountGames()
    {
        using var server = new TrServerRun();
        server.Server.SetPanel(7, "naoshijue", 30, "weekly_random", 1);
        var (user, _) = server.SignedIn();
        // Posting 30 minutes of usage against a 30-minute limit leaves none for today.
        server.PostPanelUsage(user, "naoshijue", 30);
        var output = Run(server, "1 click startTrainingButton", "1.5 click naoshijueButton", "2 click dormetoButton", "2 click yuzhoudazhanButton", "3 screen");
        var screen = output.Split("== screen")[1];
        // The escaped backslash matches a literal backslash-n in the dumped text, not a line
        // break.
        Assert.Contains("今日训练时间已用完\\n请明天再来", screen);
        // The third path segment is the game's icon object; exactly one panel button's text
        // matches its icon name with Icon removed, so one game shows for a scene count of 1.
        Assert.Single(screen.Split('\n'), l => l.StartsWith("MainCanvas/NaoshijuePanel/") && l.EndsWith("Button/Text: " + l.Split('/')[2].Replace("Icon", "")));
        Assert.DoesNotContain("== scene dormeto", output);
        Assert.DoesNotContain("== scene yuzhoudazhan", output);
    }
}
