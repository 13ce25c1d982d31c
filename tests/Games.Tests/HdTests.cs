using UnityEngine;
using Xunit;

public class HdTests
{
    [Fact]
    public void EqualFruitsMergeAndScoreAPileOverTheLineEndsTheGameARestartEmptiesTheBoxAndReturnGoesBack()
    {
        // host/input/Hd.txt: a grape dropped on the left, then 21 fruits dropped in the middle
        var input = new System.Collections.Generic.List<string> { "0.5 click startButton", "1.5 down leftButton", "2.5 up leftButton",
            "2.6 click dropButton", "2.8 click dropButton", "3 screen", "10 screen", "30 screen", "30.5 click restartButton", "31 screen",
            "32.5 key Space", "34 key Space", "35.5 screen", "36 click TrReturnButton", "36.5 click confirmButton" };
        for (int i = 0; i < 21; i++) input.Add($"{4 + 1.2 * i:0.0} key Space");
        var s = HostRun.Run("Hd", 37, input.ToArray()).Split("== screen");
        Assert.Contains("scoreText: 分数: 0", s[1]);
        Assert.Contains("scoreText: 分数: 10", s[2]);
        Assert.Contains("scoreText: 分数: 77", s[3]);
        Assert.Contains("Canvas/gameOverPanel\n", s[3]);
        Assert.DoesNotContain("gameOverPanel", s[4]);
        Assert.Contains("scoreText: 分数: 0", s[5]);
        Assert.DoesNotContain("gameOverPanel", s[5]);
        Assert.Contains("highScoreText: 最高分: 77", s[5]);
        Assert.Equal(77, PlayerPrefs.GetInt("HdHighScore"));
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

    /// <summary>Puts two grapes (radius 0.3) on the floor, one resting on the other, at 1.5 s: they touch from birth.</summary>
    class Pair : MonoBehaviour
    {
        bool done;
        void Update()
        {
            if (done || Time.time < 1.5f) return;
            done = true;
            var grape = FindObjectOfType<HdGameManager>().fruitPrefabs[(int)HdFruit.FruitType.Grape];
            Instantiate(grape, new Vector3(0, -3.7f), Quaternion.identity);
            Instantiate(grape, new Vector3(0, -3.1f), Quaternion.identity);
        }
    }

    [Fact]
    public void TwoGrapesThatTouchWithinTheCooldownStillMergeOnceItEnds()
    {
        var s = HostRun.RunIn(HostRun.NewDataDir(), () => Object.DontDestroyOnLoad(new GameObject("Pair", typeof(Pair))), "Hd", 3,
            "0.5 click startButton", "2.8 screen").Split("== screen");
        Assert.Contains("scoreText: 分数: 1\n", s[1]);
    }
}
