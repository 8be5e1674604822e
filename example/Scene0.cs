/*
 * Creates scene 0's objects and wires their private serialized references by reflection. The
 * static fields keep the objects that the host's output line reads, and reloading scene 0 runs
 * Build again and replaces them. AddComponent has already sent Awake and OnEnable before each
 * reference is set, so the references are only in place from Start on, which the first Frame
 * sends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using KinematicCharacterController;

// Scene 0, built in code as the engine's loader would build it from the scene file.
public static class Scene0
{
    public static CharacterController Player;
    public static Image EnergyBarMask;
    public static Light GlobalLight;
    public static GameObject Capsule;
    public static GameObject Mesh;

    public static void Build()
    {
        Box("Floor", new Vector3(0f, -1f, 0f), new Vector3(400f, 1f, 400f), Quaternion.identity, false);
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        GlobalLight = new GameObject("Global Light").AddComponent<Light>();

        GameObject player = Box("Player", Vector3.zero, new Vector3(1f, 2f, 1f), Quaternion.identity, false).gameObject;
        player.tag = "Player";
        // The motor goes on before the controller because AddComponent sends Awake and OnEnable at
        // once, so a component added later can already find the motor with GetComponent there.
        player.AddComponent<KinematicCharacterMotor>();
        Player = player.AddComponent<CharacterController>();
        CharacterInput input = player.AddComponent<CharacterInput>();
        SetField(input, "character", Player);
        GameObject pivot = new GameObject("Pivot");
        Capsule = new GameObject("Capsule");
        Mesh = new GameObject("Mesh");
        Mesh.SetActive(false);
        SetField(Player, "pivot", pivot.transform);
        SetField(Player, "anim", pivot.AddComponent<Animator>());
        SetField(Player, "slideParticles", new GameObject("Slide Particles").AddComponent<ParticleSystem>());
        SetField(Player, "jetpackParticles", new GameObject("Jetpack Particles").AddComponent<ParticleSystem>());
        SetField(Player, "slideJumpParticles", new GameObject("Slide Jump Effect"));

        EnergyBar bar = new GameObject("Energy Bar").AddComponent<EnergyBar>();
        bar.max = 100;
        EnergyBarMask = new GameObject("Mask").AddComponent<Image>();
        SetField(bar, "mask", EnergyBarMask);
        SetField(bar, "character", Player);

        // The pads are 0.5 m-high triggers. For example, the player's 1 by 1 box overlaps the
        // refill pad, which spans x 4 to 6, while the player's x lies strictly between 3.5 and
        // 6.5.
        Box("Energy Refill", new Vector3(5f, 0f, 0f), new Vector3(2f, 0.5f, 2f), Quaternion.identity, true).gameObject.AddComponent<EnergyRefill>();
        LightSwitch lightSwitch = Box("Light Switch", new Vector3(-5f, 0f, 0f), new Vector3(2f, 0.5f, 2f), Quaternion.identity, true).gameObject.AddComponent<LightSwitch>();
        SetField(lightSwitch, "globalLight", GlobalLight);
        MeshSwapper swapper = Box("Mesh Swapper", new Vector3(0f, 0f, -5f), new Vector3(2f, 0.5f, 2f), Quaternion.identity, true).gameObject.AddComponent<MeshSwapper>();
        SetField(swapper, "capsule", Capsule);
        SetField(swapper, "mesh", Mesh);

        // Its top face is tilted 70 degrees and faces -x: it rises from under the floor at x = 11.3 to 4.8 m at x = 13.
        Quaternion tilt = Quaternion.AngleAxis(70f, Vector3.forward);
        // Subtracting the tilted up axis puts the centre of the top face, which is one unit up the
        // box's own up axis, at (12, 2, 0). The face's normal leans 70 degrees from up, past the
        // motor's 60-degree stable limit, so the character cannot stand on it.
        Box("Ramp", new Vector3(12f, 2f, 0f) - tilt * new Vector3(0f, 1f, 0f), new Vector3(6f, 1f, 4f), tilt, false);

        new GameObject("Build Manager").AddComponent<BuildManager>();
    }

    // An object standing at position, with a box collider from its feet up.
    private static Collider Box(string name, Vector3 position, Vector3 size, Quaternion rotation, bool isTrigger)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.position = position;
        gameObject.transform.rotation = rotation;
        Collider collider = gameObject.AddComponent<Collider>();
        // The box's bottom sits at the position: the floor at y = -1 with height 1 has its top
        // face at y = 0, where the player's feet start.
        collider.center = new Vector3(0f, size.y * 0.5f, 0f);
        collider.size = size;
        collider.isTrigger = isTrigger;
        return collider;
    }

    // Serialized private fields are set as the engine's loader sets them.
    private static void SetField(object target, string field, object value)
    {
        // Private fields declared in a base class are not found, and a field that is not found
        // leaves GetField returning null, so SetValue throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
