// Not Unity API: the frame loop, object registry and scene registry that the host and the tests drive.
// Working replacement of Unity's player loop (no rendering): Start, FixedUpdate, Update, coroutines,
// Invoke, tweens (FrameTick), LateUpdate, end of frame, destroys, scene loads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Not Unity API: the frame loop and scene registry that the host and the tests drive.</summary>
    public static class Engine
    {
        private class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Time;
            public float Repeat;
        }

        internal static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> _destroys = new List<Object>();
        private static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        private static readonly Dictionary<int, KeyValuePair<string, Action>> _scenes = new Dictionary<int, KeyValuePair<string, Action>>();
        private static int _pendingScene = -1;
        private static readonly List<AsyncOperation> _sceneOps = new List<AsyncOperation>();
        private static bool _inFrame;
        private static bool _quitSent;

        internal static double _time;
        internal static double _realtime;
        internal static float _deltaTime;
        internal static int _frameCount;
        internal static int _deferDepth;
        internal static readonly List<Component> _pending = new List<Component>();
        internal static string _sceneName = "";
        internal static int _sceneIndex = -1;

        /// <summary>Seconds per frame.</summary>
        public static float FrameStep = 0.05f;

        /// <summary>Raised once per frame, after Update and coroutines, before LateUpdate.</summary>
        public static event Action FrameTick;

        public static bool QuitRequested { get; internal set; }

        /// <summary>Exceptions caught in callbacks and coroutines, and engine errors (also printed).</summary>
        public static List<string> Errors { get; } = new List<string>();

        public static void RegisterScene(int buildIndex, string name, Action loader)
        {
            _scenes[buildIndex] = new KeyValuePair<string, Action>(name, loader);
        }

        public static GameObject NewPrefab(string name)
        {
            return new GameObject(name, true);
        }

        public static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Frame();
            }
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Frame();
            }
            return condition();
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            if (_inFrame)
            {
                return;
            }
            _inFrame = true;
            try
            {
                _frameCount++;
                // Unity measures deltaTime from the real time between frames. Here every frame
                // lasts exactly FrameStep seconds, scaled by timeScale, so with FrameStep 0.05 and
                // timeScale 0.5 game time moves on by 0.025 each frame.
                _deltaTime = FrameStep * Time.timeScale;
                _time += _deltaTime;
                // Unlike Unity, where realtimeSinceStartup follows the wall clock, unscaled time
                // here only advances by FrameStep per frame and stands still between calls to
                // Frame.
                _realtime += FrameStep;
                StartPass();
                // FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
                // times per frame to keep pace with fixedDeltaTime.
                CallAll("FixedUpdate");
                StartPass();
                CallAll("Update");
                Coroutines.Resume(false);
                RunInvokes();
                RaiseFrameTick();
                CallAll("LateUpdate");
                Coroutines.Resume(true);
                RunDestroys();
                if (QuitRequested && !_quitSent)
                {
                    _quitSent = true;
                    // In Unity, OnApplicationQuit goes out as the player shuts down. Here Quit
                    // only sets a flag, and the message is sent at the end of the frame. Frames
                    // keep running if the host goes on calling Frame afterwards.
                    SendToAll("OnApplicationQuit", null);
                }
                if (_pendingScene >= 0)
                {
                    int index = _pendingScene;
                    _pendingScene = -1;
                    LoadNow(index);
                }
            }
            finally
            {
                _inFrame = false;
            }
        }

        /// <summary>Sends OnApplicationPause(paused) to every live script, as when the app goes to the background.</summary>
        public static void ApplicationPause(bool paused)
        {
            SendToAll("OnApplicationPause", new object[] { paused });
        }

        /// <summary>Sends OnApplicationFocus(focus) to every live script.</summary>
        public static void ApplicationFocus(bool focus)
        {
            SendToAll("OnApplicationFocus", new object[] { focus });
        }

        public static void Reset(string persistentDataPath)
        {
            foreach (GameObject go in _objects.ToList())
            {
                if (go._transform._parent == null)
                {
                    DestroyNow(go);
                }
            }
            _objects.Clear();
            _behaviours.Clear();
            _pending.Clear();
            _deferDepth = 0;
            Coroutines.Clear();
            _invokes.Clear();
            _destroys.Clear();
            _scenes.Clear();
            _sceneOps.Clear();
            _pendingScene = -1;
            _sceneName = "";
            _sceneIndex = -1;
            _time = 0;
            _realtime = 0;
            _deltaTime = 0;
            _frameCount = 0;
            Time.timeScale = 1f;
            QuitRequested = false;
            _quitSent = false;
            Errors.Clear();
            Application.SetPersistentDataPath(persistentDataPath);
            PlayerPrefs.Reload();
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return _objects.Where(g => g.IsLive);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in _objects.ToList())
            {
                if (!go.IsLive || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go._components.ToList())
                {
                    if (!c._destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>Runs a callback; an exception is printed like Unity's console and kept in Errors.</summary>
        internal static object Guard(Func<object> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                ReportError(e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace);
                return null;
            }
        }

        internal static void ReportError(string message)
        {
            Errors.Add(message);
            Console.Error.WriteLine(message);
        }

        private static void StartPass()
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (!mb._started && mb._awoken && mb.isActiveAndEnabled)
                {
                    mb._started = true;
                    if (Lifecycle.Call(mb, "Start") is System.Collections.IEnumerator routine && mb.isActiveAndEnabled)
                    {
                        Coroutines.Start(mb, routine, null);
                    }
                }
            }
        }

        private static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._started && mb.isActiveAndEnabled)
                {
                    Lifecycle.Call(mb, method);
                }
            }
        }

        private static void SendToAll(string method, object[] args)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._awoken && !mb._destroyed && mb._gameObject.IsLive && mb._gameObject.activeInHierarchy)
                {
                    Lifecycle.Call(mb, method, args);
                }
            }
        }

        private static void RaiseFrameTick()
        {
            if (FrameTick == null)
            {
                return;
            }
            foreach (Action a in FrameTick.GetInvocationList().Cast<Action>())
            {
                Guard(() => { a(); return null; });
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            _invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = _time + time, Repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            _invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in _invokes.ToArray())
            {
                if (entry.Time > _time + 1e-6 || !_invokes.Contains(entry))
                {
                    continue;
                }
                if (entry.Repeat > 0f)
                {
                    entry.Time += entry.Repeat;
                }
                else
                {
                    _invokes.Remove(entry);
                }
                if (entry.Owner._destroyed)
                {
                    _invokes.Remove(entry);
                    continue;
                }
                MethodInfo m = Lifecycle.FindMethod(entry.Owner.GetType(), entry.Method);
                if (m == null)
                {
                    ReportError("Trying to Invoke method: " + entry.Owner.GetType().Name + "." + entry.Method + " couldn't be called.");
                    continue;
                }
                Guard(() => m.Invoke(entry.Owner, null));
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!Object.IsNull(obj))
            {
                _destroys.Add(obj);
            }
        }

        private static void RunDestroys()
        {
            while (_destroys.Count > 0)
            {
                Object target = _destroys[0];
                _destroys.RemoveAt(0);
                DestroyNow(target);
            }
        }

        /// <summary>Destroys at once: OnDisable and OnDestroy run, coroutines and invokes stop, the object becomes null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (obj is Component c && !(c is Transform))
            {
                DestroyComponent(c);
                c._gameObject._components.Remove(c);
                return;
            }
            GameObject go = obj as GameObject ?? (obj as Transform)?._gameObject;
            if (go == null)
            {
                obj._destroyed = true;
                return;
            }
            go._transform._parent?._children.Remove(go._transform);
            DestroyTree(go);
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go._components.ToList())
            {
                DestroyComponent(c);
            }
            foreach (Transform child in go._transform._children.ToList())
            {
                DestroyTree(child._gameObject);
            }
            go._destroyed = true;
            _objects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c._destroyed)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                if (mb._onEnableCalled)
                {
                    mb._onEnableCalled = false;
                    Lifecycle.Call(mb, "OnDisable");
                }
                Coroutines.Stop(mb, x => true);
                _invokes.RemoveAll(i => i.Owner == mb);
                if (mb._awoken)
                {
                    Lifecycle.Call(mb, "OnDestroy");
                }
                _behaviours.Remove(mb);
            }
            c._destroyed = true;
        }

        internal static void RequestScene(int index, AsyncOperation op)
        {
            if (!_scenes.ContainsKey(index))
            {
                ReportError("Scene with build index " + index + " couldn't be loaded because it has not been registered.");
                return;
            }
            _pendingScene = index;
            if (op != null)
            {
                _sceneOps.Add(op);
            }
        }

        internal static int SceneIndex(string name)
        {
            foreach (KeyValuePair<int, KeyValuePair<string, Action>> s in _scenes)
            {
                if (s.Value.Key == name)
                {
                    return s.Key;
                }
            }
            return -1;
        }

        private static void LoadNow(int index)
        {
            foreach (GameObject go in _objects.ToList())
            {
                if (go.IsLive && go._transform._parent == null && !go._keep)
                {
                    DestroyNow(go);
                }
            }
            _sceneIndex = index;
            _sceneName = _scenes[index].Key;
            Action loader = _scenes[index].Value;
            _deferDepth++;
            Guard(() => { loader(); return null; });
            _deferDepth--;
            Lifecycle.FlushPending();
            SendToAll("OnLevelWasLoaded", new object[] { index });
            foreach (AsyncOperation op in _sceneOps)
            {
                op.isDone = true;
                op.progress = 1f;
            }
            _sceneOps.Clear();
        }
    }

    /// <summary>Not Unity API: calls lifecycle methods by name and keeps Awake/OnEnable/OnDisable in Unity's order.</summary>
    internal static class Lifecycle
    {
        private static readonly Dictionary<string, MethodInfo> _cache = new Dictionary<string, MethodInfo>();
        internal static int _newDepth;

        /// <summary>Finds an instance method by name on the type or its bases, any visibility; fewest parameters first.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argCount = -1)
        {
            string key = type.FullName + ":" + name + ":" + argCount;
            if (_cache.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.IsGenericMethodDefinition)
                    .Where(m => argCount < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == argCount)
                    .OrderBy(m => m.GetParameters().Length)
                    .FirstOrDefault();
            }
            _cache[key] = found;
            return found;
        }

        internal static object Call(object target, string method, object[] args = null)
        {
            MethodInfo m = FindMethod(target.GetType(), method, args?.Length ?? 0);
            return m == null ? null : Engine.Guard(() => m.Invoke(target, args));
        }

        /// <summary>A component was just added to a GameObject.</summary>
        internal static void Added(Component c)
        {
            Register(c);
            if (!c._gameObject._prefab)
            {
                AddedBatch(new List<Component> { c });
            }
        }

        internal static void Register(Component c)
        {
            c._fillDepth = _newDepth;
            if (c is MonoBehaviour mb)
            {
                Engine._behaviours.Add(mb);
            }
        }

        /// <summary>New (or newly active) live components: fill their fields and wake the active ones, or wait for the scene loader to end.</summary>
        internal static void AddedBatch(List<Component> components)
        {
            Engine._pending.AddRange(components);
            FlushPending();
        }

        /// <summary>Fills the fields of every pending component, then wakes those on active objects.</summary>
        internal static void FlushPending()
        {
            if (Engine._deferDepth > 0)
            {
                return;
            }
            Engine._deferDepth++;
            for (int i = 0; i < Engine._pending.Count; i++)
            {
                Component c = Engine._pending[i];
                if (!c._destroyed && c._gameObject.IsLive)
                {
                    FieldFiller.Fill(c);
                }
            }
            Engine._deferDepth--;
            List<Component> batch = Engine._pending.ToList();
            Engine._pending.Clear();
            foreach (Component c in batch)
            {
                if (c is MonoBehaviour mb && !mb._destroyed && mb._gameObject.IsLive && mb._gameObject.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb._awoken)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            if (!mb._onEnableCalled && mb.isActiveAndEnabled && !mb._destroyed)
            {
                mb._onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        private static List<MonoBehaviour> ActiveScripts(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            Collect(go, list);
            return list;
        }

        private static void Collect(GameObject go, List<MonoBehaviour> list)
        {
            if (!go._activeSelf)
            {
                return;
            }
            list.AddRange(go._components.OfType<MonoBehaviour>());
            foreach (Transform child in go._transform._children)
            {
                Collect(child._gameObject, list);
            }
        }

        /// <summary>The object has just become active in the hierarchy.</summary>
        internal static void Activate(GameObject go)
        {
            AddedBatch(ActiveScripts(go).Cast<Component>().ToList());
        }

        /// <summary>The object is about to leave the active hierarchy.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (MonoBehaviour mb in ActiveScripts(go))
            {
                if (mb._onEnableCalled)
                {
                    mb._onEnableCalled = false;
                    Call(mb, "OnDisable");
                }
                Coroutines.Stop(mb, x => true);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb._awoken || !mb._gameObject.IsLive || !mb._gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled && !mb._onEnableCalled)
            {
                mb._onEnableCalled = true;
                Call(mb, "OnEnable");
            }
            else if (!mb.enabled && mb._onEnableCalled)
            {
                mb._onEnableCalled = false;
                Call(mb, "OnDisable");
            }
        }
    }
}
