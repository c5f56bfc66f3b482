// Stand-in for the Unity engine's core (objects, components, messages, frame loop, scenes), not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// Base of engine objects. A destroyed object equals null and is false as a bool.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool _destroyed;

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o._destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) && Alive(b) ? ReferenceEquals(a, b) : Alive(a) == Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();
        internal Object ShallowCopy() => (Object)MemberwiseClone();

        /// <summary>Removes the object and its children at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (obj is GameObject go) EngineHost._toDestroy.Add(go); }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject copy = EngineHost.Clone(original, parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            EngineHost.Sync(copy);
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = EngineHost.Clone(original, parent);
            EngineHost.Sync(copy);
            return copy;
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var go in EngineHost.SceneObjects())
                if (go.GetComponent<T>() is T found) return found;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true, _asset;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = Attach(new Transform());
            EngineHost._objects.Add(this);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            EngineHost.Sync(this);
        }

        internal T Attach<T>(T c) where T : Component { c._gameObject = this; _components.Add(c); return c; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = Attach(new T());
            EngineHost.Sync(this);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (c is T t) return t;
            return default;
        }

        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform._children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(list);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list)
        {
            foreach (var c in _components) if (c is T t) list.Add(t);
            foreach (var child in transform._children) child.gameObject.Collect(list);
        }

        public bool CompareTag(string value) => tag == value;
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public bool CompareTag(string value) => _gameObject.CompareTag(value);

        /// <summary>Gives a copy made by Instantiate its own copies of mutable state.</summary>
        internal virtual void Cloned() { }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Transform parent => _parent;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void SetParent(Transform newParent)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            _parent?._children.Remove(this);
            _parent = newParent;
            _parent?._children.Add(this);
            position = p;
            rotation = r;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; EngineHost.Sync(gameObject); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _live, _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { _owner = this, _routine = routine };
            if (co.Advance()) EngineHost._coroutines.Add(co);
            return co;
        }

        /// <summary>Calls the named method after that much game time.</summary>
        public void Invoke(string methodName, float time) => EngineHost._invokes.Add((this, methodName, EngineHost._time + time));

        internal override void Cloned() { _awoken = _live = _started = false; }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal int _frame;
        internal double _resumeAt;

        /// <summary>Runs to the next yield; false once the routine has ended.</summary>
        internal bool Advance()
        {
            if (!_routine.MoveNext()) return false;
            _frame = Time.frameCount;
            _resumeAt = _routine.Current is WaitForSeconds w ? EngineHost._time + w._seconds : 0;
            return true;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class RequireComponentAttribute : Attribute { public RequireComponentAttribute(Type type) { } }

    /// <summary>
    /// The host's side of the stand-in: scenes, the frame loop and the messages it sends.
    /// </summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly List<GameObject> _toDestroy = new List<GameObject>();
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, double at)> _invokes = new List<(MonoBehaviour, string, double)>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        internal static double _time;
        private static double _fixedTime;
        private static bool _loading;
        private static string _pendingScene;

        public static string SceneName { get; private set; }

        public static void RegisterScene(string name, Action builder) => _scenes[name] = builder;

        /// <summary>Starts afresh at time zero with the named scene.</summary>
        public static void Start(string scene)
        {
            _time = _fixedTime = 0;
            Time.time = 0;
            Time.frameCount = 0;
            InputSystem.InputControl.ReleaseAll();
            LoadNow(scene);
        }

        /// <summary>Marks the object and its children as an asset: a prefab outside the frame loop.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go._asset = true;
            foreach (var child in go.transform._children) Prefab(child.gameObject);
            return go;
        }

        /// <summary>The live objects of the scene, prefabs left out.</summary>
        public static List<GameObject> SceneObjects() => _objects.FindAll(go => !go._asset);

        internal static void LoadScene(string name) => _pendingScene = name;

        private static void LoadNow(string name)
        {
            foreach (var go in SceneObjects()) if (go.transform.parent == null) DestroyNow(go);
            _objects.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _toDestroy.Clear();
            SceneName = name;
            _loading = true;
            try { _scenes[name](); }
            finally { _loading = false; }
            foreach (var go in SceneObjects()) if (go.transform.parent == null) Sync(go);
        }

        /// <summary>Runs seconds of game time at 60 frames a second.</summary>
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds * 60); i > 0; i--) Step(1f / 60f);
        }

        /// <summary>One frame: fixed steps, Update, coroutines, Invoke timers, LateUpdate, then destruction.</summary>
        public static void Step(float dt)
        {
            Time.frameCount++;
            _time += dt;
            Time.time = (float)_time;
            SendAll("Start");
            while (_fixedTime + Time.fixedDeltaTime <= _time + 1e-6)
            {
                _fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                SendAll("FixedUpdate");
                Physics.Step();
            }
            Time.deltaTime = dt;
            Physics.MouseOver();
            SendAll("Update");
            foreach (var co in _coroutines.ToArray())
            {
                if (!co._owner) _coroutines.Remove(co);
                else if (co._frame < Time.frameCount && _time >= co._resumeAt - 1e-6 && !co.Advance()) _coroutines.Remove(co);
            }
            foreach (var inv in _invokes.ToArray())
            {
                if (!inv.owner) _invokes.Remove(inv);
                else if (_time >= inv.at - 1e-6) { _invokes.Remove(inv); Send(inv.owner, inv.method); }
            }
            SendAll("LateUpdate");
            foreach (var go in _toDestroy.ToArray()) DestroyNow(go);
            _toDestroy.Clear();
            InputSystem.InputControl.EndFrame();
            if (_pendingScene != null) { string next = _pendingScene; _pendingScene = null; LoadNow(next); }
        }

        /// <summary>Sends a frame message to every live behaviour; Start only once, before the first of the others.</summary>
        private static void SendAll(string message)
        {
            bool start = message == "Start";
            foreach (var go in SceneObjects())
                foreach (var c in go._components.ToArray())
                    if (c is MonoBehaviour b && b._live && b._started != start)
                    {
                        if (start) b._started = true;
                        Send(b, message);
                    }
        }

        /// <summary>Sends a message to every live behaviour on the object.</summary>
        internal static void SendTo(GameObject go, string message, object arg)
        {
            foreach (var c in go._components.ToArray())
                if (c is MonoBehaviour b && b._live) Send(b, message, arg);
        }

        /// <summary>Calls the method of that name, private ones included, if the behaviour has one.</summary>
        internal static void Send(MonoBehaviour b, string message, object arg = null)
        {
            Type type = b.GetType();
            if (!_methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (candidate.Name == message && candidate.GetParameters().Length == (arg == null ? 0 : 1)) m = candidate;
                _methods[(type, message)] = m;
            }
            if (m == null) return;
            try { m.Invoke(b, arg == null ? null : new[] { arg }); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        /// <summary>
        /// Brings each behaviour of the object and its children in line with its state: Awake once the
        /// object is active, then OnEnable or OnDisable as enabled and active change.
        /// </summary>
        internal static void Sync(GameObject go)
        {
            if (_loading || go._asset || go._destroyed) return;
            foreach (var c in go._components.ToArray())
            {
                if (!(c is MonoBehaviour b)) continue;
                if (!b._awoken && go.activeInHierarchy) { b._awoken = true; Send(b, "Awake"); }
                bool live = b._awoken && b.enabled && go.activeInHierarchy;
                if (live != b._live) { b._live = live; Send(b, live ? "OnEnable" : "OnDisable"); }
            }
            foreach (var child in go.transform._children.ToArray()) Sync(child.gameObject);
        }

        private static void DestroyNow(GameObject go)
        {
            if (go._destroyed) return;
            foreach (var child in go.transform._children.ToArray()) DestroyNow(child.gameObject);
            foreach (var c in go._components)
            {
                if (c is MonoBehaviour b)
                {
                    if (b._live) { b._live = false; Send(b, "OnDisable"); }
                    if (b._awoken) Send(b, "OnDestroy");
                }
                c._destroyed = true;
            }
            go._destroyed = true;
            go.transform.parent?._children.Remove(go.transform);
            _objects.Remove(go);
        }

        /// <summary>Copies the object with its children and components; references inside point to the copy's parts.</summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, parent, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map)
            {
                if (!(pair.Value is Component c) || c is Transform) continue;
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
            }
            return copy;
        }

        private static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name) { tag = original.tag, layer = original.layer, _activeSelf = original._activeSelf };
            map[original] = go;
            map[original.transform] = go.transform;
            go.transform.SetParent(parent);
            go.transform.localPosition = original.transform.localPosition;
            go.transform.localRotation = original.transform.localRotation;
            foreach (var c in original._components)
            {
                if (c is Transform) continue;
                var copy = (Component)c.ShallowCopy();
                go.Attach(copy).Cloned();
                map[c] = copy;
            }
            foreach (var child in original.transform._children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }
    }
}
