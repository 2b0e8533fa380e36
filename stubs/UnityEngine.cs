// Stand-in for the Unity engine, which can't be had here: only the members that the scripts in
// src/ and the example call. Engine is the stand-in's own: the frame step and scene hook that the
// engine side (the example) drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        public float w;
        public static Quaternion identity => new Quaternion { w = 1 };
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>A destroyed object counts as false, as a missing one does.</summary>
        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>Within a frame the object goes at the frame's end, as in the engine; elsewhere at once.</summary>
        public static void Destroy(Object o)
        {
            if (Engine.pendingDestroy != null)
                Engine.pendingDestroy.Add(o);
            else
                Remove(o);
        }

        /// <summary>
        /// Removal sends neither OnDisable nor OnDestroy, which Unity calls on the scripts of a
        /// destroyed object.
        /// </summary>
        internal static void Remove(Object o)
        {
            o.destroyed = true;
            if (o is GameObject go) {
                Engine.objects.Remove(go);
                go.components.ForEach(c => c.destroyed = true);
            } else if (o is Component c) {
                c.gameObject.components.Remove(c);
            }
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The copy keeps the original's name, where Unity appends (Clone). It also starts
            // active even when the original is inactive, while Unity keeps a clone of an inactive
            // object inactive.
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            // Only the object's own components are copied, shallowly, so the copy shares lists and
            // events with the original and gets no children. Unity copies the whole hierarchy and
            // gives each clone its own serialized values.
            foreach (var c in original.components.Where(c => !(c is Transform))) {
                var clone = (Component)c.MemberwiseClone();
                if (clone is MonoBehaviour b)
                    b.awake = b.started = false;
                copy.Attach(clone);
            }
            return copy;
        }

        public static void DontDestroyOnLoad(GameObject target) => target.kept = true;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        /// <summary>
        /// Any string is accepted as a tag, while Unity throws for a tag that is not defined.
        /// </summary>
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            Engine.objects.Add(this);
        }

        /// <summary>Awake and OnEnable run at once on an active object, else when it is first activated.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            // The engine's serializer gives every serialized event and list an empty instance.
            foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(c) == null
                    && (f.FieldType == typeof(Events.UnityEvent) || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                    f.SetValue(c, Activator.CreateInstance(f.FieldType));
            return Attach(c);
        }

        internal T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            if (activeSelf)
                Wake(c);
            return c;
        }

        static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b) || !b)
                return;
            if (!b.awake) {
                b.awake = true;
                b.Send("Awake");
            }
            if (b)
                b.Send("OnEnable");
        }

        /// <summary>
        /// Deactivating sends no OnDisable and leaves the children active. Unity calls OnDisable
        /// and also deactivates the children in the hierarchy.
        /// </summary>
        public void SetActive(bool value)
        {
            bool waking = value && !activeSelf;
            activeSelf = value;
            if (waking)
                components.ToList().ForEach(Wake);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.FirstOrDefault(o => o.activeSelf && o.tag == tag);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    /// <summary>Holds world positions; moving a transform moves its children with it.</summary>
    public class Transform : Component
    {
        Vector3 at;
        Transform above;
        readonly List<Transform> children = new List<Transform>();
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            get => at;
            set {
                var by = value - at;
                at = value;
                children.ForEach(c => c.position += by);
            }
        }

        public Transform parent
        {
            get => above;
            set {
                above?.children.Remove(this);
                above = value;
                above?.children.Add(this);
            }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awake, started;
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal void Send(string message, params object[] args) =>
            GetType().GetMethod(message, Any)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);

        /// <summary>Runs the named IEnumerator method at once up to its first yield.</summary>
        public void StartCoroutine(string methodName)
        {
            var routine = new Engine.Routine { owner = this, name = methodName, body = (IEnumerator)GetType().GetMethod(methodName, Any).Invoke(this, null) };
            Engine.routines.Add(routine);
            routine.Resume();
        }

        public void StopCoroutine(string methodName) => Engine.routines.RemoveAll(r => r.owner == this && r.name == methodName);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A box of the given size around the transform's position.</summary>
    public class Collider : Component
    {
        public bool isTrigger;
        public Vector3 size = Vector3.one;

        internal bool Meets(Vector3 center, Vector3 halfExtents)
        {
            Vector3 d = transform.position - center, reach = halfExtents + size * 0.5f;
            return Math.Abs(d.x) <= reach.x && Math.Abs(d.y) <= reach.y && Math.Abs(d.z) <= reach.z;
        }
    }

    public static class Physics
    {
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) =>
            Engine.Colliders().Where(c => c.Meets(center, halfExtents)).ToArray();
    }

    public class Camera : Component
    {
        public static Camera main => Engine.objects.Where(o => o.activeSelf && o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c);
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class AudioClip : Object
    {
        internal readonly float length;
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    /// <summary>Starting a clip prints its name, which is what the player hears.</summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        float end;
        public bool isPlaying => Time.time < end;
        public void Play() => PlayOneShot(clip);
        public void Stop() => end = 0;

        public void PlayOneShot(AudioClip c)
        {
            end = Math.Max(end, Time.time + c.length);
            Console.WriteLine($"{gameObject.name} plays {c.name}");
        }
    }

    public static class Time
    {
        internal static float time;
        public static float deltaTime { get; internal set; }
    }

    public static class Random
    {
        static readonly System.Random source = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => source.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * source.Next((1 << 24) + 1) / (1 << 24);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public static bool HasKey(string key) => ints.ContainsKey(key);
        public static int GetInt(string key) => ints.TryGetValue(key, out int value) ? value : 0;
        public static void SetInt(string key, int value) => ints[key] = value;
        /// <summary>
        /// Nothing is written to disk, unlike Unity, which stores the prefs persistently.
        /// </summary>
        public static void Save() { }
        public static void DeleteAll() => ints.Clear();
    }

    /// <summary>The stand-in's own engine side: the scene's objects, the frame step and the scene hook.</summary>
    public static class Engine
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        /// <summary>Called with the build index on each scene load, to build that scene's objects.</summary>
        public static Action<int> BuildScene;
        internal static readonly List<Routine> routines = new List<Routine>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static int frame;
        /// <summary>What is destroyed during the frame, to go at its end.</summary>
        internal static List<Object> pendingDestroy;

        internal class Routine
        {
            public MonoBehaviour owner;
            public string name;
            public IEnumerator body;
            float at;
            int yielded;

            /// <summary>
            /// A routine on an inactive object pauses here and resumes on reactivation. Unity
            /// instead stops every coroutine of a deactivated object.
            /// </summary>
            public bool Ready => owner && owner.gameObject.activeSelf && yielded < frame && Time.time >= at;

            public void Resume()
            {
                if (!body.MoveNext()) {
                    routines.Remove(this);
                    return;
                }
                yielded = frame;
                at = body.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
            }
        }

        /// <summary>A new run: no objects, no saved progress, time at zero.</summary>
        public static void Reset()
        {
            objects.ToList().ForEach(Object.Remove);
            routines.Clear();
            touching.Clear();
            PlayerPrefs.DeleteAll();
            Time.time = 0;
        }

        internal static List<Collider> Colliders() => objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<Collider>().ToList();

        /// <summary>One frame: Start and Update, then coroutines, then the triggers that began to overlap.</summary>
        public static void Step(float deltaTime)
        {
            pendingDestroy = new List<Object>();
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var b in objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList()) {
                if (b && !b.started) {
                    b.started = true;
                    b.Send("Start");
                }
                if (b && b.gameObject.activeSelf)
                    b.Send("Update");
            }
            routines.RemoveAll(r => !r.owner);
            foreach (var r in routines.ToList())
                if (routines.Contains(r) && r.Ready)
                    r.Resume();
            var colliders = Colliders();
            var now = new HashSet<(Collider, Collider)>(
                from t in colliders where t.isTrigger from c in colliders
                where c.gameObject != t.gameObject && c.Meets(t.transform.position, t.size * 0.5f) select (t, c));
            // OnTriggerEnter goes only to the trigger's own scripts and needs no Rigidbody. Unity
            // also sends it to the other collider's object and needs a Rigidbody on one of the
            // two.
            foreach (var (t, c) in now.Except(touching).ToList())
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                    if (b && c && t.gameObject.activeSelf)
                        b.Send("OnTriggerEnter", c);
            touching = now;
            var gone = pendingDestroy;
            pendingDestroy = null;
            gone.ForEach(Object.Remove);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() => calls.ToList().ForEach(call => call());
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    /// <summary>A load is immediate: every object not kept is destroyed, then Engine.BuildScene builds the new one.</summary>
    public static class SceneManager
    {
        static int active;

        public static Scene GetActiveScene() => new Scene { buildIndex = active };

        /// <summary>
        /// The new scene is built during this call, while Unity's LoadScene completes in the next
        /// frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.objects.Where(o => !o.kept).ToList().ForEach(Object.Remove);
            active = sceneBuildIndex;
            Console.WriteLine($"scene {sceneBuildIndex} loads");
            Engine.BuildScene?.Invoke(sceneBuildIndex);
        }

        public static void LoadSceneAsync(int sceneBuildIndex) => LoadScene(sceneBuildIndex);
    }
}
