// Stands in for the engine (UnityEngine): objects and components, input, time, a little math and
// physics, and no renderer. Host plays the engine's own loop for the example and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> pending = new List<Object>();
        internal bool destroyed, kept;
        public string name;
        public HideFlags hideFlags;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        // Carried out at the end of the frame.
        public static void Destroy(Object o) => pending.Add(o);

        /// <summary>
        /// On a component this marks only the component, so Host.LoadScene still removes its
        /// GameObject; Unity keeps the whole GameObject of a component passed in.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) => o.kept = true;

        internal virtual void Remove() => destroyed = true;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public int layer;
        public string tag;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public static GameObject Find(string name) => all.FirstOrDefault(g => g.activeSelf && g.name == name);

        // Calls the new component's Awake at once, as the engine does.
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            // Awake runs here even on an inactive object, and no OnEnable or Start ever follows;
            // Unity defers Awake until activation and calls Start before the first Update.
            c.Call("Awake");
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        internal override void Remove()
        {
            base.Remove();
            all.Remove(this);
            components.ForEach(c => c.destroyed = true);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

        internal override void Remove()
        {
            base.Remove();
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;
    }

    public class Camera : Behaviour
    {
        public int cullingMask = -1;
        public float depth, nearClipPlane = 0.3f, farClipPlane = 1000f;

        /// <summary>
        /// Ignores enabled and active state; Unity takes only an enabled camera with this tag.
        /// </summary>
        public static Camera main => GameObject.all.Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c);

        /// <summary>
        /// Copies only these four settings and the pose, where Unity's CopyFrom also copies field
        /// of view, clear flags and the other camera settings.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            cullingMask = other.cullingMask;
            depth = other.depth;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> values = new Dictionary<string, bool>();
        private string state = "";
        public float speed = 1f;

        public void SetBool(string name, bool value) => values[name] = value;
        public bool GetBool(string name) => values.TryGetValue(name, out bool value) && value;
        /// <summary>
        /// The trigger stays true like a bool here; Unity resets a trigger once a transition
        /// consumes it.
        /// </summary>
        public void SetTrigger(string name) => values[name] = true;
        public void Play(string stateName) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { state = state };
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public bool IsName(string name) => name == state;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();

        public static Vector2 mouseScrollDelta { get; internal set; }
        public static bool GetKey(KeyCode key) => held.Contains(key);

        // True only on the first frame a key is held.
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Abs(float f) => Math.Abs(f);
    }

    public struct Vector2
    {
        public float x, y;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// Indexes other than 0 and 1 give z here; Unity throws for any index outside 0 to 2.
        /// </summary>
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        /// <summary>
        /// Exact here; Unity's == counts nearly equal vectors as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0f, 1f);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1f };

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z), t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public class BoxCollider : Component
    {
        public Vector3 size = new Vector3(1f, 1f, 1f);
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        // The nearest point where the segment enters a box around a collider on a layer in the mask.
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            // Boxes here ignore rotation and scale, and a box around the start point is hit at the
            // start, whereas Unity's Linecast misses colliders the segment starts inside.
            hitInfo = new RaycastHit();
            Vector3 d = end - start;
            float nearest = 2f;
            foreach (BoxCollider box in GameObject.all.SelectMany(g => g.components).OfType<BoxCollider>())
            {
                if ((layerMask & 1 << box.gameObject.layer) == 0) continue;
                float enter = 0f, leave = 1f;
                for (int i = 0; i < 3; i++)
                {
                    float min = box.transform.position[i] - box.size[i] / 2f, max = min + box.size[i];
                    if (d[i] != 0f)
                    {
                        float t1 = (min - start[i]) / d[i], t2 = (max - start[i]) / d[i];
                        enter = Math.Max(enter, Math.Min(t1, t2));
                        leave = Math.Min(leave, Math.Max(t1, t2));
                    }
                    else if (start[i] < min || start[i] > max) leave = -1f;
                }
                if (enter <= leave && enter < nearest)
                {
                    nearest = enter;
                    hitInfo.point = start + d * enter;
                }
            }
            return nearest <= 1f;
        }
    }

    public static class LayerMask
    {
        private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "Player", "Water", "UI", "Ground", "Wall" };

        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
        public static int GetMask(params string[] layerNames) => layerNames.Sum(n => 1 << NameToLayer(n));
    }

    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadPlus, KeypadMinus
    }

    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public static class Host
    {
        /// <summary>
        /// One frame with these keys held: Update on each live, enabled MonoBehaviour of an active
        /// object, then the Destroys asked for during the frame.
        /// </summary>
        public static void Frame(float deltaTime, float scroll, params KeyCode[] held)
        {
            Input.before = Input.held;
            Input.held = new HashSet<KeyCode>(held);
            Input.mouseScrollDelta = new Vector2 { y = scroll };
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour b in GameObject.all.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
            {
                if (b && b.enabled) b.Call("Update");
            }
            Object.pending.ForEach(o => o.Remove());
            Object.pending.Clear();
        }

        // Destroys every object that DontDestroyOnLoad didn't mark.
        public static void LoadScene() => GameObject.all.Where(g => !g.kept).ToList().ForEach(g => g.Remove());

        // Clears everything for a fresh scene.
        public static void Clear()
        {
            GameObject.all.ToList().ForEach(g => g.Remove());
            Object.pending.Clear();
            Input.held = Input.before = new HashSet<KeyCode>();
        }
    }
}
