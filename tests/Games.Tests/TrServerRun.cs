/*
 * Starts a training server on a free port and points TrAPIConfig.BaseUrl at it for the test's
 * lifetime. It offers HTTP helpers that post form-encoded data to the server's endpoints: logging
 * in for a session cookie, posting training, panel usage and growth, and reading panel settings
 * and experience back. Calls that need a session take the cookie returned by Login and send it as
 * a Cookie header. Dispose stops the server and clears the base URL, so each test creates one with
 * using.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using TrProject.Config;
using TrProject.Data;
using UnityEngine;

/// <summary>The training-server stand-in on a free loopback port, with the app pointed at it; a test's own calls to it.</summary>
public sealed class TrServerRun : IDisposable
{
    /// <summary>
    /// Started as the instance is built, before the constructor body copies its BaseUrl into the
    /// app config.
    /// </summary>
    public readonly TrServer.Server Server = TrServer.Server.StartOnFreePort();
    readonly HttpClient http = new HttpClient();

    /// <summary>
    /// Every app request made while this object lives goes to the server above.
    /// </summary>
    public TrServerRun() { TrAPIConfig.BaseUrl = Server.BaseUrl; }

    /// <summary>A paid-up account, which only a test may add.</summary>
    public TrServer.Account AddPaidAccount(int id, string username, string password) => Add(new TrServer.Account
    {
        id = id, username = username, password = password, phone = "13900000000", card_type = "年卡", daily_training_minutes = 30,
        expire_time = DateTime.UtcNow.AddHours(8).AddDays(100).ToString("yyyy-MM-dd HH:mm:ss"), created_at = "2026-01-01 08:00:00"
    });
    /// <summary>
    /// Registers the account on the server and hands it back to the caller.
    /// </summary>
    TrServer.Account Add(TrServer.Account a) { Server.AddAccount(a); return a; }

    /// <summary>Logs in over HTTP as the app does; returns the user and the session cookie.</summary>
    public (UserData user, string cookie) Login(string username, string password)
    {
        // Posts the username and password fields; .Result blocks until the reply arrives.
        var resp = http.PostAsync(Server.BaseUrl + "login.php", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = username, ["password"] = password })).Result;
        // Joins the Set-Cookie values and keeps the text before the first ';', the name=value pair
        // without attributes. A reply without Set-Cookie makes GetValues throw.
        var cookie = string.Join("", resp.Headers.GetValues("Set-Cookie")).Split(';')[0];
        // The user is the data field of the body, which JsonUtility maps onto LoginResponse by
        // field name.
        return (JsonUtility.FromJson<LoginResponse>(resp.Content.ReadAsStringAsync().Result).data, cookie);
    }

    public void PostTraining(UserData user, string cookie, string date, string project, int minutes)
    {
        // Each post carries a new request_id GUID, so no two posts share one.
        var req = new HttpRequestMessage(HttpMethod.Post, Server.BaseUrl + "update_training.php")
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["user_id"] = user.id.ToString(), ["request_id"] = Guid.NewGuid().ToString(), ["training_date"] = date,
                ["project_name"] = project, ["training_type"] = "精细刺激训练", ["total_minutes"] = minutes.ToString()
            })
        };
        // The cookie from Login is added by hand, on this request only.
        req.Headers.Add("Cookie", cookie);
        // Send is synchronous; EnsureSuccessStatusCode throws on a non-success status and fails
        // the test.
        http.Send(req).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Panel usage is posted without a cookie, carrying only the user id, panel key and minutes.
    /// </summary>
    public void PostPanelUsage(UserData user, string panelKey, int minutes) =>
        http.PostAsync(Server.BaseUrl + "api/update_panel_usage.php", new FormUrlEncodedContent(new Dictionary<string, string>
        { ["user_id"] = user.id.ToString(), ["panel_key"] = panelKey, ["add_minutes"] = minutes.ToString() })).Result.EnsureSuccessStatusCode();

    /// <summary>
    /// Fetches every panel of the user and picks the one with this key; Single throws if none or
    /// several match.
    /// </summary>
    public PanelSetting PanelSetting(int user, string panelKey) =>
        JsonUtility.FromJson<PanelSettingsResponse>(http.GetStringAsync(Server.BaseUrl + "api/get_panel_settings.php?user_id=" + user).Result).data.panels.Single(p => p.PanelKey == panelKey);

    public void PostGrowth(UserData user, string cookie, int experience)
    {
        var req = new HttpRequestMessage(HttpMethod.Post, Server.BaseUrl + "update_growth.php")
        { Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["user_id"] = user.id.ToString(), ["experience"] = experience.ToString() }) };
        req.Headers.Add("Cookie", cookie);
        http.Send(req).EnsureSuccessStatusCode();
    }

    /// <summary>The experience that get_user_growth.php holds for the user.</summary>
    public int GrowthExperience(UserData user, string cookie)
    {
        var req = new HttpRequestMessage(HttpMethod.Post, Server.BaseUrl + "get_user_growth.php") { Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["user_id"] = user.id.ToString() }) };
        req.Headers.Add("Cookie", cookie);
        var json = http.Send(req).Content.ReadAsStringAsync().Result;
        // Takes the digits after "experience": from the raw JSON with a regex. If the field is
        // missing the group is empty and int.Parse throws.
        return int.Parse(System.Text.RegularExpressions.Regex.Match(json, "\"experience\":(\\d+)").Groups[1].Value);
    }

    /// <summary>
    /// Clears the base URL as well, so a later test cannot reach this stopped server.
    /// </summary>
    public void Dispose() { Server.Dispose(); TrAPIConfig.BaseUrl = null; }
}

public static class TrServerRunExtensions
{
    /// <summary>Signs the paid-up test user in: the user set in code behind the login, as the platform's own tests do.</summary>
    public static (UserData user, string cookie) SignedIn(this TrServerRun server)
    {
        // Account id 7, which the training tests query on the server, with a fixed login.
        server.AddPaidAccount(7, "13911112222", "pw7");
        return server.Login("13911112222", "pw7");
    }
}
