/*
 * Covers the main scene's guide panel for a new user, saving its image into the data folder, the
 * tooltip following the mouse, and the permission checks.
 */
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

public class GuideTests
{
    [Fact]
    public void ANewUsersGuideShowsSavesItsImageAndCloses()
    {
        using var server = new TrServerRun();
        var (user, cookie) = server.SignedIn();
        var data = HostRun.NewDataDir();
        var output = HostRun.RunIn(data, () => TrUserManager.Instance.SetUser(user, cookie), "MainScene", 4, "2.5 screen", "3 click guideSaveButton", "3.5 click guideCloseButton");
        var shown = output.Split("== screen");
        // The trailing newline matches the panel's own line and not the paths of its children.
        Assert.Contains("MainCanvas/guidePanel\n", shown[1]);
        Assert.DoesNotContain("MainCanvas/guidePanel\n", shown[2]);
        // The image lands in Pictures under this test's data folder, and only one file is written.
        var saved = Directory.GetFiles(Path.Combine(data, "Pictures"));
        Assert.Single(saved);
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(saved[0]).Take(4));
    }

    [Fact]
    public void TheTooltipFollowsTheMouseAndPermissionsAreGranted()
    {
        using var server = new TrServerRun();
        var (user, cookie) = server.SignedIn();
        var actions = Actions.Parse(new[] { "1 mouse 300 200 0.5", "1.2 mouse 500 400 0.5" });
        actions.Insert(0, new Actions.Action { At = 0.5f, Run = _ => TrTooltipController.Instance.Show("提示") });
        new Player(new StringWriter()).Run("MainScene", 1.4f, actions, HostRun.NewDataDir(), () => TrUserManager.Instance.SetUser(user, cookie));
        // This is the last mouse point (500, 400) plus an offset of 10 on each axis.
        Assert.Equal(new Vector3(510, 410, 0), GameObject.Find("TrTooltipController").transform.position);
        Assert.True(TrPermissions.CheckAllPermissions());
        bool granted = false;
        // The callback must run before RequestStoragePermission returns, since granted is checked
        // right after it.
        new GameObject("Permissions").AddComponent<BfPermissionManager>().RequestStoragePermission(ok => granted = ok);
        Assert.True(granted);
    }
}
