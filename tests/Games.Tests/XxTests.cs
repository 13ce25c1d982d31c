/*
 * Runs the Xx game through HostRun, dragging the tadpole to a screen point. It checks that the
 * right frog brings the victory panel and then a new round, and that the return button leads to
 * the main scene. It also checks that a wrong frog plays the error clip and sends the tadpole
 * back.
 */
using UnityEngine;
using Xunit;

public class XxTests
{
    /// <summary>
    /// Index 0 holds the output before the first marker, so i = 1 is the first dump.
    /// </summary>
    static string Section(string output, int i) => output.Split("== screen")[i];

    [Fact]
    public void TheTadpoleOnItsMotherWinsANewRoundFollowsAndTheGamesReturnGoesBack()
    {
        var output = HostRun.Run("Xx", 4.2f, "0.5 click StartButton", "1 drag Tadpole(Clone) 960 756", "1.5 screen");
        Assert.Contains("Canvas/VictoryPanel", Section(output, 1));
        Assert.DoesNotContain("VictoryPanel", Section(output, 2));
        // The new round puts the tadpole back at (0, -2) and the type 1 frog at x = 4.
        Assert.Equal(new Vector3(0, -2), Object.FindObjectOfType<XxTadpoleController>().transform.position);
        Assert.Equal(4f, System.Array.Find(Object.FindObjectsOfType<XxFrogController>(), f => f.GetFrogType() == 1).transform.position.x);
        Assert.Contains("== scene MainScene", HostRun.Run("Xx", 1.5f, "0.5 click StartButton", "1 click returnButton"));
    }

    [Fact]
    public void AWrongFrogPlaysTheErrorAndSendsTheTadpoleBack()
    {
        // The same drag ending at x = 528 instead of 960 lands on a different frog.
        var output = HostRun.Run("Xx", 1.5f, "0.5 click StartButton", "1 drag Tadpole(Clone) 528 756");
        Assert.DoesNotContain("VictoryPanel", output);
        Assert.Equal(new Vector3(0, -2), Object.FindObjectOfType<XxTadpoleController>().transform.position);
        Assert.Equal("errorSound", Object.FindObjectOfType<XxGameManager>().GetComponent<AudioSource>().clip.name);
    }
}
