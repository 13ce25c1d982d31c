/*
 * Checks growth experience across the fake server and the device. A finished training session and
 * the daily login each add experience once a day, and the level text and experience slider show
 * it. Stored experience stays with its own account, and a reward earned offline is sent once the
 * game reaches the server again. Each test starts a TrServerRun, logs accounts in, and runs
 * MainScene with a setup that sets the current user before the scene is built.
 */
using System;
using System.IO;
using Host;
using TrProject.Config;
using UnityEngine;
using Xunit;

public class GrowthTests
{
    [Fact]
    public void ATrainedMinuteAndTheDailyLoginGiveTheirRewardsOnceADayAndTheLevelShows()
    {
        using var server = new TrServerRun();
        // The daily target is one minute, so the session in the game from 2 s to 64 s passes it.
        server.AddPaidAccount(7, "13911112222", "pw7").daily_training_minutes = 1;
        var (user, cookie) = server.Login("13911112222", "pw7");
        var actions = Actions.Parse(new[] { "1 click startTrainingButton", "1.5 click naoshijueButton", "2 click yuzhoudazhanButton",
            "64 click TrReturnButton", "65 click confirmButton", "66.5 screen",
            "67 click startTrainingButton", "67.5 click naoshijueButton", "68 click yuzhoudazhanButton", "70 click TrReturnButton", "70.5 click confirmButton" });
        var output = new StringWriter();
        new Player(output) { RealTime = true }.Run("MainScene", 75, actions, HostRun.NewDataDir(), () => TrUserManager.Instance.SetUser(user, cookie));
        var shown = output.ToString().Split("== screen");
        Assert.Contains("MainCanvas/FloatingText: +10", shown[1]);
        Assert.Contains("MainCanvas/LevelText: 等级 1", shown[1]);
        Assert.Equal(30, server.GrowthExperience(user, cookie));       // +20 training, +10 login
        Assert.DoesNotContain("FloatingText", shown[2]);               // the second return gives nothing more
        Assert.Equal(30, TrUserManager.Instance.CurrentUser.Experience);
        // The 30 experience shows as 30/210, about 0.14, compared to two decimal places.
        Assert.Equal(30f / 210f, GameObject.Find("ExpSlider").GetComponent<UnityEngine.UI.Slider>().value, 2);
    }

    [Fact]
    public void ExperienceKeptOnTheDeviceBelongsToItsOwnUser()
    {
        using var server = new TrServerRun();
        var (grown, grownCookie) = server.SignedIn();
        server.PostGrowth(grown, grownCookie, 300);
        (grown, grownCookie) = server.Login("13911112222", "pw7");
        server.Server.AddAccount(new TrServer.Account { id = 8, username = "13922223333", password = "pw8", expire_time = "2099-01-01 00:00:00", daily_training_minutes = 30 });
        var (fresh, freshCookie) = server.Login("13922223333", "pw8");
        // Both runs share this data folder, so any experience the first run keeps on the device is
        // still there when the second user opens the scene.
        var data = HostRun.NewDataDir();
        Assert.Contains("LevelText: 等级 2", HostRun.RunIn(data, () => TrUserManager.Instance.SetUser(grown, grownCookie), "MainScene", 1, "0.5 screen"));
        Assert.Contains("LevelText: 等级 1", HostRun.RunIn(data, () => TrUserManager.Instance.SetUser(fresh, freshCookie), "MainScene", 1, "0.5 screen"));
    }

    [Fact]
    public void ExperienceGainedOfflineOutlivesTheNextLoginOnline()
    {
        using var server = new TrServerRun();
        var (user, cookie) = server.SignedIn();
        var data = HostRun.NewDataDir();
        // BaseUrl is static, so the online value is saved here and put back before the login run.
        string online = TrAPIConfig.BaseUrl;
        HostRun.RunIn(data, () => { TrAPIConfig.BaseUrl = "http://127.0.0.1:9/"; TrUserManager.Instance.SetUser(user, cookie); }, "MainScene", 8,
            "1 click startTrainingButton", "1.5 click naoshijueButton", "2 click yuzhoudazhanButton", "3 click TrReturnButton", "3.5 click confirmButton");
        TrAPIConfig.BaseUrl = online;
        // There is no setup here: the user signs in through the login form, and this time it
        // reaches the server.
        HostRun.RunIn(data, null, "MainScene", 3,
            "0.5 type accountInput 13911112222", "0.6 type passwordInput pw7", "0.7 click agreementToggle", "1 click loginButton");
        Assert.Equal(10, server.GrowthExperience(user, cookie));    // the offline login reward reaches the server
    }
}
