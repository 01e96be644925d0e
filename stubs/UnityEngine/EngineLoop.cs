// Stand-in for the Unity player's own loop (not a Unity API): the host's driver. It keeps the scene objects, sends the
// MonoBehaviour messages in Unity's order, runs coroutines and Invoke calls, destroys, and loads the scenes and prefabs
// that the host registers by name.
//
// One frame, Step(dt): input -> FixedUpdate steps (each followed by WaitForFixedUpdate coroutines) -> BeforeUpdate event
// -> Start of new scripts -> Update -> Invoke calls -> coroutines -> LateUpdate -> OnWillRenderObject -> WaitForEndOfFrame
// coroutines -> destroys -> scene loads. Awake+OnEnable run when a script's object is first active; while the host builds a scene or a
// prefab (and while Instantiate copies), they wait until the build is complete.
//
// What a coroutine may yield: null or any other value (next frame, after Update); WaitForSeconds (game time);
// WaitForFixedUpdate; WaitForEndOfFrame; a Coroutine or an IEnumerator (started as a nested coroutine): until it ends;
// any YieldInstruction subclass that overrides `internal virtual bool keepWaiting` (AsyncOperation; WWW derives from
// YieldInstruction and answers !isDone): polled once a frame after Update until it returns false.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal sealed class PendingInvoke
        {
            public MonoBehaviour Owner;
            public string Method;
            public double At;
            public float Rate;
            public int Frame;
            public bool Cancelled;
        }

        internal static readonly List<GameObject> _objects = new List<GameObject>();          // scene objects, children too
        internal static readonly List<PendingInvoke> _invokes = new List<PendingInvoke>();
        internal static readonly List<(string Scene, bool Additive, AsyncOperation Op)> _loads = new List<(string, bool, AsyncOperation)>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();            // awoken, not destroyed
        static readonly List<MonoBehaviour> _pendingAwake = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> _destroys = new List<KeyValuePair<Object, double>>();
        static readonly List<string> _sceneNames = new List<string>();
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> _prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> _prefabAssets = new Dictionary<string, GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static int _building;
        static List<Action> _nextFrame = new List<Action>();

        /// Raised each frame after input is read and before Update.
        public static event Action BeforeUpdate;

        /// The addresses that Application.OpenURL was asked to open.
        public static readonly List<string> OpenedUrls = new List<string>();

        public static void Step(float dt)
        {
            Time._frameCount++;
            Time._realtime += dt;
            Time._deltaTime = dt * Time.timeScale;
            Time._time += Time._deltaTime;
            Input.NextFrame();
            while (Time.fixedDeltaTime > 0f && Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1e-9)
            {
                Time._fixedTime += Time.fixedDeltaTime;
                Time._inFixedStep = true;
                RunStarts();
                CallAll("FixedUpdate");
                Rigidbody.FixedStep(Time.fixedDeltaTime);
                ResumeCoroutines(typeof(WaitForFixedUpdate));
                Time._inFixedStep = false;
            }
            List<Action> due = _nextFrame;
            _nextFrame = new List<Action>();
            foreach (Action work in due)
            {
                try { work(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            BeforeUpdate?.Invoke();
            RunStarts();
            CallAll("Update");
            RunInvokes();
            ResumeCoroutines(null);
            RunStarts();
            CallAll("LateUpdate");
            RenderObjects();
            ResumeCoroutines(typeof(WaitForEndOfFrame));
            RunDestroys();
            RunLoads();
        }

        /// Steps frames of 1/60 s.
        public static void RunFor(float seconds)
        {
            for (int i = (int)Math.Ceiling(seconds * 60f - 1e-3f); i > 0; i--) Step(1f / 60f);
        }

        /// Forgets every object (they compare equal to null from now on), scene, prefab, time, input and setting.
        public static void Reset()
        {
            foreach (GameObject root in _prefabAssets.Values)
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true)) Forget(t.gameObject);
            foreach (GameObject go in _objects) Forget(go);
            _objects.Clear(); _invokes.Clear(); _loads.Clear(); _behaviours.Clear(); _pendingAwake.Clear(); _pendingStart.Clear();
            _coroutines.Clear(); _destroys.Clear(); _sceneNames.Clear(); _scenes.Clear(); _prefabs.Clear(); _prefabAssets.Clear();
            _building = 0;
            BeforeUpdate = null;
            _nextFrame.Clear();
            OpenedUrls.Clear();
            Time._time = Time._fixedTime = Time._realtime = Time._levelLoadTime = 0;
            Time._deltaTime = 0f;
            Time._frameCount = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Input.Reset();
            Application._loadedLevel = -1;
            Application._loadedLevelName = "";
            Application._logCallback = null;
            Application.targetFrameRate = -1;
            PlayerPrefs._values = null;
        }

        static void Forget(GameObject go)
        {
            go._destroyed = true;
            foreach (Component c in go._components) c._destroyed = true;
        }

        /// Work that a service stand-in answers on a later frame: run at the start of the next frame, before
        /// BeforeUpdate; work queued while it runs waits for the frame after.
        internal static void NextFrame(Action work)
        {
            _nextFrame.Add(work);
        }

        /// Queues a touch (screen pixels) for the next frame: one event per finger a frame; a finger held without a new
        /// event reads as Stationary. The first touch also drives mouse button 0, as on a device.
        public static void FeedTouch(int fingerId, TouchPhase phase, Vector2 screenPos) { Input.Feed(fingerId, phase, screenPos); }

        /// A scene that Application.LoadLevel... can load by name (or by index: the order of registration).
        public static void RegisterScene(string name, Action build)
        {
            if (!_scenes.ContainsKey(name)) _sceneNames.Add(name);
            _scenes[name] = build;
        }

        /// A prefab that Resources.Load(path) returns; built once, on first load; never awake itself (its copies are).
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            _prefabs[path] = build;
            _prefabAssets.Remove(path);
        }

        /// Sends OnApplicationPause(paused) then OnApplicationFocus(!paused) to the scripts of active objects.
        public static void Pause(bool paused)
        {
            SendToAll("OnApplicationPause", paused);
            SendToAll("OnApplicationFocus", !paused);
        }

        /// Sends OnApplicationQuit to the scripts of active objects.
        public static void Quit() { SendToAll("OnApplicationQuit", null); }

        /// The absolute path of a folder given relative to the repository (e.g. "stubs/Server"), found by walking up from
        /// the current directory and from the program's folder; null if not found.
        public static string FindRepoFolder(string relative)
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, relative))) return Path.Combine(dir.FullName, relative);
            return null;
        }

        // ---- building and activation

        internal static void BeginBuild() { _building++; }

        internal static void EndBuild()
        {
            if (--_building > 0) return;
            MonoBehaviour[] pending = _pendingAwake.ToArray();
            _pendingAwake.Clear();
            foreach (MonoBehaviour b in pending) Wake(b);
        }

        internal static GameObject LoadPrefab(string path)
        {
            if (_prefabAssets.TryGetValue(path, out GameObject go) && go) return go;
            if (!_prefabs.TryGetValue(path, out Func<GameObject> build)) return null;
            BeginBuild();
            try
            {
                go = build();
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                {
                    t.gameObject._asset = true;
                    _objects.Remove(t.gameObject);
                }
            }
            finally { EndBuild(); }
            return _prefabAssets[path] = go;
        }

        internal static void Added(MonoBehaviour b) { Wake(b); }

        // Awake once the object is active, then OnEnable if enabled; Start waits for the next Start point of the frame.
        static void Wake(MonoBehaviour b)
        {
            if (_building > 0) { _pendingAwake.Add(b); return; }
            GameObject go = b._gameObject;
            if (b._destroyed || go == null || go._asset || !go.activeInHierarchy) return;
            if (!b._awoken)
            {
                b._awoken = true;
                _behaviours.Add(b);
                Send(b, "Awake");
                if (b._destroyed || !go.activeInHierarchy) return;
            }
            if (b._enabled && !b._onEnabled)
            {
                b._onEnabled = true;
                Send(b, "OnEnable");
                if (!b._started) _pendingStart.Add(b);
            }
        }

        static void Disable(MonoBehaviour b)
        {
            if (!b._onEnabled) return;
            b._onEnabled = false;
            Send(b, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (b._enabled) Wake(b);
            else Disable(b);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go._asset || wasActive == go.activeInHierarchy) return;
            if (wasActive) Deactivate(go);
            else Activate(go);
        }

        static void Activate(GameObject go)
        {
            foreach (Component c in go._components.ToArray()) if (c is MonoBehaviour b) Wake(b);
            foreach (Transform child in go.transform._children.ToArray()) if (child.gameObject._activeSelf) Activate(child.gameObject);
        }

        // Deactivating an object stops its scripts' coroutines (disabling a script does not).
        static void Deactivate(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
                if (c is MonoBehaviour b)
                {
                    StopCoroutines(b, x => true);
                    Disable(b);
                }
            foreach (Transform child in go.transform._children.ToArray()) if (child.gameObject._activeSelf) Deactivate(child.gameObject);
        }

        // ---- destroying

        internal static void QueueDestroy(Object obj, float t) { _destroys.Add(new KeyValuePair<Object, double>(obj, Time._time + t)); }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && !go._asset) Deactivate(go);
                go.transform._parent?._children.Remove(go.transform);
                DestroyTree(go);
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b) Gone(b);
                c._gameObject?._components.Remove(c);
                c._destroyed = true;
            }
            else obj._destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour b) Gone(b);
                c._destroyed = true;
            }
            go._destroyed = true;
            _objects.Remove(go);
            foreach (Transform child in go.transform._children.ToArray()) DestroyTree(child.gameObject);
        }

        static void Gone(MonoBehaviour b)
        {
            Disable(b);
            if (b._awoken) Send(b, "OnDestroy");
            _behaviours.Remove(b);
        }

        static void RunDestroys()
        {
            List<KeyValuePair<Object, double>> due;
            while ((due = _destroys.FindAll(d => d.Value <= Time._time)).Count > 0)
            {
                _destroys.RemoveAll(d => d.Value <= Time._time);
                foreach (KeyValuePair<Object, double> d in due) DestroyNow(d.Key);
            }
        }

        // ---- messages

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type k = type; m == null && k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                foreach (MethodInfo x in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (x.Name == name && !x.ContainsGenericParameters && x.GetParameters().Length <= 1) { m = x; break; }
            return _methods[(type, name)] = m;
        }

        // Calls a script's method by name (private and base-class ones too) with no argument or one; an exception is
        // logged, as Unity does, and the frame goes on.
        internal static object Call(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m == null) return null;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 1 && arg == null && ps[0].ParameterType.IsValueType) arg = Activator.CreateInstance(ps[0].ParameterType);
            try { return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, ps.Length == 0 ? null : new[] { arg }, null); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // A message whose method returns IEnumerator (e.g. IEnumerator Start) runs as a coroutine.
        static void Send(MonoBehaviour b, string name, object arg = null)
        {
            if (Call(b, name, arg) is IEnumerator routine) StartCoroutine(b, routine, name);
        }

        internal static void SendMessage(IEnumerable<GameObject> targets, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject go in targets)
                if (go.activeInHierarchy)
                    foreach (Component c in go._components.ToArray())
                        if (c is MonoBehaviour b && FindMethod(b.GetType(), name) != null)
                        {
                            received = true;
                            Send(b, name, value);
                        }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        static void SendToAll(string name, object arg)
        {
            foreach (MonoBehaviour b in _behaviours.ToArray())
                if (!b._destroyed && b._gameObject.activeInHierarchy) Send(b, name, arg);
        }

        static void RunStarts()
        {
            while (_pendingStart.Count > 0)
            {
                MonoBehaviour[] list = _pendingStart.ToArray();
                _pendingStart.Clear();
                foreach (MonoBehaviour b in list)
                    if (!b._started && b._onEnabled)
                    {
                        b._started = true;
                        Send(b, "Start");
                    }
            }
        }

        static void CallAll(string name)
        {
            foreach (MonoBehaviour b in _behaviours.ToArray())
                if (b._started && b._onEnabled && FindMethod(b.GetType(), name) != null) Call(b, name, null);
        }

        // Rendering draws nothing, but the scripts of an object whose renderer is on hear OnWillRenderObject once a frame
        // (curved bricks build their mesh there).
        static void RenderObjects()
        {
            foreach (MonoBehaviour b in _behaviours.ToArray())
                if (b._started && b._onEnabled && FindMethod(b.GetType(), "OnWillRenderObject") != null
                    && b.GetComponent<Renderer>() is Renderer r && r.enabled && b._gameObject.activeInHierarchy) Call(b, "OnWillRenderObject", null);
        }

        // ---- Invoke

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeatRate)
        {
            if (FindMethod(owner.GetType(), method) == null)
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
            else
                _invokes.Add(new PendingInvoke { Owner = owner, Method = method, At = Time._time + time, Rate = repeatRate, Frame = Time._frameCount });
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke i in _invokes.ToArray())
            {
                if (i.Cancelled || i.At > Time._time || i.Frame == Time._frameCount) continue;
                if (!i.Owner) { i.Cancelled = true; continue; }
                if (i.Rate > 0f) i.At += i.Rate;
                else i.Cancelled = true;
                Call(i.Owner, i.Method, null);
            }
            _invokes.RemoveAll(i => i.Cancelled);
        }

        // ---- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            if (owner._gameObject == null || !owner._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { _owner = owner, _routine = routine, _methodName = methodName };
            _coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in _coroutines) if (ReferenceEquals(c._owner, owner) && which(c)) c._done = true;
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c._routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c._done) return;
            if (!more) { c._done = true; return; }
            object wait = c._routine.Current;
            c._frame = Time._frameCount;
            c._resumeAt = wait is WaitForSeconds w ? Time._time + w._seconds : 0;
            c._wait = wait is IEnumerator nested ? StartCoroutine(c._owner, nested, null) : wait;
        }

        // phase: null after Update, typeof(WaitForFixedUpdate) or typeof(WaitForEndOfFrame).
        static void ResumeCoroutines(Type phase)
        {
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (c._done) continue;
                if (!c._owner) { c._done = true; continue; }
                Type waitsFor = c._wait is WaitForFixedUpdate || c._wait is WaitForEndOfFrame ? c._wait.GetType() : null;
                if (waitsFor != phase || (phase == null && c._frame == Time._frameCount) || c._resumeAt > Time._time) continue;
                if (c._wait is YieldInstruction y && y.keepWaiting) continue;
                Advance(c);
            }
            _coroutines.RemoveAll(c => c._done);
        }

        // ---- scenes

        internal static AsyncOperation LoadLevel(string name, bool additive)
        {
            if (!_scenes.ContainsKey(name))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because the host has not registered it.");
                return null;
            }
            var op = new AsyncOperation();
            _loads.Add((name, additive, op));
            return op;
        }

        // At the end of the frame: destroy the old scene's objects (not those kept by DontDestroyOnLoad), build the new
        // one (Awake/OnEnable after the build), then OnLevelWasLoaded(index) to every script of an active object.
        static void RunLoads()
        {
            var loads = _loads.ToArray();
            _loads.Clear();
            foreach ((string name, bool additive, AsyncOperation op) in loads)
            {
                if (!additive)
                {
                    foreach (GameObject go in _objects.ToArray())
                        if (go.transform._parent == null && !go._dontDestroyOnLoad) DestroyNow(go);
                    Application._loadedLevel = _sceneNames.IndexOf(name);
                    Application._loadedLevelName = name;
                    Time._levelLoadTime = Time._time;
                }
                BeginBuild();
                try { _scenes[name](); }
                finally { EndBuild(); }
                SendToAll("OnLevelWasLoaded", _sceneNames.IndexOf(name));
                op.isDone = true;
            }
        }
    }
}
