using UnityEngine;
using Xunit;

public class HdTests
{
    [Fact]
    public void EqualFruitsMergeAndScoreAPileOverTheLineEndsTheGameARestartEmptiesTheBoxAndReturnGoesBack()
    {
        // host/input/Hd.txt: a grape dropped on the left, then 17 fruits dropped in the middle
        var input = new System.Collections.Generic.List<string> { "0.5 click startButton", "1.5 down leftButton", "2.5 up leftButton",
            "2.6 click dropButton", "2.8 click dropButton", "3 screen", "10 screen", "24 screen", "24.5 click restartButton", "25 screen",
            "26.5 key Space", "28 key Space", "29.5 screen", "30 click TrReturnButton", "30.5 click confirmButton" };
        for (int i = 0; i < 17; i++) input.Add($"{4 + 1.2 * i:0.0} key Space");
        var s = HostRun.Run("Hd", 31, input.ToArray()).Split("== screen");
        Assert.Contains("scoreText: 分数: 0", s[1]);
        Assert.Contains("scoreText: 分数: 10", s[2]);
        Assert.Contains("scoreText: 分数: 25", s[3]);
        Assert.Contains("Canvas/gameOverPanel\n", s[3]);
        Assert.DoesNotContain("gameOverPanel", s[4]);
        Assert.Contains("scoreText: 分数: 0", s[5]);
        Assert.DoesNotContain("gameOverPanel", s[5]);
        Assert.Contains("highScoreText: 最高分: 25", s[5]);
        Assert.Equal(25, PlayerPrefs.GetInt("HdHighScore"));
        Assert.Contains("== scene MainScene", s[5]);
    }

    /// <summary>Drops two half watermelons into the box, one above the other, at 1.5 s.</summary>
    class Hand : MonoBehaviour
    {
        bool done;
        void Update()
        {
            if (done || Time.time < 1.5f) return;
            done = true;
            var half = FindObjectOfType<HdGameManager>().fruitPrefabs[(int)HdFruit.FruitType.HalfWatermelon];
            Instantiate(half, new Vector3(0, -2.6f), Quaternion.identity);
            Instantiate(half, new Vector3(0, 3f), Quaternion.identity);
        }
    }

    [Fact]
    public void TwoHalfWatermelonsMakeAWatermelonThatWinsAndPlayAgainStartsOver()
    {
        var s = HostRun.RunIn(HostRun.NewDataDir(), () => Object.DontDestroyOnLoad(new GameObject("Hand", typeof(Hand))), "Hd", 4,
            "0.5 click startButton", "3 screen", "3.5 click playAgainButton").Split("== screen");
        Assert.Contains("Canvas/winPanel\n", s[1]);
        Assert.Contains("scoreText: 分数: 80", s[1]);
        Assert.DoesNotContain("winPanel", s[2]);
        Assert.Contains("scoreText: 分数: 0", s[2]);
    }
}
