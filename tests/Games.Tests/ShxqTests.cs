/*
 * Drives the shxq scene through scripted clicks and screen taps, checking from the screen dumps
 * that tapping numbers in order completes a level, that the next level spawns more numbers, and
 * that going back and starting with the other eye begins again at level 1.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ShxqTests
{
    [Fact]
    public void NumbersTappedInOrderCompleteTheLevelAndTheNextHasFiveMoreAWrongTapIsIgnored()
    {
        // level 1's numbers 3 (too soon), then 1..5; level 2's 1..3; back, and the right eye starts over
        var output = HostRun.Run("shxq", 11, "0.5 click leftEyeButton", "1 click startButton",
            "2 mouse 1393 755", "2.5 mouse 329 258", "3 mouse 1360 547", "3.5 mouse 1393 755", "4 mouse 474 695", "4.5 mouse 611 544", "5 screen",
            "6.5 mouse 567 466", "7 mouse 546 226", "7.5 mouse 428 698", "8 screen",
            "8.5 click backButton", "9.5 click rightEyeButton", "10 click startButton");
        // Skip(1) drops the text before the first dump, so screens[0] is the 5 s dump, screens[1]
        // the 8 s dump and screens[2] all output after it.
        var screens = output.Split("== screen").Skip(1).ToArray();
        Assert.Contains("Canvas/gameplayPanel/levelCompleteUI", screens[0]);
        Assert.Contains("levelText: 关卡: 2", screens[1]);
        // Collects the blue numbers left on level 2 after 1..3 were tapped: seven clones with
        // values 4..10, including 10, mean level 2 held 10 numbers, five more than level 1's five.
        var left = Regex.Matches(screens[1], @"BlueNumber\(Clone\)/NumberText: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        Assert.Equal(7, Regex.Matches(screens[1], @"gameArea/BlueNumber\(Clone\)\r?\n").Count);
        Assert.True(left.All(n => n >= 4 && n <= 10) && left.Contains(10));
        Assert.Contains("levelText: 关卡: 1", screens[2]);
        Assert.Equal(5, Regex.Matches(screens[2], @"gameArea/RedNumber\(Clone\)\r?\n").Count);
        // The saved level is 1 again after the right eye's start, not the 2 reached with the left.
        Assert.Equal(1, PlayerPrefs.GetInt("CurrentLevel"));
    }
}
