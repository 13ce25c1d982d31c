/*
 * Runs MainScene against the test server to check the update prompt. A newer version shows its
 * details, and its download button opens the server's URL. Closing the prompt marks the version
 * skipped, so a later check only logs it. A matching version shows no prompt.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class UpdateCheckTests
{
    [Fact]
    public void ANewerVersionShowsUntilClosedAsSkippedAndTheSameVersionShowsNothing()
    {
        // the check runs at the start, while the login screen shows
        using var server = new TrServerRun();
        var data = HostRun.NewDataDir();
        // The prompt is dumped at 0.5 s, then download is clicked and the prompt closed.
        var first = HostRun.RunIn(data, null, "MainScene", 2, "0.5 screen", "1 click downloadButton", "1.5 click updateCloseButton");
        var shown = first.Split("== screen");
        Assert.Contains("versionText: 发现新版本：1.1.0", shown[1]);
        Assert.Contains("updateContentText: 优化训练体验", shown[1]);
        Assert.Contains("fileSizeText: 大小：50.0 MB", shown[1]);
        Assert.Contains("Application.OpenURL(" + server.Server.BaseUrl + ")", first);
        Assert.DoesNotContain("versionText", shown[2]);

        // Deleting the last check time before the second run forces a new check, which must find
        // 1.1.0 yet stay silent because that version was skipped.
        var skipped = HostRun.RunIn(data, () => PlayerPrefs.DeleteKey("UpdateLastCheckTime"), "MainScene", 1);
        Assert.Contains("已跳过版本: 1.1.0", first);
        Assert.Contains("[TrUpdateManager] 发现新版本: 1.1.0", skipped);
        Assert.DoesNotContain("versionText", skipped);

        // With the server now reporting 1.0.0, no prompt appears.
        server.Server.SetVersion("1.0.0", false);
        Assert.DoesNotContain("versionText", HostRun.Run("MainScene", 1));
    }
}
