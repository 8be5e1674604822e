/*
 * Checks edge rules on a freshly loaded scene 0 using the JobTests helpers: energy stays at or
 * above zero, boost and jetpack stop when energy runs out, boost needs movement on stable ground,
 * each space press gives one jump, and a slide waits before the next.
 */
using UnityEngine;
using Xunit;
using static JobTests;

// The rules the jobs rest on.
public class RuleTests
{
    public RuleTests()
    {
        Host.Scenes[0] = Scene0.Build;
        Host.Load(0);
    }

    [Fact]
    public void EnergyNeverShowsBelowZeroAndJetpackEndsAtZeroInTheAir()
    {
        // 161 frames of boost nearly empty the energy; the player then jumps and uses the jetpack
        // frame by frame until the energy is gone.
        Hold(161, "w", "leftShift");
        Hold(10);
        Hold(3, "space");
        for (int i = 0; i < 30; i++)
        {
            Hold(1, "e");
            Assert.DoesNotContain("-", Hud("Energy"));
            Assert.True(Scene0.EnergyBarMask.fillAmount >= 0f);
        }
        Assert.Equal(0f, Scene0.Player.currentEnergy);
        Assert.Equal("None", Hud("Substate"));
        Assert.Equal("In air", Hud("Ground"));
    }

    [Fact]
    public void BoostEndsAtZeroEnergyAndDoesNotRestart()
    {
        // 202 frames are more than enough to empty the energy, and the boost stays off even though
        // its keys are still held.
        Hold(202, "w", "leftShift");
        Assert.Equal("None", Hud("Substate"));
        Assert.Equal(0f, Scene0.Player.currentEnergy);
    }

    [Fact]
    public void BoostNeedsMovementAndStableGround()
    {
        Hold(5, "leftShift");
        Assert.Equal("None", Hud("Substate"));
        Hold(5, "w", "leftShift");
        Assert.Equal("Boosting", Hud("Substate"));
        Hold(1, "leftShift");
        Assert.Equal("None", Hud("Substate"));
        // Boost cannot start in the air, even with movement held.
        Hold(3, "space");
        Hold(5, "w", "leftShift");
        Assert.Equal("None", Hud("Substate"));
    }

    [Fact]
    public void OneJumpPerSpacePress()
    {
        // Holding space for 60 frames gives only one jump and a landing; one released frame
        // re-arms the trigger.
        Hold(60, "space");
        Assert.Equal("Stable", Hud("Ground"));
        Hold(1);
        Hold(3, "space");
        Assert.Equal("In air", Hud("Ground"));
    }

    [Fact]
    public void SlideWaitsOneSecondInDefaultBeforeTheNext()
    {
        Hold(30, "w", "leftShift");
        Hold(1, "w", "leftShift", "leftCtrl");
        while (Hud("State") == "Sliding")
        {
            Hold(1, "w", "leftShift");
        }
        // A slide pressed right after the previous one ends is ignored, while one pressed after 60
        // more frames starts.
        Hold(1, "w", "leftShift", "leftCtrl");
        Assert.Equal("Default", Hud("State"));
        Hold(60, "w", "leftShift");
        Hold(1, "w", "leftShift", "leftCtrl");
        Assert.Equal("Sliding", Hud("State"));
    }
}
