// Stand-in for the Unity engine: the frame loop (Engine is stand-in only), messages by name, Time and Input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Stand-in only: what the Unity player does around the scripts (frames, pause, quit, keys).</summary>
    public static class Engine
    {
        internal class PendingInvoke { internal MonoBehaviour owner; internal string method; internal float time; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static HashSet<KeyCode> queuedKeys = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> frameKeys = new HashSet<KeyCode>();

        /// <summary>Called by Application.LoadLevel(int); the host sets it.</summary>
        public static Action<int> LoadLevelHandler;
        /// <summary>Receives every Debug line; null writes to the console.</summary>
        public static Action<string> LogHandler;
        /// <summary>Set by Application.Quit().</summary>
        public static bool QuitRequested;

        /// Whether any WWW request is still waiting for its answer (the host's "UI settled" check).
        public static bool RequestsInFlight => WWW.Pending;

        /// <summary>
        /// Runs one frame: Starts, Updates, coroutines, Invokes, end-of-frame coroutines, then destroys.
        /// A frame first waits up to 50 ms of real time for WWW requests in flight.
        /// </summary>
        public static void Step()
        {
            WWW.WaitForRequests(50);
            frameKeys = queuedKeys;
            queuedKeys = new HashSet<KeyCode>();
            Time.frameCount++;
            // Time.time comes from the frame count alone, so frame 30 gives 30 × 1/30 = 1.0 s; in
            // Unity it follows the real clock scaled by timeScale.
            Time.time = (float)(Time.frameCount * (double)Time.deltaTime);

            foreach (var b in LiveBehaviours())
                if (b.awoken && !b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Message(b, "Start");
                }
            // Only Update is sent each frame here; Unity also sends FixedUpdate and LateUpdate,
            // which this loop never calls.
            foreach (var b in LiveBehaviours())
                if (b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    // An Animator gets no Update message here; Tick counts its clips down one
                    // frame and sends the clip events when a clip ends.
                    if (b is Animator animator) animator.Tick();
                    else Message(b, "Update");
                }
            foreach (var c in coroutines.ToArray())
                if (c.Ready()) c.Advance();
            foreach (var i in invokes.ToArray())
            {
                if (i.time > Time.time + 1e-4f) continue;
                invokes.Remove(i);
                if (!i.owner.destroyed) Message(i.owner, i.method, true);
            }
            foreach (var c in coroutines.ToArray())
                if (c.AtEndOfFrame) c.Advance();
            DestroyPending();
            frameKeys.Clear();
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Steps until done() is true (checked before each frame); false if maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Step();
            }
            return done();
        }

        /// <summary>Destroys every object and clears all engine state: a fresh scene.</summary>
        public static void Reset()
        {
            for (int pass = 0; pass < 3 && objects.Count > 0; pass++)
                foreach (var go in objects.ToArray())
                    if (go.transform.parentValue is null) DestroyNow(go);
            foreach (var go in objects) go.destroyed = true;
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            queuedKeys.Clear();
            frameKeys.Clear();
            Time.frameCount = 0;
            Time.time = 0f;
            QuitRequested = false;
            Resources.Clear();
            Application.ResetState();
        }

        /// <summary>Sends OnApplicationPause(paused) to every live component.</summary>
        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
            if (paused) PlayerPrefs.Save();
        }

        /// <summary>Sends OnApplicationQuit to every live component.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        /// <summary>Input.GetKeyUp/GetKeyDown(key) is true during the next frame only.</summary>
        public static void QueueKey(KeyCode key) => queuedKeys.Add(key);

        static List<Behaviour> LiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (var go in objects.ToArray())
                if (go.Live) list.AddRange(go.components.OfType<Behaviour>());
            return list;
        }

        static void Broadcast(string message, object arg)
        {
            foreach (var b in LiveBehaviours())
                if (b.awoken && !b.destroyed && b is MonoBehaviour) Call(b, message, arg, arg != null);
        }

        // ---- lifecycle ----

        internal static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Message(c, "Awake");
            }
            if (c is Behaviour b && b.enabledValue && !c.destroyed && c.go.activeInHierarchy) Message(c, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (!c.destroyed && go.activeInHierarchy) Wake(c);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && b.awoken && b.enabledValue && !b.destroyed) Message(b, "OnDisable");
            StopCoroutines(c => ReferenceEquals(c.owner.go, go));
        }

        // Runs change (activeSelf or parent) and sends Awake/OnEnable/OnDisable where activeInHierarchy changed.
        internal static void ChangeActivation(GameObject root, Action change)
        {
            var tree = root.Tree();
            var before = tree.Select(g => g.Live && g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                bool was = before[i], now = tree[i].Live && tree[i].activeInHierarchy;
                if (now && !was) Activate(tree[i]);
                else if (was && !now) Deactivate(tree[i]);
            }
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var c in coroutines.Where(c => match(c)).ToArray()) c.Stop();
        }

        static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                var o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject go:
                    var tree = go.Tree();
                    foreach (var g in tree)
                        if (g.activeInHierarchy) Deactivate(g);
                    foreach (var g in tree)
                        foreach (var c in g.components.ToArray()) DestroyComponent(c, false);
                    go.transform.parentValue?.children.Remove(go.transform);
                    go.transform.parentValue = null;
                    foreach (var g in tree)
                    {
                        g.destroyed = true;
                        objects.Remove(g);
                    }
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c, true);
                    c.go.components.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c, bool disable)
        {
            if (c.destroyed) return;
            if (disable && c is Behaviour b && b.awoken && b.enabledValue && c.go.activeInHierarchy) Message(c, "OnDisable");
            if (c.awoken) Message(c, "OnDestroy");
            c.destroyed = true;
            StopCoroutines(k => ReferenceEquals(k.owner, c));
            invokes.RemoveAll(i => ReferenceEquals(i.owner, c));
        }

        // ---- messages by name ----

        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

        // Instance methods of that name, any visibility, most derived type first.
        static MethodInfo[] Methods(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var list = new List<MethodInfo>();
            for (var t = type; t != null; t = t.BaseType)
                list.AddRange(t.GetMethods(flags).Where(m => m.Name == name && !m.IsGenericMethodDefinition));
            return methodCache[(type, name)] = list.ToArray();
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameters) =>
            Methods(type, name).FirstOrDefault(m => m.GetParameters().Length == parameters);

        /// <summary>A lifecycle message: a parameterless method; an IEnumerator result runs as a coroutine.</summary>
        internal static void Message(Component c, string name, bool logMissing = false)
        {
            var m = FindMethod(c.GetType(), name, 0);
            if (m == null)
            {
                if (logMissing) Debug.LogError("Trying to Invoke method: " + c.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            var result = Invoke(c, m, null);
            // Any message whose method returns IEnumerator runs as a coroutine here, Awake and
            // Update included, while Unity runs Start and some event messages as coroutines but
            // not Awake or Update.
            if (result is IEnumerator routine && c is MonoBehaviour mb && !mb.destroyed) mb.StartCoroutine(routine);
        }

        // Calls the best method of that name on c; false if there is none.
        static bool Call(Component c, string name, object arg, bool hasArg)
        {
            var methods = Methods(c.GetType(), name);
            MethodInfo chosen = null;
            object[] args = null;
            if (hasArg && arg != null)
            {
                foreach (var m in methods)
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(arg)) { chosen = m; args = new[] { arg }; break; }
                }
                if (chosen == null && arg is IConvertible)
                    foreach (var m in methods)
                    {
                        var ps = m.GetParameters();
                        if (ps.Length != 1) continue;
                        try { args = new[] { Convert.ChangeType(arg, ps[0].ParameterType) }; chosen = m; break; }
                        catch (Exception) { }
                    }
            }
            if (chosen == null) { chosen = methods.FirstOrDefault(m => m.GetParameters().Length == 0); args = null; }
            if (chosen == null && hasArg && arg == null)
            {
                chosen = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && !m.GetParameters()[0].ParameterType.IsValueType);
                args = new object[] { null };
            }
            if (chosen == null) return false;
            Invoke(c, chosen, args);
            return true;
        }

        static object Invoke(Component c, MethodInfo m, object[] args)
        {
            try { return m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        internal static void Send(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
        {
            if (go is null || !go.Live || !go.activeInHierarchy) return;
            bool received = false;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed && Call(c, name, arg, hasArg)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static void Write(string line)
        {
            var handler = LogHandler;
            if (handler != null) handler(line);
            else Console.WriteLine(line);
        }
    }

    public static class Time
    {
        /// <summary>
        /// The frame time is fixed at 1/30 s here, while Unity's deltaTime varies from frame to
        /// frame.
        /// </summary>
        public static float deltaTime => 1f / 30f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// Only four keys exist here, with the same numbers as in Unity's KeyCode, which has many more
    /// members.
    /// </summary>
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27 }

    public static class Input
    {
        /// <summary>
        /// A queued key reads as both up and down in the same frame here, while in Unity a key goes
        /// down and comes up on different frames.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => Engine.frameKeys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Engine.frameKeys.Contains(key);
    }
}
