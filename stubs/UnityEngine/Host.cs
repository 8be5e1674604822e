using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

// Stand-in for the host's part of the Unity engine: the scene's objects, scene loading and the frame loop.
// One Frame call runs one frame of fixed deltaTime with the keys held, in the engine's order.
namespace UnityEngine
{
    public static class Host
    {
        // Builders of the scenes by build index; the start registers scene 0.
        public static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        public static readonly List<GameObject> Objects = new List<GameObject>();
        // The labels OnGUI drew this frame.
        public static readonly List<string> Labels = new List<string>();
        internal static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        internal static int requestedScene = -1;
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // Unloads the scene (OnDisable on every behaviour) and builds the one with this build index.
        public static void Load(int sceneBuildIndex)
        {
            foreach (MonoBehaviour behaviour in Objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
            {
                Send(behaviour, "OnDisable");
            }
            Objects.Clear();
            destroys.Clear();
            touching.Clear();
            Labels.Clear();
            Scenes[sceneBuildIndex]();
        }

        // Keys are Input System key names, such as "w", "space", "leftShift" or "f11".
        public static void Frame(params string[] keys)
        {
            Input.last = Input.held;
            Input.held = new HashSet<string>(keys, StringComparer.OrdinalIgnoreCase);
            foreach (MonoBehaviour behaviour in Behaviours(false))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            InputAction.UpdateEnabled();
            Broadcast("FixedUpdate");
            Triggers();
            Broadcast("Update");
            Labels.Clear();
            Broadcast("OnGUI");
            Time.time += Time.deltaTime;
            Time.frameCount++;
            foreach ((Object obj, float time) destroy in destroys.Where(d => d.time <= Time.time).ToList())
            {
                destroys.Remove(destroy);
                Objects.Remove(destroy.obj as GameObject);
            }
            if (requestedScene >= 0)
            {
                int index = requestedScene;
                requestedScene = -1;
                Load(index);
            }
        }

        internal static IEnumerable<Collider> Colliders() => Objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<Collider>();

        // Messages are found by name, private ones too.
        internal static void Send(Component component, string message, params object[] args)
        {
            MethodInfo method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        private static List<MonoBehaviour> Behaviours(bool started) =>
            Objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<MonoBehaviour>().Where(b => b.started == started).ToList();

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour behaviour in Behaviours(true))
            {
                if (behaviour.gameObject.activeSelf && Objects.Contains(behaviour.gameObject))
                {
                    Send(behaviour, message);
                }
            }
        }

        // OnTriggerEnter, to both sides, on the frame a non-trigger collider's box starts to overlap a trigger's.
        private static void Triggers()
        {
            List<Collider> colliders = Colliders().ToList();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (Collider other in colliders.Where(c => !c.isTrigger && c.gameObject != trigger.gameObject && Overlap(c, trigger)))
                {
                    now.Add((trigger, other));
                    if (!touching.Contains((trigger, other)))
                    {
                        TriggerEnter(trigger.gameObject, other);
                        TriggerEnter(other.gameObject, trigger);
                    }
                }
            }
            touching = now;
        }

        private static void TriggerEnter(GameObject gameObject, Collider other)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                Send(behaviour, "OnTriggerEnter", other);
            }
        }

        // The boxes' world-space bounds overlap on every axis.
        private static bool Overlap(Collider a, Collider b)
        {
            Vector3[] pa = a.Corners(), pb = b.Corners();
            Func<Func<Vector3, float>, bool> axis = f => pa.Max(f) > pb.Min(f) && pb.Max(f) > pa.Min(f);
            return axis(p => p.x) && axis(p => p.y) && axis(p => p.z);
        }
    }
}
