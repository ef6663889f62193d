// Stand-in for the game engine (UnityEngine): objects, components, behaviours and a frame step,
// with only what Munin, the game stand-ins and the start call.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        private static int _lastId;
        // Every live object, for FindObjectsOfTypeAll.
        internal static readonly List<Object> Live = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> Doomed = new List<KeyValuePair<Object, float>>();

        private int _id;
        private bool _destroyed;
        public string name;
        public HideFlags hideFlags;

        public Object()
        {
            Register(this);
        }

        private static void Register(Object o)
        {
            o._id = ++_lastId;
            o._destroyed = false;
            Live.Add(o);
        }

        public int GetInstanceID() { return _id; }

        // The engine's rule: a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = ReferenceEquals(a, null) || a._destroyed, bGone = ReferenceEquals(b, null) || b._destroyed;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return _id; }

        // A copy at a place: its components are copied, and its behaviours wake as new ones do.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)") { layer = original.layer };
            copy.activeSelf = original.activeSelf;
            copy.transform.position = position;
            foreach (var c in original.Components.Where((c) => !(c is Transform)).ToList())
            {
                var clone = (Component)c.MemberwiseClone();
                Register(clone);
                copy.Attach(clone);
            }
            return copy;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) return;
            // Unity delays even an immediate Destroy until after the current Update loop; here a
            // delay of zero or less takes effect at once.
            if (t > 0f) Doomed.Add(new KeyValuePair<Object, float>(obj, Time.unscaledTime + t));
            else obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            _destroyed = true;
            Live.Remove(this);
        }

        internal static void DestroyDue()
        {
            foreach (var pair in Doomed.Where((p) => p.Value <= Time.unscaledTime).ToList())
            {
                Doomed.Remove(pair);
                Destroy(pair.Key);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        public int layer;
        public bool activeSelf = true;
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Unlike Unity, this only sets the flag: no OnEnable or OnDisable is sent, and a behaviour
        /// attached while inactive never gets Awake.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            Components.Add(c);
            var b = c as MonoBehaviour;
            if (b == null) return;
            b.Started = false;
            Engine.Behaviours.Add(b);
            if (activeInHierarchy) Engine.Call(b, "Awake");
        }

        public T GetComponent<T>()
        {
            foreach (var c in Components)
                if (c is T found) return found;
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            T found = GetComponent<T>();
            foreach (var child in transform.Children)
                if (found == null) found = child.gameObject.GetComponentInChildren<T>(includeInactive);
            return found;
        }

        internal override void DestroyNow()
        {
            foreach (var c in Components.ToList()) c.DestroyNow();
            foreach (var child in transform.Children.ToList()) child.gameObject.DestroyNow();
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        internal override void DestroyNow()
        {
            if (this is MonoBehaviour b)
            {
                Engine.Behaviours.Remove(b);
                // Unity sends OnDestroy only to behaviours whose object was once active; here
                // every one gets it.
                Engine.Call(b, "OnDestroy");
            }
            gameObject.Components.Remove(this);
            base.DestroyNow();
        }
    }

    public sealed class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 position;

        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (_parent != null) _parent.Children.Remove(this);
                _parent = value;
                if (value != null) value.Children.Add(this);
            }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool Started;
    }

    // The engine's frame loop, driven by the start and the tests.
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        // One frame: time moves on, then each live behaviour gets Start once, Update, and OnGUI.
        public static void Frame(float seconds)
        {
            Time.frameCount++;
            Time.unscaledTime += seconds;
            Object.DestroyDue();
            var live = Behaviours.Where((b) => b.gameObject.activeInHierarchy).ToList();
            foreach (var b in live.Where((b) => !b.Started))
            {
                b.Started = true;
                Call(b, "Start");
            }
            foreach (var b in live) if (b != null) Call(b, "Update");
            GUI.BeginPass();
            // Unity may call OnGUI several times a frame, once per event; here it runs once.
            foreach (var b in live) if (b != null) Call(b, "OnGUI");
            GUI.EndPass();
        }

        // The engine calls a behaviour's messages by name, whatever their access. An exception is
        // logged and the frame goes on.
        internal static void Call(MonoBehaviour b, string message)
        {
            for (var type = b.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (method == null) continue;
                try { method.Invoke(b, null); }
                catch (TargetInvocationException ex) { System.Console.WriteLine("Exception in " + message + ": " + ex.InnerException); }
                return;
            }
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Unlike Unity's clock time, this moves only by the seconds given to Engine.Frame.
        /// </summary>
        public static float unscaledTime { get; internal set; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Live.OfType<T>().ToArray();
        }
    }

    public static class Application
    {
        public static bool isBatchMode { get; set; }
    }

    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.Vulkan;
    }

    public static class Screen
    {
        /// <summary>
        /// Unity reports the real screen; here the size is fixed unless set.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum KeyCode
    {
        None = 0, Escape = 27,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    // Keys are pressed by the start or a test, and are down for the next frame.
    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> DownOn = new Dictionary<KeyCode, int>();

        public static void Press(KeyCode key) { DownOn[key] = Time.frameCount + 1; }

        public static bool GetKeyDown(KeyCode key)
        {
            return DownOn.TryGetValue(key, out int frame) && frame == Time.frameCount;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, Vulkan = 21 }
}
