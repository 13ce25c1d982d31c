/*
 * Plays yuzhoudazhan until the ship dies and checks the shown and stored best score, then that
 * music muted in saved settings plays once unmuted.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class YuzhoudazhanTests
{
    [Fact]
    public void TheShipScoresDiesAndKeepsItsBest()
    {
        var output = HostRun.Run("yuzhoudazhan", 31, "0.5 click leftEyeButton", "1 click startGameButton", "30 screen", "30.5 click restartButton");
        // The score is not fixed in advance; it is read from the final-score text and only
        // required to be positive.
        var score = int.Parse(Regex.Match(output, @"finalScoreText: 本次分数: (\d+)").Groups[1].Value);
        Assert.True(score > 0);
        Assert.Contains("highScoreText: 最高分数: " + score, output);
        Assert.Contains("Canvas/gameOverPanel", output);
        Assert.Equal(score, PlayerPrefs.GetInt("YZ_HighScore"));
        Assert.DoesNotContain("ScoreText: 本次分数", output.Substring(output.LastIndexOf("== screen")));   // the next game shows none of the last one's
    }

    [Fact]
    public void MusicMutedAtTheStartPlaysOnceUnmuted()
    {
        // A fresh data directory with YZ_MusicMuted set to 1 before the game starts.
        HostRun.RunIn(HostRun.NewDataDir(), () => PlayerPrefs.SetInt("YZ_MusicMuted", 1), "yuzhoudazhan", 1.5f, "0.5 click leftEyeButton", "1 click startGameButton");
        var music = (AudioSource)Host.Kit.Get(YzAudioManager.Instance, "musicSource");
        YzAudioManager.Instance.SetMusicMute(false);
        Assert.True(music.isPlaying);
    }
}
