/*
 * Every GameObject joins the host's object list as it is constructed, and each component lives in
 * its owner's list, where the host's queries find it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

// Stand-in for Unity's scene objects and the components the scripts use. Each keeps what is set on it;
// the frame loop in Host.cs sends them their messages.
namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Removes the object from the scene once t seconds of game time have passed.
        public static void Destroy(Object obj, float t = 0f) => Host.destroys.Add((obj, Time.time + t));

        // A copy of the object, with copies of its components, at the given place.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            copy.SetActive(original.activeSelf);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            // Components are shallow copies that receive no Awake or OnEnable. A started behaviour
            // also passes on its started flag, so the clone gets no Start either, unlike Unity.
            copy.components.AddRange(original.components.Select(c => c.CopyTo(copy)));
            return copy;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform { get; }
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Host.Objects.Add(this);
        }

        public bool activeSelf => active;
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            // Awake and OnEnable are sent even when the object is inactive, unlike Unity.
            // SetActive sends neither OnEnable nor OnDisable.
            Host.Send(component, "Awake");
            Host.Send(component, "OnEnable");
            return component;
        }

        /// <summary>
        /// The transform is not in the component list, so GetComponent&lt;Transform&gt;() gives
        /// null here, unlike Unity.
        /// </summary>
        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 up => rotation * Vector3.up;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public static void print(object message) => Debug.Log(message);
    }

    // A box: center and size in the object's space, tilted by its transform's rotation.
    public class Collider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
        public bool isTrigger;

        internal Vector3[] Corners() => Enumerable.Range(0, 8).Select(i => transform.position + transform.rotation
            * (center + new Vector3(size.x * ((i & 1) - 0.5f), size.y * ((i >> 1 & 1) - 0.5f), size.z * ((i >> 2 & 1) - 0.5f)))).ToArray();
    }

    public class Camera : Component
    {
        public static Camera main => Host.Objects.Where(o => o.activeSelf && o.tag == "MainCamera")
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class Light : Component
    {
        public float intensity = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Animator : Component
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object value) && (bool)value;
    }

    public static class Time
    {
        /// <summary>
        /// The step is fixed at 1/60 s in every callback, FixedUpdate included, whereas Unity's
        /// varies with frame time and equals the fixed timestep inside FixedUpdate.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None,
        F11,
    }

    public static class Input
    {
        // Input System key names held this frame and the last one.
        internal static HashSet<string> held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal static HashSet<string> last = held;

        public static bool GetKeyDown(KeyCode key) => held.Contains(key.ToString()) && !last.Contains(key.ToString());
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0f, 0f, 0f);
    }

    public class GUIStyle
    {
        public int fontSize;
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    // Immediate-mode GUI: the labels of this frame are kept in Host.Labels for the host to show.
    public static class GUI
    {
        public static Color color;
        public static GUISkin skin = new GUISkin();
        public static void Label(Rect position, string text) => Host.Labels.Add(text);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public float fillAmount = 1f;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Loaded at the end of the frame, as the engine does.
        public static void LoadScene(int sceneBuildIndex) => Host.requestedScene = sceneBuildIndex;
    }
}
