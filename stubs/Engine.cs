// Stand-in for the Unity engine's player loop, lifecycle messages, coroutines, time, input, screen,
// application and console. The host (example or tests) drives it through Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public int buildIndex;
        public bool loaded, building;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    internal static class Engine
    {
        public static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        public static readonly List<SceneData> loadedScenes = new List<SceneData>();
        public static SceneData activeScene, buildingScene;
        public static SceneData ddolScene = new SceneData { buildIndex = -1, loaded = true };
        public static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        public static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        public static readonly List<Coroutine> coroutines = new List<Coroutine>();
        public static readonly List<Object> destroyQueue = new List<Object>();
        public static readonly List<AsyncOperation> sceneOps = new List<AsyncOperation>();
        public static readonly List<BoxCollider> colliders = new List<BoxCollider>();
        public static readonly List<Camera> cameras = new List<Camera>();
        public static readonly List<string> errors = new List<string>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

        public static SceneData NewObjectScene() => buildingScene ?? activeScene;

        static MethodInfo FindMethod(Type type, string name, bool withArg)
        {
            if (methods.TryGetValue((type, name, withArg), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (withArg ? 1 : 0));
                if (found != null) break;
            }
            methods[(type, name, withArg)] = found;
            return found;
        }

        /// <summary>Calls a message by name, private ones too; an exception is logged as Unity does.</summary>
        public static bool Invoke(MonoBehaviour mb, string name, object arg, out object result)
        {
            result = null;
            var m = (arg != null ? FindMethod(mb.GetType(), name, true) : null) ?? FindMethod(mb.GetType(), name, false);
            if (m == null) return false;
            try { result = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        static Action Bind(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name, false);
            return m == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
        }

        public static void Awaken(Component c)
        {
            if (c is BoxCollider bc && !bc.registered) { bc.registered = true; colliders.Add(bc); }
            if (c is Camera cam && !cam.awake) cameras.Add(cam);
            if (!(c is Behaviour b) || b.awake || b.destroyed) return;
            b.awake = true;
            if (!(c is MonoBehaviour mb)) return;
            // Only Update, LateUpdate and OnGUI are bound, so FixedUpdate never runs here, unlike
            // Unity, which calls it on its fixed time step.
            mb.update = Bind(mb, "Update");
            mb.lateUpdate = Bind(mb, "LateUpdate");
            mb.onGUI = Bind(mb, "OnGUI");
            behaviours.Add(mb);
            pendingStart.Add(mb);
            Invoke(mb, "Awake", null, out _);
            if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Invoke(mb, "OnEnable", null, out _);
        }

        static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToArray())
                foreach (var g in Hierarchy(child.gameObject)) yield return g;
        }

        /// <summary>Awakes, in the order made, the components of a hierarchy that just became live and active.</summary>
        public static void AwakenHierarchy(IEnumerable<GameObject> roots)
        {
            var all = roots.SelectMany(Hierarchy).SelectMany(g => g.components).OrderBy(c => c.id).ToList();
            foreach (var c in all)
                if (!c.destroyed && c.gameObject.activeInHierarchy && c.gameObject.IsLive) Awaken(c);
        }

        public static void HierarchyActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now)
            {
                if (!go.IsLive) return;
                var awake = Hierarchy(go).Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(m => m.awake && m.enabled).ToList();
                AwakenHierarchy(new[] { go });
                foreach (var mb in awake) if (!mb.destroyed) Invoke(mb, "OnEnable", null, out _);
            }
            else
            {
                foreach (var mb in Hierarchy(go).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(m => m.awake).ToList())
                {
                    if (mb.enabled) Invoke(mb, "OnDisable", null, out _);
                    StopCoroutines(mb);
                }
            }
        }

        public static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var list = Hierarchy(go).ToList();
                foreach (var g in list) g.destroyQueued = true;
                // Only OnDestroy is sent here; Unity first sends OnDisable to enabled scripts on
                // an active object being destroyed.
                foreach (var mb in list.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
                    if (mb.awake && !mb.destroyed) Invoke(mb, "OnDestroy", null, out _);
                foreach (var g in Hierarchy(go).ToList())
                {
                    foreach (var c in g.components) c.destroyed = true;
                    g.destroyed = true;
                }
                if (go.transform._parent != null) go.transform._parent.children.Remove(go.transform);
                else go.ownScene?.roots.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                // A destroyed component gets only OnDestroy here, while Unity sends OnDisable
                // before it when the script was enabled and active.
                if (c is MonoBehaviour mb && mb.awake) Invoke(mb, "OnDestroy", null, out _);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            Advance(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        public static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines) if (co.owner == owner && co.root == routine) co.done = true;
        }

        public static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines) if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        static void Advance(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            co.waitingFor = null;
            co.resumeAt = 0;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case WaitForSeconds w: co.resumeAt = Time.time + w.seconds; co.realtime = false; co.waitingFor = w; return;
                    case WaitForSecondsRealtime w: co.resumeAt = Time.realtimeSinceStartup + w.seconds; co.realtime = true; co.waitingFor = w; return;
                    case Coroutine other: co.waitingFor = other; return;
                    case AsyncOperation op: co.waitingFor = op; return;
                    default: return;
                }
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingFor)
            {
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case WaitForSecondsRealtime _: return Time.realtimeSinceStartup >= co.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.lastFrame == Time.frameCount || !Ready(co)) continue;
                Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void Call(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void Frame()
        {
            Time.Advance();
            Input.BeginFrame();

            // Start for the scripts not started yet, before their first Update.
            for (int pass = 0; pass < 10 && pendingStart.Count > 0; pass++)
            {
                foreach (var mb in pendingStart.ToArray())
                {
                    if (mb.destroyed) { pendingStart.Remove(mb); continue; }
                    if (!mb.isActiveAndEnabled) continue;
                    pendingStart.Remove(mb);
                    mb.started = true;
                    if (Invoke(mb, "Start", null, out var result) && result is IEnumerator routine) mb.StartCoroutine(routine);
                }
                if (pendingStart.All(m => !m.isActiveAndEnabled)) break;
            }

            behaviours.RemoveAll(b => b.destroyed);
            var snapshot = behaviours.ToArray();
            foreach (var mb in snapshot)
                if (mb.update != null && mb.started && mb.isActiveAndEnabled) Call(mb.update);
            RunCoroutines();
            DG.Tweening.DOTween.Update();
            foreach (var mb in snapshot)
                if (mb.lateUpdate != null && mb.started && mb.isActiveAndEnabled) Call(mb.lateUpdate);
            GUILayout.labels.Clear();
            // OnGUI runs once per frame here; Unity calls it several times per frame, once per GUI
            // event such as layout and repaint.
            foreach (var mb in snapshot)
                if (mb.onGUI != null && mb.started && mb.isActiveAndEnabled) Call(mb.onGUI);

            // End of the frame: destroys, then scene operations.
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            foreach (var op in sceneOps.ToArray()) op.Tick();
            sceneOps.RemoveAll(o => o.isDone);
            colliders.RemoveAll(c => c.destroyed);
            Input.EndFrame();
        }

        public static SceneData BuildScene(int buildIndex)
        {
            if (!builders.TryGetValue(buildIndex, out var build))
                throw new ArgumentException($"Scene with build index {buildIndex} is not registered.");
            var scene = new SceneData { buildIndex = buildIndex, loaded = true, building = true };
            loadedScenes.Add(scene);
            var previous = buildingScene;
            buildingScene = scene;
            try { build(); }
            finally { buildingScene = previous; scene.building = false; }
            if (activeScene == null) activeScene = scene;
            Time.timeSinceLevelLoad = 0;
            AwakenHierarchy(scene.roots.ToList());
            return scene;
        }

        public static void UnloadScene(SceneData scene)
        {
            loadedScenes.Remove(scene);
            if (activeScene == scene) activeScene = loadedScenes.FirstOrDefault();
            for (int i = 0; i < 3 && scene.roots.Count > 0; i++)
                foreach (var root in scene.roots.ToArray()) DestroyNow(root);
            scene.loaded = false;
        }

        public static void Reset()
        {
            foreach (var scene in loadedScenes.Concat(new[] { ddolScene }).ToList())
                foreach (var root in scene.roots.ToArray())
                    foreach (var g in Hierarchy(root).ToList()) { foreach (var c in g.components) c.destroyed = true; g.destroyed = true; }
            loadedScenes.Clear();
            ddolScene = new SceneData { buildIndex = -1, loaded = true };
            activeScene = buildingScene = null;
            behaviours.Clear(); pendingStart.Clear(); coroutines.Clear(); destroyQueue.Clear(); sceneOps.Clear();
            colliders.Clear(); cameras.Clear(); errors.Clear();
            DG.Tweening.DOTween.Clear();
            Time.Reset();
            Input.Reset();
            GUILayout.labels.Clear();
            FMODUnity.RuntimeManager.Reset();
            Resources.Clear();
            Application.quitRequested = false;
        }
    }

    /// <summary>
    /// The host's side of the stand-in engine: scenes, prefabs, the frame loop, the player's input
    /// and the text screen.
    /// </summary>
    public static class Host
    {
        /// <summary>Registers the code that builds a scene's objects, as the scene file would.</summary>
        public static void RegisterScene(int buildIndex, Action build) => Engine.builders[buildIndex] = build;

        /// <summary>Unloads everything and resets time, input and the random seed.</summary>
        public static void Reset(int seed = 1)
        {
            Engine.Reset();
            Random.InitState(seed);
        }

        /// <summary>Loads a scene at once as the first scene of the game.</summary>
        public static void Boot(int buildIndex)
        {
            var scene = Engine.BuildScene(buildIndex);
            Engine.activeScene = scene;
        }

        /// <summary>A GameObject in no scene: never awake, never updated.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, null);

        /// <summary>A new GameObject under the given parent, in the parent's scene or prefab.</summary>
        public static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
        {
            var go = new GameObject(name, parent.transform.root.gameObject.ownScene);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        public static float FrameTime = 1f / 30f;

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Engine.Frame();
        }

        /// <summary>Runs frames until the given unscaled seconds have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, (int)MathF.Round(seconds / FrameTime));
            Step(frames);
        }

        /// <summary>Runs frames until the condition holds, at most the given unscaled seconds.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30)
        {
            float start = Time.realtimeSinceStartup;
            while (!condition())
            {
                if (Time.realtimeSinceStartup - start > maxSeconds) return false;
                Engine.Frame();
            }
            return true;
        }

        public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);
        public static void SetMouseButton(int button, bool down) => Input.Set(KeyCode.Mouse0 + button, down);
        public static Vector3 MousePosition { get => Input.mousePosition; set => Input.mousePosition = value; }
        public static float ScrollWheel { get => Input.scroll; set => Input.scroll = value; }
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        /// <summary>Errors and exceptions logged since the last reset.</summary>
        public static IReadOnlyList<string> Errors => Engine.errors;

        public static bool QuitRequested => Application.quitRequested;

        public static IEnumerable<GameObject> RootObjects(int buildIndex) =>
            Engine.loadedScenes.Concat(new[] { Engine.ddolScene }).Where(s => s.buildIndex == buildIndex).SelectMany(s => s.roots).ToList();

        /// <summary>What the screen shows: active TextMeshPro and UI Text objects, then the OnGUI labels.</summary>
        public static string ScreenText()
        {
            var lines = new List<string>();
            foreach (var scene in Engine.loadedScenes.Concat(new[] { Engine.ddolScene }))
                foreach (var root in scene.roots)
                    Collect(root.transform, lines);
            lines.AddRange(GUILayout.labels);
            return string.Join("\n", lines);
        }

        static void Collect(Transform t, List<string> lines)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components)
            {
                if (c is TMPro.TMP_Text tmp && tmp.enabled && !string.IsNullOrEmpty(tmp.text)) lines.Add($"[{t.gameObject.name}] {tmp.text.Replace("\n", " / ")}");
                if (c is UI.Text text && text.enabled && !string.IsNullOrEmpty(text.text)) lines.Add($"[{t.gameObject.name}] {text.text}");
            }
            foreach (var child in t.children) Collect(child, lines);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Real time here is the sum of fixed frame times and only moves between frames, unlike
        /// Unity, where it reads the system clock.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1;

        internal static void Advance()
        {
            frameCount++;
            // Each frame lasts exactly Host.FrameTime here, while Unity measures the real time
            // between frames.
            unscaledDeltaTime = Host.FrameTime;
            deltaTime = unscaledDeltaTime * timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = timeSinceLevelLoad = 0;
            frameCount = 0;
            timeScale = 1;
        }
    }

    public enum KeyCode
    {
        R = 114, T = 116,
        F1 = 282, F2 = 283, F11 = 292, F12 = 293,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>A device, so a plain stand-in: the host sets the state, the frame derives Down and Up.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; internal set; }
        internal static float scroll;

        internal static void Set(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
        internal static void BeginFrame() { }
        internal static void EndFrame() { previous.Clear(); previous.UnionWith(held); scroll = 0; }
        internal static void Reset() { held.Clear(); previous.Clear(); mousePosition = Vector3.zero; scroll = 0; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && previous.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// Every axis but the scroll wheel reads 0 here; Unity returns input for each axis set up
        /// in its Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll : 0;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static bool fullScreen { get; set; } = true;
    }

    public static class Application
    {
        /// <summary>
        /// Fixed values here; Unity reads the product name and version from the project's player
        /// settings.
        /// </summary>
        public static string productName = "Game";
        public static string version = "1.0";
        /// <summary>
        /// The system temp folder here, unlike Unity, which gives a per-product folder for saved
        /// data.
        /// </summary>
        public static string persistentDataPath = System.IO.Path.GetTempPath();
        internal static bool quitRequested;
        /// <summary>
        /// Quit only records the request here; a Unity player closes the application.
        /// </summary>
        public static void Quit() { quitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message)
        {
            Engine.errors.Add(message?.ToString());
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception e)
        {
            Engine.errors.Add(e.ToString());
            Console.WriteLine("Exception: " + e);
        }
    }
}
