/*
 * Enters the Album and Game scenes of the drawing app and leaves each through the return button
 * and its confirm. It then checks that no audio or shapes objects are left behind, and that the
 * static drawing state set before the Game run has been reset.
 */
using TeldaVel.DrawingAndColoring.Logic;
using UnityEngine;
using Xunit;

public class TeldaVelTests
{
    /// <summary>
    /// Shared actions: a dump at 0.5 s, then the return button and its confirm, which load
    /// MainScene.
    /// </summary>
    static readonly string[] Return = { "0.5 screen", "1 click TrReturnButton", "1.5 click confirmButton" };

    [Fact]
    public void TheAlbumShowsItsStartPanelAndLeavingAScenePutsAwayTheKeptObjectsAndResetsTheDrawingState()
    {
        var album = HostRun.Run("Album", 2, Return);
        Assert.Contains("Canvas/StartPanel/TitleText: 画画涂色", album);
        Assert.Contains("== scene MainScene", album);
        Assert.Null(Object.FindObjectOfType<AudioSources>());
        Assert.Null(Object.FindObjectOfType<ShapesManager>());

        // the drawing scene, left with a tool chosen, a zoom and drawn contents: all put back
        var game = HostRun.RunIn(HostRun.NewDataDir(), () =>
        {
            // Runs before the scene starts, giving each static a non-default value and adding one
            // drawing content, so the reset done on leaving can be seen.
            Tool.selectedContentIndex = 3; GameManager.interactable = true; CameraZoom.currentOrthographicSize = 4f; Shape.currentShapeIndex = 2;
            Area.shapesDrawingContents.Add(new GameObject("Contents").AddComponent<DrawingContents>());
        }, "Game", 2, Return);
        Assert.DoesNotContain("StartPanel", game);
        Assert.Contains("== scene MainScene", game);
        // Each static is back to its zero default and the contents list is empty.
        Assert.Equal(0, Tool.selectedContentIndex);
        Assert.False(GameManager.interactable);
        Assert.Equal(0f, CameraZoom.currentOrthographicSize);
        Assert.Equal(0, Shape.currentShapeIndex);
        Assert.Empty(Area.shapesDrawingContents);
        Assert.Null(AudioSources.instance);
        Assert.Null(Object.FindObjectOfType<AudioSources>());
    }
}
