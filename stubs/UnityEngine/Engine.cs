// Stand-in for the Unity engine's run time (the engine can't be had here): the frame loop that the host
// drives, its SynchronizationContext, coroutines, Time, Input fed by the host, Debug, Application and Resources.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine. Each <see cref="Frame"/> runs: Start of behaviours not started yet,
    /// Update, coroutines and timers, continuations posted to the loop's context, tweens, LateUpdate, then
    /// pending destroys. An exception out of a step is logged and the loop goes on.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly List<(Func<bool> ready, Action action)> waits = new List<(Func<bool>, Action)>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly LoopContext context = new LoopContext();

        /// <summary>Game time that one frame advances.</summary>
        public static float Step { get; } = 1f / 60f;
        public static SynchronizationContext Context => context;
        internal static Action<float> TweenTick;
        internal static event Action Resetting;

        /// <summary>Makes the calling thread the loop's thread: every await in the code comes back to it.</summary>
        public static void Install() => SynchronizationContext.SetSynchronizationContext(context);

        public static void Frame()
        {
            Install();
            // deltaTime is always the fixed Step of 1/60 second here, however much real time
            // passes between calls, so game time runs at one step per Frame call; Unity measures
            // the real time between frames.
            Time.deltaTime = Step;
            Time.time += Step;
            Time.frameCount++;
            Input.BeginFrame();
            var live = Behaviours.Where(b => !b.destroyed).ToArray();
            foreach (var b in live.Where(b => !b.started && b.isActiveAndEnabled))
            {
                b.started = true;
                Invoke(b, "Start");
            }
            foreach (var b in live.Where(b => b.started && b.isActiveAndEnabled)) Invoke(b, "Update");
            RunRoutines();
            foreach (var w in waits.ToArray())
                if (Safe(w.ready))
                {
                    waits.Remove(w);
                    Safe(w.action);
                }
            context.Drain();
            Safe(() => TweenTick?.Invoke(Step));
            foreach (var b in live.Where(b => b.started && b.isActiveAndEnabled)) Invoke(b, "LateUpdate");
            foreach (var o in pendingDestroy.ToArray()) DestroyNow(o);
            pendingDestroy.Clear();
            Behaviours.RemoveAll(b => b.destroyed);
            Objects.RemoveAll(o => o.destroyed);
            Input.EndFrame();
        }

        /// <summary>Destroys every object and forgets all pending work, for a fresh scene.</summary>
        public static void Reset()
        {
            Install();
            foreach (var go in Objects.ToArray()) DestroyNow(go);
            Objects.Clear();
            Behaviours.Clear();
            routines.Clear();
            waits.Clear();
            pendingDestroy.Clear();
            context.Clear();
            Resetting?.Invoke();
            Input.Clear();
            Time.time = 0;
            XR.XRSettings.Clear();
        }

        /// <summary>Runs an action on the loop once a condition holds (checked each frame).</summary>
        internal static void When(Func<bool> ready, Action action) => waits.Add((ready, action));

        internal static void NextFrame(Action action)
        {
            var frame = Time.frameCount;
            When(() => Time.frameCount > frame, action);
        }

        internal static void Invoke(Component target, string method)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, method), out var info))
            {
                for (var t = type; t != null && info == null; t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, method)] = info;
            }
            if (info != null) Safe(() => info.Invoke(target, null));
        }

        internal static bool Safe(Func<bool> f)
        {
            try { return f(); }
            catch (Exception e) { Debug.LogException(e); return false; }
        }

        internal static void Safe(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ScheduleDestroy(Object o)
        {
            if (o != null && !pendingDestroy.Contains(o)) pendingDestroy.Add(o);
        }

        private static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyNow(c);
                go.destroyed = true;
                go.transform.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (o is Component c)
            {
                // Destroying a Transform does nothing in this stub and reports nothing, unlike
                // Unity, which refuses it with an error.
                if (c is Transform) return;
                if (c is Behaviour b && b.awoken)
                {
                    c.destroyed = true;
                    b.RefreshEnabled();
                    Invoke(c, "OnDestroy");
                }
                c.destroyed = true;
                c.RaiseDestroying();
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        /// <summary>Clones a GameObject (or a component's GameObject) with its children, components and their serialized fields.</summary>
        internal static T Clone<T>(T original) where T : Object
        {
            var source = original is Component comp ? comp.gameObject : original as GameObject;
            // Unity can also instantiate other kinds of objects, such as ScriptableObjects; this
            // stub throws for anything that is not a GameObject or a component.
            if (source == null) throw new ArgumentException("Only GameObjects and components can be instantiated");
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(source, null, map);
            object Remap(object value) => value is Object o && map.TryGetValue(o, out var c) ? c : value;
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src)
                {
                    var dst = (Component)pair.Value;
                    dst.CopyFrom(src, Remap);
                    if (src is Behaviour sb) ((Behaviour)dst).enabled = sb.enabled;
                }
            copy.name = source.name + "(Clone)";
            copy.SetActive(source.activeSelf);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.SetActive(false);
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1).Where(c => !c.destroyed))
            {
                var existing = copy.GetComponent(c.GetType());
                map[c] = existing != null && existing.GetType() == c.GetType() && !map.ContainsValue(existing) ? existing : copy.AddComponent(c.GetType());
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneTree(child.gameObject, copy.transform, map);
                childCopy.SetActive(child.gameObject.activeSelf);
            }
            if (parent != null) copy.transform.SetParent(parent, false);
            return copy;
        }

        internal static Coroutine StartCoroutine(IEnumerator routine, MonoBehaviour owner = null)
        {
            var r = new Routine { Owner = owner, Handle = new Coroutine() };
            r.Stack.Push(routine);
            routines.Add(r);
            Advance(r);
            return r.Handle;
        }

        private static void RunRoutines()
        {
            foreach (var r in routines.ToArray())
            {
                if (r.Owner != null && (r.Owner.destroyed || !r.Owner.gameObject.activeInHierarchy))
                {
                    routines.Remove(r);
                    continue;
                }
                if (Safe(r.Ready)) Advance(r);
            }
        }

        private static void Advance(Routine r)
        {
            try
            {
                while (r.Stack.Count > 0)
                {
                    var top = r.Stack.Peek();
                    if (!top.MoveNext())
                    {
                        r.Stack.Pop();
                        continue;
                    }
                    var yielded = top.Current;
                    var startFrame = Time.frameCount;
                    var startTime = Time.time;
                    switch (yielded)
                    {
                        case IEnumerator nested:
                            r.Stack.Push(nested);
                            continue;
                        case WaitForSeconds wait:
                            r.Ready = () => Time.time - startTime >= wait.seconds - 1e-6f;
                            return;
                        case AsyncOperation op:
                            r.Ready = () => op.isDone;
                            return;
                        case Coroutine other:
                            r.Ready = () => other.finished;
                            return;
                        default:
                            r.Ready = () => Time.frameCount > startFrame;
                            return;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                r.Stack.Clear();
            }
            r.Handle.finished = true;
            routines.Remove(r);
        }

        private sealed class Routine
        {
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public MonoBehaviour Owner;
            public Coroutine Handle;
            public Func<bool> Ready = () => true;
        }

        private sealed class LoopContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;

            public void Drain()
            {
                var count = queue.Count;
                for (var i = 0; i < count && queue.TryDequeue(out var item); i++) Safe(() => item.Item1(item.Item2));
            }

            public void Clear()
            {
                while (queue.TryDequeue(out _)) { }
            }
        }
    }

    public sealed class Coroutine
    {
        internal bool finished;
    }

    public class AsyncOperation
    {
        /// <summary>
        /// A plain AsyncOperation is always done here, so a coroutine that yields one resumes on
        /// the next frame; Unity's reports whether its real operation has finished.
        /// </summary>
        public virtual bool isDone => true;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None, Escape, Space, Return,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// The device state, set by the host before a frame: keys and buttons held, the mouse, the wheel and the
    /// fingers on the screen. Down and Up, touch phases and deltas are derived per frame, as a device reports them.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysBefore = new HashSet<KeyCode>();
        private static readonly bool[] buttons = new bool[3], buttonsBefore = new bool[3];
        private static readonly Dictionary<int, Vector2> fingers = new Dictionary<int, Vector2>();
        private static Dictionary<int, Touch> touchesBefore = new Dictionary<int, Touch>();
        private static Touch[] current = new Touch[0];
        private const float MultiTapTime = 0.3f;
        private static float lastTapEnd = float.NegativeInfinity;
        private static int lastTapCount;

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held) keys.Add(key); else keys.Remove(key);
        }

        public static void SetMouseButton(int button, bool held) => buttons[button] = held;

        /// <summary>Puts a finger at a screen position, or lifts it with null.</summary>
        public static void SetFinger(int fingerId, Vector2? position)
        {
            if (position.HasValue) fingers[fingerId] = position.Value; else fingers.Remove(fingerId);
        }

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !keysBefore.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !keys.Contains(key) && keysBefore.Contains(key);
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonDown(int button) => buttons[button] && !buttonsBefore[button];
        public static bool GetMouseButtonUp(int button) => !buttons[button] && buttonsBefore[button];
        public static Touch[] touches => current.ToArray();
        public static int touchCount => current.Length;
        public static Touch GetTouch(int index) => current[index];

        internal static void BeginFrame()
        {
            var list = new List<Touch>();
            foreach (var f in fingers)
            {
                var moved = touchesBefore.TryGetValue(f.Key, out var before);
                var delta = moved ? f.Value - before.position : Vector2.zero;
                // A touch that begins soon after the last one ended counts as the next tap of a series.
                var taps = moved ? before.tapCount : Time.time - lastTapEnd <= MultiTapTime ? lastTapCount + 1 : 1;
                list.Add(new Touch
                {
                    fingerId = f.Key, position = f.Value, deltaPosition = delta, deltaTime = Time.deltaTime, tapCount = taps,
                    phase = !moved ? TouchPhase.Began : delta.sqrMagnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary
                });
            }
            foreach (var gone in touchesBefore.Values.Where(t => t.phase != TouchPhase.Ended && !fingers.ContainsKey(t.fingerId)))
            {
                list.Add(new Touch { fingerId = gone.fingerId, position = gone.position, deltaTime = Time.deltaTime, tapCount = gone.tapCount, phase = TouchPhase.Ended });
                lastTapEnd = Time.time;
                lastTapCount = gone.tapCount;
            }
            current = list.ToArray();
        }

        internal static void EndFrame()
        {
            keysBefore.Clear();
            keysBefore.UnionWith(keys);
            Array.Copy(buttons, buttonsBefore, buttons.Length);
            touchesBefore = current.ToDictionary(t => t.fingerId);
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Clear()
        {
            keys.Clear();
            keysBefore.Clear();
            Array.Clear(buttons, 0, 3);
            Array.Clear(buttonsBefore, 0, 3);
            fingers.Clear();
            touchesBefore.Clear();
            current = new Touch[0];
            lastTapEnd = float.NegativeInfinity;
            mouseScrollDelta = Vector2.zero;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        /// <summary>
        /// Only writes a log line here; Unity pauses the editor.
        /// </summary>
        public static void Break() => Write(LogType.Log, "Debug.Break");

        private static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Console.Error.WriteLine($"[{type}] {text}");
            Application.Raise(text, type);
        }
    }

    public static class Application
    {
        private static string dataPath;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// Stored but never read: the host's calls to Frame set the pace, unlike Unity, where this
        /// caps the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>A folder of this process under the temporary folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    // The folder name includes the process id, so each run gets a new, empty
                    // folder and nothing persists between runs, unlike Unity's fixed
                    // per-application path.
                    dataPath = Path.Combine(Path.GetTempPath(), "TourPlayer-" + Environment.ProcessId);
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
        }

        /// <summary>
        /// The stack trace passed to listeners is always empty here, where Unity passes the trace
        /// of the logged message.
        /// </summary>
        internal static void Raise(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);
    }

    public static class Resources
    {
        /// <summary>Loads from the main code's Resources folder, beside the program.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(folder)
                ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            if (file == null) return null;
            // Only textures load in this stub; every other asset type returns null even when a
            // matching file exists, unlike Unity, which loads any asset type.
            if (typeof(T).IsAssignableFrom(typeof(Texture2D)))
            {
                var texture = new Texture2D(1, 1) { name = Path.GetFileName(path) };
                return texture.LoadImage(File.ReadAllBytes(file)) ? texture as T : null;
            }
            return null;
        }

        /// <summary>
        /// Unloads nothing and returns an operation that is already done, unlike Unity, which frees
        /// unused assets as the operation runs.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        /// <summary>
        /// Only finds components on live GameObjects here; Unity also returns GameObjects, assets
        /// and other loaded objects of the type.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Engine.Objects.Where(o => !o.destroyed).SelectMany(o => o.components).OfType<T>().Where(c => !c.destroyed).ToArray();
    }
}
