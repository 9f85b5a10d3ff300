// Stand-in for the game's server: the HttpListener host, the download files and the routing to the web API.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace YourBand.Server
{
    /// <summary>Starts the server, from the command line (<c>dotnet run --project stubs/Server -- PORT</c>) or from a test.</summary>
    public static class ServerHost
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: Server PORT [DATA_FOLDER]");
                return 1;
            }
            var handle = Start(port, args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "Data"));
            Console.WriteLine("Listening on " + handle.BaseUrl + " (Ctrl+C ends)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Listens on http://127.0.0.1:port/ and serves the files of dataFolder; returns once listening.</summary>
        public static ServerHandle Start(int port, string dataFolder)
        {
            var handle = new ServerHandle(port, Path.GetFullPath(dataFolder));
            handle.Listener.Prefixes.Add(handle.BaseUrl);
            handle.Listener.Start();
            Task.Run(handle.Loop);
            return handle;
        }
    }

    /// <summary>A running server: its base URL, its state, and Stop.</summary>
    public sealed class ServerHandle : IDisposable
    {
        internal readonly HttpListener Listener = new HttpListener();
        private readonly string _DataFolder;
        private readonly ServerApi _Api = new ServerApi();

        public int Port { get; }
        public string BaseUrl { get; }
        /// <summary>When set, a song file or preview is sent in two halves with this pause between (a test can then see a download in progress).</summary>
        public TimeSpan Song_Pause { get; set; }

        internal ServerHandle(int port, string dataFolder)
        {
            Port = port;
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _DataFolder = dataFolder;
        }

        public void Stop() { if (Listener.IsListening) Listener.Close(); }
        public void Dispose() { Stop(); }

        internal async Task Loop()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await Listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => _Handle(context));
            }
        }

        private void _Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath.TrimStart('/');
                var (status, type, body) = context.Request.HttpMethod == "POST" && path.StartsWith("api/")
                    ? _Api_Call(path.Substring(4), context.Request)
                    : context.Request.HttpMethod == "GET" ? _Download(path) : (404, null, null);
                response.StatusCode = status;
                if (body == null) body = Encoding.UTF8.GetBytes(status == 404 ? "Not found" : "");
                if (type != null) response.ContentType = type;
                response.ContentLength64 = body.Length;
                int half = Song_Pause > TimeSpan.Zero && (_Url_AssetBundle.IsMatch(path) || path.EndsWith(".mp3")) ? body.Length / 2 : 0;
                response.OutputStream.Write(body, 0, half);
                response.OutputStream.Flush();
                Thread.Sleep(half > 0 ? Song_Pause : TimeSpan.Zero);
                response.OutputStream.Write(body, half, body.Length - half);
            }
            catch (Exception e)
            {
                try { response.StatusCode = 500; var b = Encoding.UTF8.GetBytes(e.Message); response.OutputStream.Write(b, 0, b.Length); } catch (Exception) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        private (int, string, byte[]) _Api_Call(string name, HttpListenerRequest request)
        {
            string json;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) json = reader.ReadToEnd();
            var result = _Api.Invoke(name, json);
            return result == null ? (404, null, null) : (200, "application/json", Encoding.UTF8.GetBytes(result));
        }

        #region Downloads
        private static readonly Regex _Url_Bundles = new Regex(@"^YourBand/Bundles_8\.json$");
        private static readonly Regex _Url_Placeholder = new Regex(@"^YourBand/(\d+)\.(jpg|mp3)$");
        private static readonly Regex _Url_AssetBundle = new Regex(@"^YourBand/v8/Android/(\d+)\.unity3d$");

        private string _File(string relative) { return Path.Combine(_DataFolder, "YourBand", relative); }

        /// <summary>The song's entry in the song list, or null.</summary>
        private JToken _Bundle(string id)
        {
            return JArray.Parse(File.ReadAllText(_File("Bundles_8.json"))).FirstOrDefault(a1 => (string)a1["Id"] == id);
        }

        /// <summary>
        /// The song list file; a cover or preview placeholder for a listed song; a listed song's folder as a zip
        /// (entries "asset name.ext": its descriptors, plus a placeholder "name.mp3" for each clip the list names).
        /// </summary>
        private (int, string, byte[]) _Download(string path)
        {
            Match m;
            JToken bundle;
            if (_Url_Bundles.IsMatch(path))
                return (200, "application/json", File.ReadAllBytes(_File("Bundles_8.json")));
            if ((m = _Url_Placeholder.Match(path)).Success && _Bundle(m.Groups[1].Value) != null)
                return m.Groups[2].Value == "jpg"
                    ? (200, "image/jpeg", Encoding.ASCII.GetBytes("placeholder cover " + m.Groups[1].Value))
                    : (200, "audio/mpeg", Encoding.ASCII.GetBytes("placeholder preview " + m.Groups[1].Value));
            var folder = (m = _Url_AssetBundle.Match(path)).Success ? _File(Path.Combine("Songs", m.Groups[1].Value)) : null;
            if (folder != null && Directory.Exists(folder) && (bundle = _Bundle(m.Groups[1].Value)) != null)
            {
                var clips = bundle["Devices"].Select(a1 => (string)a1["Path_MusicClip"]).Concat(bundle["Path_AlwaysPlay_MusicClips"]?.Values<string>() ?? Enumerable.Empty<string>());
                using (var ms = new MemoryStream())
                {
                    using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    {
                        foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                            zip.CreateEntryFromFile(file, Path.GetRelativePath(folder, file).Replace('\\', '/'), CompressionLevel.Fastest);
                        foreach (var clip in clips.Where(a1 => !string.IsNullOrEmpty(a1)).Distinct())
                            using (var entry = zip.CreateEntry(clip + ".mp3").Open())
                                entry.Write(Encoding.ASCII.GetBytes("placeholder clip " + clip));
                    }
                    return (200, "application/octet-stream", ms.ToArray());
                }
            }
            return (404, null, null);
        }
        #endregion
    }
}
