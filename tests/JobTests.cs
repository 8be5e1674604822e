/*
 * Plays scene 0 frame by frame with held keys and checks the HUD labels, the player's motor and
 * position, and named scene objects. xUnit makes a new instance per test, so the constructor
 * reloads the scene before each test. The static Host, Scene0 and Console are shared, which is why
 * the assembly turns off parallel test runs. The helpers are internal static so that RuleTests can
 * reuse them through using static.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using KinematicCharacterController;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job played on scene 0 as the example builds it, keys held frame by frame through the engine stand-in.
public class JobTests
{
    public JobTests()
    {
        Host.Scenes[0] = Scene0.Build;
        Host.Load(0);
    }

    /// <summary>
    /// Holds the same keys for every frame, and passing no keys plays frames with everything
    /// released.
    /// </summary>
    internal static void Hold(int frames, params string[] keys)
    {
        for (int i = 0; i < frames; i++)
        {
            Host.Frame(keys);
        }
    }

    /// <summary>
    /// For the label "Speed: 10", Hud("Speed") gives "10"; it gives null when the label is absent
    /// and throws when two labels share the prefix.
    /// </summary>
    internal static string Hud(string label) => Host.Labels.Where(l => l.StartsWith(label + ": ")).Select(l => l.Substring(label.Length + 2)).SingleOrDefault();
    internal static KinematicCharacterMotor Motor => Scene0.Player.motor;
    internal static Vector3 Position => Scene0.Player.transform.position;
    /// <summary>
    /// Gives null once the object is gone, which the tests use to see a destroyed effect clone.
    /// </summary>
    internal static GameObject Find(string name) => Host.Objects.SingleOrDefault(o => o.name == name);

    [Fact]
    public void StartPlaysScene0FromKeyLinesAndPrintsTheScreen()
    {
        StringWriter screen = new StringWriter();
        // The test expects exactly one printed line for each of the two input lines, and the
        // second line, after w, shows speed 10.
        Console.SetIn(new StringReader("\nw x30\n"));
        Console.SetOut(screen);
        Program.Main();
        // RemoveEmptyEntries drops the empty entry after the final newline.
        string[] lines = screen.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(2, lines.Length);
        Assert.EndsWith("| pos (0.00, 0.00, 0.00) | State: Default | Substate: None | Ground: Stable | Speed: 0 | Energy: 100 | bar 1.00 | light 1 | shown capsule", lines[0]);
        Assert.Contains("| Speed: 10 |", lines[1]);
    }

    [Fact]
    public void EveryScriptStandsInAFileOfItsNameSoTheEditorCanAttachIt()
    {
        // Climbs four folders up from the test output folder, so it depends on where the build
        // places its binaries.
        string src = Path.Combine(AppContext.BaseDirectory, "../../../../src");
        // Unity attaches a MonoBehaviour only when its file name matches the class name, so each
        // script must have exactly one such file.
        foreach (Type script in typeof(CharacterInput).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(MonoBehaviour))))
        {
            Assert.Single(Directory.GetFiles(src, script.Name + ".cs", SearchOption.AllDirectories));
        }
    }

    [Fact]
    public void WalkMovesRelativeToTheCameraAt10AndFacesItsWay()
    {
        // A 90 degree yaw makes the w key point along world +x, which is the axis checked for
        // speed and facing.
        Camera.main.transform.rotation = Quaternion.AngleAxis(90f, Vector3.up);
        Hold(60, "w");
        Assert.Equal("10", Hud("Speed"));
        Assert.InRange(Motor.Velocity.x, 9.9f, 10f);
        Assert.True(Position.x > 5f && Motor.CharacterForward.x > 0.99f);
    }

    [Fact]
    public void JumpRisesAndLandsOnStableGround()
    {
        // Holding space gives only one jump, and after 21 frames the height must be between 1.6
        // and 1.8.
        Hold(21, "space");
        Assert.Equal("In air", Hud("Ground"));
        Assert.InRange(Position.y, 1.6f, 1.8f);
        Hold(40);
        Assert.Equal("Stable", Hud("Ground"));
        Assert.Equal(0f, Position.y);
    }

    [Fact]
    public void BoostReaches15AndDrains30PerSecondUntilReleased()
    {
        // The range 70.4 to 70.6 means about 29.5 energy was drained over the 60 held frames.
        Hold(60, "w", "leftShift");
        Assert.Equal("Boosting", Hud("Substate"));
        Assert.InRange(Motor.Velocity.magnitude, 14.9f, 15f);
        Assert.InRange(Scene0.Player.currentEnergy, 70.4f, 70.6f);
        // Releasing shift while still moving ends the boost within one frame.
        Hold(1, "w");
        Assert.Equal("None", Hud("Substate"));
    }

    [Fact]
    public void SlideBoostsSpeedUntilDragBringsItUnder10()
    {
        Hold(30, "w", "leftShift");
        Hold(2, "w", "leftShift", "leftCtrl");
        Assert.Equal("Sliding", Hud("State"));
        // While sliding, no Substate label is shown at all.
        Assert.Null(Hud("Substate"));
        Assert.True(Motor.Velocity.magnitude > 20f);
        Assert.True(Find("Slide Particles").GetComponent<ParticleSystem>().isPlaying);
        // Holding shift during a slide neither restarts the boost nor drains energy.
        float energy = Scene0.Player.currentEnergy;
        Hold(10, "w", "leftShift");
        Assert.Equal(CharacterDefaultSubstate.None, Scene0.Player.currentCharacterDefaultSubstate);
        Assert.Equal(energy, Scene0.Player.currentEnergy);
        Hold(150);
        Assert.Equal("Default", Hud("State"));
        Assert.False(Find("Slide Particles").GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void SlideJumpLeapsWithItsEffectAndFlagUntilLanding()
    {
        Animator animator = Find("Pivot").GetComponent<Animator>();
        Hold(30, "w", "leftShift");
        Hold(1, "w", "leftShift", "leftCtrl");
        // A jump taken while sliding keeps the slide speed forward, with z above 30, and adds
        // upward speed.
        Hold(2, "space");
        Assert.Equal("Default", Hud("State"));
        Assert.True(Motor.Velocity.y > 5f && Motor.Velocity.z > 30f);
        Assert.True(animator.GetBool("SlideJump"));
        Assert.NotNull(Find("Slide Jump Effect(Clone)"));
        Hold(61);
        Assert.Null(Find("Slide Jump Effect(Clone)"));
        Assert.Equal("Stable", Hud("Ground"));
        Assert.False(animator.GetBool("SlideJump"));
    }

    [Fact]
    public void JetpackWorksOnlyInTheAirPushingUpAndDraining50PerSecond()
    {
        // The jetpack does nothing on the ground, and then 31 held frames in the air drain about
        // 25 energy, which is half a second at 50 per second.
        Hold(3, "e");
        Assert.Equal("None", Hud("Substate"));
        Hold(5, "space");
        Hold(31, "e");
        Assert.Equal("Jetpacking", Hud("Substate"));
        Assert.True(Find("Jetpack Particles").GetComponent<ParticleSystem>().isPlaying);
        Assert.True(Position.y > 1.5f);
        Assert.InRange(Scene0.Player.currentEnergy, 74.9f, 75.1f);
        Hold(1);
        Assert.Equal("None", Hud("Substate"));
        Assert.False(Find("Jetpack Particles").GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void SteepRampMakesItSlipDownToStableFloor()
    {
        // The player walks along +x onto the ramp, then jumps onto its steep part.
        Hold(61, "d");
        Hold(20, "d", "space");
        Assert.Equal("Steep", Hud("Ground"));
        Assert.Equal("Slipping", Hud("Substate"));
        Hold(100);
        Assert.Equal("Stable", Hud("Ground"));
        Assert.Equal("None", Hud("Substate"));
        Assert.True(Position.x < 11.3f);
    }

    [Fact]
    public void RespawnPutsItBackAtTheOrigin()
    {
        Hold(30, "w");
        // Reset is sent as a held level, so one frame of r is enough.
        Hold(1, "r");
        Assert.Equal(Vector3.zero, Position);
    }

    [Fact]
    public void EnergyBarFillFollowsEnergy()
    {
        Hold(40, "w", "leftShift");
        Assert.True(Scene0.EnergyBarMask.fillAmount < 0.9f);
        Assert.Equal(Scene0.Player.currentEnergy / 100f, Scene0.EnergyBarMask.fillAmount);
    }

    [Fact]
    public void EnergyRefillPadFillsEnergyToMax()
    {
        // Drains energy, respawns at the origin, then walks along +x onto the refill pad.
        Hold(40, "w", "leftShift");
        Hold(1, "r");
        Hold(40, "d");
        Assert.Equal("100", Hud("Energy"));
    }

    [Fact]
    public void LightSwitchPadTogglesTheLightEachEntry()
    {
        // Stepping on the pad along -x turns the light off, walking on past leaves the pad, and
        // coming back along +x enters it again and turns the light back on.
        Hold(40, "a");
        Assert.Equal(0f, Scene0.GlobalLight.intensity);
        Hold(30, "a");
        Hold(60, "d");
        Assert.Equal(1f, Scene0.GlobalLight.intensity);
    }

    [Fact]
    public void MeshSwapperPadSwapsCapsuleForMesh()
    {
        Hold(40, "s");
        Assert.False(Scene0.Capsule.activeSelf);
        Assert.True(Scene0.Mesh.activeSelf);
    }

    [Fact]
    public void F11ReloadsTheSceneAsItStarted()
    {
        CharacterController old = Scene0.Player;
        Hold(40, "a");
        Hold(20, "w", "leftShift");
        Hold(1, "w", "f11");
        Hold(10, "s");
        Assert.NotSame(old, Scene0.Player);
        // The old player's input keeps the w value it had when F11 was pressed, because it
        // received no release after the reload.
        Assert.Equal(new Vector2(0f, 1f), old.GetComponent<CharacterInput>().moveInput);
        Assert.True(Position.z < -0.5f && Position.x == 0f);
        Assert.Equal("100", Hud("Energy"));
        Assert.Equal(1f, Scene0.GlobalLight.intensity);
    }

    [Fact]
    public void HudShowsStateSubstateGroundSpeedAndEnergy()
    {
        Hold(1);
        // Labels must appear exactly in this order after one idle frame.
        Assert.Equal(new[] { "State: Default", "Substate: None", "Ground: Stable", "Speed: 0", "Energy: 100" }, Host.Labels);
    }
}
