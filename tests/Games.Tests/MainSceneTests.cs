/*
 * Runs MainScene against a TrServerRun to test login refusals, a paid-up login, the saved login on
 * the next start, and the main screen's records. Each test disposes its server through using.
 * Screen(output, i) picks the i-th dump. The last test builds its actions itself so that one step
 * can post server data mid-run, and it passes a setup callback that signs the user in before the
 * scene plays.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainSceneTests
{
    /// <summary>
    /// Adds one because the text before the first marker is index 0.
    /// </summary>
    static string Screen(string output, int i) => output.Split("== screen")[i + 1];

    [Fact]
    public void LoginRefusesEmptyFieldsUntickedAgreementWrongPasswordAndAnAccountNotPaidUp()
    {
        using var server = new TrServerRun();
        // Each attempt fills in one more field or tick, so each refusal message is the first check
        // that still fails.
        var output = HostRun.Run("MainScene", 5,
            "0.5 click loginButton", "0.6 screen",
            "1 type accountInput 13800000000", "1.2 click loginButton", "1.3 screen",
            "1.5 type passwordInput wrong", "1.7 click loginButton", "1.8 screen",
            "2.2 click agreementToggle", "2.4 click loginButton", "2.5 screen",
            "3 type passwordInput 123456", "3.2 click loginButton", "3.3 screen");
        Assert.Contains("errorText: 请输入账号", Screen(output, 0));
        Assert.Contains("errorText: 请输入密码", Screen(output, 1));
        Assert.Contains("errorText: 请先阅读并同意用户协议和隐私政策", Screen(output, 2));
        Assert.Contains("errorText: 账号或密码错误", Screen(output, 3));
        // The default account's password is accepted, but the account is not paid up, so the login
        // is refused.
        Assert.Contains("errorText: 账号已过期，请联系客服续费", Screen(output, 4));
        // The refused login never opens the main canvas.
        Assert.DoesNotContain("MainCanvas", Screen(output, 5));
    }

    [Fact]
    public void APaidUpLoginOpensTheMainScreenAndTheNextStartFillsTheSavedLogin()
    {
        using var server = new TrServerRun();
        var account = server.AddPaidAccount(7, "13911112222", "pw7");
        // The same data directory is used for both runs, so the second run sees what the first run
        // saved.
        var data = HostRun.NewDataDir();
        var output = HostRun.RunIn(data, null, "MainScene", 3,
            "0.5 type accountInput 13911112222", "0.6 type passwordInput pw7", "0.7 click agreementToggle", "1 click loginButton");
        Assert.Contains("MainCanvas/expireTimeText: 到期时间：" + account.expire_time, output);
        // After the successful login, the last dump holds no path under the login canvas.
        Assert.DoesNotContain("LoginCanvas/", output.Split("== screen").Last());

        // No actions: the input fields must already hold the account and password saved by the
        // first run.
        HostRun.RunIn(data, null, "MainScene", 1);
        Assert.Equal("13911112222", GameObject.Find("accountInput").GetComponent<InputField>().text);
        Assert.Equal("pw7", GameObject.Find("passwordInput").GetComponent<InputField>().text);
    }

    [Fact]
    public void TheMainScreenShowsTheUsersRecordsRefreshesOpensServiceAndSavesTheUserOnExit()
    {
        using var server = new TrServerRun();
        server.AddPaidAccount(7, "13911112222", "pw7");
        var (user, cookie) = server.Login("13911112222", "pw7");
        // Dates are calendar days at UTC+8, so today, yesterday and three days ago are counted
        // from that zone's midnight.
        var today = DateTime.UtcNow.AddHours(8).Date;
        server.PostTraining(user, cookie, today.ToString("yyyy-MM-dd"), "yuzhoudazhan", 12);
        server.PostTraining(user, cookie, today.AddDays(-1).ToString("yyyy-MM-dd"), "dormeto", 20);
        server.PostTraining(user, cookie, today.AddDays(-3).ToString("yyyy-MM-dd"), "dormeto", 5);
        var actions = Actions.Parse(new[] { "2 click personalButton", "3 screen", "4 click refreshButton", "5 screen",
            "5.5 click serviceButton", "5.6 screen", "6 click serviceExitButton", "6.5 click exitButton" });
        // Posted at 3.5 s, between the first dump at 3 s and the refresh at 4 s, so only the
        // refreshed screen shows the extra game for today.
        actions.Add(new Actions.Action { At = 3.5f, Run = _ => server.PostTraining(user, cookie, today.ToString("yyyy-MM-dd"), "dormeto", 8) });
        var output = new StringWriter();
        new Player(output).Run("MainScene", 10, actions, HostRun.NewDataDir(), () => TrUserManager.Instance.SetUser(user, cookie));
        var shown = output.ToString().Split("== screen");

        Assert.Contains("usernameText: 13911112222", shown[1]);
        Assert.Contains("phoneText: 手机号：13900000000", shown[1]);
        Assert.Contains("remainingDaysText: 剩余100天", shown[1]);
        // Today's 12 minutes, the 20 of yesterday and the 5 of three days ago make 37 in all; only
        // today and yesterday are consecutive, so two days.
        Assert.Contains("todayTrainingText: 已完成12分钟", shown[1]);
        Assert.Contains("dailyTargetText: 今日目标30分钟", shown[1]);
        Assert.Contains("consecutiveDaysText: 连续训练已2天", shown[1]);
        Assert.Contains("totalTrainingTimeText: 累计训练时长37分钟", shown[1]);
        Assert.Equal(15, shown[1].Split('\n').Count(l => l.Contains("/dateText: ")));
        Assert.Contains("durationText: 20分钟", shown[1]);
        Assert.Contains("projectText: yuzhoudazhan、dormeto", shown[2]);
        Assert.Contains("MainCanvas/servicePanel\n", shown[3]);
        Assert.DoesNotContain("MainCanvas/servicePanel\n", shown[4]);
        // The exit button ends the run through Application.Quit, which appears in the output.
        Assert.Contains("Application.Quit()", output.ToString());
        Assert.Contains("13911112222", PlayerPrefs.GetString("OfflineUserData"));
    }
}
