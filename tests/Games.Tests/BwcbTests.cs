using BaoweiChengbao;
using UnityEngine;
using Xunit;

public class BwcbTests
{
    [Fact]
    public void ALetterKillsItsMonsterForAPointTheThirdCastleHitEndsAndRetryStartsAgain()
    {
        // the first wave is one A monster; the second (A, C, B) is left to reach the castle
        var output = HostRun.Run("bwcb", 16, "0.5 click StartGameButton", "1 click ButtonA", "4 click ButtonB", "4.2 screen",
            "4.5 click ButtonA", "5 screen", "15 screen", "15.5 click RetryButton");
        var s = output.Split("== screen");
        Assert.Contains("GamePanel/ScoreText: 0", s[1]);
        Assert.Contains("GamePanel/ScoreText: 1", s[2]);
        Assert.Contains("Canvas/GameOverPanel", s[3]);
        Assert.DoesNotContain("GamePanel/", s[3]);
        Assert.Contains("GamePanel/ScoreText: 0", s[4]);
        Assert.True(bwcbGameManager.Instance.IsPlaying);
        Assert.Equal(0, Object.FindObjectOfType<bwcbCastle>().HitCount);
    }
}
