using System.Linq;
using UnityEngine;
using Xunit;

public class UpdateCheckTests
{
    [Fact]
    public void ANewerVersionShowsUntilClosedAsSkippedAndTheSameVersionShowsNothing()
    {
        using var server = new TrServerRun();
        var (user, cookie) = server.SignedIn();
        System.Action signIn = () => TrUserManager.Instance.SetUser(user, cookie);
        var data = HostRun.NewDataDir();
        var first = HostRun.RunIn(data, signIn, "MainScene", 2, "0.5 screen", "1 click downloadButton", "1.5 click updateCloseButton");
        var shown = first.Split("== screen");
        Assert.Contains("versionText: 发现新版本：1.1.0", shown[1]);
        Assert.Contains("updateContentText: 优化训练体验", shown[1]);
        Assert.Contains("fileSizeText: 大小：50.0 MB", shown[1]);
        Assert.Contains("Application.OpenURL(" + server.Server.BaseUrl + ")", first);
        Assert.DoesNotContain("versionText", shown[2]);

        var skipped = HostRun.RunIn(data, () => { signIn(); PlayerPrefs.DeleteKey("UpdateLastCheckTime"); }, "MainScene", 1);
        Assert.Contains("已跳过版本: 1.1.0", first);
        Assert.Contains("[TrUpdateManager] 发现新版本: 1.1.0", skipped);
        Assert.DoesNotContain("versionText", skipped);

        server.Server.SetVersion("1.0.0", false);
        Assert.DoesNotContain("versionText", HostRun.RunIn(HostRun.NewDataDir(), signIn, "MainScene", 1));
    }
}
