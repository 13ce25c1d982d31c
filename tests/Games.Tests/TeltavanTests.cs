/*
 * Plays the teltavan puzzle by dragging tiles to screen points. One run goes from the menu through
 * the easy group and two levels to the congratulations pop-up, then checks the tick marks on both
 * level buttons. The other run starts directly in the Main scene: a line blocked by another colour
 * leaves the level unfinished, and after a restart a correct set of drags completes it.
 */
using UnityEngine;
using Xunit;

public class TeltavanTests
{
    // a tile of a 4x4 level sits at 798 + 108 x, 702 - 108 y on the screen

    [Fact]
    public void TheMenuOpensALevelJoinedPairsCompleteItNextGoesOnAndTheGroupEndsWithThePopUp()
    {
        // By the tile formula Tile_0_0 sits at 798, 702. Dragging it to 1122, 702 reaches x =
        // (1122 - 798) / 108 = 3 on row 0; 1122, 594 and 1122, 486 are x = 3 on rows 1 and 2, and
        // 1014 is x = 2.
        var output = HostRun.Run("MainMenu", 17.5f, "1 click CategoriesBackButton", "1.5 click PlayButton", "2 click EasyButton",
            "2.6 click Level1Button", "4.5 drag Tile_0_0 1122 702", "5 drag Tile_0_1 1122 594", "5.5 drag Tile_0_2 1122 486", "6.5 screen",
            "7 click NextButton", "9 drag Tile_0_0 1122 702", "9.5 drag Tile_3_0 1122 486", "10 drag Tile_1_1 1014 594", "11 click NextButton",
            "11.5 screen", "12 click OkButton", "13.5 click EasyButton", "14 screen", "16.5 click TrReturnButton", "17 click confirmButton");
        // Index 1 is the 6.5 s dump, 2 the 11.5 s dump after level 2's drags and Next, and 3
        // everything from the 14 s dump on.
        var screens = output.Split("== screen");
        Assert.Contains("GamePlayPanel/LevelText: Level 1", screens[1]);
        Assert.Contains("LevelCompletePanel/Text: Level Complete!", screens[1]);
        Assert.Contains("GamePlayPanel/LevelText: Level 2", screens[2]);
        Assert.Contains("PopUpPanel/TitleText: Congratulations!", screens[2]);
        Assert.Contains("Level1Button/Text: 1 ✓", screens[3]);
        Assert.Contains("Level2Button/Text: 2 ✓", screens[3]);
        Assert.DoesNotContain("GamePlayPanel", screens[3]);
        Assert.Contains("== scene MainScene", screens[3]);
    }

    [Fact]
    public void AloneMainPlaysTheFirstLevelALineIsStoppedByAnotherColourAndRestartClears()
    {
        // The first drag takes Tile_0_0 from 798, 702 to 798, 378, which is column 0 down to row 3
        // (702 - 3 * 108).
        var output = HostRun.Run("Main", 7.5f, "1.5 drag Tile_0_0 798 378", "2 drag Tile_0_1 1122 594", "2.5 drag Tile_0_2 1122 486", "3 screen",
            "3.5 click RestartButton", "4 drag Tile_0_0 1122 702", "4.5 drag Tile_0_1 1122 594", "5 drag Tile_0_2 1122 486", "6 screen",
            "6.5 click TrReturnButton", "7 click confirmButton");
        var screens = output.Split("== screen");
        // A dragged down stops at B's end: two pairs of three, no completion
        Assert.Contains("LevelText: Level 1", screens[1]);
        Assert.DoesNotContain("LevelCompletePanel", screens[1]);
        Assert.Contains("LevelCompletePanel/Text: Level Complete!", screens[2]);
        // The completed easy level 1 is saved under this key with the value 1.
        Assert.Equal(1, PlayerPrefs.GetInt("teltavan_Easy_1"));
        Assert.Contains("== scene MainScene", screens[2]);
    }
}
