using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class JxqTests
{
    [Fact]
    public void TapsTurnTheCarAtEachCornerUntilAMissedOneEndsTheRunThenCoinsUnlockACarThatStaysSelected()
    {
        // the seeded road: eight corners taken, four coins picked up, the corner at x=-16 missed (host/input/jxq.txt)
        var data = HostRun.NewDataDir();
        var taps = new[] { 2.35, 3.02, 5.02, 5.35, 6.02, 6.69, 7.02, 7.69 }.Select(t => $"{t} mouse 960 300");
        var output = HostRun.RunIn(data, null, "jxq", 9.2f, new[] { "0.5 click CarButton1", "0.6 screen", "1 click StartButton" }.Concat(taps).ToArray());
        Assert.Contains("MessageText: 金币不足，需要 3 金币", output);
        var end = output.Substring(output.LastIndexOf("== screen"));
        Assert.Contains("FinalScoreText: 得分: 23  最高分: 23", end);
        Assert.Contains("CoinText: 金币: 4", end);
        // the camera followed the car along x and z and kept its offset
        var car = Object.FindObjectOfType<jxqPlayerController>().transform.position;
        var cam = Object.FindObjectOfType<jxqCameraController>().transform.position;
        Assert.True(car.x < -16f && Mathf.Abs(car.z - 7f) < 0.01f, $"car at {car}");
        Assert.True((cam - car - new Vector3(4f, 8f, -6f)).magnitude < 0.1f, $"camera at {cam}, car at {car}");

        // the second car is bought with three coins; it stays selected after the next run's restart; return goes back
        output = HostRun.RunIn(data, null, "jxq", 5, "0.5 click CarButton1", "1 click StartButton", "2.8 screen", "3 click RestartButton", "3.5 screen",
            "4 click TrReturnButton", "4.5 click confirmButton");
        var restarted = Regex.Split(output, "== screen")[2];
        Assert.Contains("FinalScoreText: 得分: 4  最高分: 23", output);
        Assert.Contains("ScoreText: 得分: 0", restarted);
        Assert.Contains("CoinText: 金币: 2", restarted);   // 4 - 3, and the first coin again
        Assert.Contains("CarButton1/Text: 已选择", restarted);
        Assert.Equal(1, PlayerPrefs.GetInt("SGLIB_CURRENT_CHARACTER"));
        Assert.Contains("== scene MainScene", output);
    }
}
