/*
 * Flies the MissileDodge plane with mouse and key input until a missile hit, then restarts and
 * checks the reset state. The second test measures where missiles appear relative to a climbing
 * plane and a diving one.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MissileDodgeTests
{
    [Fact]
    public void AMissileHitEndsTheFlightTheRestartClearsTheMissilesAndReturnGoesBack()
    {
        // The key A held for 2 s from 5 s turns the plane toward a missile; by 12 s the game-over
        // panel shows.
        var screens = HostRun.Run("MissileDodge", 13.2f, "0.5 mouse 320 190 2", "3 mouse 960 300 1", "5 key A 2", "11 screen", "12 screen",
            "12.5 click RestartButton", "13 screen").Split("== screen");
        Assert.DoesNotContain("Canvas/GameOverPanel", screens[1]);
        Assert.Contains("Canvas/GameOverPanel\n", screens[2]);
        Assert.DoesNotContain("Canvas/GameOverPanel", screens[3]);
        // After the restart, the camera is out of game over, the plane is back at x 0 and y
        // between 3 and 4, and one missile remains.
        Assert.False(Object.FindObjectOfType<CameraBehaviour>().gameOver);
        var plane = Object.FindObjectOfType<PlaneBehaviour>().transform;
        Assert.Equal(0f, plane.position.x, 3);
        Assert.InRange(plane.position.y, 3f, 4f);
        Assert.Single(Object.FindObjectsOfType<MissileBehaviour>());

        Assert.Contains("== scene MainScene", HostRun.Run("MissileDodge", 1.5f, "0.5 click TrReturnButton", "1 click confirmButton"));
    }

    [Fact]
    public void MissilesSpawnAboveAndRightOfAClimbingPlaneAndBelowAndLeftOfADivingOne()
    {
        // Offsets are measured from the plane's inner plane transform, not from the object holding
        // PlaneBehaviour.
        static Vector3[] Offsets()
        {
            var plane = Object.FindObjectOfType<PlaneBehaviour>().plane.position;
            return Object.FindObjectsOfType<MissileBehaviour>().Select(m => m.transform.position - plane).ToArray();
        }
        HostRun.Run("MissileDodge", 0.1f);
        // At 0.1 s the single missile sits more than 7 units right of and above the plane.
        Assert.True(Offsets().Single() is { x: > 7f, y: > 7f });
        // turning right from the start, the plane dives when the second missile comes
        HostRun.Run("MissileDodge", 4.75f, "0.5 key D 5");
        var missiles = Offsets();
        Assert.Equal(2, missiles.Length);
        // After 4.75 s of holding D, two missiles exist, and one lies more than 5 units left of
        // and below the plane.
        Assert.Contains(missiles, d => d.x < -5f && d.y < -5f);
    }
}
