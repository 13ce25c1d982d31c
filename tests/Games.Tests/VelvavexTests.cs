using Xunit;

public class VelvavexTests
{
    [Fact]
    public void AnAnswerBeforeTheNextEShowsIsNoAnswer()
    {
        // 0.1 shows up, up, right; the tap at 2.2 comes before the second E is shown
        var output = HostRun.Run("velvavex", 5.5f, "1 click startTestButton", "2 click upButton", "2.2 click downButton",
            "3 click upButton", "4 click rightButton", "5.2 screen");
        var end = output.Substring(output.LastIndexOf("== screen"));
        Assert.Contains("visionLevelText: 当前测试视力: 0.2", end);
        Assert.Contains("questionCountText: 题目: 1/3", end);
    }

    // the E directions and the most misaligned pairs come in this order from the run's random numbers
    [Fact]
    public void TwoOfThreePassALevelOneOfThreeEndsTheTestAndTrainingShowsTheAccuracy()
    {
        var output = HostRun.Run("velvavex", 25, "1 click startTestButton",
            "2 click upButton", "3 click upButton", "4 click rightButton",       // 0.1: 3 of 3
            "7 click leftButton", "8 click downButton", "9 click rightButton",   // 0.2: 2 of 3
            "12 click upButton", "13 click rightButton", "14 click upButton",    // 0.3: 1 of 3
            "15 screen", "16 click mediumButton",
            "17 click GaborPair0", "17.5 click GaborPair1", "19 click GaborPair1", "21 click GaborPair1", "21.5 screen",   // the click at 17.5 falls in the answer's feedback second: no answer
            "22.3 click GaborPair0", "22.5 click newQuestionButton", "22.7 click GaborPair0", "22.9 screen",  // a new question at once takes an answer at once
            "23 click returnToMenuButton", "24 click startTestButton");
        var screens = output.Split("== screen");
        Assert.Contains("testResultText: 视力测试完成！\\n视力值: 0.2\\nGabor斑直径: 14.50mm", screens[1]);
        Assert.Contains("statsText: 已完成题数: 3\\n正确率: 66.7%", screens[2]);
        Assert.Contains("statsText: 已完成题数: 5", screens[3]);
        Assert.Contains("visionLevelText: 当前测试视力: 0.1", screens[4]);
        Assert.Contains("questionCountText: 题目: 1/3", screens[4]);
    }
}
