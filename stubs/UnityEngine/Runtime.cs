// Stand-in for the Unity engine's player loop: the object registry, life cycle, coroutines, Invoke, Destroy,
// Instantiate and scene loading, run one frame at a time by the host. Nothing here is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs a headless imitation of Unity's player loop, one frame per Frame call from the host: it
    /// keeps the registry of game objects and drives Awake, OnEnable, Start, FixedUpdate, Update,
    /// LateUpdate, OnDisable and OnDestroy by finding those methods through reflection. Within a
    /// frame, fixed steps run from a time accumulator, then Update, Invoke timers and coroutines,
    /// LateUpdate and end-of-frame coroutines, and last the queued destroys and any requested scene
    /// load. Scene building and Instantiate open a deferral window, so Awake and OnEnable wait
    /// until every object and copied field exists. Instantiate copies the hierarchy first and then
    /// the serialized fields, pointing references to originals at their copies. Reset clears this
    /// state and restores the app's static fields for a new launch.
    /// </summary>
    public static class Runtime
    {
        public const int PrefabScene = -2;
        public const int DontDestroyScene = -1;
        internal static int ActiveSceneHandle = 0;
        internal static float LevelLoadTime;
        /// <summary>Set by Application.Quit; the host ends its run when it sees it.</summary>
        public static bool QuitRequested;
        /// <summary>Where log lines go; the host may replace it.</summary>
        public static Action<string> Output = Console.WriteLine;
        /// <summary>The host's scene list: builds the named scene's objects, returns false for an unknown name.</summary>
        public static Func<string, bool> SceneBuilder;
        /// <summary>The host's scene names in build order, for LoadScene by index.</summary>
        public static List<string> SceneNames = new List<string>();

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(float at, Action action)> scheduled = new List<(float, Action)>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<(MonoBehaviour owner, string method, float at, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static List<Component> deferred;
        static string pendingScene;
        static float fixedAccumulator;

        internal static void Register(GameObject go) => objects.Add(go);
        /// <summary>Puts an object and its children out of the scene, as a prefab asset is: never woken, never found.</summary>
        public static void MarkPrefab(GameObject go) { foreach (var t in SelfAndDescendants(go.transform)) t.gameObject.sceneHandle = PrefabScene; }
        public static IEnumerable<GameObject> AllObjects => objects.Where(g => !g.destroyed);

        /// <summary>The app's own assemblies (set by the host): a new launch gives their static fields their first values again.</summary>
        public static readonly List<Assembly> AppAssemblies = new List<Assembly>();
        /// <summary>Static fields that are settings rather than state (the host's server address): a new launch keeps them.</summary>
        public static Func<FieldInfo, bool> KeepStatic = f => false;
        static Dictionary<FieldInfo, object> firstStatics;
        static object CopyOf(object v) => v is Array || v == null ? v : v is IList || v is IDictionary ? Activator.CreateInstance(v.GetType(), v) : v;
        static void ResetStatics()
        {
            var fields = AppAssemblies.SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && !f.IsLiteral && !KeepStatic(f));
            if (firstStatics == null)
            {
                firstStatics = new Dictionary<FieldInfo, object>();
                foreach (var f in fields) try { firstStatics[f] = CopyOf(f.GetValue(null)); } catch (Exception) { }
                return;
            }
            foreach (var kv in firstStatics) try { kv.Key.SetValue(null, CopyOf(kv.Value)); } catch (Exception) { }
        }

        /// <summary>A fresh start, as a new launch of the app: every object is destroyed through its life cycle, the clock,
        /// input, random numbers, the engine's events and the app's static fields start over.</summary>
        public static void Reset(string persistentDataPath = null)
        {
            foreach (var g in objects.Where(g => !g.destroyed && g.transform.parent == null).ToList()) DestroyNow(g);
            if (persistentDataPath != null) Application.persistentDataPath = persistentDataPath;
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            objects.Clear(); coroutines.Clear(); scheduled.Clear(); toDestroy.Clear(); invokes.Clear();
            deferred = null; pendingScene = null; QuitRequested = false; fixedAccumulator = 0f;
            Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = Time.fixedTime = 0f; Time.frameCount = 0; Time.timeScale = 1f;
            ActiveSceneHandle = 0; LevelLoadTime = 0f;
            Input.Reset();
            Physics2D.Reset(); Physics.Reset();
            // A fixed seed gives the same random sequence after every reset, whereas Unity seeds
            // Random differently at each launch.
            Random.InitState(12345);
            SceneManagement.SceneManager.ResetEvents();
            Application.ResetEvents();
            ResetStatics();
            PlayerPrefs.Reload();
        }

        // ---------- lookups ----------
        public static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            var live = objects.Where(g => !g.destroyed && g.sceneHandle != PrefabScene && (includeInactive || g.activeInHierarchy)).ToList();
            if (type == typeof(GameObject)) return live;
            return live.SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)
                && (includeInactive || !(c is Behaviour b) || b.enabled)).Cast<Object>().ToList();
        }
        internal static GameObject FindByPath(string path)
        {
            bool absolute = path.StartsWith("/");
            var parts = path.Trim('/').Split('/');
            foreach (var g in objects)
            {
                if (g.destroyed || !g.activeInHierarchy || g.sceneHandle == PrefabScene || g.name != parts[parts.Length - 1]) continue;
                var t = g.transform; bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--) { t = t.parent; ok = t != null && t.gameObject.name == parts[i]; }
                if (ok && (!absolute || t.parent == null)) return g;
            }
            return null;
        }
        internal static IEnumerable<Transform> SelfAndDescendants(Transform t)
        {
            yield return t;
            foreach (var c in t.children.ToList()) foreach (var d in SelfAndDescendants(c)) yield return d;
        }
        internal static IEnumerable<object> InChildren(GameObject root, Type type, bool includeInactive)
            => SelfAndDescendants(root.transform).Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components).Where(c => !c.destroyed && type.IsInstanceOfType(c));

        // ---------- messages ----------
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methodCache[(type, name)] = m;
        }
        /// <summary>Calls a message method (Awake, Update, OnTriggerEnter2D ...) if the script has it; an exception is logged and the frame goes on.</summary>
        public static bool Call(Component c, string name, object arg = null)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                var result = m.Invoke(c, ps.Length == 0 ? null : new[] { arg });
                if (result is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { LogException(ex.InnerException); }
            return true;
        }
        internal static void LogException(Exception ex) => Debug.LogException(ex);
        internal static void Send(IEnumerable<GameObject> targets, string method, object arg)
        {
            foreach (var g in targets.ToList())
                foreach (var c in g.components.ToList())
                    if (c is MonoBehaviour mb && !mb.destroyed) Call(mb, method, arg);
        }

        // ---------- life cycle ----------
        /// <summary>While deferred (a scene being built, a copy being made), Awake and OnEnable wait until EndDefer.</summary>
        public static void BeginDefer() { if (deferred == null) deferred = new List<Component>(); }
        public static void EndDefer()
        {
            var list = deferred; deferred = null;
            if (list == null) return;
            foreach (var c in list) if (!c.destroyed && c.gameObject.activeInHierarchy) Wake(c);
        }
        internal static void ComponentAdded(Component c)
        {
            if (deferred != null) { deferred.Add(c); return; }
            if (c.gameObject.activeInHierarchy) Wake(c);
        }
        static void Wake(Component c)
        {
            if (c is MonoBehaviour mb && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (c is Behaviour b && b.enabled && !c.destroyed) Enable(b);
        }
        static void Enable(Behaviour b)
        {
            if (b is MonoBehaviour mb) Call(mb, "OnEnable");
            (b as IEnableHook)?.OnEnabled(true);
        }
        static void Disable(Behaviour b)
        {
            // Disable also runs when only a script's enabled flag is cleared, so that stops its
            // coroutines here; Unity keeps a disabled script's coroutines running and stops them
            // only when its object is deactivated or the script is destroyed.
            if (b is MonoBehaviour mb) { Call(mb, "OnDisable"); StopAllCoroutines(mb); }
            (b as IEnableHook)?.OnEnabled(false);
        }
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (var t in SelfAndDescendants(go.transform).ToList())
            {
                if (t != go.transform && !t.gameObject.activeSelf) continue;
                foreach (var c in t.gameObject.components.ToList())
                {
                    if (deferred != null) { if (nowActive && !deferred.Contains(c)) deferred.Add(c); continue; }
                    if (nowActive) Wake(c);
                    else if (c is Behaviour b && b.enabled) Disable(b);
                }
            }
        }
        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (value) { if (b is MonoBehaviour mb && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); } Enable(b); }
            else Disable(b);
        }
        internal static void DestroyAtEndOfFrame(Object o) { if (!toDestroy.Contains(o)) toDestroy.Add(o); }
        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject g)
            {
                foreach (var t in SelfAndDescendants(g.transform).Reverse().ToList())
                {
                    bool active = t.gameObject.activeInHierarchy;
                    foreach (var c in t.gameObject.components.ToList())
                    {
                        if (active && c is Behaviour b && b.enabled) Disable(b);
                        if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                        (c as IEnableHook)?.OnDestroyed();
                        c.destroyed = true;
                    }
                    t.gameObject.destroyed = true;
                }
                g.transform.parentT?.children.Remove(g.transform);
                objects.RemoveAll(x => x.destroyed);
                coroutines.RemoveAll(x => x.owner == null || x.owner.destroyed);
            }
            else if (o is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy) Disable(b);
                if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                (c as IEnableHook)?.OnDestroyed();
                c.destroyed = true;
                c.gameObject.Detach(c);
            }
            else o.destroyed = true;
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            if (!owner.isActiveAndEnabled)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                co.done = true; return co;
            }
            coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && (c == co || (routine != null && c.routine == routine))).ToList()) { c.done = true; coroutines.Remove(c); }
        }
        internal static void StopCoroutineByName(MonoBehaviour owner, string name)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && c.routine.GetType().Name.Contains("<" + name + ">")).ToList()) { c.done = true; coroutines.Remove(c); }
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner).ToList()) { c.done = true; coroutines.Remove(c); }
        }
        static void Step(Coroutine co)
        {
            co.lastStep = Time.frameCount;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { LogException(ex); co.done = true; break; }
                if (co.done) break;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; break; }
                    if (top is CustomYieldInstruction) { co.wait = null; co.phase = Phase.Update; return; }
                    continue;
                }
                var y = top.Current;
                co.phase = Phase.Update;
                switch (y)
                {
                    case null: co.wait = null; return;
                    case WaitForSeconds w: { float until = Time.time + w.seconds; co.wait = () => Time.time >= until; return; }
                    case WaitForEndOfFrame _: co.wait = null; co.phase = Phase.EndOfFrame; return;
                    case WaitForFixedUpdate _: co.wait = null; co.phase = Phase.Fixed; return;
                    case Coroutine other: co.wait = () => other.done; return;
                    case AsyncOperation op: co.wait = () => op.isDone; return;
                    case CustomYieldInstruction cy: if (cy.keepWaiting) { co.wait = () => !cy.keepWaiting; return; } continue;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    default: co.wait = null; return;
                }
            }
            coroutines.Remove(co);
        }
        static void RunCoroutines(Phase phase)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || co.phase != phase || co.owner == null || !co.owner.isActiveAndEnabled || co.lastStep == Time.frameCount && phase == Phase.Update) continue;
                if (co.wait != null && !co.wait()) continue;
                co.wait = null;
                Step(co);
            }
        }

        // ---------- Invoke and timers ----------
        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat) => invokes.Add((owner, method, Time.time + Mathf.Max(0f, time), repeat));
        internal static void CancelInvoke(MonoBehaviour owner, string method) => invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => invokes.Any(i => i.owner == owner && (method == null || i.method == method));
        internal static void Schedule(float at, Action action) => scheduled.Add((at, action));
        static void RunInvokes()
        {
            foreach (var inv in invokes.OrderBy(i => i.at).ToList())
            {
                if (inv.at > Time.time || !invokes.Contains(inv)) continue;
                invokes.Remove(inv);
                if (inv.owner == null) continue;
                if (inv.repeat > 0f) invokes.Add((inv.owner, inv.method, inv.at + inv.repeat, inv.repeat));
                if (!inv.owner.isActiveAndEnabled && inv.repeat <= 0f && !inv.owner.gameObject.activeInHierarchy) { }
                if (!Call(inv.owner, inv.method)) Debug.LogError($"Trying to Invoke method: {inv.owner.GetType().Name}.{inv.method} couldn't be called.");
            }
            foreach (var s in scheduled.Where(s => s.at <= Time.time).ToList()) { scheduled.Remove(s); s.action(); }
        }

        // ---------- the frame ----------
        static List<MonoBehaviour> LiveBehaviours() => objects.Where(g => !g.destroyed && g.activeInHierarchy && g.sceneHandle != PrefabScene)
            .SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled && !b.destroyed).ToList();

        /// <summary>Runs one frame of dt seconds of unscaled time.</summary>
        public static void Frame(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            // The host's dt is used as given, with no cap; Unity clamps deltaTime to
            // Time.maximumDeltaTime, which also limits how many fixed steps one frame can run.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            foreach (var b in LiveBehaviours().Where(b => !b.started)) if (!b.destroyed && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }

            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                float keep = Time.deltaTime; Time.deltaTime = Time.fixedDeltaTime;
                foreach (var b in LiveBehaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "FixedUpdate");
                PhysicsStep?.Invoke(Time.fixedDeltaTime);
                RunCoroutines(Phase.Fixed);
                Time.deltaTime = keep;
            }

            foreach (var b in LiveBehaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            RunInvokes();
            RunCoroutines(Phase.Update);
            TweenStep?.Invoke();
            foreach (var b in LiveBehaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            RunCoroutines(Phase.EndOfFrame);

            foreach (var o in toDestroy.ToList()) DestroyNow(o);
            toDestroy.Clear();
            Input.EndFrame();
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; BuildScene(s); }
        }
        /// <summary>Physics and tweens hook in here (Physics2D, DOTween).</summary>
        public static Action<float> PhysicsStep = dt => { Physics2D.Step(dt); Physics.Step(); };
        public static Action TweenStep;

        /// <summary>The end of the run: OnApplicationQuit to every live script, Application.quitting, PlayerPrefs saved.</summary>
        public static void ApplicationQuit()
        {
            foreach (var b in LiveBehaviours()) Call(b, "OnApplicationQuit");
            Application.RaiseQuitting();
            PlayerPrefs.Save();
        }
        /// <summary>The app goes to the background (false) or comes back (true): OnApplicationFocus and OnApplicationPause to every live script, Application.focusChanged.</summary>
        public static void ApplicationFocus(bool focus)
        {
            foreach (var b in LiveBehaviours()) { Call(b, "OnApplicationFocus", focus); Call(b, "OnApplicationPause", !focus); }
            Application.RaiseFocus(focus);
        }

        // ---------- scenes ----------
        public static event Action<string> SceneLoading;
        internal static void RequestScene(string name) => pendingScene = name;
        /// <summary>Unloads the scene's objects (not DontDestroyOnLoad), then has the host build the named scene.</summary>
        public static void BuildScene(string name)
        {
            var old = SceneManagement.SceneManager.GetActiveScene();
            // The current scene is emptied before the host is asked for the new one, so an unknown
            // name leaves no scene objects; Unity's LoadScene logs the error and keeps the current
            // scene.
            foreach (var g in objects.Where(g => !g.destroyed && g.transform.parent == null && g.sceneHandle != DontDestroyScene).ToList()) DestroyNow(g);
            coroutines.RemoveAll(c => c.owner == null || c.owner.destroyed);
            invokes.RemoveAll(i => i.owner == null || i.owner.destroyed);
            if (old.IsValid()) SceneManagement.SceneManager.RaiseUnloaded(old);
            ActiveSceneHandle = SceneManagement.SceneManager.HandleOf(name);
            LevelLoadTime = Time.time;
            SceneLoading?.Invoke(name);
            BeginDefer();
            bool ok = SceneBuilder != null && SceneBuilder(name);
            EndDefer();
            if (!ok) { Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings"); return; }
            SceneManagement.SceneManager.RaiseLoaded(new SceneManagement.Scene(ActiveSceneHandle), SceneManagement.LoadSceneMode.Single);
        }

        // ---------- Instantiate ----------
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? at)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component comp)
            {
                var goClone = (GameObject)Clone(comp.gameObject, parent, worldPositionStays, at);
                int idx = comp.gameObject.components.IndexOf(comp);
                return goClone.components[idx];
            }
            if (!(original is GameObject src))
            {
                var copy = (Object)CopyObject(original);
                // A non-GameObject asset is copied member by member, so its lists and serializable
                // class instances stay shared with the original; Unity copies the serialized data,
                // giving the clone its own.
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            BeginDefer();
            var root = CopyHierarchy(src, map);
            root.name = src.name + "(Clone)";
            root.sceneHandle = ActiveSceneHandle;
            foreach (var t in SelfAndDescendants(root.transform)) t.gameObject.sceneHandle = ActiveSceneHandle;
            if (parent != null) root.transform.SetParent(parent, worldPositionStays);
            if (at.HasValue) { root.transform.position = at.Value.pos; root.transform.rotation = at.Value.rot; }
            foreach (var pair in map.ToList())
                if (pair.Key is Component oc) CopyFields(oc, (Component)pair.Value, map);
            foreach (var t in SelfAndDescendants(root.transform))
                foreach (var c in t.gameObject.components) deferred.Add(c);
            EndDefer();
            return root;
        }
        static GameObject CopyHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            map[src] = go;
            go.tag = src.tag; go.layer = src.layer; go.activeSelfFlag = src.activeSelfFlag;
            foreach (var c in src.components)
            {
                if (c.destroyed) continue;
                Component nc;
                if (c is Transform st)
                {
                    if (st is RectTransform) go.AddComponent<RectTransform>();
                    nc = go.transform;
                    nc.gameObject.transform.localPosition = st.localPosition; nc.transform.localRotation = st.localRotation; nc.transform.localScale = st.localScale;
                }
                else { nc = (Component)Activator.CreateInstance(c.GetType(), true); go.AttachRaw(nc); }
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CopyHierarchy(child.gameObject, map);
                cc.transform.parentT = go.transform; go.transform.children.Add(cc.transform);
            }
            return go;
        }
        static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly || t.Namespace == "TMPro";
        static readonly HashSet<Type> baseTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && !baseTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!IsEngineType(t) && !IsSerialized(f)) continue;
                    f.SetValue(to, DeepCopy(f.GetValue(from), map));
                }
            if (from is RectTransform rf && to is RectTransform rt)
            { rt.anchorMin = rf.anchorMin; rt.anchorMax = rf.anchorMax; rt.pivot = rf.pivot; rt.sizeDelta = rf.sizeDelta; }
            if (from is Behaviour bf && to is Behaviour bt) bt.enabled = bf.enabled;
        }
        static bool IsSerialized(FieldInfo f)
            => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType);
        static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsEngineType(t) && t.IsValueType
                || t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType;
        }
        internal static object DeepCopy(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate _: return v;
                case Array a:
                    {
                        var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) r.SetValue(DeepCopy(a.GetValue(i), map), i);
                        return r;
                    }
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    {
                        var r = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var x in l) r.Add(DeepCopy(x, map));
                        return r;
                    }
            }
            var type = v.GetType();
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false) && !(v is Events.UnityEventBase)) return v;
            if (map.TryGetValue(v, out var done)) return done;
            var copy = CopyObject(v);
            map[v] = copy;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, DeepCopy(f.GetValue(v), map));
            return copy;
        }
        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object CopyObject(object v) => memberwise.Invoke(v, null);
    }

    /// <summary>Engine components that act when they are enabled, disabled or destroyed (colliders, audio ...).</summary>
    internal interface IEnableHook { void OnEnabled(bool enabled); void OnDestroyed(); }
}
