// Stand-in for the training server (login.php, training records, growth, panel settings and usage, the update
// check) on loopback: a plain HTTP program that answers from what it was sent and what it holds in memory.
// It holds no paid-up account; only a test's own call (AddAccount) adds one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace TrServer
{
    /// <summary>
    /// An HttpListener, served by one background thread, takes each request and merges the form
    /// body and then the query string into one map, where a query key overwrites a body key with
    /// the same name. Routing is on the trimmed path while the gate lock is held, and the
    /// test-facing setters take the same lock. The empty path, login, panel usage, panel settings
    /// and the update check answer without a session. The other routes need a cookie whose first
    /// part maps to the user_id that was sent. An exception becomes a 500 reply, and an unknown
    /// path with a valid session becomes a 404.
    /// </summary>
    public class Account
    {
        public int id { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string phone { get; set; }
        public string expire_time { get; set; }
        public string created_at { get; set; }
        public int daily_training_minutes { get; set; }
        public string card_type { get; set; }
    }

    public class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly List<Account> accounts = new List<Account>();
        readonly JsonArray panelDefaults;
        readonly JsonObject version;
        readonly Dictionary<string, int> sessions = new Dictionary<string, int>();                       // cookie -> user id
        readonly Dictionary<(int user, string project, string date), (string type, int minutes)> training = new();
        readonly HashSet<string> requestIds = new HashSet<string>();
        readonly Dictionary<int, (int experience, int level)> growth = new Dictionary<int, (int, int)>();
        readonly HashSet<(int user, string date, string type)> rewards = new HashSet<(int, string, string)>();
        readonly Dictionary<(int user, string key, string date), int> panelUsage = new Dictionary<(int, string, string), int>();
        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        public Server(int port, string dataFile)
        {
            Port = port;
            var data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            accounts.AddRange(data["accounts"].Deserialize<List<Account>>());
            panelDefaults = data["panels"].AsArray();
            version = data["version"].AsObject();
            listener.Prefixes.Add(BaseUrl);
        }

        /// <summary>Starts a server on a free loopback port with the data file beside the program.</summary>
        public static Server StartOnFreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start(); int port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
            var s = new Server(port, Path.Combine(AppContext.BaseDirectory, "server-data.json"));
            s.Start();
            return s;
        }

        /// <summary>Adds an account (a test's own call: the only way a paid-up account comes to exist).</summary>
        public void AddAccount(Account account) { lock (gate) accounts.Add(account); }

        /// <summary>Sets a user's daily minutes and scene mode for one panel (as the server's admin does).</summary>
        public void SetPanel(int user, string panelKey, int dailyMinutes, string sceneMode = "all", int sceneCount = 0)
        {
            lock (gate) panelOverrides[(user, panelKey)] = new JsonObject { ["PanelKey"] = panelKey, ["DailyMinutes"] = dailyMinutes, ["SceneMode"] = sceneMode, ["SceneCount"] = sceneCount };
        }
        readonly Dictionary<(int user, string key), JsonObject> panelOverrides = new Dictionary<(int, string), JsonObject>();

        /// <summary>Sets the version data that the update check answers from (as the server's admin does).</summary>
        public void SetVersion(string latestVersion, bool isForceUpdate) { lock (gate) { version["latestVersion"] = latestVersion; version["isForceUpdate"] = isForceUpdate; } }

        /// <summary>Training minutes held for a user, project and day.</summary>
        public int TrainingMinutes(int user, string project, string date) { lock (gate) return training.TryGetValue((user, project, date), out var t) ? t.minutes : 0; }

        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }
        /// <summary>Stops answering (as a server that is down) and keeps what it holds; Start answers again.</summary>
        public void Stop() => listener.Stop();
        public void Dispose() { try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { } }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception ex) { Reply(ctx, 500, new JsonObject { ["success"] = false, ["message"] = ex.Message }); }
            }
        }

        static string Today => DateTime.UtcNow.AddHours(8).ToString("yyyy-MM-dd");

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var form = new Dictionary<string, string>();
            foreach (var part in new StreamReader(req.InputStream).ReadToEnd().Split('&', StringSplitOptions.RemoveEmptyEntries).Concat((req.Url.Query.TrimStart('?')).Split('&', StringSplitOptions.RemoveEmptyEntries)))
            {
                var kv = part.Split('=', 2);
                form[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
            }
            string F(string k) => form.TryGetValue(k, out var v) ? v : "";
            int I(string k) => int.TryParse(F(k), out var v) ? v : 0;
            string path = req.Url.AbsolutePath.Trim('/');
            lock (gate)
            {
                switch (path)
                {
                    case "": Reply(ctx, 200, new JsonObject { ["success"] = true, ["message"] = "ok" }); return;
                    case "login.php": Login(ctx, F("username"), F("password")); return;
                    case "api/update_panel_usage.php":
                        {
                            var key = (I("user_id"), F("panel_key"), Today);
                            panelUsage[key] = panelUsage.GetValueOrDefault(key) + I("add_minutes");
                            Reply(ctx, 200, Ok("已记录")); return;
                        }
                    case "api/get_panel_settings.php": Reply(ctx, 200, Ok(null, PanelSettings(I("user_id")))); return;
                    case "check_update.php": Reply(ctx, 200, Ok(null, UpdateInfo(F("current_version")))); return;
                }
                // the rest needs the session of the user it names
                int user = I("user_id");
                var cookie = req.Headers["Cookie"] ?? "";
                if (!sessions.TryGetValue(cookie.Split(';')[0].Trim(), out int sessionUser) || sessionUser != user)
                {
                    Reply(ctx, 401, new JsonObject { ["success"] = false, ["message"] = "未登录或会话已过期" }); return;
                }
                switch (path)
                {
                    case "update_training.php":
                        {
                            if (requestIds.Add(F("request_id")))
                            {
                                var key = (user, F("project_name"), F("training_date"));
                                training[key] = (F("training_type"), (training.TryGetValue(key, out var t) ? t.minutes : 0) + I("total_minutes"));
                            }
                            Reply(ctx, 200, Ok("训练记录已保存")); return;
                        }
                    case "get_training_records.php":
                        {
                            var records = new JsonArray(training.Where(t => t.Key.user == user).OrderByDescending(t => t.Key.date)
                                .Select(t => (JsonNode)new JsonObject { ["TrainingDateStr"] = t.Key.date, ["ProjectName"] = t.Key.project, ["TrainingType"] = t.Value.type, ["Duration"] = t.Value.minutes }).ToArray());
                            Reply(ctx, 200, Ok(null, new JsonObject { ["records"] = records })); return;
                        }
                    case "get_user_growth.php":
                        {
                            var g = growth.GetValueOrDefault(user, (0, 1));
                            Reply(ctx, 200, Ok(null, new JsonObject { ["experience"] = g.Item1, ["level"] = g.Item2 })); return;
                        }
                    case "update_growth.php": Growth(ctx, user, F, I); return;
                }
            }
            Reply(ctx, 404, new JsonObject { ["success"] = false, ["message"] = "接口不存在" });
        }

        void Login(HttpListenerContext ctx, string username, string password)
        {
            var acc = accounts.FirstOrDefault(a => a.username == username);
            if (acc == null || acc.password != password)
            {
                Reply(ctx, 200, new JsonObject { ["success"] = false, ["message"] = "账号或密码错误" }); return;
            }
            var token = Guid.NewGuid().ToString("N");
            sessions["PHPSESSID=" + token] = acc.id;
            ctx.Response.Headers.Add("Set-Cookie", $"PHPSESSID={token}; path=/; HttpOnly");
            var user = JsonSerializer.SerializeToNode(acc).AsObject();
            user.Remove("password");
            var g = growth.GetValueOrDefault(acc.id, (0, 1));
            user["experience"] = g.Item1; user["level"] = g.Item2;
            user["panel_settings"] = PanelSettings(acc.id)["panels"].DeepClone();
            Reply(ctx, 200, Ok("登录成功", user));
        }

        JsonObject PanelSettings(int user)
        {
            var panels = new JsonArray();
            foreach (var p in panelDefaults)
            {
                var o = (panelOverrides.GetValueOrDefault((user, (string)p["PanelKey"])) ?? p).DeepClone().AsObject();
                int daily = (int)o["DailyMinutes"], used = panelUsage.GetValueOrDefault((user, (string)o["PanelKey"], Today));
                o["UsedMinutes"] = used; o["RemainingMinutes"] = Math.Max(0, daily - used);
                panels.Add(o);
            }
            var today = DateTime.UtcNow.AddHours(8).Date;
            return new JsonObject { ["user_id"] = user, ["today"] = Today, ["week_start"] = today.AddDays(-(((int)today.DayOfWeek + 6) % 7)).ToString("yyyy-MM-dd"), ["panels"] = panels };
        }

        JsonObject UpdateInfo(string current)
        {
            string latest = (string)version["latestVersion"];
            bool newer = Version.TryParse(current, out var cur) && Version.TryParse(latest, out var lat) && lat > cur;
            return new JsonObject
            {
                ["hasUpdate"] = newer, ["latestVersion"] = latest, ["updateContent"] = (string)version["updateContent"],
                ["downloadUrl"] = BaseUrl + (string)version["downloadPath"], ["webUrl"] = BaseUrl, ["isForceUpdate"] = (bool)version["isForceUpdate"],
                ["fileSize"] = (long)version["fileSize"], ["fileSizeMb"] = Math.Round((long)version["fileSize"] / 1048576.0, 2)
            };
        }

        static readonly int[] Thresholds = { 0, 210, 840, 1740, 3240, 5340, 8040, 12240, 17640, 28440 };
        static int LevelOf(int exp) { int level = 1; for (int i = 0; i < Thresholds.Length; i++) if (exp >= Thresholds[i]) level = i + 1; return level; }

        void Growth(HttpListenerContext ctx, int user, Func<string, string> F, Func<string, int> I)
        {
            if (F("check_date") != "")
            {
                bool has = rewards.Contains((user, F("check_date"), F("reward_type")));
                Reply(ctx, 200, Ok(null, new JsonObject { ["hasReceived"] = has, ["rewardType"] = F("reward_type"), ["checkDate"] = F("check_date") })); return;
            }
            var g = growth.GetValueOrDefault(user, (0, 1));
            // a reward record marks the day's reward as received; the experience itself comes with the app's own sync
            if (F("reward_date") != "") rewards.Add((user, F("reward_date"), F("reward_type")));
            else g = (I("experience"), LevelOf(I("experience")));
            growth[user] = g;
            int next = g.Item2 < Thresholds.Length ? Thresholds[g.Item2] : Thresholds[^1];
            Reply(ctx, 200, Ok("成长数据已更新", new JsonObject { ["level"] = g.Item2, ["experience"] = g.Item1, ["RequiredExp"] = Math.Max(0, next - g.Item1) }));
        }

        static JsonObject Ok(string message, JsonNode data = null) => new JsonObject { ["success"] = true, ["message"] = message ?? "", ["data"] = data };

        static void Reply(HttpListenerContext ctx, int status, JsonObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes);
            ctx.Response.Close();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            for (int i = 0; i < args.Length; i++) if (args[i] == "--port") port = int.Parse(args[++i], CultureInfo.InvariantCulture);
            using var server = new Server(port, Path.Combine(AppContext.BaseDirectory, "server-data.json"));
            server.Start();
            Console.WriteLine($"TrServer listening on {server.BaseUrl}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
