// Stand-in for Unity's player loop (EngineHost, driven by the player program and tests) and for
// the small static services: Time, Screen, Application, Debug, PlayerPrefs, SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>One recorded IMGUI control of an OnGUI pass. Rect is in screen pixels, y from the top.</summary>
    public class GuiControl
    {
        public string Kind;
        public string Text;
        public Rect Rect;
        /// <summary>True when the control lies wholly outside its scroll view or window (not clickable).</summary>
        public bool Clipped;
        public override string ToString() => $"{Kind} \"{Text}\" [{Rect.x:F0},{Rect.y:F0} {Rect.width:F0}x{Rect.height:F0}]{(Clipped ? " clipped" : "")}";
    }

    public static class EngineHost
    {
        private static readonly List<GameObject> _Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _PendingAwake = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _Coroutines = new List<Coroutine>();
        private static readonly List<Object> _ToDestroy = new List<Object>();
        private static readonly Dictionary<(System.Type, string), MethodInfo> _Messages = new Dictionary<(System.Type, string), MethodInfo>();
        private static bool _BuildingScene;
        internal static string _SceneToLoad;
        internal static AsyncOperation _SceneOperation;

        public static float FrameStep { get; set; } = 1 / 30f;
        public static IReadOnlyList<GameObject> Objects => _Objects;
        /// <summary>Called with the scene name at the end of the frame that asked for it, after the old scene is destroyed.</summary>
        public static Action<string> SceneLoader { get; set; }
        /// <summary>The IMGUI controls of the last finished frame's OnGUI pass, in call order.</summary>
        public static List<GuiControl> Controls { get; private set; } = new List<GuiControl>();
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static List<string> LogLines { get; } = new List<string>();
        public static bool QuitRequested { get; set; }
        /// <summary>Layer names to indices for LayerMask.NameToLayer (the project's named layers, set by the host).</summary>
        public static Dictionary<string, int> Layers { get; } = new Dictionary<string, int>();
        /// <summary>What Debug.isDebugBuild answers (false: a release build).</summary>
        public static bool DebugBuild { get; set; }

        /// <summary>A GameObject outside the scene (a prefab asset): not found, not updated, never awoken; Instantiate clones it into the scene.</summary>
        public static GameObject NewAsset(string name) => new GameObject(name, false) { _Asset = true };

        /// <summary>While true, Awake of added components waits; setting false runs the waiting ones in order.</summary>
        public static bool BuildingScene
        {
            get => _BuildingScene;
            set
            {
                _BuildingScene = value;
                if (value) return;
                var list = _PendingAwake.ToList(); _PendingAwake.Clear();
                foreach (var mb in list) TryAwake(mb);
            }
        }

        #region Input for the next frame
        public static void Click(float x, float y) => Input._PendingClick = new Vector2(x, y);
        public static void Type(int controlIndex, string text) => Input._PendingTyped[controlIndex] = text;
        public static void KeyUp(KeyCode key) => Input._PendingKeys.Add(key);
        /// <summary>Holds these touches (screen coordinates, y from the bottom) from now on; no points releases them.</summary>
        public static void Touch(params Vector2[] screenPoints) => Input._SetTouches(screenPoints ?? new Vector2[0]);
        #endregion

        /// <summary>Runs one frame: Start, Update, coroutines, LateUpdate (animators), OnGUI, destroys, then a pending scene load.</summary>
        public static void Frame()
        {
            // Time moves by the fixed FrameStep every frame, not by measured real time as in
            // Unity, so Time.time and deltaTime depend only on how many frames have run.
            Time._Time += FrameStep; Time.deltaTime = FrameStep; Time.frameCount++;
            Input._BeginFrame();
            var behaviours = Behaviours();
            foreach (var b in behaviours)
                if (!b._Destroyed && b._Awoken && !b._Started && b.isActiveAndEnabled) { b._Started = true; Call(b, "Start"); }
            foreach (var b in behaviours)
                if (!b._Destroyed && b._Started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var co in _Coroutines.ToList())
            {
                if (co._Owner._Destroyed || !co._Owner.gameObject.activeInHierarchy) co._Done = true;
                else if (co._Wait == null || co._Wait()) Step(co);
                if (co._Done) _Coroutines.Remove(co);
            }
            foreach (var b in behaviours)
                if (!b._Destroyed && b._Started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            var recorded = new List<GuiControl>();
            GUI._Begin(recorded);
            foreach (var b in Behaviours())
                if (!b._Destroyed && b._Started && b.isActiveAndEnabled) { GUI._ResetState(); Call(b, "OnGUI"); }
            GUI._End();
            Controls = recorded;
            FlushDestroy();
            if (_SceneToLoad != null)
            {
                string name = _SceneToLoad; var op = _SceneOperation; _SceneToLoad = null; _SceneOperation = null;
                // Every object is destroyed, including any that Unity would keep across loads
                // through DontDestroyOnLoad. The new scene is then built within this same frame,
                // instead of over later frames as in Unity.
                foreach (var g in _Objects.ToList()) DestroyNow(g);
                SceneLoader?.Invoke(name);
                // The operation jumps from unfinished with progress 0 straight to done with
                // progress 1, whereas Unity reports progress in between while the scene loads.
                if (op != null) { op.isDone = true; op.progress = 1; }
            }
            Input._EndFrame();
        }

        /// <summary>Forgets all objects, coroutines, records and input; Time to 0; PlayerPrefs reloaded from its file.</summary>
        public static void Reset()
        {
            foreach (var g in _Objects.ToList()) DestroyNow(g);
            _Objects.Clear(); _PendingAwake.Clear(); _Coroutines.Clear(); _ToDestroy.Clear();
            _BuildingScene = false; _SceneToLoad = null; _SceneOperation = null;
            Controls = new List<GuiControl>(); OpenedUrls.Clear(); lock (LogLines) LogLines.Clear(); QuitRequested = false;
            Input._Reset(); GUI._ResetState(); Resources._Cache.Clear(); AudioListener.volume = 1;
            Time._Time = 0; Time.deltaTime = 0; Time.frameCount = 0;
            PlayerPrefs._Load();
        }

        #region Objects (used by the stand-in)
        internal static void Register(GameObject g) => _Objects.Add(g);
        private static List<MonoBehaviour> Behaviours() => _Objects.SelectMany(g => g._Components.OfType<MonoBehaviour>()).ToList();
        internal static IEnumerable<Object> FindAll(System.Type type) =>
            type == typeof(GameObject) || type == typeof(Object)
                ? _Objects.Where(g => g.activeInHierarchy)
                : _Objects.Where(g => g.activeInHierarchy).SelectMany(g => g._Components).Where(c => type.IsInstanceOfType(c) && !c._Destroyed);

        internal static void Added(MonoBehaviour mb)
        {
            if (_BuildingScene) _PendingAwake.Add(mb); else TryAwake(mb);
        }
        internal static void AwakeTree(GameObject g)
        {
            if (_BuildingScene) return;
            foreach (var t in g.transform.SelfAndDescendants()) foreach (var mb in t.gameObject._Components.OfType<MonoBehaviour>().ToList()) TryAwake(mb);
        }
        private static void TryAwake(MonoBehaviour mb)
        {
            if (mb._Awoken || mb._Destroyed || _BuildingScene || !mb.gameObject.activeInHierarchy || mb.transform.root.gameObject._Asset) return;
            mb._Awoken = true;
            Call(mb, "Awake");
        }

        private static void Call(MonoBehaviour mb, string message)
        {
            var type = mb.GetType();
            if (!_Messages.TryGetValue((type, message), out var m))
            {
                for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
                _Messages[(type, message)] = m;
            }
            if (m == null) return;
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Clones a GameObject (or the GameObject of a component) with its children, at the scene root.
        /// Engine components are copied whole; the game's scripts are new instances given the fields Unity
        /// serializes (public or [SerializeField]), with references into the cloned tree pointed at the clone.</summary>
        internal static Object Clone(Object original)
        {
            if (original is GameObject go) return CloneTree(go, original.name + "(Clone)");
            if (original is Component c)
            {
                var copy = CloneTree(c.gameObject, c.gameObject.name + "(Clone)");
                return copy._Components[c.gameObject._Components.IndexOf(c)];
            }
            var o = (Object)_MemberwiseClone.Invoke(original, null); o.name = original.name + "(Clone)"; return o;
        }
        private static GameObject CloneTree(GameObject src, string name)
        {
            var map = new Dictionary<object, object>();
            var scripts = new List<(Component From, Component To)>();
            var copy = CopyTree(src, map, scripts);
            copy.name = name;
            copy.transform.position = src.transform.position; copy.transform.rotation = src.transform.rotation;
            foreach (var (from, to) in scripts)
                foreach (var f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
            foreach (var mb in map.Values.OfType<MonoBehaviour>().ToList()) Added(mb);
            return copy;
        }
        private static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> scripts)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            if (!src.activeSelf) g.SetActive(false);
            if (src.transform is RectTransform srt)
            {
                var rt = (RectTransform)g.AddComponent(typeof(RectTransform));
                // Only sizeDelta is carried over from a RectTransform, while Unity's Instantiate
                // copies all of its values, such as anchors and pivot.
                rt.sizeDelta = srt.sizeDelta;
            }
            var t = g.transform;
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            map[src] = g; map[src.transform] = t;
            foreach (var c in src._Components.Skip(1))
            {
                Component cc;
                if (c.GetType().Assembly == typeof(Object).Assembly) { cc = (Component)_MemberwiseClone.Invoke(c, null); cc._AfterClone(); }
                else { cc = (Component)Activator.CreateInstance(c.GetType(), true); scripts.Add((c, cc)); }
                cc._GameObject = g;
                if (cc is MonoBehaviour mb) { mb._Awoken = false; mb._Started = false; }
                g._Components.Add(cc); map[c] = cc;
            }
            foreach (var child in src.transform._Children.ToList())
                CopyTree(child.gameObject, map, scripts).transform.SetParent(t, false);
            return g;
        }
        private static readonly MethodInfo _MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static IEnumerable<FieldInfo> SerializedFields(System.Type t)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)) yield return f;
        }
        private static bool Serializable(System.Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && t.Namespace == "UnityEngine")
                || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t));
        }
        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Array a) { var c = (Array)a.Clone(); for (int i = 0; i < c.Length; i++) c.SetValue(CopyValue(c.GetValue(i), map), i); return c; }
            if (v is IList l && v.GetType().IsGenericType) { var c = (IList)Activator.CreateInstance(v.GetType()); foreach (var e in l) c.Add(CopyValue(e, map)); return c; }
            // Instances of plain [Serializable] classes are returned unchanged, so the clone
            // shares them with the original; Unity's Instantiate gives the clone its own deep copy
            // of such fields.
            return v;
        }

        internal static void DestroyLater(Object o) { if (o != null && !_ToDestroy.Contains(o)) _ToDestroy.Add(o); }
        private static void FlushDestroy()
        {
            var list = _ToDestroy.ToList(); _ToDestroy.Clear();
            foreach (var o in list) DestroyNow(o);
        }
        private static void DestroyNow(Object o)
        {
            // No OnDisable or OnDestroy message is sent to the destroyed scripts, unlike Unity,
            // which calls them on scripts that were awoken.
            if (o is GameObject g)
            {
                foreach (var t in g.transform.SelfAndDescendants().ToList())
                {
                    foreach (var c in t.gameObject._Components) c._Destroyed = true;
                    t.gameObject._Destroyed = true;
                    _Objects.Remove(t.gameObject);
                }
                g.transform.parent?._Children.Remove(g.transform);
            }
            else if (o is Component c && !(c is Transform))
            {
                c._Destroyed = true;
                c.gameObject?._Components.Remove(c);
            }
            else if (o != null) o._Destroyed = true;
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { _Owner = owner };
            co._Stack.Push(routine);
            Step(co);
            if (!co._Done) _Coroutines.Add(co);
            return co;
        }
        /// <summary>Runs the coroutine to its next yield and sets what it waits for.</summary>
        private static void Step(Coroutine co)
        {
            while (true)
            {
                if (co._Stack.Count == 0) { co._Done = true; return; }
                var e = co._Stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co._Done = true; return; }
                if (!more) { co._Stack.Pop(); continue; }
                switch (e.Current)
                {
                    case WaitForSeconds w: { double until = Time._Time + w._Seconds; co._Wait = () => Time._Time >= until - 1e-6; return; }
                    case WWW w: co._Wait = () => w.isDone; return;
                    case AsyncOperation a: co._Wait = () => a.isDone; return;
                    case Coroutine c: co._Wait = () => c._Done; return;
                    case IEnumerator nested: co._Stack.Push(nested); continue;
                    default: { int f = Time.frameCount; co._Wait = () => Time.frameCount > f; return; }
                }
            }
        }
        #endregion
    }

    public static class Time
    {
        internal static double _Time;
        public static float time => (float)_Time;
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080, unlike Unity, which reports the real screen or window
        /// size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        /// <summary>UNITY_PERSISTENT_DATA_PATH, else &lt;current directory&gt;/PersistentData; the folder is created.</summary>
        public static string persistentDataPath
        {
            get
            {
                // Unity gives a fixed, platform-specific folder and reads no environment variable.
                var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        /// <summary>
        /// The URL is only recorded and never opened, unlike Unity, which passes it to the system
        /// to open.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);
        /// <summary>
        /// Only a flag is set and the program keeps running, whereas Unity shuts the player down.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public static class Debug
    {
        public static bool isDebugBuild => EngineHost.DebugBuild;
        private static void Add(string s) { lock (EngineHost.LogLines) EngineHost.LogLines.Add(s); }
        public static void Log(object message) => Add(message?.ToString() ?? "Null");
        /// <summary>
        /// Errors go into the same list as plain messages, with no mark of their level, while Unity
        /// logs them as errors.
        /// </summary>
        public static void LogError(object message) => Add(message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => Add(exception.ToString());
    }

    /// <summary>Key/value store saved as JSON in &lt;persistentDataPath&gt;/PlayerPrefs.txt on Save().</summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }
        private static Store _Store;
        private static readonly object _Lock = new object();
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        private static Store S { get { if (_Store == null) _Load(); return _Store; } }

        internal static void _Load()
        {
            // Unity keeps PlayerPrefs in platform storage, such as the registry on Windows, rather
            // than in a JSON file.
            lock (_Lock)
                _Store = File.Exists(FilePath) ? System.Text.Json.JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
        }
        /// <summary>
        /// Only Save writes the file here, while Unity also writes PlayerPrefs to disk by itself
        /// when the application quits.
        /// </summary>
        public static void Save() { lock (_Lock) File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(S)); }
        public static bool HasKey(string key) { lock (_Lock) return S.Ints.ContainsKey(key) || S.Floats.ContainsKey(key) || S.Strings.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (_Lock) { S.Ints.Remove(key); S.Floats.Remove(key); S.Strings.Remove(key); } }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (_Lock) return S.Ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0);
        public static float GetFloat(string key, float defaultValue) { lock (_Lock) return S.Floats.TryGetValue(key, out var v) ? v : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (_Lock) return S.Strings.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { DeleteKey(key); lock (_Lock) S.Ints[key] = value; }
        public static void SetFloat(string key, float value) { DeleteKey(key); lock (_Lock) S.Floats[key] = value; }
        public static void SetString(string key, string value) { DeleteKey(key); lock (_Lock) S.Strings[key] = value; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Recorded; at the end of the frame the host destroys the scene and builds the named one.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineHost._SceneToLoad = sceneName; EngineHost._SceneOperation = op;
            return op;
        }
    }
}
