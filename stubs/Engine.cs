// Stand-in for the core of the Unity engine (objects, scene, frame loop, coroutines, time, input, log):
// no package registry serves Unity, so this runs the game's scripts in one plain .NET process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID()
        {
            return id;
        }

        internal virtual bool Dead => destroyed;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.Dead;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Engine.Instantiate(original, position, rotation);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            Engine.destroys.Add((obj, Time.time + t));
        }

        public static T FindObjectOfType<T>()
        {
            return Engine.Objects<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        internal bool prefab;
        internal bool active = true;

        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            Add(typeof(Transform));
            (Engine.loaded ? Engine.scene : Engine.pending).Add(this);
            inScene = Engine.loaded;
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => active;

        internal bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// No OnEnable or OnDisable is sent here or anywhere in this stub, unlike Unity; activating
        /// only sends Awake to behaviours that never had one.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            if (value && inScene)
            {
                Engine.Wake(this);
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public static GameObject Find(string name)
        {
            return Engine.scene.FirstOrDefault(g => !g.Dead && g.activeInHierarchy && g.name == name);
        }

        internal Component Add(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Add(typeof(T));
            if (inScene && activeInHierarchy)
            {
                Engine.Wake(this);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        // As in Unity, only objects active in the hierarchy are searched.
        public T[] GetComponentsInChildren<T>()
        {
            return Engine.Tree(this).Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal override bool Dead => destroyed || gameObject.Dead;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        // Runs the routine up to its first yield now, then once a frame (or after a WaitForSeconds).
        public void StartCoroutine(IEnumerator routine)
        {
            // Starts even on an inactive object and returns nothing; Unity refuses there with an
            // error and otherwise returns a Coroutine.
            Engine.Routine r = new Engine.Routine { owner = this, steps = routine, frame = Engine.frame };
            if (r.Next())
            {
                Engine.routines.Add(r);
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HideInInspector : Attribute
    {
    }

    /// <summary>
    /// The stand-in's own entry points: load a scene, run frames.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal static List<GameObject> pending = new List<GameObject>();
        internal static List<Routine> routines = new List<Routine>();
        internal static List<(Object obj, float at)> destroys = new List<(Object, float)>();
        internal static bool loaded;
        internal static int frame;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static string sceneName { get; private set; }

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public int frame;
            float waitUntil;

            public bool Next()
            {
                if (!steps.MoveNext())
                {
                    return false;
                }
                // Any other yielded value, a nested IEnumerator included, waits just one frame
                // here, where Unity runs a yielded IEnumerator to its end first.
                waitUntil = steps.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
                return true;
            }

            public bool Ready => Time.time >= waitUntil;
        }

        /// <summary>
        /// Clears the last scene and the stand-ins' static state, runs build (its objects form the
        /// new scene, but for those under a root passed to Prefab), then wakes every active object.
        /// </summary>
        public static void LoadScene(string name, Action build)
        {
            // Old objects are marked destroyed with no OnDestroy, and the new scene is built at
            // once, where Unity's SceneManager.LoadScene completes in the next frame.
            scene.ForEach(g => g.destroyed = true);
            scene.Clear();
            pending.Clear();
            routines.Clear();
            destroys.Clear();
            loaded = false;
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            Mirror.NetworkServer.Reset();
            sceneName = name;
            build();
            foreach (GameObject g in pending.Where(g => !Root(g).prefab))
            {
                g.inScene = true;
                scene.Add(g);
            }
            pending.Clear();
            loaded = true;
            foreach (GameObject g in scene.ToArray())
            {
                Wake(g);
            }
        }

        /// <summary>
        /// Keeps the object and its children out of the scene: a prefab, used through Instantiate.
        /// </summary>
        public static void Prefab(GameObject root)
        {
            root.prefab = true;
        }

        /// <summary>
        /// One frame of 1/60 s: contacts, Start, Update, coroutines, LateUpdate, destroys.
        /// </summary>
        public static void Step()
        {
            // No FixedUpdate is sent and each frame lasts exactly 1/60 s, where Unity calls
            // FixedUpdate on its own fixed step and measures real frame times.
            frame++;
            Time.Advance();
            Physics.Contacts();
            foreach (MonoBehaviour b in Live().Where(b => !b.started && Running(b)))
            {
                b.started = true;
                if (Send(b, "Start") is IEnumerator routine)
                {
                    b.StartCoroutine(routine);
                }
            }
            Each("Update");
            foreach (Routine r in routines.Where(r => r.frame != frame).ToArray())
            {
                if (r.owner.Dead || !r.owner.gameObject.activeInHierarchy)
                {
                    routines.Remove(r);
                }
                else if (r.Ready && !r.Next())
                {
                    routines.Remove(r);
                }
            }
            Each("LateUpdate");
            foreach (var d in destroys.Where(d => Time.time >= d.at).ToArray())
            {
                destroys.Remove(d);
                Kill(d.obj);
            }
            Input.EndFrame();
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour b in Live().Where(b => b.started && Running(b)))
            {
                Send(b, message);
            }
        }

        // The scene's behaviours as the frame's step begins; each is checked again as its turn comes.
        static MonoBehaviour[] Live()
        {
            return scene.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
        }

        static bool Running(MonoBehaviour b)
        {
            return b.enabled && !b.Dead && b.gameObject.activeInHierarchy;
        }

        internal static IEnumerable<T> Objects<T>()
        {
            return scene.Where(g => !g.Dead && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());
        }

        internal static IEnumerable<GameObject> Tree(GameObject root)
        {
            return new[] { root }.Concat(root.transform.children.SelectMany(c => Tree(c.gameObject)));
        }

        static GameObject Root(GameObject g)
        {
            return g.transform.parent == null ? g : Root(g.transform.parent.gameObject);
        }

        internal static void Wake(GameObject root)
        {
            foreach (MonoBehaviour b in Tree(root).Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            }
        }

        /// <summary>
        /// Calls the message on the behaviour when its class (or a base class) has a method of
        /// that name, whatever its access; exceptions go to the caller.
        /// </summary>
        internal static object Send(MonoBehaviour b, string message, params object[] args)
        {
            if (!messages.TryGetValue((b.GetType(), message), out MethodInfo method))
            {
                for (Type t = b.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }
                messages[(b.GetType(), message)] = method;
            }
            // An exception here stops the whole Step; Unity logs it and goes on with the other
            // behaviours.
            return method?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
        }

        internal static void SendToObject(GameObject g, string message, object arg)
        {
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
            {
                Send(b, message, arg);
            }
        }

        /// <summary>
        /// No OnDestroy is sent to the destroyed behaviours, unlike Unity.
        /// </summary>
        static void Kill(Object obj)
        {
            if (obj is GameObject g)
            {
                foreach (GameObject part in Tree(g).ToArray())
                {
                    part.destroyed = true;
                    scene.Remove(part);
                }
                g.transform.SetParent(null);
            }
            else if (obj is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }

        internal static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, null, copies);
            copy.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in copies.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                CopyFields(pair.Key, pair.Value, copies);
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            if (copy.activeInHierarchy)
            {
                Wake(copy);
            }
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(original.name) { tag = original.tag, layer = original.layer, active = original.activeSelf };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (Component c in original.components.Skip(1))
            {
                copies[c] = copy.Add(c.GetType());
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copy.transform, copies);
            }
            return copy;
        }

        // Unity's serialised fields: public non-readonly ones and [SerializeField] ones.
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> copies)
        {
            for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Public fields marked NonSerialized are copied too, which Unity skips, and a
                    // Serializable class instance is shared with the original, where Unity's clone
                    // gets its own copy.
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    {
                        f.SetValue(to, Map(f.GetValue(from), copies));
                    }
                }
            }
        }

        static object Map(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object o)
            {
                return copies.TryGetValue(o, out Object copy) ? copy : o;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Map(array.GetValue(i), copies), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Map(item, copies));
                }
                return copy;
            }
            return value;
        }
    }

    public static class Time
    {
        const float FRAME = 1f / 60f;

        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        internal static float unscaledTime { get; private set; }
        public static float timeScale = 1f;

        internal static void Reset()
        {
            deltaTime = time = unscaledTime = 0f;
            timeScale = 1f;
        }

        internal static void Advance()
        {
            deltaTime = FRAME * timeScale;
            time += deltaTime;
            unscaledTime += FRAME;
        }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            return minInclusive >= maxExclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            // Never returns maxInclusive itself, as NextDouble stays below 1; Unity's float Range
            // can return it.
            return minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these keys exist, and their values differ from Unity's KeyCode, where A is 97
        /// rather than 1.
        /// </summary>
        None, A, C, I, T, U, LeftShift
    }

    /// <summary>
    /// Keys and mouse buttons as the host (the example, a test) sets them between frames.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<int> clicked = new HashSet<int>();

        public static void Hold(KeyCode key)
        {
            held.Add(key);
        }

        public static void Release(KeyCode key)
        {
            held.Remove(key);
        }

        // Down for the next frame only.
        public static void Press(KeyCode key)
        {
            held.Add(key);
            pressed.Add(key);
        }

        // Mouse button down for the next frame.
        public static void Click(int button)
        {
            clicked.Add(button);
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return held.Contains(key) && !heldBefore.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return clicked.Contains(button);
        }

        internal static void EndFrame()
        {
            held.ExceptWith(pressed);
            heldBefore.Clear();
            heldBefore.UnionWith(held);
            pressed.Clear();
            clicked.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            heldBefore.Clear();
            pressed.Clear();
            clicked.Clear();
        }
    }
}
