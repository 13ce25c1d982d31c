/*
 * Runs the Sk scene twice. The first run goes through auto mode, then manual mode, where screen
 * presses part or merge the two figures and arrow keys change the pattern; it then checks the
 * figures' final positions, layers and camera masks. The second run checks that back shows the
 * start panel, start reopens the game, and the return button with its confirm loads MainScene.
 */
using UnityEngine;
using Xunit;

public class SkTests
{
    [Fact]
    public void ManualSidesPartAndMergeTheFiguresTheArrowsTurnThePatternsBackRestartsAndReturnGoesBack()
    {
        // host/input/Sk.txt: auto, then manual: the right third (merging), the left third 1 s, the middle, up, down, down
        var output = HostRun.Run("Sk", 8.2f, "0.5 click startButton", "1 screen", "2 click manualButton", "2.5 mouse 1800 300 1",
            "4 mouse 100 300 1", "5.5 mouse 960 300 1", "6.5 key UpArrow", "7 screen", "7.2 key DownArrow", "7.4 key DownArrow");
        // Index 1 is the 1 s dump, 2 the 7 s dump, and 3 all output after it, which includes the
        // two down-arrow presses.
        var screens = output.Split("== screen");
        Assert.Contains("statusText: 自动模式：观察颜色混合效果", screens[1]);
        Assert.Contains("statusText: 手动模式：触摸屏幕控制重叠", screens[2]);
        Assert.Contains("patternText: 图案: 豹子 (2/3)", screens[2]);
        Assert.Contains("patternText: 图案: 长颈鹿 (3/3)", screens[3]);
        var animals = Object.FindObjectOfType<SkAnimalController>();
        // After the last press the red figure sits near x = 1 and the blue near x = -1, compared
        // to one decimal place, so the two no longer overlap.
        Assert.Equal(1f, animals.redAnimal.transform.position.x, 1);
        Assert.Equal(-1f, animals.blueAnimal.transform.position.x, 1);
        Assert.False(animals.IsOverlapping());
        // Each figure keeps its own layer (8 red, 9 blue), and each camera's culling mask selects
        // only that layer: 1 << 8 = 256 and 1 << 9 = 512. No logged Error may appear either.
        Assert.Equal((8, 9, 1 << 8, 1 << 9, false), (animals.redAnimal.layer, animals.blueAnimal.layer, animals.colorBlender.redCamera.cullingMask, animals.colorBlender.blueCamera.cullingMask, output.Contains("Error:")));

        output = HostRun.Run("Sk", 4, "0.5 click startButton", "1 click backButton", "1.5 screen", "2 click startButton", "2.5 screen",
            "3 click TrReturnButton", "3.5 click confirmButton");
        // In this fresh run screens[2] is everything after the 2.5 s dump, so it holds both the
        // game panel and the later scene change.
        screens = output.Split("== screen");
        Assert.Contains("Canvas/startPanel", screens[1]);
        Assert.Contains("Canvas/gamePanel", screens[2]);
        Assert.Contains("== scene MainScene", screens[2]);
    }
}
