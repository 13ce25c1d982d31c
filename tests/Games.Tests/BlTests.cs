/*
 * Plays Bl from start to game over by steering left and right, then checks the score shown on the
 * game-over panel, the reset after restart, and the game state.
 */
using Xunit;

public class BlTests
{
    [Fact]
    public void BulletsWearBlocksDownOneHitAtATimeUntilARowReachesTheShipThenARestartClearsTheScore()
    {
        var output = HostRun.Run("Bl", 40, "0.3 key Escape", "0.5 click startGameButton",
            "25.7 key LeftArrow 4.5", "33.7 key RightArrow 3", "38 screen", "38.5 click restartGameButton");
        // Without Skip, screens[1] is the 38 s dump and screens[2] is the dump taken at the end of
        // the run, after the restart.
        var screens = output.Split("== screen");
        Assert.Contains("Canvas/gameOverPanel/finalScoreText: Score: 10", screens[1]);
        Assert.Contains("Canvas/gamePanel/scoreText: 0", screens[2]);
        Assert.Equal(BlGameManager.GameState.Playing, BlGameManager.Instance.CurrentState);
    }
}
