// Stand-in for the Unity engine: the player loop and the host's side of it (EngineHost), with
// Time, Application, coroutines and their yield instructions, SceneManager and Input.
//
// The host (example program, tests) drives the engine through EngineHost:
//   EngineHost.RegisterScene(name, build)  build() creates the scene's GameObjects/components and
//                                          sets their inspector fields in code.
//   EngineHost.LoadScene(name)             as SceneManager.LoadScene: destroys the scene's objects
//                                          (not the DontDestroyOnLoad ones) and runs build(); Awake and
//                                          OnEnable of what was built run after build() returns.
//                                          Called during a frame, the load happens at the frame's end.
//   EngineHost.RunFrames(count)            runs count frames (at most ~100 a second, real time).
//   EngineHost.RunFor(seconds)             runs frames for that much real time.
//   EngineHost.RunUntilQuit(timeout)       runs frames until Application.Quit went through (true), or
//                                          the timeout in seconds ran out (false).
//   EngineHost.Reset()                     destroys every object (OnDisable/OnDestroy run), forgets the
//                                          scenes, coroutines, quit state, wantsToQuit handlers and Input.
//   Input.SetKey(key, down), Input.SetAxis(name, value)  seen by GetKey/GetAxis at once; the
//                                          next frame sees the press or release (GetKeyDown/GetKeyUp).
// Outside a scene build, AddComponent runs Awake/OnEnable at once. Once the application has quit,
// every object has been destroyed (OnDisable/OnDestroy run) and frames no longer run until Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The host's control of the engine: scenes, frames and reset.
    /// </summary>
    public static class EngineHost
    {
        private const double MinFrameSeconds = 0.01;

        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool _building;
        private static bool _inFrame;
        private static string _pendingScene;
        private static bool _quitAccepted;
        private static bool _hasQuit;

        internal static string ActiveScene { get; private set; } = "";

        public static void RegisterScene(string name, Action build)
        {
            _scenes[name] = build;
        }

        /// <summary>
        /// Loads a registered scene now, or at the end of the frame when called during one.
        /// </summary>
        public static void LoadScene(string name)
        {
            if (_inFrame)
            {
                _pendingScene = name;
                return;
            }
            if (!_scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (GameObject go in LiveObjects())
            {
                if (go.transform.parent == null && !go.KeptOnLoad)
                {
                    DestroyNow(go);
                }
            }
            ActiveScene = name;
            _building = true;
            try
            {
                build();
            }
            finally
            {
                _building = false;
            }
            foreach (GameObject go in LiveObjects())
            {
                if (go.transform.parent == null)
                {
                    ActivateHierarchy(go);
                }
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !_hasQuit; i++)
            {
                Frame();
            }
        }

        public static void RunFor(float seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds && !_hasQuit)
            {
                Frame();
            }
        }

        public static bool RunUntilQuit(float timeoutSeconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!_hasQuit && watch.Elapsed.TotalSeconds < timeoutSeconds)
            {
                Frame();
            }
            return _hasQuit;
        }

        public static void Reset()
        {
            DestroyAll();
            _objects.Clear();
            _destroyQueue.Clear();
            _coroutines.Clear();
            _scenes.Clear();
            _pendingScene = null;
            _quitAccepted = false;
            _hasQuit = false;
            ActiveScene = "";
            Application.ClearQuitHandlers();
            Input.Clear();
            Time.Reset();
            RenderTexture.active = null;
        }

        /// <summary>
        /// One frame: Start, Update, coroutines, LateUpdate, end-of-frame coroutines, then the
        /// destroyed objects, a requested scene load and an accepted quit.
        /// </summary>
        private static void Frame()
        {
            long start = Stopwatch.GetTimestamp();
            _inFrame = true;
            try
            {
                FlushDestroyed();
                Time.NextFrame();
                Input.NextFrame();
                List<MonoBehaviour> behaviours = Behaviours();
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    if (behaviour.On && !behaviour.Started)
                    {
                        behaviour.Started = true;
                        if (Send(behaviour, "Start") is IEnumerator routine)
                        {
                            StartCoroutine(behaviour, routine);
                        }
                    }
                }
                SendToStarted(behaviours, "Update");
                ResumeCoroutines(false);
                SendToStarted(Behaviours(), "LateUpdate");
                ResumeCoroutines(true);
                FlushDestroyed();
            }
            finally
            {
                _inFrame = false;
            }
            if (_pendingScene != null)
            {
                string scene = _pendingScene;
                _pendingScene = null;
                LoadScene(scene);
            }
            if (_quitAccepted)
            {
                FinishQuit();
            }
            double left = MinFrameSeconds - (Stopwatch.GetTimestamp() - start) / (double)Stopwatch.Frequency;
            if (left > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(left));
            }
        }

        private static void SendToStarted(List<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.On && behaviour.Started)
                {
                    Send(behaviour, message);
                }
            }
        }

        internal static void AcceptQuit()
        {
            _quitAccepted = true;
            if (!_inFrame)
            {
                FinishQuit();
            }
        }

        private static void FinishQuit()
        {
            if (!_hasQuit)
            {
                _hasQuit = true;
                foreach (MonoBehaviour behaviour in Behaviours())
                {
                    if (behaviour.Awoken)
                    {
                        Send(behaviour, "OnApplicationQuit");
                    }
                }
                DestroyAll();
            }
        }

        private static void DestroyAll()
        {
            foreach (GameObject go in LiveObjects())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static GameObject[] LiveObjects()
        {
            return _objects.FindAll(go => !go.Destroyed).ToArray();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> result = new List<MonoBehaviour>();
            foreach (GameObject go in LiveObjects())
            {
                result.AddRange(go.GetComponents<MonoBehaviour>());
            }
            return result;
        }

        /// <summary>
        /// Brings a script in line with its GameObject's active state and its enabled flag:
        /// Awake the first time it is active, then OnEnable or OnDisable. Waits during a scene build.
        /// </summary>
        internal static void Activate(MonoBehaviour behaviour)
        {
            if (_building || behaviour.Destroyed)
            {
                return;
            }
            bool active = behaviour.gameObject.activeInHierarchy;
            if (active && !behaviour.Awoken)
            {
                behaviour.Awoken = true;
                Send(behaviour, "Awake");
            }
            bool on = active && behaviour.enabled && !behaviour.Destroyed;
            if (on != behaviour.On)
            {
                behaviour.On = on;
                Send(behaviour, on ? "OnEnable" : "OnDisable");
            }
            if (!active)
            {
                StopCoroutines(behaviour, null);
            }
        }

        internal static void ActivateHierarchy(GameObject go)
        {
            foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
            {
                Activate(behaviour);
            }
            foreach (Transform child in go.transform)
            {
                ActivateHierarchy(child.gameObject);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!_destroyQueue.Contains(obj))
            {
                _destroyQueue.Add(obj);
            }
        }

        private static void FlushDestroyed()
        {
            Object[] queued = _destroyQueue.ToArray();
            _destroyQueue.Clear();
            foreach (Object obj in queued)
            {
                DestroyNow(obj);
            }
        }

        /// <summary>
        /// Destroys at once: OnDisable and OnDestroy of the scripts concerned, then the object
        /// compares equal to null.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.Destroyed)
            {
                return;
            }
            if (obj is Transform transform)
            {
                DestroyNow(transform.gameObject);
            }
            else if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component component in go.Components.ToArray())
                {
                    if (!(component is Transform))
                    {
                        DestroyNow(component);
                    }
                }
                go.transform.Reparent(null);
                _objects.Remove(go);
                go.transform.Destroyed = true;
                go.Destroyed = true;
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (behaviour.On)
                    {
                        behaviour.On = false;
                        Send(behaviour, "OnDisable");
                    }
                    if (behaviour.Awoken)
                    {
                        Send(behaviour, "OnDestroy");
                    }
                    StopCoroutines(behaviour, null);
                }
                component.gameObject.Detach(component);
                component.Destroyed = true;
            }
            else
            {
                obj.Destroyed = true;
            }
        }

        /// <summary>
        /// Calls a Unity message (a method without parameters, at any access level, declared on
        /// the script's class or a base class). An exception is logged, as in Unity.
        /// </summary>
        private static object Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                _messages[(type, message)] = method;
            }
            try
            {
                return method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Coroutine which)
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (ReferenceEquals(coroutine.Owner, owner) && (which == null || coroutine == which))
                {
                    coroutine.Done = true;
                    _coroutines.Remove(coroutine);
                }
            }
        }

        /// <summary>
        /// Runs a coroutine to its next yield; a yielded IEnumerator runs nested.
        /// </summary>
        private static void Step(Coroutine coroutine)
        {
            while (!coroutine.Done)
            {
                if (coroutine.Stack.Count == 0)
                {
                    coroutine.Done = true;
                    _coroutines.Remove(coroutine);
                    return;
                }
                IEnumerator top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    coroutine.Done = true;
                    _coroutines.Remove(coroutine);
                    return;
                }
                if (!moved)
                {
                    coroutine.Stack.Pop();
                }
                else if (top.Current is IEnumerator nested)
                {
                    coroutine.Stack.Push(nested);
                }
                else
                {
                    coroutine.Wait = top.Current;
                    coroutine.YieldFrame = Time.frameCount;
                    coroutine.ResumeTime = top.Current is WaitForSeconds wait ? Time.time + wait.Seconds : 0f;
                    return;
                }
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                bool ready = endOfFrame ? coroutine.Wait is WaitForEndOfFrame : coroutine.Wait switch
                {
                    WaitForEndOfFrame _ => false,
                    WaitForSeconds _ => Time.time >= coroutine.ResumeTime,
                    Coroutine other => other.Done,
                    _ => coroutine.YieldFrame < Time.frameCount,
                };
                if (ready && !coroutine.Done)
                {
                    Step(coroutine);
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>
    /// A running coroutine; yielding it waits until it has finished.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal int YieldFrame;
        internal float ResumeTime;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }
    }

    /// <summary>
    /// Resumes the coroutine at the end of the frame, after LateUpdate.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Resumes the coroutine after that many seconds of scaled game time.
    /// </summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    /// <summary>
    /// A yield instruction that holds the coroutine while keepWaiting.
    /// </summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly double _until;

        public WaitForSecondsRealtime(float time)
        {
            _until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

    /// <summary>
    /// Frame timing. deltaTime is the real time between two frames (capped at a third of a
    /// second), scaled by timeScale.
    /// </summary>
    public static class Time
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static double _lastFrame = -1;

        public static float deltaTime { get; private set; }

        public static float time { get; private set; }

        public static int frameCount { get; private set; }

        public static float timeScale { get; set; } = 1f;

        private const float MaximumDeltaTime = 1f / 3f;

        public static float realtimeSinceStartup => (float)_clock.Elapsed.TotalSeconds;

        internal static void NextFrame()
        {
            double now = _clock.Elapsed.TotalSeconds;
            float unscaledDeltaTime = _lastFrame < 0 ? 0.01f : Mathf.Min((float)(now - _lastFrame), MaximumDeltaTime);
            _lastFrame = now;
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            _lastFrame = -1;
            deltaTime = time = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    /// <summary>
    /// The running player.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Asked by Quit; a handler that answers false cancels the quit.
        /// </summary>
        public static event Func<bool> wantsToQuit;

        /// <summary>
        /// Always true: the stand-in is a player, never the editor.
        /// </summary>
        public static bool isPlaying => true;

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static string productName => typeof(Application).Assembly.GetName().Name;

        /// <summary>
        /// Asks each wantsToQuit handler in turn; when none refuses, OnApplicationQuit runs on all
        /// scripts at the end of the frame, every object is destroyed and the player loop ends.
        /// </summary>
        public static void Quit()
        {
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    if (!handler())
                    {
                        return;
                    }
                }
            }
            EngineHost.AcceptQuit();
        }

        internal static void ClearQuitHandlers()
        {
            wantsToQuit = null;
        }
    }

    /// <summary>
    /// Keys and axes as the host set them. Key presses and releases are sampled at the start of
    /// each frame for GetKeyDown/GetKeyUp.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        private static HashSet<KeyCode> _current = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _previous = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => _held.Contains(key);

        /// <summary>
        /// True during the first frame the key is down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => _current.Contains(key) && !_previous.Contains(key);

        public static bool GetKeyUp(KeyCode key) => !_current.Contains(key) && _previous.Contains(key);

        public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out float value) ? value : 0f;

        /// <summary>
        /// The axis without smoothing; the host's values are never smoothed, so it equals GetAxis.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        /// <summary>
        /// Host side: presses or releases a key.
        /// </summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                _held.Add(key);
            }
            else
            {
                _held.Remove(key);
            }
        }

        /// <summary>
        /// Host side: sets the value GetAxis returns, from -1 to 1.
        /// </summary>
        public static void SetAxis(string name, float value)
        {
            _axes[name] = value;
        }

        internal static void NextFrame()
        {
            _previous = _current;
            _current = new HashSet<KeyCode>(_held);
        }

        internal static void Clear()
        {
            _held.Clear();
            _axes.Clear();
            _current.Clear();
            _previous.Clear();
        }
    }

    /// <summary>
    /// Keyboard keys. The numbers are the stand-in's own, counted from 0 without gaps.
    /// </summary>
    public enum KeyCode
    {
        None,
        Backspace,
        Tab,
        Return,
        Escape,
        Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// Loads a scene the host registered, at the end of the current frame.
        /// </summary>
        public static void LoadScene(string sceneName) => EngineHost.LoadScene(sceneName);

        public static Scene GetActiveScene() => new Scene(EngineHost.ActiveScene);
    }
}
