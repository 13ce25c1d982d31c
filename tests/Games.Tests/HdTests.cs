/*
 * Plays the Hd fruit-merging scene. Equal fruits merge and score, a pile over the line ends the
 * game, a restart empties the box, and the high score is kept in PlayerPrefs. The last two tests
 * drop a pair of fruits straight into the box through TwoFruits, created by Place in the run's
 * setup, to test a win and a merge after the cooldown.
 */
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
        // The drops fall at 4.0 s, 5.2 s and so on up to 4 + 1.2 × 20 = 28.0 s, each written with
        // one decimal.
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
        // s[5] holds everything after the last dump, including the scene change after return and
        // confirm.
        Assert.Contains("== scene MainScene", s[5]);
    }

    /// <summary>At 1.5 s puts two fruits of one kind into the box at x 0, at heights lower and upper.</summary>
    class TwoFruits : MonoBehaviour
    {
        public HdFruit.FruitType type;
        public float lower, upper;
        bool done;
        void Update()
        {
            // done keeps this to one pair, and the 1.5 s wait lets the start click at 0.5 s happen
            // first.
            if (done || Time.time < 1.5f) return;
            done = true;
            // The enum value indexes fruitPrefabs, so the prefab order must match the enum order.
            var fruit = FindObjectOfType<HdGameManager>().fruitPrefabs[(int)type];
            Instantiate(fruit, new Vector3(0, lower), Quaternion.identity);
            Instantiate(fruit, new Vector3(0, upper), Quaternion.identity);
        }
    }

    static void Place(HdFruit.FruitType type, float lower, float upper)
    {
        var two = new GameObject("TwoFruits", typeof(TwoFruits)).GetComponent<TwoFruits>();
        (two.type, two.lower, two.upper) = (type, lower, upper);
        // Place runs before the scene is built, so without this the scene load would destroy the
        // object.
        Object.DontDestroyOnLoad(two.gameObject);
    }

    [Fact]
    public void TwoHalfWatermelonsMakeAWatermelonThatWinsAndPlayAgainStartsOver()
    {
        // two half watermelons, one above the other
        var s = HostRun.RunIn(HostRun.NewDataDir(), () => Place(HdFruit.FruitType.HalfWatermelon, -2.6f, 3f), "Hd", 4,
            "0.5 click startButton", "3 screen", "3.5 click playAgainButton").Split("== screen");
        Assert.Contains("Canvas/winPanel\n", s[1]);
        Assert.Contains("scoreText: 分数: 80", s[1]);
        Assert.DoesNotContain("winPanel", s[2]);
        Assert.Contains("scoreText: 分数: 0", s[2]);
    }

    [Fact]
    public void TwoGrapesThatTouchWithinTheCooldownStillMergeOnceItEnds()
    {
        // two grapes (radius 0.3) on the floor, one resting on the other: they touch from birth
        var s = HostRun.RunIn(HostRun.NewDataDir(), () => Place(HdFruit.FruitType.Grape, -3.7f, -3.1f), "Hd", 3,
            "0.5 click startButton", "2.8 screen").Split("== screen");
        // The newline keeps a score such as 10 from matching.
        Assert.Contains("scoreText: 分数: 1\n", s[1]);
    }
}
