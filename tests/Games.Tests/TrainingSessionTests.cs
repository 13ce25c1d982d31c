/*
 * Signs a user in against the test training server, opens a game from its panel in MainScene,
 * plays a minute of wall-clock time and returns, then checks what the server and PlayerPrefs
 * recorded. The shared Play helper runs the real-time player with the user set at the start. The
 * tests vary the server: stopping it to force queuing, starting it again, or giving the panel only
 * one minute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using TrProject.Data;
using UnityEngine;
using Xunit;

/// <summary>Sessions are timed by the wall clock (DateTime), so these runs keep pace with it.</summary>
public class TrainingSessionTests
{
    /// <summary>
    /// Today's date in UTC+8, the format the server's training minutes are looked up by.
    /// </summary>
    static readonly string Today = DateTime.UtcNow.AddHours(8).ToString("yyyy-MM-dd");
    /// <summary>
    /// Starts training, opens the panel and its game, dumps at 4 s and returns at 64 s so a full
    /// minute has passed. It then dumps the confirm dialog, confirms at 65 s and dumps the panel at
    /// 68 s.
    /// </summary>
    static readonly string[] PlayAMinute = { "1 click startTrainingButton", "1.5 click naoshijueButton", "2 click yuzhoudazhanButton",
        "4 screen", "64 click TrReturnButton", "64.5 screen", "65 click confirmButton", "68 screen" };

    static string Play((UserData user, string cookie) signedIn, float seconds, List<Actions.Action> more = null, string data = null)
    {
        var (user, cookie) = signedIn;
        var actions = Actions.Parse(PlayAMinute);
        if (more != null) actions.AddRange(more);
        var output = new StringWriter();
        // RealTime makes the run keep pace with the wall clock; the last argument hands the
        // signed-in user and cookie to TrUserManager.
        new Player(output) { RealTime = true }.Run("MainScene", seconds, actions, data ?? HostRun.NewDataDir(), () => TrUserManager.Instance.SetUser(user, cookie));
        return output.ToString();
    }

    [Fact]
    public void AGameLaunchedFromItsPanelCountsDownAndTheReturnRecordsTheSessionOnce()
    {
        using var server = new TrServerRun();
        var output = Play(server.SignedIn(), 69);
        var shown = output.Split("== screen");
        // The preparation line must appear exactly once in the log.
        Assert.Single(output.Split('\n'), l => l.Contains("准备训练信息: yuzhoudazhan"));
        Assert.Contains("== scene yuzhoudazhan", output);
        Assert.Contains("Canvas/TrReturnButton/countdownText: 29:5", shown[1]);
        Assert.Contains("confirmMessageText: 您已训练 1分", shown[2]);
        Assert.Contains("MainCanvas/NaoshijuePanel\n", shown[3]);
        Assert.Equal(1, server.Server.TrainingMinutes(7, "yuzhoudazhan", Today));
        Assert.Equal(1, server.PanelSetting(7, "naoshijue").UsedMinutes);
        // The panel starts with 30 min = 1800 s; 60 to 70 s of play leaves 1730 to 1740.
        Assert.InRange(PlayerPrefs.GetInt("PanelRemaining_naoshijue"), 1800 - 70, 1800 - 60);
    }

    [Fact]
    public void ASessionEndedWhileTheServerIsDownIsQueuedAndSentOnceItIsBack()
    {
        using var server = new TrServerRun();
        var signedIn = server.SignedIn();
        // Stopped after sign-in, so login succeeds but the end of the session cannot be sent.
        server.Server.Stop();
        // At 70 s, after the 65 s confirm, the record must sit in the pending queue. The server
        // restarts at 71 s, and the rest of the 100 s run gives the queue time to be sent.
        Play(signedIn, 100, new List<Actions.Action>
        {
            new Actions.Action { At = 70, Run = _ => Assert.Contains("yuzhoudazhan", PlayerPrefs.GetString("PendingSyncData")) },
            new Actions.Action { At = 71, Run = _ => server.Server.Start() },
        });
        Assert.Equal(1, server.Server.TrainingMinutes(7, "yuzhoudazhan", Today));
        Assert.DoesNotContain("yuzhoudazhan", PlayerPrefs.GetString("PendingSyncData"));
    }

    [Fact]
    public void AGameThatRunsThePanelOutEndsItsSessionOnceAndSendsItsMinute()
    {
        using var server = new TrServerRun();
        // The panel gets a single minute, which the minute of play uses up.
        server.Server.SetPanel(7, "naoshijue", 1);
        var output = Play(server.SignedIn(), 69);
        Assert.Contains("Canvas/TrReturnButton/countdownText: 时间已用完", output.Split("== screen")[2]);
        Assert.Single(output.Split('\n'), l => l.Contains("结束面板训练: naoshijue"));
        var panel = server.PanelSetting(7, "naoshijue");
        // One minute used and none left.
        Assert.Equal((1, 0), (panel.UsedMinutes, panel.RemainingMinutes));
    }

    [Fact]
    public void ARecordQueuedWhenTheAppClosedWaitsForTheNextSignInAndIsThenSent()
    {
        using var server = new TrServerRun();
        var signedIn = server.SignedIn();
        server.Server.Stop();
        var data = HostRun.NewDataDir();
        // Both runs share this data dir, so what the first run saved is read by the second.
        Play(signedIn, 70, data: data);
        server.Server.Start();
        // A new run signs in through the login form; afterwards the queued minute must be on the
        // server and no exception in the output.
        var output = HostRun.RunIn(data, null, "MainScene", 3,
            "0.5 type accountInput 13911112222", "0.6 type passwordInput pw7", "0.7 click agreementToggle", "1 click loginButton");
        Assert.DoesNotContain("Exception", output);
        Assert.Equal(1, server.Server.TrainingMinutes(7, "yuzhoudazhan", Today));
    }
}
