/*
 * Shoots the Fo ball into the obstacle and then into the goal, checking the goal and miss counts,
 * the result text that clears in between, the ball's reset position and speed, and the return to
 * MainScene.
 */
using UnityEngine;
using Xunit;

public class FoTests
{
    [Fact]
    public void AShotIntoTheObstacleMissesOneIntoTheGoalScoresAndTheBallComesBack()
    {
        // The shootButton clicks at 3.5 s and 3.7 s together count as one shot, since the score
        // shows just one goal.
        var screens = HostRun.Run("Fo", 6f, "0.5 click shootButton", "1.5 screen", "3 screen", "3.5 click shootButton", "3.7 click shootButton",
            "5 screen").Split("== screen");
        Assert.Contains("scoreText: 进球: 0  未进: 1", screens[1]);
        Assert.Contains("resultText: 被挡住了！", screens[1]);
        Assert.DoesNotContain("resultText", screens[2]);
        Assert.Contains("scoreText: 进球: 1  未进: 1", screens[3]);
        Assert.Contains("resultText: 进球！", screens[3]);
        var ball = Object.FindObjectOfType<FoBall>();
        // By 5 s the ball is back at (6, 0) and at rest.
        Assert.Equal(new Vector3(6f, 0f), ball.transform.position);
        Assert.Equal(Vector2.zero, ball.GetComponent<Rigidbody2D>().linearVelocity);

        Assert.Contains("== scene MainScene", HostRun.Run("Fo", 1.5f, "0.5 click TrReturnButton", "1 click confirmButton"));
    }
}
