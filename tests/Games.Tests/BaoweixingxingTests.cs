/*
 * Plays the baoweixingxing game from timed scripts and checks its score screens and stored best
 * score, and that losing application focus freezes play while regaining it resumes play.
 */
using UnityEngine;
using Xunit;

public class BaoweixingxingTests
{
    [Fact]
    public void TheShieldStopsEnemiesForPointsThePlanetHitEndsTheGameAndRestartKeepsTheBest()
    {
        // the rocket turns to the first two enemies, fetches the pickup, stops the third, and leaves one unguarded
        var output = HostRun.Run("baoweixingxing", 17, "0.5 click StartButton", "1 down RightButton", "1.55 up RightButton", "4.5 screen",
            "8.2 down LeftButton", "9.46 up LeftButton", "9.6 down LeftButton", "10.28 up LeftButton", "11.7 screen", "12.5 screen",
            "13.5 click RestartButton", "14 screen", "14.5 click StartButton", "15 screen", "15.5 click TrReturnButton", "16 click confirmButton");
        // s[1] to s[5] are the dumps taken at 4.5, 11.7, 12.5, 14 and 15; the last piece also
        // holds everything printed after that dump, such as the scene change from the final
        // confirm.
        var s = output.Split("== screen");
        Assert.Contains("gamePanel/scoreText: 得分: 1", s[1]);
        Assert.Contains("gamePanel/scoreText: 得分: 3", s[2]);
        Assert.Contains("gameOverPanel/finalScoreText: 本次得分: 3", s[3]);
        Assert.Contains("gameOverPanel/bestScoreText: 最高分: 3", s[3]);
        Assert.DoesNotContain("gamePanel", s[3]);
        Assert.Contains("Canvas/startPanel", s[4]);
        Assert.Contains("gamePanel/scoreText: 得分: 0", s[5]);
        Assert.Contains("== scene MainScene", s[5]);
        Assert.Equal(3, PlayerPrefs.GetInt("bwxxBestScore"));
    }

    [Fact]
    public void LosingFocusPausesThePlayAndComingBackResumesIt()
    {
        // The enemy is looked up after Run returns, so the test needs the played scene to still be
        // loaded.
        HostRun.Run("baoweixingxing", 2, "0.5 click StartButton");
        var enemy = GameObject.FindWithTag("Enemy").transform;
        Runtime.ApplicationFocus(false);
        var at = enemy.position;
        // Sixty frames of 1/60 advance one second while unfocused, and the enemy must not have
        // moved in that time.
        for (int i = 0; i < 60; i++) Runtime.Frame(1 / 60f);
        Assert.False(bwxxGame.g.gameActive);
        Assert.False(bwxxRocket.r.canMove);
        Assert.Equal(at, enemy.position);

        Runtime.ApplicationFocus(true);
        for (int i = 0; i < 60; i++) Runtime.Frame(1 / 60f);
        Assert.True(bwxxGame.g.gameActive);
        Assert.True(bwxxRocket.r.canMove);
        // After focus returns, the enemy must have moved nearer the origin than the spot where it
        // was frozen.
        Assert.True(Vector3.Distance(Vector3.zero, enemy.position) < Vector3.Distance(Vector3.zero, at));
    }
}
