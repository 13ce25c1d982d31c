/*
 * Drives the Bf scene, and once MainScene, through HostRun timelines of timed clicks, drags and
 * "screen" dumps, then checks the dumped UI text, the JSON kept under "BfVideoHistory" in
 * PlayerPrefs, and objects still in the scene after the run returns. Picked makes the file the
 * open-file dialog will answer with. Screens cuts the output into dumps. Entry and Entries build
 * and count history records. Tests that need a stored history pass a setup lambda to
 * HostRun.RunIn, so the history is written before the scene reads it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class BfTests
{
    // the open-file dialog's stand-in (host/native/comdlg32.c) answers with the file that COMDLG32_FILE names; it reads
    // the process's own environment, which Environment.SetEnvironmentVariable leaves alone here
    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
    /// <summary>
    /// Makes a file with a space and non-ASCII characters in its name in a fresh data dir and
    /// points COMDLG32_FILE at it; overwrite 1 replaces a path a previous test left set. The path
    /// is returned for comparison with the player URL and the history.
    /// </summary>
    static string Picked()
    {
        var file = Path.Combine(HostRun.NewDataDir(), "儿歌 01.mp4");
        File.WriteAllText(file, "video");
        setenv("COMDLG32_FILE", file, 1);
        return file;
    }
    /// <summary>
    /// Text before the first marker is log, not a dump, so Skip(1) makes s[0] the first dump; e.g.
    /// "log== screen A== screen B" gives ["A", "B"].
    /// </summary>
    static string[] Screens(string output) => output.Split("== screen").Skip(1).ToArray();
    /// <summary>
    /// Counts the "videoPath" keys in the stored JSON, one per history record.
    /// </summary>
    static int Entries() => Regex.Matches(PlayerPrefs.GetString("BfVideoHistory"), "\"videoPath\"").Count;
    static string Entry(string path) => $"{{\"videoPath\":\"{path}\",\"videoName\":\"{Path.GetFileName(path)}\",\"playTime\":\"2026-01-01 08:00\"}}";

    [Fact]
    public void TheStartPanelOpensTheLocalAndOnlinePanelsAndBackReturns()
    {
        // Four screen commands yield five dumps; the last has no command of its own and is taken
        // at the end of the run, after BackButton at 3.7 s.
        var s = Screens(HostRun.Run("Bf", 4, "0.5 screen", "1 click LocalVideoButton", "1.5 screen", "2 click BackToModeSelectButton", "2.5 screen",
            "3 click OnlineVideoButton", "3.5 screen", "3.7 click BackButton"));
        // The trailing "\n" matches the panel's own line only, not child paths such as
        // "Canvas/StartPanel/…".
        Assert.Contains("Canvas/StartPanel\n", s[0]);
        Assert.Contains("Canvas/SelectPanel\n", s[1]);
        Assert.DoesNotContain("Canvas/StartPanel\n", s[1]);
        Assert.Contains("Canvas/StartPanel\n", s[2]);
        Assert.Contains("Canvas/WebViewPanel\n", s[3]);
        Assert.Contains("Canvas/StartPanel\n", s[4]);
        Assert.DoesNotContain("Canvas/WebViewPanel\n", s[4]);
    }

    [Fact]
    public void APickedFileJoinsTheTwentyEntryHistoryFirstAnEntryPlaysAndDeleteRemovesOne()
    {
        var file = Picked();
        // old0 comes first and old19 last, so a list capped at twenty must drop old19 when the
        // picked file is added in front.
        var old = Enumerable.Range(0, 20).Select(i => $"file:///videos/old{i}.mp4").ToArray();
        var output = HostRun.RunIn(HostRun.NewDataDir(), () => PlayerPrefs.SetString("BfVideoHistory", "{\"histories\":[" + string.Join(",", old.Select(Entry)) + "]}"),
            "Bf", 6, "0.5 click LocalVideoButton", "1 click OpenVideoButton", "2 click BackButton", "3 screen",
            "3.5 click PlayButton", "4 click BackButton", "5 click DeleteButton", "5.8 screen");
        var s = Screens(output);
        // Twenty names after the pick, not twenty-one, and the first one listed is the picked
        // file.
        Assert.Equal(20, Regex.Matches(s[0], "VideoNameText: ").Count);
        Assert.Contains("VideoNameText: 儿歌 01.mp4", s[0].Split('\n').First(l => l.Contains("VideoNameText")));
        Assert.DoesNotContain("old19", PlayerPrefs.GetString("BfVideoHistory"));
        Assert.Equal("file://" + file, UnityEngine.Object.FindObjectOfType<VideoPlayer>().url);
        // The delete at 5 s removed the first record, the picked file, which leaves old0 at the
        // top of the list.
        Assert.Equal(19, Entries());
        Assert.DoesNotContain(file, PlayerPrefs.GetString("BfVideoHistory"));
        Assert.Contains("VideoNameText: old0.mp4", s[1].Split('\n').First(l => l.Contains("VideoNameText")));
    }

    [Fact]
    public void APickedFilePlaysOnTheGameClockPausesSeeksAndEndsBesideTheTurningGrating()
    {
        Picked();
        // The drag to x 1440 at 7 s seeks to 00:46 by the 8.1 s dump; the remaining 14 s end
        // before 23.5 s (8.1 + 14 = 22.1), which is why that dump shows the finished status.
        var s = Screens(HostRun.Run("Bf", 24, "0.5 click LocalVideoButton", "1 click OpenVideoButton", "3.1 screen",
            "3.5 click PlayPauseButton", "4.1 screen", "6.1 screen", "6.5 click PlayPauseButton", "7 drag ProgressSlider 1440 20", "8.1 screen", "23.5 screen"));
        Assert.Contains("TimeText: 00:01 / 01:00", s[0]);
        Assert.Contains("StatusText: 已暂停", s[1]);
        Assert.Contains("TimeText: 00:02 / 01:00", s[2]);
        Assert.Contains("StatusText: 正在播放", s[3]);
        Assert.Contains("TimeText: 00:46 / 01:00", s[3]);
        Assert.Contains("StatusText: 播放完成", s[4]);
        // At the end of the video the progress slider is back at 0.
        Assert.Equal(0f, GameObject.Find("ProgressSlider").GetComponent<Slider>().value);
        var grating = UnityEngine.Object.FindObjectOfType<BfRasterPanel>();
        Assert.Equal("图片4 (4/8)", grating.GetCurrentImageInfo());
        Assert.NotEqual(0f, GameObject.Find("DisplayImage").transform.eulerAngles.z);
    }

    [Fact]
    public void AMissingFileShowsTheErrorAndReturnsToTheSelectPanel()
    {
        // The stored record points to a file that does not exist. Playing it puts the error in the
        // play panel by 2 s, and by 12.5 s the scene is back on SelectPanel with the load failure
        // shown there.
        var output = HostRun.RunIn(HostRun.NewDataDir(), () => PlayerPrefs.SetString("BfVideoHistory", "{\"histories\":[" + Entry("file:///videos/gone.mp4") + "]}"),
            "Bf", 13, "0.5 click LocalVideoButton", "1.5 click PlayButton", "2 screen", "12.5 screen");
        var s = Screens(output);
        Assert.Contains("PlayPanel/LocalVideoRoot/StatusText: 播放错误: Can't play movie [file:///videos/gone.mp4]", s[0]);
        Assert.Contains("Canvas/SelectPanel\n", s[1]);
        Assert.Contains("SelectPanel/StatusText: 视频加载失败: Can't play movie [file:///videos/gone.mp4]", s[1]);
    }

    [Fact]
    public void AnOnlineLinkOpensItsAddressAndRefreshOpensItAgain()
    {
        var output = HostRun.Run("Bf", 3, "0.5 click OnlineVideoButton", "1 click DianyingButton", "1.5 screen", "2 click RefreshButton");
        // Regex.Escape keeps the parentheses and dots literal; two matches mean one open from the
        // link and one from Refresh.
        Assert.Equal(2, Regex.Matches(output, Regex.Escape("Application.OpenURL(https://example.com/dianying)")).Count);
        Assert.Contains("WebViewPanel/StatusText: 已在系统浏览器中打开网页", Screens(output)[0]);
    }

    [Fact]
    public void ComingBackFromMainSceneKeepsTheStoredHistoryAndSkipsThePanelCountdown()
    {
        var file = Picked();
        // The test server lives for the whole test and is disposed at its end. Account 7 is paid,
        // so the login can reach the training menu and Bf.
        using var server = new TrServerRun();
        server.AddPaidAccount(7, "13911112222", "pw7");
        var output = HostRun.Run("MainScene", 16, "0.5 type accountInput 13911112222", "0.6 type passwordInput pw7", "0.7 click agreementToggle",
            "1 click loginButton", "2.5 click startTrainingButton", "3 click jingxicijiButton", "4 click BfButton", "5 click LocalVideoButton",
            "6 click OpenVideoButton", "8 click TrReturnButton", "8.5 click confirmButton", "12.5 click startTrainingButton", "13 click jingxicijiButton", "14 click BfButton");
        // Two scene markers show Bf was entered, left through TrReturnButton and confirmButton,
        // and entered again.
        Assert.Equal(2, Regex.Matches(output, "== scene Bf").Count);
        Assert.Contains(file, PlayerPrefs.GetString("BfVideoHistory"));
        // The private flag is read by name through Host.Kit.Get on the TrReturnButton left in the
        // scene.
        Assert.True((bool)Host.Kit.Get(UnityEngine.Object.FindObjectOfType<TrReturnButton>(), "skipCountdownForScene"));
    }
}
