// Stand-in for the Unity engine: the core types that the game's scripts use, and the frame loop
// that the host (the example) calls where the engine's player would run the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static void Destroy(Object obj) => obj.destroyed = true;
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            // Here Awake waits, together with Start, for the frame loop; Unity calls Awake during
            // AddComponent on an active object.
            if (component is MonoBehaviour behaviour) Engine.starting.Add(behaviour);
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.objects.Where(o => !o.destroyed && o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        /// <summary>Sets a serialized field by name, as loading a scene does.</summary>
        public Component Set(string field, object value)
        {
            var info = GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new MissingFieldException(GetType().Name, field);
            info.SetValue(this, value);
            return this;
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 localScale = new Vector3(1, 1, 1);
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in Engine.coroutines.Where(c => c.owner == this && c.routine == routine)) c.done = true;
        }
    }

    internal class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done, realtime;
        double due;

        internal bool Ready => !done && (realtime ? Engine.realtime : Engine.time) >= due - 1e-6;

        internal void Step()
        {
            if (!routine.MoveNext()) { done = true; return; }
            // null waits one frame, whatever the time scale.
            var wait = routine.Current as WaitForSeconds;
            realtime = wait?.realtime ?? true;
            due = (realtime ? Engine.realtime : Engine.time) + (wait?.seconds ?? Engine.frameTime / 2);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        internal virtual bool realtime => false;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime : WaitForSeconds
    {
        internal override bool realtime => true;
        public WaitForSecondsRealtime(float seconds) : base(seconds) { }
    }

    public static class Time
    {
        public static float timeScale = 1f;
    }

    /// <summary>
    /// The host's side of the stand-in: one call of Frame is one frame, 0.02 s unless the host sets
    /// frameTime; as game time passes, each fixed step of 0.02 s that falls due runs in the frame.
    /// </summary>
    public static class Engine
    {
        public const float fixedDeltaTime = 0.02f;
        public static float frameTime = fixedDeltaTime;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static double time, realtime, fixedTime;

        public static void Frame()
        {
            SceneManagement.SceneManager.LoadPending();
            realtime += frameTime;
            time += frameTime * Time.timeScale;
            var born = starting.ToList();
            starting.Clear();
            foreach (var b in born) Send(b, "Awake");
            foreach (var b in born) Send(b, "Start");
            // Here Update comes before this frame's fixed steps, while Unity runs FixedUpdate,
            // physics and trigger messages first and Update after them.
            foreach (var b in Live<MonoBehaviour>()) Send(b, "Update");
            for (; fixedTime + fixedDeltaTime <= time + 1e-6; fixedTime += fixedDeltaTime)
            {
                foreach (var b in Live<MonoBehaviour>()) Send(b, "FixedUpdate");
                Physics2D.Step();
            }
            foreach (var c in coroutines.ToList())
            {
                if (c.owner.gameObject.destroyed) c.done = true;
                if (c.Ready) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            objects.RemoveAll(o => o.destroyed);
            Input.down.Clear();
        }

        internal static void Clear()
        {
            foreach (var o in objects) o.destroyed = true;
            objects.Clear();
            starting.Clear();
            coroutines.Clear();
            Physics2D.Clear();
        }

        internal static List<T> Live<T>() =>
            objects.Where(o => !o.destroyed).SelectMany(o => o.components.OfType<T>()).ToList();

        /// <summary>Calls a message method, private as in the scripts, found by name.</summary>
        internal static void Send(MonoBehaviour target, string message, params object[] args)
        {
            if (target.gameObject.destroyed) return;
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, args);
        }
    }

    public enum KeyCode { None, Return, E, W, A, S, D, UpArrow, LeftArrow, DownArrow, RightArrow }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// The name is parsed as a KeyCode member, so Unity key names such as "up" for the arrow
        /// throw here.
        /// </summary>
        public static bool GetKeyDown(string name) => GetKeyDown(Enum.Parse<KeyCode>(name, true));

        /// <summary>The host sets the keys held from the next frame on; keys not held before count as pressed in it.</summary>
        public static void Set(params KeyCode[] keys)
        {
            down = new HashSet<KeyCode>(keys.Except(held));
            held = new HashSet<KeyCode>(keys);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed) => generator = new System.Random(seed);
        /// <summary>
        /// A seed gives System.Random's numbers here, not the numbers Unity draws for that seed.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f, MidpointRounding.ToEven);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public class Animator : Component
    {
        readonly Dictionary<string, int> values = new Dictionary<string, int>();
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        /// <summary>
        /// Bools and integers share one table and any name is accepted; Unity keeps only the
        /// controller's parameters and warns about other names.
        /// </summary>
        public void SetBool(string name, bool value) => values[name] = value ? 1 : 0;
        public void SetInteger(string name, int value) => values[name] = value;
        public void SetLayerWeight(int layerIndex, float weight) => weights[layerIndex] = weight;
        public bool GetBool(string name) => GetInteger(name) == 1;
        public int GetInteger(string name) => values.GetValueOrDefault(name);
        public float GetLayerWeight(int layerIndex) => weights.GetValueOrDefault(layerIndex);
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class AudioSource : Component
    {
        /// <summary>
        /// Stays true until Stop, since nothing ends a clip here; in Unity it turns false when the
        /// clip finishes.
        /// </summary>
        public bool isPlaying { get; private set; }

        /// <summary>Standard output stands in for the speaker.</summary>
        public void Play()
        {
            isPlaying = true;
            Console.WriteLine("sound: " + gameObject.name);
        }

        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The host's builder, called with the scene index at the frame after a load.</summary>
        public static Action<int> builder;
        static int? pending;

        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;

        internal static void LoadPending()
        {
            if (pending is not int index) return;
            pending = null;
            Engine.Clear();
            builder(index);
        }
    }
}
