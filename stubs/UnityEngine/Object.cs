// Stand-in for the Unity engine (UnityEngine.Object, GameObject, Component): plain, holds state and runs the scripts; draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Gives engine objects an instance id, a destroyed flag and the engine's null-equality, and
    /// gives game objects a component list, a transform, activation, a tag and a scene. Destroying,
    /// cloning, finding, coroutines, invokes and messages are handed to Runtime, which holds the
    /// objects and runs the scripts. Components forward their lookups and messages to their game
    /// object.
    /// </summary>
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int nextId = 1;
        readonly int id = nextId++;
        string objName = "";
        internal bool destroyed;
        public HideFlags hideFlags { get; set; }

        public virtual string name { get => objName; set => objName = value ?? ""; }
        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) Runtime.Schedule(Time.time + t, () => Runtime.DestroyAtEndOfFrame(obj));
            else Runtime.DestroyAtEndOfFrame(obj);
        }
        public static void DestroyImmediate(Object obj) => Runtime.DestroyNow(obj);
        /// <summary>
        /// allowDestroyingAssets is ignored here, while Unity refuses to destroy an asset unless it
        /// is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Runtime.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Any object here carries its whole root into the kept scene, while Unity applies
            // DontDestroyOnLoad only to root objects and warns for others.
            if (go != null) go.transform.root.gameObject.sceneHandle = Runtime.DontDestroyScene;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Runtime.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Runtime.Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Runtime.Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Runtime.Clone(original, null, false, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Runtime.Clone(original, parent, false, (position, rotation));
        public static Object Instantiate(Object original) => Runtime.Clone(original, null, false, null);
        public static Object Instantiate(Object original, Transform parent) => Runtime.Clone(original, parent, false, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Runtime.Clone(original, null, false, (position, rotation));

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)Runtime.FindObjects(typeof(T), includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => Runtime.FindObjects(type, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Runtime.FindObjects(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Runtime.FindObjects(type, false).ToArray();
        /// <summary>
        /// sortMode is ignored, so the order is whatever Runtime.FindObjects yields even when
        /// InstanceID sorting is asked for, unlike Unity.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(inactive == FindObjectsInactive.Include);
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal int sceneHandle;
        Transform trans;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneHandle = Runtime.ActiveSceneHandle;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            trans = rect ? new RectTransform() : new Transform();
            Attach(trans);
            Runtime.Register(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        void Attach(Component c) { c.go = this; components.Add(c); }

        public Transform transform => trans;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && (trans.parent == null || trans.parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => new SceneManagement.Scene(sceneHandle);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (was != now) Runtime.ActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(RectTransform).IsAssignableFrom(type))
            {
                if (trans is RectTransform r) return r;
                var rt = new RectTransform();
                rt.CopyFrom(trans);
                components[components.IndexOf(trans)] = rt;
                rt.go = this;
                trans = rt;
                return rt;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            // DisallowMultipleComponent is not checked here, so a second copy of such a component
            // is added, unlike Unity.
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Runtime.ComponentAdded(c);
            return c;
        }
        internal void AttachRaw(Component c)
        {
            if (c is Transform t) { components[components.IndexOf(trans)] = t; trans = t; t.go = this; }
            else Attach(c);
        }
        internal void Detach(Component c) => components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && o == null); }
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => (Component)Runtime.InChildren(this, type, false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Runtime.InChildren(this, typeof(T), includeInactive).Cast<T>().ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = trans; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (var t = trans; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        /// <summary>
        /// options is ignored here, so a message that nobody receives passes silently, while Unity
        /// logs an error under RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Runtime.Send(new[] { this }, methodName, value);
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
            => Runtime.Send(Runtime.SelfAndDescendants(trans).Select(t => t.gameObject).Where(g => g.activeInHierarchy), methodName, parameter);

        public static GameObject Find(string name) => Runtime.FindByPath(name);
        /// <summary>
        /// Any tag string is accepted here, and one that is not defined matches nothing and gives
        /// null, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Runtime.FindObjects(typeof(GameObject), false).Cast<GameObject>().FirstOrDefault(g => g.tag == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Runtime.FindObjects(typeof(GameObject), false).Cast<GameObject>().Where(g => g.tag == tag).ToArray();
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            // Only a MeshRenderer and a box or sphere collider are added here, while Unity also
            // adds a MeshFilter and gives capsules and cylinders a CapsuleCollider and planes and
            // quads a MeshCollider.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>(); else go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public bool CompareTag(string t) => go.tag == t;

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public Component GetComponent(string type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => go.GetComponentsInParent<T>();
        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => go.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => go.BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => go.BroadcastMessage(methodName, parameter, options);
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (go != null && go.activeInHierarchy) Runtime.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled => enabledFlag && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) => Runtime.StopCoroutine(this, routine, null);
        public void StopCoroutine(IEnumerator routine) => Runtime.StopCoroutine(this, null, routine);
        public void StopCoroutine(string methodName) => Runtime.StopCoroutineByName(this, methodName);
        public void StopAllCoroutines() => Runtime.StopAllCoroutines(this);

        public void Invoke(string methodName, float time) => Runtime.Invoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Runtime.Invoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Runtime.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Runtime.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => Runtime.IsInvoking(this, methodName);
        public bool IsInvoking() => Runtime.IsInvoking(this, null);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    internal enum Phase { Update, Fixed, EndOfFrame }
    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> wait;
        internal Phase phase;
        internal int lastStep = -1;
    }
    public class YieldInstruction { }
    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting => false;
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
    public class AsyncOperation : YieldInstruction
    {
        internal Action<AsyncOperation> completedHandlers;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed { add { completedHandlers += value; if (isDone) value(this); } remove { completedHandlers -= value; } }
        internal void Finish() { progress = 1f; isDone = true; completedHandlers?.Invoke(this); }
    }
}
