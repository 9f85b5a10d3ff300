// Stand-in for Unity's asset loading: Resources.Load (text files from <app>/Resources, blank
// placeholders for art), TextAsset, AssetBundle (a zip archive whose entries are the assets) and
// WWW (a real file or HTTP GET on a worker thread).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _Bytes;
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }
        internal TextAsset(byte[] bytes) { _Bytes = bytes; }
        public byte[] bytes => _Bytes;
        public string text => Resources._Text(_Bytes);
    }

    public static class Resources
    {
        internal static readonly Dictionary<(Type, string), Object> _Cache = new Dictionary<(Type, string), Object>();
        private static readonly string[] _TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };
        internal static bool _IsText(string fileName) => _TextExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
        internal static string _Text(byte[] b) => new UTF8Encoding(false).GetString(b).TrimStart('\uFEFF');

        /// <summary>A text file &lt;path&gt;.&lt;ext&gt; gives a TextAsset; anything else a blank texture named after the path.</summary>
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        /// <summary>TextAsset: &lt;AppContext.BaseDirectory&gt;/Resources/&lt;path&gt;.&lt;any extension&gt; (first match; null when absent).
        /// Art types: a blank placeholder whose name is the path. The same object is returned for the same path.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = (systemTypeInstance, path);
            if (_Cache.TryGetValue(key, out var cached)) return cached;
            Object result;
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
            {
                var file = FindFile(path);
                if (file != null && (systemTypeInstance == typeof(TextAsset) || _IsText(file))) result = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                else result = systemTypeInstance == typeof(TextAsset) ? null : new Texture2D { name = path };
            }
            else result = _Placeholder(systemTypeInstance, path);
            if (result != null) _Cache[key] = result;
            return result;
        }
        private static string FindFile(string path)
        {
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, Path.GetFileName(full) + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full))
                .OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }
        internal static Object _Placeholder(Type type, string name)
        {
            if (type == typeof(Texture) || type == typeof(Object)) type = typeof(Texture2D);
            var o = type == typeof(GameObject) ? EngineHost.NewAsset(name) : (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }

    #region AssetBundle
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundle : Object
    {
        private readonly List<(string Name, byte[] Data)> _Entries = new List<(string, byte[])>();

        /// <summary>Reads the zip archive at once (the request is done on return); bad data gives a null assetBundle.</summary>
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            var request = new AssetBundleCreateRequest { isDone = true, progress = 1 };
            try
            {
                var bundle = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                    foreach (var e in zip.Entries.Where(e => !e.FullName.EndsWith("/")))
                        using (var s = e.Open()) { var m = new MemoryStream(); s.CopyTo(m); bundle._Entries.Add((e.FullName.Replace('\\', '/'), m.ToArray())); }
                request.assetBundle = bundle;
            }
            catch (Exception e) { Debug.LogError("AssetBundle: " + e.Message); }
            return request;
        }

        /// <summary>Entries whose path, or a trailing part of it after a '/', equals name, with or without extension (case ignored).</summary>
        private IEnumerable<(string Name, byte[] Data)> Find(string name)
        {
            var q = name.Replace('\\', '/').Trim('/').ToLowerInvariant();
            foreach (var e in _Entries)
            {
                var n = e.Name.ToLowerInvariant();
                if (new[] { n, StripExt(n) }.Any(c => c == q || c.EndsWith("/" + q))) yield return e;
            }
        }
        private static string StripExt(string n) => Path.ChangeExtension(n, null);

        public bool Contains(string name) => Find(name).Any();
        /// <summary>The first matching entry of a fitting kind: text-like entries (.json, .txt, .bytes …) load as TextAsset,
        /// other entries as a blank placeholder of the asked type named after the entry.</summary>
        public Object LoadAsset(string name, Type type)
        {
            foreach (var e in Find(name))
            {
                var assetName = StripExt(Path.GetFileName(e.Name));
                if (Resources._IsText(e.Name)) { if (type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(e.Data) { name = assetName }; }
                else if (type != typeof(TextAsset)) return Resources._Placeholder(type, assetName);
            }
            return null;
        }
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public void Unload(bool unloadAllLoadedObjects) => _Entries.Clear();
    }
    #endregion

    /// <summary>GET of a file:// or http:// URL on a worker thread.</summary>
    public class WWW
    {
        private static readonly HttpClient _Http = new HttpClient();
        private volatile bool _Done;
        private volatile string _Error;
        private byte[] _Bytes;

        public WWW(string url)
        {
            this.url = url;
            Task.Run(async () =>
            {
                try
                {
                    if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) _Bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                    else
                    {
                        using (var r = await _Http.GetAsync(url))
                        {
                            _Bytes = await r.Content.ReadAsByteArrayAsync();
                            if (!r.IsSuccessStatusCode) _Error = (int)r.StatusCode + " " + r.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e) { _Error = e.Message; _Bytes = new byte[0]; }
                _Done = true;
            });
        }

        public string url { get; }
        public bool isDone => _Done;
        public float progress => _Done ? 1 : 0;
        /// <summary>null on success.</summary>
        public string error => _Done ? _Error : null;
        public byte[] bytes => _Done ? _Bytes : new byte[0];
        public string text => Resources._Text(bytes);
        public Texture2D texture => new Texture2D { name = url };
        public AudioClip audioClip => new AudioClip { name = url };
    }
}
