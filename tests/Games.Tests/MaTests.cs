/*
 * Plays the Ma game from eye selection through shooting, back to menu, restart and exit, then
 * checks that the return button leads to MainScene.
 */
using UnityEngine;
using Xunit;

public class MaTests
{
    [Fact]
    public void AnEyeThenStartEachShellScoresBackStartsAgainFromZeroAndExitGoesToTheEyes()
    {
        var screens = HostRun.Run("Ma", 6.5f, "0.5 click rightEyeButton", "1 screen", "1.5 click startGameButton", "2 click fireButton",
            "2.3 click fireButton", "2.6 click fireButton", "2.8 mouse 960 800", "3 screen", "3.5 click backToMenuButton", "4.5 click startGameButton",
            "5 screen", "5.5 click backToMenuButton", "6 click exitGameButton", "6.3 screen").Split("== screen");
        // The trailing newline matches the panel's own line, not a child path that begins with it.
        Assert.Contains("Canvas/startPanel\n", screens[1]);
        Assert.Contains("scoreText: 分数: 3", screens[2]);
        Assert.Contains("scoreText: 分数: 0", screens[3]);
        Assert.Contains("Canvas/selectionPanel\n", screens[4]);
        Assert.False(MaGameManager.Instance.isLeftEye);
        Assert.False(MaGameManager.Instance.isGamePlaying);

        // A separate short run: the return button and its confirmation load MainScene.
        Assert.Contains("== scene MainScene", HostRun.Run("Ma", 1.5f, "0.5 click TrReturnButton", "1 click confirmButton"));
    }
}
