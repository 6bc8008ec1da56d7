// A plain stand-in for the Unity engine (UnityEngine, .Events, .SceneManagement, .Rendering) so
// these scripts run here: only the members the game calls, plus the frame loop and the scene
// registration that the example, playing the engine's part, uses (the Engine class).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        // Degrees, applied around z, then x, then y.
        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion Axis(float deg, int i)
            {
                float h = deg * MathF.PI / 360f, s = MathF.Sin(h);
                return new(i == 0 ? s : 0, i == 1 ? s : 0, i == 2 ? s : 0, MathF.Cos(h));
            }
            return Axis(y, 1) * Axis(x, 0) * Axis(z, 2);
        }

        // The angles that Euler takes back, each in [0, 360).
        public Vector3 eulerAngles
        {
            get
            {
                static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;
                float ax = MathF.Asin(Math.Clamp(-2 * (y * z - w * x), -1f, 1f));
                return new Vector3(Degrees(ax), Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
                    Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
            }
        }

        public override string ToString() => $"({x:0.###}, {y:0.###}, {z:0.###}, {w:0.###})";
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random rng = new();
        public static int Range(int minInclusive, int maxExclusive) => rng.Next(minInclusive, maxExclusive);
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output; Unity writes to its console and log.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>
        /// Always false in this stub; Unity gives true when the game runs in the editor.
        /// </summary>
        public static bool isEditor => false;
        public static event Action quitting;
        /// <summary>
        /// Only raises quitting here and the process keeps running; a Unity player raises quitting
        /// and then closes.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Object
    {
        public string name { get; set; }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject clone = Engine.Clone(original);
            clone.transform.SetParent(parent, false);
            return clone;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject clone = Instantiate(original, parent);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        public static void Destroy(Object obj)
        {
            // Only a GameObject is removed, and at once; Unity also destroys components and delays
            // destruction until after the current update loop.
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
                Engine.Remove(go);
            }
        }

        /// <summary>
        /// A component argument throws InvalidCastException here, where Unity keeps the component's
        /// object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform { get; internal set; }
        internal readonly List<Component> components = new();
        internal bool kept;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // Every object here gets a RectTransform, where a Unity object made in code gets a
            // plain Transform.
            transform = AddComponent<RectTransform>();
            Engine.live.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new() { gameObject = this };
            components.Add(component);
            Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Any string is accepted and no match gives null; Unity throws for a tag that is not
        /// defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.live.Find(go => go.tag == tag);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            gameObject.components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();

        public bool CompareTag(string tag) => gameObject.tag == tag;

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Returns nothing here; Unity returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(new Engine.Routine { owner = this, steps = routine });
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Vector3 localScale = new(1, 1, 1);
        public Quaternion rotation = Quaternion.identity;
        internal List<Transform> children = new();
        public Transform parent { get; private set; }

        public Vector3 position
        {
            // World position is the sum of local positions up the parents, ignoring their rotation
            // and scale, which Unity applies.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }

        /// <summary>
        /// Only direct children with the exact name match; Unity also takes a slash-separated path.
        /// </summary>
        public Transform Find(string n) => children.Find(child => child.gameObject.name == n);

        public void SetAsFirstSibling()
        {
            parent?.children.Remove(this);
            parent?.children.Insert(0, this);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => rotation *= Quaternion.Euler(xAngle, yAngle, zAngle);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Plain fields here: setting offsets changes neither sizeDelta nor position, as it does in
        /// Unity.
        /// </summary>
        public Vector2 offsetMin, offsetMax, sizeDelta;
    }

    public class Texture : Object { }

    public class MeshRenderer : Component
    {
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
    }

    public static class Resources
    {
        // Finds Resources/<path>.<any ending> beside the program; null when there is none.
        public static T Load<T>(string path) where T : Object
        {
            // Only checks that a matching file exists beside the program and returns an empty
            // asset; Unity returns the loaded content.
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            if (!Directory.Exists(folder) || Directory.GetFiles(folder, Path.GetFileName(path) + ".*").Length == 0)
            {
                return null;
            }
            T asset = typeof(T) == typeof(GameObject) ? (T)(Object)Engine.Asset(new GameObject()) : Activator.CreateInstance<T>();
            asset.name = Path.GetFileName(path);
            return asset;
        }
    }

    /// <summary>
    /// The engine's own part: live objects, the frame loop, coroutines and the scenes of the build.
    /// </summary>
    public static class Engine
    {
        internal class Routine { public MonoBehaviour owner; public IEnumerator steps; public double at; }

        internal static readonly List<GameObject> live = new();
        private static readonly List<Routine> routines = new();
        private static readonly HashSet<Component> started = new();
        private static readonly List<(string name, Action build)> scenes = new();
        private static int pendingScene = -1;
        private static double time;

        public static IEnumerable<GameObject> Objects => live.ToList();

        /// <summary>Registers a scene under the next build index.</summary>
        public static void AddScene(string name, Action build) => scenes.Add((name, build));

        /// <summary>Takes a built object out of the scene, as a prefab or loaded asset.</summary>
        public static GameObject Asset(GameObject go)
        {
            Remove(go);
            return go;
        }

        /// <summary>Sets a serialized field, as the engine does when it loads a scene.</summary>
        public static void SetField(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.SetValue(target, value);
            }
        }

        /// <summary>Destroys every object and forgets the scenes.</summary>
        public static void Reset()
        {
            live.Clear();
            routines.Clear();
            started.Clear();
            scenes.Clear();
            pendingScene = -1;
        }

        public static void Frame(float deltaTime)
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new LogContext());
            }
            Time.deltaTime = deltaTime;
            time += deltaTime;
            if (pendingScene >= 0)
            {
                foreach (GameObject go in live.Where(go => !Root(go).kept).ToList())
                {
                    Remove(go);
                }
                int index = pendingScene;
                pendingScene = -1;
                scenes[index].build();
            }
            List<MonoBehaviour> behaviours = live.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours.Where(started.Add))
            {
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => live.Contains(b.gameObject)))
            {
                Call(b, "Update");
            }
            foreach (Routine r in routines.ToList().Where(r => r.at <= time))
            {
                routines.Remove(r);
                Resume(r);
            }
        }

        internal static void Load(int index) => pendingScene = index;

        internal static void Load(string name) => pendingScene = scenes.FindIndex(s => s.name == name);

        internal static void Resume(Routine r)
        {
            if (live.Contains(r.owner.gameObject) && r.steps.MoveNext())
            {
                r.at = time + (r.steps.Current is WaitForSeconds wait ? wait.seconds : 0);
                routines.Add(r);
            }
        }

        internal static void Call(Component target, string method)
        {
            try
            {
                target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        internal static void Remove(GameObject go)
        {
            live.Remove(go);
            foreach (Transform child in go.transform)
            {
                Remove(child.gameObject);
            }
        }

        private static GameObject Root(GameObject go) => go.transform.parent == null ? go : Root(go.transform.parent.gameObject);

        // Copies the whole hierarchy, then points each copied reference into it at its copy.
        internal static GameObject Clone(GameObject original)
        {
            Dictionary<Object, Object> copies = new();
            GameObject clone = Copy(original, copies);
            clone.name = original.name + "(Clone)";
            foreach (Object copy in copies.Values.OfType<Component>())
            {
                for (Type t = copy.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(copy) is Object o && copies.TryGetValue(o, out Object target))
                        {
                            f.SetValue(copy, target);
                        }
                    }
                }
            }
            return clone;
        }

        private static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
        {
            GameObject go = new(original.name) { tag = original.tag };
            go.components.Clear();
            copies[original] = go;
            foreach (Component c in original.components)
            {
                Component copy = c.Copy();
                copies[c] = copy;
                go.components.Add(copy);
            }
            go.transform = (Transform)copies[original.transform];
            go.transform.children = new();
            go.transform.SetParent(null, false);
            foreach (Transform child in original.transform)
            {
                Copy(child.gameObject, copies).transform.SetParent(go.transform, false);
            }
            return go;
        }

        // Logs what an async method throws, as the engine does, instead of ending the program.
        private class LogContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void RemoveListener(UnityAction call) => calls -= call;
        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        // Loads at the start of the next frame, replacing every object not kept across loads.
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Engine.Load(sceneBuildIndex);
        /// <summary>
        /// Both overloads ignore mode, so an additive load replaces the scene as Single does; Unity
        /// keeps the open scene for Additive.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.Load(sceneName);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
