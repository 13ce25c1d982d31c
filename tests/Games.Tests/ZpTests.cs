/*
 * Plays the Zp egg game through HostRun. It checks the error message for a pink egg, the level
 * rising after the right egg, and the count of cleared levels when time is up, followed by a
 * restart. A second test checks that leaving the scene doesn't blank a sprite kept with
 * DontDestroyOnLoad.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ZpTests
{
    [Fact]
    public void TheAnimalsEggClearsALevelAPinkOneIsWrongAndTimeUpShowsTheLevelsCleared()
    {
        // Egg2 is pink, Egg3 the animal's; the second tap is on Egg3's edge, within reach of Egg2 too
        var output = HostRun.Run("Zp", 66, "0.3 click StartButton", "1 mouse 1078 270", "1.2 screen", "2.5 mouse 1235 270",
            "3 screen", "4 screen", "65 screen", "65.5 click RestartButton");
        var s = output.Split("== screen");
        // The tap at 1 s hits the pink egg, so the error panel is up at 1.2 s and gone by 3 s.
        Assert.Contains("ErrorMessagePanel/ErrorText: 答错了！请重新选择", s[1]);
        Assert.DoesNotContain("ErrorMessagePanel", s[2]);
        // The tap at 2.5 s reaches both eggs yet counts for the animal's, so the level has risen
        // by 4 s.
        Assert.Contains("LevelText: 第 2 关", s[3]);
        Assert.Contains("FinalScoreText: 通过了 1 关", s[4]);
        Assert.Contains("Canvas/GameOverPanel", s[4]);
        Assert.Contains("LevelText: 第 1 关", s[5]);
        Assert.DoesNotContain("GameOverPanel", s[5]);
    }

    [Fact]
    public void LeavingTheSceneBlanksOnlyItsOwnSprites()
    {
        HostRun.Run("Zp", 1, "0.3 click StartButton");
        // An object outside the scene that survives the load; its sprite must keep its name after
        // the scene change.
        var kept = new GameObject("Kept", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        kept.sprite = Sprite.Blank("kept");
        Object.DontDestroyOnLoad(kept.gameObject);
        SceneManager.LoadScene("dormeto");
        // One frame lets the scene load take effect.
        Runtime.Frame(1 / 60f);
        Assert.Equal("dormeto", SceneManager.GetActiveScene().name);
        Assert.Equal("kept", kept.sprite.name);
    }
}
