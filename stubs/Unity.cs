// Plain stand-in for the Unity engine: the objects, components, maths and frame loop that the
// plug-in's code runs on. Not Unity: positions ignore a parent's rotation and scale, nothing is
// rendered or simulated, and Engine.RunFrame (stand-in only) plays one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class SerializeField : Attribute { }

    public class Object
    {
        internal static readonly List<Object> all = new List<Object>();
        [NonSerialized] private string m_name = "";
        [NonSerialized] internal bool destroyed;
        [NonSerialized] public HideFlags hideFlags;

        public Object() { all.Add(this); }

        public virtual string name { get => m_name; set => m_name = value; }

        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        private static bool IsNull(Object o) => o is null || o.destroyed;
        /// <summary>
        /// Gives only the name, unlike Unity, whose ToString also names the type in parentheses
        /// after it.
        /// </summary>
        public override string ToString() => name;

        /// <summary>Destroyed at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object obj) { if (obj) Engine.destroyQueue.Add(obj); }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)Clone(go, null);
            if (original is Component c) return Clone(c.gameObject, null).GetComponent(c.GetType()) as T;
            T copy = (T)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject go = Clone(original as GameObject ?? (original as Component).gameObject, parent);
            return original is GameObject ? (T)(Object)go : go.GetComponent(original.GetType()) as T;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            Transform t = (copy as GameObject)?.transform ?? (copy as Component).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        /// <summary>Copies a GameObject with its children and components; references into the copied
        /// hierarchy point at the copies, others are kept. The copy is a live scene object.</summary>
        private static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(original, map);
            root.name = original.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                CopyFields(pair.Key, pair.Value, map);
            root.transform.SetParent(parent);
            foreach (var component in root.GetComponentsInChildren<Component>()) Engine.Call(component, "Awake");
            return root;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { hideFlags = original.hideFlags };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (var component in original.components.Where(x => !(x is Transform)))
                map[component] = copy.AddComponent(component.GetType(), false);
            foreach (var child in original.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        /// <summary>Copies every serialized field by value: plain classes, arrays and lists deep,
        /// engine objects as references (mapped to their copies where the map holds them).</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Every instance field that is neither NonSerialized nor readonly is copied, including
            // private fields without SerializeField, and plain classes need no Serializable
            // attribute. Unity's Instantiate copies only serialized fields, so a private field
            // that Unity would leave at its default on the clone keeps the original's value here.
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsNotSerialized && !field.IsInitOnly)
                        field.SetValue(to, CopyValue(field.GetValue(from), map));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: case Delegate _: return value;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsValueType) return value;
            object plain = Activator.CreateInstance(type, true);
            CopyFields(value, plain, map);
            return plain;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            all.OfType<T>().Where(o => (o as GameObject ?? (o as Component)?.gameObject)?.IsLive ?? (bool)o).ToArray();
    }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal int scene;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            scene = SceneManager.active.handle;
            AddComponent(typeof(Transform), false);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        internal bool IsLive => !destroyed && !isAsset;

        /// <summary>Marks the object and its children as an asset: out of the scene, no Start or Update.</summary>
        internal void MakeAsset() { foreach (var t in GetComponentsInChildren<Transform>()) t.gameObject.isAsset = true; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => AddComponent(type, true);

        internal Component AddComponent(Type type, bool awake)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = this;
            components.Add(component);
            if (awake) Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => Tree().SelectMany(g => g.components.OfType<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        private IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

        /// <summary>The modding library's field-by-field copy, an instance member so that a dynamic
        /// argument reaches it: every field of other is copied onto this component.</summary>
        public T DeepCopyOf<T>(T other) where T : Component
        {
            CopyFields(other, this, new Dictionary<Object, Object>());
            return this as T;
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(string methodName) =>
            StartCoroutine((IEnumerator)GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null));

        /// <summary>Runs the routine at once up to its first yield, then once a frame as its yields allow.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) { if (coroutine != null) coroutine.done = true; }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Neither Awake nor OnEnable runs on the new instance here, unlike Unity's CreateInstance,
        /// which calls both.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Transform : Component
    {
        [NonSerialized] private Transform m_parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// The child keeps its localPosition, so its world position moves with the new parent;
        /// Unity's SetParent(parent) and its parent setter keep the world position and change the
        /// local one instead. For example, a child at world (1, 0, 0) put under a parent at (5, 0,
        /// 0) ends at (6, 0, 0) here but stays at (1, 0, 0) in Unity.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            m_parent?.children.Remove(this);
            m_parent = newParent;
            newParent?.children.Add(this);
        }

        public Vector3 position
        {
            get => m_parent != null ? m_parent.position + localPosition : localPosition;
            set => localPosition = m_parent != null ? value - m_parent.position : value;
        }

        /// <summary>
        /// Reads and writes only the local rotation, so a parent's rotation is left out, unlike
        /// Unity, where rotation is the world rotation.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public Vector3 forward => rotation * Vector3.forward;
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal bool done;
        internal int frame;

        internal void Step()
        {
            frame = Engine.frame;
            done = true;
            if (routine.MoveNext())
            {
                done = false;
                wait = routine.Current;
            }
        }
    }

    public class YieldInstruction
    {
        internal virtual bool KeepWaiting => false;
    }

    public class WaitForSeconds : YieldInstruction
    {
        private readonly float until;
        public WaitForSeconds(float seconds) { until = Time.time + seconds; }
        internal override bool KeepWaiting => Time.time < until;
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        private readonly float until;
        public WaitForSecondsRealtime(float seconds) { until = Time.realtimeSinceStartup + seconds; }
        internal override bool KeepWaiting => Time.realtimeSinceStartup < until;
    }

    public class WaitUntil : YieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        internal override bool KeepWaiting => !predicate();
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Here realtimeSinceStartup grows only by each frame's deltaTime, as time does, unlike
        /// Unity, where it follows the real clock; so WaitForSecondsRealtime counts game frames,
        /// not wall time.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
    }

    /// <summary>Stand-in only: the player loop. RunFrame plays one frame.</summary>
    public static class Engine
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static int frame;

        /// <summary>Start before the first Update, Update, coroutines, then the frame's destroys.</summary>
        public static void RunFrame(float deltaTime = 0.02f)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var b in behaviours.Where(b => b && !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in behaviours.Where(b => b)) Call(b, "Update");
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.frame == frame || !c.owner || !c.owner.gameObject.IsLive) continue;
                if (c.wait is YieldInstruction y && y.KeepWaiting) continue;
                Guard(c.owner, c.Step);
            }
            coroutines.RemoveAll(c => c.done || !c.owner);
            foreach (var obj in destroyQueue.ToArray()) DestroyNow(obj);
            destroyQueue.Clear();
        }

        public static void RunFor(float seconds, float deltaTime = 0.02f)
        {
            for (float t = 0; t < seconds - deltaTime / 2; t += deltaTime) RunFrame(deltaTime);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var t in go.GetComponentsInChildren<Transform>())
                {
                    foreach (var c in t.gameObject.components) c.destroyed = true;
                    t.gameObject.destroyed = true;
                }
                go.transform.SetParent(null);
            }
            else if (obj is Component c && !(c is Transform)) c.gameObject.components.Remove(c);
            obj.destroyed = true;
        }

        internal static void Call(object target, string method) =>
            Guard(target, () => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(target, null));

        /// <summary>As in Unity, an exception in a script is logged and the frame goes on.</summary>
        private static void Guard(object target, Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException ? e.InnerException : e); }
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().Where(o => o).ToArray();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception exception) => Console.WriteLine(exception);
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1E-05f ? this / magnitude : zero;
        public void Normalize() => this = normalized;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal) => inDirection - 2f * Dot(inNormal, inDirection) * inNormal;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0f, 1f);
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>Degrees, applied as Unity does: z, then x, then y.</summary>
        public static Quaternion Euler(Vector3 e) => Axis(0, 1, 0, e.y) * Axis(1, 0, 0, e.x) * Axis(0, 0, 1, e.z);

        private static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            double half = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Returns a new Shader with the asked name for any name, unlike Unity, where a name it
        /// does not know gives null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Color color;
        public Shader shader;
        public int renderQueue;
        public readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public readonly List<string> keywords = new List<string>();

        private Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            shader = source.shader;
            renderQueue = source.renderQueue;
            values = new Dictionary<string, float>(source.values);
            keywords = new List<string>(source.keywords);
        }

        /// <summary>
        /// Only "_Color" is stored, into color, and any other property name is ignored, unlike
        /// Unity, which keeps a colour under each property name.
        /// </summary>
        public void SetColor(string propertyName, Color value) { if (propertyName == "_Color") color = value; }
        public void SetFloat(string propertyName, float value) => values[propertyName] = value;
        public void SetInt(string propertyName, int value) => values[propertyName] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] private bool ownsMaterials;

        /// <summary>The first read gives the renderer its own copies of its materials; each read
        /// returns a new array.</summary>
        public Material[] materials
        {
            get
            {
                if (!ownsMaterials) sharedMaterials = sharedMaterials.Select(m => m ? new Material(m) : m).ToArray();
                ownsMaterials = true;
                return (Material[])sharedMaterials.Clone();
            }
            set
            {
                sharedMaterials = (Material[])value.Clone();
                ownsMaterials = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public bool emitting = true;
    }

    public class ParticleSystem : Component
    {
        [NonSerialized] public bool isPlaying;
        public void Play() => isPlaying = true;
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public Vector3 position { get => transform.position; set => transform.position = value; }

        /// <summary>
        /// The velocity changes at once, unlike Unity, which gathers forces and applies them at the
        /// next physics step. For example, AddForce((10, 0, 0)) in Force mode with mass 2 and
        /// deltaTime 0.02 adds (0.1, 0, 0) straight away.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += mode == ForceMode.VelocityChange ? force
                : mode == ForceMode.Impulse ? force / mass
                : mode == ForceMode.Acceleration ? force * Time.deltaTime
                : force / mass * Time.deltaTime;
    }

    /// <summary>Fields are settable here so that a host or test can describe a hit.</summary>
    public struct RaycastHit
    {
        public Transform transform;
        public Vector3 point;
        public Vector3 normal;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts;
    }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size from a PNG header; the pixels are not decoded.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only bytes 1 to 3 of the signature and the width and height fields are read, and
            // JPEG data returns false. Unity's LoadImage decodes both PNG and JPEG and fills the
            // texture's pixels.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot };
    }
}

namespace UnityEngine.Events
{
    /// <summary>
    /// This stub has no Invoke, so listeners added here are never called, unlike Unity's
    /// UnityEvent, whose Invoke calls them.
    /// </summary>
    public class UnityEvent
    {
        private List<Action> listeners = new List<Action>();
        public int ListenerCount => listeners.Count;
        public void AddListener(Action call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name;
        internal int handle;

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Object.FindObjectsOfType<GameObject>().Where(g => g.scene == h && g.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene { name = "Start", handle = 1 };
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Stand-in only: the host names how a scene's root objects are built.</summary>
        public static void RegisterScene(string sceneName, Action build) => builders[sceneName] = build;

        /// <summary>Makes a new scene active, builds it and raises sceneLoaded at once. Earlier
        /// scenes' objects stay, as in additive loading.</summary>
        public static Scene LoadScene(string sceneName)
        {
            active = new Scene { name = sceneName, handle = active.handle + 1 };
            // A name that was never registered throws KeyNotFoundException here, unlike Unity,
            // which logs an error that the scene cannot be loaded.
            builders[sceneName]();
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            return active;
        }
    }
}
