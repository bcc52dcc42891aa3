// Stand-in for the Unity engine's host (the player): the scene registry and loading, the frame loop that sends
// the engine's messages by reflection, coroutines and their waits, Invoke, Time, and the input and physics
// events that a person or the physics engine would cause. A start program or a test plays the host's part here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Player
    {
        static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<(string Name, Action Build)> Scenes = new List<(string, Action)>();
        static readonly List<Coroutine> Routines = new List<Coroutine>();
        static readonly List<Timer> Timers = new List<Timer>();
        static List<MonoBehaviour> _deferred;
        static Action _pendingLoad;
        static readonly List<AsyncOperation> AsyncLoads = new List<AsyncOperation>();
        static float _fixedAccumulator;

        /// <summary>Real seconds that one frame lasts (scaled by Time.timeScale for game time).</summary>
        public static float FrameTime = 0.02f;

        internal static Scene ActiveScene = new Scene("", -1);

        sealed class Timer
        {
            public MonoBehaviour Owner; public string Method; public float Due; public float Repeat; public Action Action;
        }

        /// <summary>Clears every object, scene, timer, key and setting, as a fresh start of the game would.</summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToArray()) go.DestroyNow();
            Objects.Clear(); Scenes.Clear(); Routines.Clear(); Timers.Clear(); AsyncLoads.Clear();
            _pendingLoad = null; _deferred = null; _fixedAccumulator = 0; FrameTime = 0.02f;
            ActiveScene = new Scene("", -1);
            Time.ResetClock();
            Input.Reset();
            Application.Reset();
            PlayerPrefs.Reload();
        }

        /// <summary>Registers a scene's builder; the order of registration is the build order.</summary>
        public static void AddScene(string name, Action build) => Scenes.Add((name, build));

        /// <summary>Loads the scene at build index 0, as the player does when it starts.</summary>
        public static void Start() => LoadNow(0);

        /// <summary>Builds objects as a scene would: Awake runs after the builder has set the inspector fields.</summary>
        public static void Build(Action build)
        {
            var outer = _deferred;
            var list = _deferred = new List<MonoBehaviour>();
            try { build(); }
            finally { _deferred = outer; }
            // Awake runs for every script of an active object, enabled or not; OnEnable only for enabled ones.
            foreach (var mb in list)
                if (!mb.destroyed && mb.gameObject.activeInHierarchy && !mb.awoken) Awake(mb);
        }

        public static IEnumerable<GameObject> AllObjects() => Objects.Where(o => !o.destroyed).ToList();

        internal static void Register(GameObject go) => Objects.Add(go);
        internal static void Unregister(GameObject go)
        {
            Objects.Remove(go);
            Routines.RemoveAll(c => c.Owner.gameObject == go);
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (_deferred != null) _deferred.Add(mb);
            else if (c.gameObject.activeInHierarchy) Awake(mb);
        }

        internal static void Awake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Call(mb, "Awake");
            if (!mb.destroyed && mb.isActiveAndEnabled) Call(mb, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var mb in Subtree(go).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                if (active)
                {
                    if (_deferred != null && !mb.awoken) continue;
                    if (!mb.awoken) Awake(mb); else if (mb.enabled) Call(mb, "OnEnable");
                }
                else
                {
                    if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
                    Routines.RemoveAll(c => c.Owner == mb);
                }
            }
        }

        /// <summary>The object and the descendants whose active state follows it (every object between is active itself).</summary>
        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var t in go.transform.Children.ToList())
                if (t.gameObject.activeSelf)
                    foreach (var g in Subtree(t.gameObject)) yield return g;
        }

        // ---- messages -------------------------------------------------------------------------------

        static readonly Dictionary<(Type, string, int), MethodInfo> Methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (Methods.TryGetValue((type, name, argCount), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
            return Methods[(type, name, argCount)] = m;
        }

        /// <summary>Calls a message method by name, as the engine does; a message that the script lacks is skipped.</summary>
        public static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = FindMethod(mb.GetType(), name, args.Length) ?? (args.Length > 0 ? FindMethod(mb.GetType(), name, 0) : null);
            if (m == null) return null;
            try
            {
                var result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator e && m.Name == "Start") StartCoroutine(mb, e, null);
                return result;
            }
            catch (TargetInvocationException ex)
            {
                // The engine logs a script's exception and goes on with the next script.
                Debug.LogException(ex.InnerException);
                LastException = ex.InnerException;
                return null;
            }
        }

        /// <summary>The last exception that a script threw in a message; the engine logs it and goes on.</summary>
        public static Exception LastException;

        static List<MonoBehaviour> Live() =>
            Objects.Where(o => !o.destroyed && o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(m => m.enabled && m.awoken && !m.destroyed).ToList();

        // ---- frames ---------------------------------------------------------------------------------

        /// <summary>Runs one frame: Start, FixedUpdate, Update, timers, coroutines, LateUpdate, end of frame.</summary>
        public static void Frame()
        {
            ProcessLoads();
            Time.Advance(FrameTime);
            foreach (var mb in Live()) if (!mb.started && IsLive(mb)) { mb.started = true; Call(mb, "Start"); }
            if (Time.timeScale > 0)
            {
                _fixedAccumulator += Time.deltaTime;
                var dt = Time.deltaTime;
                while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
                {
                    _fixedAccumulator -= Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    foreach (var mb in Live()) if (mb.started && IsLive(mb)) Call(mb, "FixedUpdate");
                }
                Time.deltaTime = dt;
            }
            foreach (var mb in Live()) if (mb.started && IsLive(mb)) Call(mb, "Update");
            RunTimers();
            StepRoutines(false);
            foreach (var mb in Live()) if (mb.started && IsLive(mb)) Call(mb, "LateUpdate");
            StepRoutines(true);
            foreach (var op in AsyncLoads.ToList()) op.Step();
            Input.EndFrame();
            ProcessLoads();
        }

        static bool IsLive(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }

        /// <summary>Runs frames for the given game seconds (scaled time); at most a million frames.</summary>
        public static void RunSeconds(float seconds)
        {
            float end = Time.time + seconds;
            for (int i = 0; i < 1000000 && Time.time < end - 1e-4f; i++) Frame();
        }

        /// <summary>Runs frames until the condition holds; false when it did not within maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Frame(); }
            return condition();
        }

        // ---- timers and Invoke ----------------------------------------------------------------------

        internal static void Schedule(float delay, Action action) => Timers.Add(new Timer { Due = Time.time + delay, Repeat = -1, Action = action });

        internal static void Invoke(MonoBehaviour mb, string method, float delay, float repeat) =>
            Timers.Add(new Timer { Owner = mb, Method = method, Due = Time.time + delay, Repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour mb, string method) =>
            Timers.RemoveAll(t => t.Owner == (object)mb && (method == null || t.Method == method));

        internal static bool IsInvoking(MonoBehaviour mb, string method) => Timers.Any(t => t.Owner == (object)mb && t.Method == method);

        static void RunTimers()
        {
            foreach (var t in Timers.OrderBy(t => t.Due).ToList())
            {
                if (t.Due > Time.time + 1e-5f || !Timers.Contains(t)) continue;
                if (t.Owner is object && t.Owner.destroyed) { Timers.Remove(t); continue; }
                if (t.Repeat > 0) t.Due += t.Repeat; else Timers.Remove(t);
                if (t.Action != null) t.Action();
                else if (t.Owner.isActiveAndEnabled || t.Repeat <= 0) Call(t.Owner, t.Method);
            }
        }

        // ---- coroutines -----------------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { Owner = owner, Root = routine, MethodName = methodName };
            c.Stack.Push(routine);
            Routines.Add(c);
            Step(c, false);
            return c;
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var c in Routines.Where(c => match(c)).ToList()) { c.Done = true; Routines.Remove(c); }
        }

        static void StepRoutines(bool endOfFrame)
        {
            foreach (var c in Routines.ToList())
                if (Routines.Contains(c)) Step(c, endOfFrame);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.Wait)
            {
                case null: return !endOfFrame && Time.frameCount > c.YieldFrame;
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds w: return !endOfFrame && Time.time >= w.Until - 1e-5f;
                case WaitForSecondsRealtime w: return !endOfFrame && Time.unscaledTime >= w.Until - 1e-5f;
                case CustomYieldInstruction y: return !endOfFrame && !y.keepWaiting;
                case Coroutine other: return other.Done;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                // WaitForFixedUpdate lands here and resumes in the next frame's pass after Update,
                // not right after a FixedUpdate as in Unity.
                default: return !endOfFrame && Time.frameCount > c.YieldFrame;
            }
        }

        static void Step(Coroutine c, bool endOfFrame)
        {
            if (c.Started && !Ready(c, endOfFrame)) return;
            c.Started = true;
            while (c.Stack.Count > 0)
            {
                if (c.Owner.destroyed) { Finish(c); return; }
                var top = c.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); LastException = ex; Finish(c); return; }
                if (c.Done) return;
                if (!more) { c.Stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator nested) { c.Stack.Push(nested); continue; }
                if (cur is WaitForSeconds w) w.Until = Time.time + w.Seconds;
                if (cur is WaitForSecondsRealtime wr) wr.Until = Time.unscaledTime + wr.Seconds;
                c.Wait = cur; c.YieldFrame = Time.frameCount;
                if (cur is Coroutine other && other.Done) continue;
                return;
            }
            Finish(c);
        }

        static void Finish(Coroutine c) { c.Done = true; Routines.Remove(c); }

        // ---- scenes ---------------------------------------------------------------------------------

        internal static int SceneCount => Scenes.Count;
        internal static string SceneName(int index) => index >= 0 && index < Scenes.Count ? Scenes[index].Name : null;
        internal static int SceneIndex(string name) => Scenes.FindIndex(s => s.Name == name);

        internal static void RequestLoad(Action load) => _pendingLoad = load;

        internal static AsyncOperation LoadAsync(Action load)
        {
            var op = new AsyncOperation(load);
            AsyncLoads.Add(op);
            return op;
        }

        internal static void Completed(AsyncOperation op) => AsyncLoads.Remove(op);

        static void ProcessLoads()
        {
            var load = _pendingLoad;
            _pendingLoad = null;
            load?.Invoke();
        }

        internal static void LoadNow(int index)
        {
            if (index < 0 || index >= Scenes.Count) throw new ArgumentException("Scene with build index " + index + " couldn't be loaded");
            LoadNow(Scenes[index].Name);
        }

        internal static void LoadNow(string name)
        {
            foreach (var go in Objects.ToList())
                if (!go.destroyed && go.transform.parent is null && !go.persistent) go.DestroyNow();
            Routines.RemoveAll(c => c.Owner.destroyed);
            Timers.RemoveAll(t => t.Owner is object && t.Owner.destroyed);
            // A name that is not registered gives index -1: the old scene has already been
            // cleared, nothing is built and sceneLoaded still fires, whereas Unity logs an error
            // and keeps the current scene.
            int index = SceneIndex(name);
            ActiveScene = new Scene(name, index);
            if (index >= 0) Build(Scenes[index].Build);
            SceneManager.RaiseLoaded(ActiveScene);
        }

        // ---- cloning --------------------------------------------------------------------------------

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            var sourceGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = null;
            Build(() =>
            {
                copy = CopyTree(sourceGo, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component src) Remap(src, (Component)pair.Value, map);
                if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) copy.transform.position = position.Value;
                if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            });
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            // The copy keeps the source's name, whereas Unity's Instantiate adds (Clone) to the
            // name of the top object.
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, activeSelfField = src.activeSelfField };
            map[src] = go;
            var t = go.transform;
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            if (src.transform is RectTransform sr && t is RectTransform tr)
            {
                tr.anchorMin = sr.anchorMin; tr.anchorMax = sr.anchorMax; tr.pivot = sr.pivot; tr.sizeDelta = sr.sizeDelta;
            }
            map[src.transform] = t;
            foreach (var c in src.components.Skip(1))
            {
                // The shallow copy carries every field, private and non-serialized ones included,
                // whereas Unity's Instantiate copies only serialized fields and leaves the others
                // at their initial values.
                var cc = (Component)MemberwiseCloneOf(c);
                cc.gameObject = go;
                if (cc is MonoBehaviour mb) { mb.awoken = false; mb.started = false; }
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in src.transform)
            {
                var cgo = CopyTree(child.gameObject, map);
                cgo.transform.parentField = t;
                t.Children.Add(cgo.transform);
            }
            foreach (var c in go.components.Skip(1)) Added(c);
            return go;
        }

        static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object MemberwiseCloneOf(object o) => CloneMethod.Invoke(o, null);

        /// <summary>Points a copied component's references into the copied tree, and copies its own lists and events.</summary>
        static void Remap(Component src, Component dst, Dictionary<object, object> map)
        {
            for (var type = src.GetType(); type != null && type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsValueType || f.FieldType == typeof(string)) continue;
                    var v = f.GetValue(src);
                    if (v == null) continue;
                    f.SetValue(dst, CopyValue(v, map));
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Object) return v;
            if (v is Array arr && arr.GetType().GetElementType().IsSubclassOf(typeof(Object)))
            {
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) { var e = copy.GetValue(i); if (e != null && map.TryGetValue(e, out var m)) copy.SetValue(m, i); }
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list) copy.Add(e != null && map.TryGetValue(e, out var m) ? m : e);
                return copy;
            }
            if (v is Events.UnityEventBase ev) return ev.CopyFor(map);
            // Other references, such as plain class instances or lists of non-engine objects, end
            // up shared by the original and the copy, whereas Unity's serialization gives the copy
            // its own instances of serializable classes.
            return v;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Follows the frame count times FrameTime, not a wall clock, so it stands still between
        /// frames, whereas in Unity it reads real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        /// <summary>
        /// Not reset when a scene loads, whereas in Unity it counts from the last load.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
        }

        internal static void ResetClock()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0; frameCount = 0; timeScale = 1; fixedDeltaTime = 0.02f;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal int YieldFrame;
        internal bool Started, Done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds; internal float Until;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds; internal float Until;
        public WaitForSecondsRealtime(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => _predicate();
    }

    /// <summary>An asynchronous scene load: progress rises to 0.9 over a few frames, then the scene activates.</summary>
    public class AsyncOperation : YieldInstruction
    {
        readonly Action _load;
        public float progress { get; private set; }
        public bool isDone { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Stored but has no effect on the order in which loads finish, whereas Unity uses it to
        /// order asynchronous operations.
        /// </summary>
        public int priority { get; set; }

        internal AsyncOperation(Action load) { _load = load; }

        internal void Step()
        {
            if (progress < 0.9f) { progress = Math.Min(0.9f, progress + 0.3f); return; }
            if (!allowSceneActivation) return;
            Player.Completed(this);
            _load();
            progress = 1f; isDone = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
        /// <summary>
        /// A scene counts as valid whenever its name is not null, so the empty scene set before any
        /// load is valid here, whereas Unity tests the scene's handle.
        /// </summary>
        public bool IsValid() => name != null;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCountInBuildSettings => Player.SceneCount;
        public static Scene GetActiveScene() => Player.ActiveScene;

        internal static void RaiseLoaded(Scene s) => sceneLoaded?.Invoke(s, LoadSceneMode.Single);

        /// <summary>Loads the scene at the end of this frame (or at the start of the next one when called outside a frame).</summary>
        public static void LoadScene(string name) => Player.RequestLoad(() => Player.LoadNow(name));
        public static void LoadScene(int index) => Player.RequestLoad(() => Player.LoadNow(index));

        public static AsyncOperation LoadSceneAsync(string name) => Player.LoadAsync(() => Player.LoadNow(name));

        public static AsyncOperation LoadSceneAsync(int index)
        {
            if (index < 0 || index >= Player.SceneCount) throw new ArgumentException("Scene with build index " + index + " couldn't be loaded");
            return Player.LoadAsync(() => Player.LoadNow(index));
        }
    }
}
