// Stand-in for the Unity engine (UnityEngine core), not Unity itself: just the members the plug-in
// calls, enough for its code to run outside the game. GameObjects hold components; AddComponent runs
// Awake, and Engine.Frame() plays one frame: Start once, Update, then one step of each coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override bool Equals(object o) => o is Vector2 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Angle(Vector3 a, Vector3 b)
        {
            float d = a.magnitude * b.magnitude;
            return d < 1e-15f ? 0f : MathF.Acos(Mathf.Clamp(Dot(a, b) / d, -1f, 1f)) * Mathf.Rad2Deg;
        }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
        public Vector3 eulerAngles;
        /// <summary>
        /// Only records the angles and leaves x, y, z and w as identity; Unity computes the
        /// rotation from the angles.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { w = 1, eulerAngles = new Vector3(x, y, z) };
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min => center - size / 2f;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float w, float h) { this.x = x; this.y = y; width = w; height = h; }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public static class ColorUtility
    {
        static int B(float v) => (int)MathF.Round(Mathf.Clamp01(v) * 255f);
        public static string ToHtmlStringRGB(Color c) => $"{B(c.r):X2}{B(c.g):X2}{B(c.b):X2}";
    }

    [Flags] public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Rad2Deg = 180f / MathF.PI;
        public const float Deg2Rad = MathF.PI / 180f;
        public static float Abs(float v) => Math.Abs(v);
        public static int Abs(int v) => Math.Abs(v);
        public static float Atan(float v) => MathF.Atan(v);
        public static float Cos(float v) => MathF.Cos(v);
        public static float Sin(float v) => MathF.Sin(v);
        public static float Exp(float v) => MathF.Exp(v);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Sqrt(float v) => MathF.Sqrt(v);
        public static int CeilToInt(float v) => (int)Math.Ceiling(v);
        public static int FloorToInt(float v) => (int)Math.Floor(v);
        public static int RoundToInt(float v) => (int)Math.Round(v, MidpointRounding.ToEven);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Max(params float[] v) => v.Max();
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Min(params float[] v) => v.Min();
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;
        public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);
    }

    public static class Random
    {
        static readonly System.Random Rng = new System.Random();
        public static float Range(float min, float max) => min + (float)Rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : Rng.Next(min, max);
        public static float value => (float)Rng.NextDouble();
    }

    public static class Time
    {
        /// <summary>
        /// A fixed step that Engine.Frame adds to time on each frame; in Unity deltaTime is
        /// measured for each frame and is read-only.
        /// </summary>
        public static float deltaTime = 1f / 60f;
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
        public static int frameCount;
        public static float time;
        public static float unscaledTime;
    }

    public static class Application
    {
        /// <summary>
        /// A fixed string; in Unity the version comes from the project settings.
        /// </summary>
        public static string version = "1.0";
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080; in Unity width and height report the real window and cannot be
        /// assigned.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Debug
    {
        public static void Log(object m) => Console.WriteLine(m);
        public static void LogWarning(object m) => Console.WriteLine(m);
        public static void LogError(object m) => Console.Error.WriteLine(m);
    }

    public class Object
    {
        string _name;
        /// <summary>A component shares its GameObject's name.</summary>
        public string name { get => this is Component c && c.gameObject != null ? c.gameObject.name : _name; set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else _name = value; } }
        public HideFlags hideFlags;
        internal bool destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object u ? this == u : o is null && this == null;
        public override int GetHashCode() => base.GetHashCode();
        public int GetInstanceID() => base.GetHashCode();
        public static void Destroy(Object o) => Destroy(o, 0f);
        /// <summary>
        /// Destroys at once and ignores t; Unity waits t seconds and then destroys the object at
        /// the end of the frame.
        /// </summary>
        public static void Destroy(Object o, float t)
        {
            if (o is null) return;
            if (o is GameObject go) go.DestroyAll();
            else if (o is Component c) { c.destroyed = true; c.gameObject?.components.Remove(c); Engine.Invoke(c, "OnDestroy"); }
            else o.destroyed = true;
        }
        /// <summary>
        /// Does nothing here; in Unity it keeps the object alive when another scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            includeInactive ? Engine.All.SelectMany(g => g.components).OfType<T>().ToArray() : FindObjectsOfType<T>();
        /// <summary>
        /// Returns the original itself; Unity returns a new copy of the object.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => original;
        public override string ToString() => name;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Engine.All.SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            Engine.All.Add(this);
            var t = new Transform(); components.Add(t); t.gameObject = this;
            foreach (var type in types) AddComponent(type);
        }
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public int layer;
        public void SetActive(bool v)
        {
            if (_active == v) return;
            _active = v;
            // Only this object's own MonoBehaviours are notified, enabled or not; Unity also
            // notifies the components on children whose active state changes, and skips disabled
            // components.
            foreach (var c in components.OfType<MonoBehaviour>().ToList()) Engine.Invoke(c, v ? "OnEnable" : "OnDisable");
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type) && components[0].GetType() != type)
            {
                var old = (Transform)components[0];
                var rt = (Transform)Activator.CreateInstance(type, true);
                rt.gameObject = this; rt.CopyFrom(old); components[0] = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(req.type) == null) AddComponent(req.type);
            Engine.Invoke(c, "Awake");
            if (activeInHierarchy) Engine.Invoke(c, "OnEnable");
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        internal void DestroyAll()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyAll();
            foreach (var c in components.ToList()) { Engine.Invoke(c, "OnDestroy"); c.destroyed = true; }
            transform.SetParent(null);
            destroyed = true;
            Engine.All.Remove(this);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type t) { type = t; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        /// <summary>
        /// Each component holds its own tag here; in Unity the tag belongs to the GameObject and
        /// all its components share it.
        /// </summary>
        public string tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so setting it calls neither OnEnable nor OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        /// <summary>
        /// position and localPosition are separate fields that never affect each other; in Unity
        /// each is computed from the other and the parent chain.
        /// </summary>
        public Vector3 position;
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        /// <summary>
        /// A stored field that ignores rotation; in Unity forward is derived from the rotation.
        /// </summary>
        public Vector3 forward = new Vector3(0, 0, 1);
        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>
        /// worldPositionStays is ignored and no position changes, unlike Unity, which adjusts the
        /// local values when it is true.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
        }
        public void SetAsLastSibling() { if (_parent != null) { _parent.children.Remove(this); _parent.children.Add(this); } }
        public void SetAsFirstSibling() { if (_parent != null) { _parent.children.Remove(this); _parent.children.Insert(0, this); } }
        public void SetSiblingIndex(int i) { if (_parent != null) { _parent.children.Remove(this); _parent.children.Insert(Math.Min(i, _parent.children.Count), this); } }
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);
        /// <summary>
        /// Matches only a direct child's exact name; Unity also accepts a path of names separated
        /// by slashes.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        internal virtual void CopyFrom(Transform t)
        {
            position = t.position; localPosition = t.localPosition; localScale = t.localScale;
            if (t._parent != null) { int i = t._parent.children.IndexOf(t); _parent = t._parent; _parent.children[i] = this; }
            foreach (var c in t.children) { c._parent = this; children.Add(c); }
        }
        /// <summary>
        /// Inactive objects are searched too, unlike Unity's default, which skips them.
        /// </summary>
        internal new T GetComponentInChildren<T>()
        {
            var c = gameObject.components.OfType<T>().FirstOrDefault();
            if (c != null) return c;
            foreach (var ch in children) { var r = ch.GetComponentInChildren<T>(); if (r != null) return r; }
            return default;
        }
        internal new T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var all = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeSelf) return;
                all.AddRange(t.gameObject.components.OfType<T>());
                foreach (var ch in t.children) Walk(ch);
            }
            Walk(this);
            return all.ToArray();
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float waitUntil;
        internal MonoBehaviour owner;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float s) { seconds = s; }
    }
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float s) { seconds = s; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            Engine.Coroutines.Add(co);
            Engine.Step(co);
            return co;
        }
        public void StopCoroutine(Coroutine co) { if (co != null) co.done = true; }
        public void StopAllCoroutines() { foreach (var c in Engine.Coroutines.Where(c => c.owner == this)) c.done = true; }
        /// <summary>
        /// Runs as a coroutine, so StopAllCoroutines or deactivating the object cancels it; in
        /// Unity an Invoke is only cancelled by CancelInvoke or destruction.
        /// </summary>
        public void Invoke(string method, float delay) => StartCoroutine(Delayed(method, delay));
        IEnumerator Delayed(string method, float delay) { yield return new WaitForSeconds(delay); Engine.Invoke(this, method); }
    }

    /// <summary>Stand-in for Unity's player loop: Frame() plays one frame for every live object.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        internal static void Invoke(object target, string method)
        {
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(target, null); return; }
            }
        }

        public static void Frame()
        {
            Photon.Pun.PhotonNetwork.Dispatch();
            Time.frameCount++;
            Time.time += Time.deltaTime * Time.timeScale;
            Time.unscaledTime += Time.deltaTime;
            foreach (var mb in All.ToList().Where(g => !g.destroyed && g.activeInHierarchy)
                         .SelectMany(g => g.components.ToList()).OfType<MonoBehaviour>())
            {
                if (mb.destroyed || !mb.enabled) continue;
                if (!mb.started) { mb.started = true; Invoke(mb, "Start"); }
                Invoke(mb, "Update");
            }
            foreach (var mb in All.ToList().Where(g => !g.destroyed && g.activeInHierarchy)
                         .SelectMany(g => g.components.ToList()).OfType<MonoBehaviour>())
                if (!mb.destroyed && mb.enabled) Invoke(mb, "LateUpdate");
            foreach (var co in Coroutines.ToList()) Step(co);
            Coroutines.RemoveAll(c => c.done);
        }

        internal static void Step(Coroutine co)
        {
            if (co.done) return;
            if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; return; }
            if (co.waitUntil > Time.time) return;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                if (!top.MoveNext()) { co.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: co.waitUntil = Time.time + w.seconds; return;
                    // Waits on scaled Time.time; Unity's WaitForSecondsRealtime measures unscaled
                    // real time.
                    case WaitForSecondsRealtime w: co.waitUntil = Time.time + w.seconds; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case Coroutine other: if (!other.done) { co.stack.Push(WaitFor(other)); } return;
                    // null, WaitForEndOfFrame and anything else resume on the next frame after
                    // LateUpdate; Unity resumes null after Update and WaitForEndOfFrame at the end
                    // of the current frame.
                    default: return;
                }
            }
            co.done = true;
        }

        static IEnumerator WaitFor(Coroutine other) { while (!other.done) yield return null; }
    }
}
