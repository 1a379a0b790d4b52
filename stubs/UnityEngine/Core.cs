// Stand-in for the Unity engine (not here): objects, components, transforms and the messages Unity sends them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name;
        internal bool destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>
        /// The delay t is ignored in this stub: the object is always destroyed at the end of the
        /// current frame, while Unity waits t seconds first.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f) { EngineLoop.Destroy(obj, false); }

        public static void DestroyImmediate(Object obj) { EngineLoop.Destroy(obj, true); }

        /// <summary>
        /// Does nothing in this stub; Unity keeps the object alive across scene loads, whereas
        /// EngineLoop.Reset here marks every live object destroyed.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object
        {
            return EngineLoop.Live().OfType<T>().FirstOrDefault(x => !(x is Component c) || c.gameObject.activeInHierarchy);
        }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            var map = new Dictionary<object, object>();
            var clone = EngineLoop.Clone(source, map);
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            EngineLoop.Remap(map);
            EngineLoop.Activate(clone, true);
            return (T)map[original];
        }
    }

    /// <summary>Implemented by stand-in types that Instantiate must copy with their references moved to the copy.</summary>
    public interface ICloneRemap
    {
        object CloneRemapped(Func<object, object> remap);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true;
        /// <summary>
        /// Every GameObject here gets a RectTransform, while in Unity only UI objects have one and
        /// the others have a plain Transform.
        /// </summary>
        public RectTransform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new RectTransform();
            transform.gameObject = this;
            this.components.Add(transform);
            EngineLoop.Register(this);
            foreach (var type in components) AddComponent(type);
        }

        internal GameObject(string name, bool bare) { this.name = name; EngineLoop.Register(this); }

        internal void SetTransform(RectTransform t) { transform = t; }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            var before = EngineLoop.Snapshot(this);
            m_Active = value;
            EngineLoop.Apply(before);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            // Components the type requires are added first, as Unity does.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            EngineLoop.Register(c);
            if (activeInHierarchy) EngineLoop.Wake(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(x => type.IsInstanceOfType(x) && !x.destroyed); }

        public T[] GetComponents<T>() { return components.Where(x => x is T && !x.destroyed).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, list, includeInactive);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (var child in t.children.ToArray()) Collect(child, list, includeInactive);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObject.activeInHierarchy && awoken) EngineLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

        internal bool awoken, started;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            lock (coroutines) coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            lock (coroutines) foreach (var co in coroutines.Where(x => x.root == routine)) co.done = true;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

        public void StopAllCoroutines() { lock (coroutines) foreach (var co in coroutines) co.done = true; }

    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform m_Parent;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return m_Parent; } set { SetParent(value); } }

        public Transform GetChild(int index) { return children[index]; }

        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (m_Parent == newParent) return;
            var world = position;
            var before = EngineLoop.Snapshot(gameObject);
            if (m_Parent != null) m_Parent.children.Remove(this);
            m_Parent = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays) position = world;
            EngineLoop.Apply(before);
        }

        /// <summary>
        /// World position here is only the sum of local positions up the parents; Unity also
        /// applies each parent's rotation and scale, and localScale plays no part here.
        /// </summary>
        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.position + localPosition; }
            set { localPosition = m_Parent == null ? value : value - m_Parent.position; }
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        /// <summary>
        /// offsetMin and offsetMax are plain fields in this stub, tied to neither sizeDelta nor
        /// anchoredPosition; in Unity setting them moves and resizes the rectangle.
        /// </summary>
        public Vector2 offsetMin;
        public Vector2 offsetMax;

        /// <summary>
        /// anchoredPosition is just localPosition's x and y here; Unity measures it from the anchor
        /// reference point.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>
        /// Without anchors, the rect is sizeDelta placed around the pivot, while in Unity sizeDelta
        /// is only what is added to the anchors' span. Example: sizeDelta 100 by 50 with pivot
        /// (0.5, 0.5) gives x -50, y -25, width 100, height 50.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
    }

    /// <summary>
    /// The frame loop the host calls: Unity's messages in Unity's order, coroutines, posted actions, Destroy at frame end.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<Object> live = new List<Object>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int mainThread = Environment.CurrentManagedThreadId;

        /// <summary>Raised once a frame after coroutines, with the scaled delta time (tweens, audio).</summary>
        public static event Action<float> OnFrame;
        /// <summary>Raised by Reset so stand-ins forget their state.</summary>
        public static event Action OnReset;
        public static bool quitRequested;

        public static bool IsMainThread { get { return Environment.CurrentManagedThreadId == mainThread; } }

        internal static IEnumerable<Object> Live() { lock (live) return live.ToArray(); }

        internal static void Register(Object o) { lock (live) live.Add(o); }

        public static void Post(Action action) { posted.Enqueue(action); }

        /// <summary>Forgets the scene: every object reads as destroyed, as after a scene unload.</summary>
        public static void Reset()
        {
            lock (live) { foreach (var o in live) o.destroyed = true; live.Clear(); }
            toDestroy.Clear();
            while (posted.TryDequeue(out _)) { }
            Time.Reset();
            Input.EndFrame();
            quitRequested = false;
            mainThread = Environment.CurrentManagedThreadId;
            OnReset?.Invoke();
        }

        public static void Frame(float deltaTime)
        {
            mainThread = Environment.CurrentManagedThreadId;
            Time.Advance(deltaTime);
            int n = posted.Count;
            while (n-- > 0 && posted.TryDequeue(out var action)) Guard(action);
            var behaviours = Live().OfType<Behaviour>().ToArray();
            foreach (var b in behaviours)
                if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed) { b.started = true; Send(b, "Start"); }
            // Only Start, Update and LateUpdate are sent each frame; this loop sends no
            // FixedUpdate, OnGUI or rendering messages, which Unity does.
            foreach (var b in behaviours) if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, "Update");
            foreach (var mb in behaviours.OfType<MonoBehaviour>())
            {
                Coroutine[] cos;
                lock (mb.coroutines) { mb.coroutines.RemoveAll(x => x.done); cos = mb.coroutines.ToArray(); }
                // As in Unity, a coroutine started this frame goes on from its first yield on the next frame.
                foreach (var co in cos) if (co.startFrame != Time.frameCount) co.Step();
            }
            OnFrame?.Invoke(Time.deltaTime);
            foreach (var b in behaviours) if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, "LateUpdate");
            Input.EndFrame();
            foreach (var o in toDestroy.ToArray()) Destroy(o, true);
            toDestroy.Clear();
        }

        public static void KeyDown(KeyCode key) { Input.keysDown.Add(key); }

        public static void MouseDown(Vector2 position) { Input.mousePosition = position; Input.mouseDown = true; }

        public static void ApplicationPause(bool pause)
        {
            foreach (var b in Live().OfType<Behaviour>().ToArray()) if (b.isActiveAndEnabled) Send(b, "OnApplicationPause", pause);
        }

        public static void Quit()
        {
            foreach (var b in Live().OfType<Behaviour>().ToArray()) if (b.isActiveAndEnabled) Send(b, "OnApplicationQuit");
            quitRequested = true;
        }

        static void Guard(Action action)
        {
            try { action(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static MethodInfo Message(Type type, string name, int argc)
        {
            lock (messages)
            {
                if (messages.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
                return messages[(type, name)] = m;
            }
        }

        internal static void Send(Component c, string name, params object[] args)
        {
            var m = Message(c.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                var result = m.Invoke(c, args);
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.awoken) return;
            b.awoken = true;
            Send(b, "Awake");
            if (b.m_Enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        /// <summary>Which behaviours under a GameObject are active now, so Apply can send what changed.</summary>
        internal static List<(Behaviour, bool)> Snapshot(GameObject go)
        {
            return go.GetComponentsInChildren<Behaviour>(true).Select(b => (b, b.gameObject.activeInHierarchy)).ToList();
        }

        internal static void Apply(List<(Behaviour, bool)> before)
        {
            foreach (var (b, was) in before)
            {
                bool now = b.gameObject.activeInHierarchy;
                if (now == was || b.destroyed) continue;
                if (now)
                {
                    if (!b.awoken) Wake(b);
                    else if (b.m_Enabled) Send(b, "OnEnable");
                }
                else if (b.awoken)
                {
                    if (b.m_Enabled) Send(b, "OnDisable");
                    if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            }
        }

        internal static void Activate(GameObject go, bool _)
        {
            foreach (var b in go.GetComponentsInChildren<Behaviour>(false)) Wake(b);
        }

        internal static void Destroy(Object obj, bool now)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (!now) { toDestroy.Add(obj); return; }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject, true);
                foreach (var c in go.components.ToArray()) Destroy(c, true);
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Behaviour b && b.awoken)
            {
                if (b.isActiveAndEnabled) Send(b, "OnDisable");
                Send(b, "OnDestroy");
                if (b is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            if (obj is Component comp && comp.gameObject != null) comp.gameObject.components.Remove(comp);
            obj.destroyed = true;
            lock (live) live.Remove(obj);
        }

        internal static GameObject Clone(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, true);
            go.m_Active = source.m_Active;
            map[source] = go;
            foreach (var c in source.components)
            {
                var copy = (Component)CloneObject(c);
                copy.gameObject = go;
                go.components.Add(copy);
                if (copy is RectTransform rt) { go.SetTransform(rt); rt.children.Clear(); }
                map[c] = copy;
                Register(copy);
            }
            foreach (var child in source.transform.children)
            {
                var cc = Clone(child.gameObject, map);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static object CloneObject(Component c)
        {
            var copy = (Component)memberwiseClone.Invoke(c, null);
            var children = typeof(Transform).GetField("children", BindingFlags.Instance | BindingFlags.NonPublic);
            if (copy is Transform) children.SetValue(copy, new List<Transform>());
            if (copy is Transform t) typeof(Transform).GetField("m_Parent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, null);
            if (copy is Behaviour b) { b.awoken = false; b.started = false; }
            if (copy is MonoBehaviour mb) typeof(MonoBehaviour).GetField("coroutines", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mb, new List<Coroutine>());
            return copy;
        }

        /// <summary>References inside the copied hierarchy are pointed at the copies, as Unity does for serialized fields.</summary>
        internal static void Remap(Dictionary<object, object> map)
        {
            Func<object, object> remap = o => o != null && map.TryGetValue(o, out var n) ? n : o;
            foreach (var copy in map.Values.OfType<Component>().Where(x => !(x is Transform)).ToArray())
            {
                for (var t = copy.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var v = f.GetValue(copy);
                        if (v is Object) f.SetValue(copy, remap(v));
                        else if (v is ICloneRemap cr) f.SetValue(copy, cr.CloneRemapped(remap));
                        else if (v is IList list && f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                        {
                            var nl = (IList)Activator.CreateInstance(f.FieldType);
                            foreach (var item in list) nl.Add(remap(item));
                            f.SetValue(copy, nl);
                        }
                        else if (v is Array arr && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                        {
                            var na = (Array)arr.Clone();
                            for (int i = 0; i < na.Length; i++) na.SetValue(remap(na.GetValue(i)), i);
                            f.SetValue(copy, na);
                        }
                    }
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected set; }
        /// <summary>
        /// progress is only ever 0 or 1 here; Unity reports values in between while the operation
        /// runs.
        /// </summary>
        public virtual float progress { get { return isDone ? 1f : 0f; } }
    }

    /// <summary>A running coroutine: a stack of iterators, each nested IEnumerator runs on top of its parent.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator root;
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal volatile bool done;
        internal readonly int startFrame = Time.frameCount;
        Func<bool> waiting;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void Step()
        {
            if (done || (waiting != null && !waiting())) return;
            waiting = null;
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!moved) { stack.Pop(); continue; }
                var current = top.Current;
                switch (current)
                {
                    case null: return;
                    case WaitForSeconds w:
                        float until = Time.time + w.seconds;
                        waiting = () => Time.time >= until;
                        return;
                    case Coroutine c: waiting = () => c.done; return;
                    case AsyncOperation op: waiting = () => op.isDone; return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: return;
                }
            }
        }
    }
}
