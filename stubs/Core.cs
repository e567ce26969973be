// Stand-in for the Unity engine's core, written for this project (Unity itself can't be had here):
// objects and components, the frame loop with Unity's messages and coroutines, scenes, time, input and
// the camera. It holds only what the game, the example and the tests call, and draws nothing.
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
        public string name;

        public int GetInstanceID() => id;
        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (Dead(a) && Dead(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => id;

        /// <summary>
        /// Only GameObjects can be destroyed here, and only at the end of the frame; Unity's
        /// Destroy also takes components and an optional delay.
        /// </summary>
        public static void Destroy(GameObject o) => Engine.doomed.Add(o);
        public static void DontDestroyOnLoad(GameObject o) => o.kept = true;
        public static T FindObjectOfType<T>() where T : Object =>
            Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().FirstOrDefault();

        // Clones the whole hierarchy; references that point inside it are pointed at the clones
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = Copy(original, map);
            foreach (var (from, to) in map.Where(p => p.Key is Component))
                for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if ((f.Attributes & (FieldAttributes.NotSerialized | FieldAttributes.InitOnly)) == 0)
                        {
                            object value = f.GetValue(from);
                            f.SetValue(to, value is Object o && map.TryGetValue(o, out Object inside) ? inside : value);
                        }
            clone.transform.parent = parent;
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            Engine.Wake(clone);
            return clone;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            // Every object in the copied tree gets (Clone) added to its name, while Unity adds it
            // only to the root.
            var clone = new GameObject(original.name + "(Clone)", original.transform.GetType()) { tag = original.tag, layer = original.layer, active = original.active };
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (Component c in original.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in original.transform)
                Copy(child.gameObject, map).transform.parent = clone.transform;
            return clone;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        internal bool active = true, kept, asset;
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.objects.Add(this);
            foreach (Type t in types.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !asset && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.ToList().SelectMany(c => c.gameObject.Tree()));

        public void SetActive(bool value)
        {
            active = value;
            if (value)
                Engine.Wake(this);
            else
                foreach (MonoBehaviour b in Tree().SelectMany(o => o.components).OfType<MonoBehaviour>())
                    b.coroutines.Clear();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(r.type.IsInstanceOfType))
                    AddComponent(r.type);
            Engine.Wake(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponentsInChildren<T>() => Tree().Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        float angle; // rotation about z, in degrees

        public Transform parent
        {
            get => parentTransform;
            // Setting parent keeps localPosition, so the world position changes; Unity's parent
            // setter keeps the world position instead.
            set { parentTransform?.children.Remove(this); parentTransform = value; value?.children.Add(this); }
        }
        public Vector3 position
        {
            // World position is the parent's plus localPosition, ignoring the parent's rotation
            // and scale, which in Unity turn and stretch the offset.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }
        public Quaternion localRotation { get => Quaternion.Euler(0, 0, angle); set => angle = value.angle; }
        public Quaternion rotation
        {
            get => Quaternion.Euler(0, 0, angle + (parent == null ? 0 : parent.rotation.angle));
            set => angle = value.angle - (parent == null ? 0 : parent.rotation.angle);
        }
        public Vector3 localEulerAngles { get => new Vector3(0, 0, angle); set => angle = value.z; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = value; }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] internal List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(routine);
            if (c.Step())
                coroutines.Add(c);
            return c;
        }
    }

    public sealed class Coroutine
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float until, realUntil;
        int frame;

        internal Coroutine(IEnumerator routine) => stack.Push(routine);
        internal bool Ready => frame < Engine.frameCount && Time.time >= until && Time.unscaledTime >= realUntil;

        // Runs to the next yield; false once the routine has ended. A nested routine runs to its end first.
        internal bool Step()
        {
            frame = Engine.frameCount;
            while (stack.Count > 0)
            {
                IEnumerator e = stack.Peek();
                if (!e.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                // A yielded Coroutine falls through to the return and waits a single frame, unlike
                // Unity, where it waits for that coroutine to end.
                switch (e.Current)
                {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case WaitForSeconds w: until = Time.time + w.seconds; break;
                    case WaitForSecondsRealtime w: realUntil = Time.unscaledTime + w.seconds; break;
                }
                return true;
            }
            return false;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) => this.seconds = seconds;
    }

    // The host's side of the engine: scenes, prefabs and the frame loop
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<GameObject> doomed = new HashSet<GameObject>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static string pendingScene, activeScene;
        internal static int frameCount;
        static bool building;
        static float fixedClock;

        public static void Reset()
        {
            objects.ToList().ForEach(Kill);
            doomed.Clear();
            scenes.Clear();
            pendingScene = activeScene = null;
            Time.time = Time.unscaledTime = fixedClock = 0;
            Time.timeScale = 1;
            Input.held.Clear();
            Application.quitRequested = AudioListener.pause = false;
            AudioSource.played.Clear();
            Random.generator = new System.Random(1);
        }

        public static void AddScene(string name, Action build) => scenes[name] = build;

        // A prefab: takes no part in the scene and is only cloned
        public static GameObject Asset(GameObject o)
        {
            o.asset = true;
            return o;
        }

        public static void Frame(float dt = 1 / 60f)
        {
            frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour b in Live().Where(b => b.enabled && !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            for (fixedClock += Time.deltaTime; fixedClock >= Time.fixedDeltaTime; fixedClock -= Time.fixedDeltaTime)
            {
                Send("FixedUpdate");
                Physics2D.Simulate();
            }
            Send("Update");
            foreach (MonoBehaviour b in Live())
                foreach (Coroutine c in b.coroutines.ToList())
                    if (b.coroutines.Contains(c) && c.Ready && !c.Step())
                        b.coroutines.Remove(c);
            Send("LateUpdate");
            Input.down.Clear();
            Input.mouse = Vector2.zero;
            Input.click = false;

            doomed.ToList().ForEach(Kill);
            doomed.Clear();
            if (pendingScene != null)
                Load();
        }

        static void Load()
        {
            activeScene = pendingScene;
            pendingScene = null;
            objects.Where(o => o.transform.parent == null && !o.kept).ToList().ForEach(Kill);
            building = true;
            scenes[activeScene]();
            building = false;
            foreach (GameObject o in objects.Where(o => o.transform.parent == null).ToList())
                Wake(o);
        }

        static void Kill(GameObject root)
        {
            root.transform.parent?.children.Remove(root.transform);
            foreach (GameObject o in root.Tree().ToList())
            {
                o.destroyed = true;
                objects.Remove(o);
                foreach (Component c in o.components)
                {
                    if (c is MonoBehaviour b && b.awoken && !b.destroyed)
                        Send(b, "OnDestroy");
                    c.destroyed = true;
                    (c as MonoBehaviour)?.coroutines.Clear();
                }
            }
        }

        // Awake, once, for the behaviours of an active object; while a scene is being built, after it is
        internal static void Wake(GameObject root)
        {
            if (building)
                return;
            foreach (GameObject o in root.Tree().ToList().Where(o => o.activeInHierarchy))
                foreach (MonoBehaviour b in o.components.OfType<MonoBehaviour>().ToList().Where(b => !b.awoken))
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
        }

        static List<MonoBehaviour> Live() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();

        static void Send(string message)
        {
            foreach (MonoBehaviour b in Live())
                if (b.started && b.enabled && b.gameObject.activeInHierarchy)
                    Send(b, message);
        }

        // Calls a message found by name, private ones and those of base classes included, the most derived winning
        internal static void Send(Component c, string message, object argument = null)
        {
            if (!messages.TryGetValue((c.GetType(), message), out MethodInfo m))
            {
                for (Type t = c.GetType(); m == null && t != typeof(Component); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[(c.GetType(), message)] = m;
            }
            m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { argument }, null);
        }
    }

    public static class Time
    {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime, timeScale = 1, fixedDeltaTime = 0.02f;
    }

    public enum KeyCode { None, W, A, S, D, R, Escape }

    // Fed by the host each frame
    public static class Input
    {
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        public static Vector2 mouse;
        public static bool click;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Only button 0 can report a press; Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && click;
        /// <summary>
        /// Only the two mouse axes give values; any other axis, such as Horizontal, gives 0, unlike
        /// Unity's configured input axes.
        /// </summary>
        public static float GetAxisRaw(string axis) => axis == "Mouse X" ? mouse.x : axis == "Mouse Y" ? mouse.y : 0;
    }

    public static class Application
    {
        public static bool quitRequested; // seen by the host, which stops
        public static void Quit() => quitRequested = true;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920 by 1080, unlike Unity, where these give the current window size.
        /// </summary>
        public const int width = 1920, height = 1080;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public static Camera main => Engine.objects.Where(o => o.activeInHierarchy && o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault();
        public float aspect => (float)Screen.width / Screen.height;

        // Orthographic: the screen's height spans twice orthographicSize
        public Vector3 ScreenToWorldPoint(Vector3 p) =>
            transform.position + new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, p.z) * (2 * orthographicSize / Screen.height);
    }

    public static class Random
    {
        internal static System.Random generator = new System.Random(1);
        /// <summary>
        /// NextDouble stays below 1, so max is never returned, while Unity's float Range includes
        /// max; the generator is seeded with 1 here and in Reset, so runs repeat, unlike Unity.
        /// </summary>
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
        public static int Range(int min, int max) => generator.Next(min, Math.Max(min, max));
    }

    public static class Debug
    {
        /// <summary>
        /// Draws nothing, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) => this.type = type;
    }

    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        // At the end of the frame: every object not kept by DontDestroyOnLoad goes, then the scene is built
        public static void LoadScene(string name) => Engine.pendingScene = name;
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}
