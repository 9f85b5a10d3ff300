using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;
using YourBand.Server;

namespace YourBand.Tests
{
    /// <summary>The song list, downloads and previews against the server stand-in, started in this process on a free port.</summary>
    public sealed class OnlineTests : IDisposable
    {
        readonly string _ServerData = Directory.CreateTempSubdirectory("yourband-server").FullName;
        readonly ServerHandle _Server;
        readonly Game _Game = new Game().Returning();

        public OnlineTests()
        {
            Copy(Path.Combine(Here(), "..", "stubs", "Server", "Data"), _ServerData);
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _Server = ServerHost.Start(port, _ServerData);
            _Game.Settings["GAME_WEBAPI_URL"] = _Server.BaseUrl;
            _Game.Settings["GAME_DOWNLOADS_URL"] = _Server.BaseUrl.TrimEnd('/');
        }

        public void Dispose() => _Server.Stop();

        static string Here([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        static void Copy(string from, string to)
        {
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, f));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(f, target);
            }
        }

        string ServerList => Path.Combine(_ServerData, "YourBand", "Bundles_8.json");

        /// <summary>The data folder as a run with the server left it: the server's list and covers.</summary>
        void SeedLastRun()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_Game.DataFile("Bundles.json")));
            File.Copy(ServerList, _Game.DataFile("Bundles.json"));
            foreach (var id in new[] { 1, 2, 3, 5, 6 }) File.WriteAllText(_Game.DataFile("8_" + id + ".jpg"), "cover");
            _Game.Returning(",\"BundlesVersion\":8");
        }

        [Fact]
        public void SongList_IsRefreshedFromTheServer_WithCovers_AtStartAndByTheRefreshIcon()
        {
            string output = _Game.RunLive("until Bundles_UpdateFromServer | Success", "click #0", "until 8_3.jpg",
                (Action)(() => File.WriteAllText(ServerList, File.ReadAllText(ServerList).Replace("Morning Walk", "Morning Run"))),
                "press refresh-icon", "until Morning Run");

            Assert.Equal(new[] { 1, 2, 3, 5, 6 }, JArray.Parse(File.ReadAllText(_Game.DataFile("Bundles.json"))).Select(b => (int)b["Id"]).OrderBy(i => i));
            Assert.Equal("placeholder cover 2", File.ReadAllText(_Game.DataFile("8_2.jpg")));
            Assert.Contains("Label \"Morning Walk\"", output);
            Assert.Matches("Texture \"file://.*/8_2.jpg\" \\[50,620", output);
            Assert.Contains("refresh-icon(Refreshing)", output);
            Assert.Contains("Label \"Morning Run\"", Game.Last(output));
            Assert.DoesNotContain("refresh-icon(Refreshing)", Game.Last(output));
        }

        [Fact]
        public void FreeSong_Downloads_BackCancels_DeleteRemovesIt_AndTheDownloadedSongLoads()
        {
            SeedLastRun();
            _Server.Song_Pause = TimeSpan.FromSeconds(1);
            string song = _Game.DataFile("8_2.unity3d");

            string output = _Game.RunLive("click #0", "click \"Morning Walk\"", "until 50 %", "key Escape", "until Morning Walk",
                (Action)(() => { Assert.False(File.Exists(song)); _Server.Song_Pause = TimeSpan.Zero; }),
                "click \"Morning Walk\"", "until Delete-icon", (Action)(() => Assert.True(File.Exists(song))),
                "click \"Textures/Delete-icon\"", (Action)(() => Assert.False(File.Exists(song))),
                "click \"Morning Walk\"", "until Delete-icon", "click \"Morning Walk\"", "click 250 850", "until Device_Piano");

            var screens = output.Split("> ");
            Assert.Contains("Window \"Your Band\"", screens.First(s => s.Contains("50 %")));
            Assert.Matches("Label \"Download\" \\[1250,620", screens.First(s => s.StartsWith("click \"Textures/Delete-icon\"")));
            Assert.Contains("Loading", output);
            Assert.Contains("Device_Piano", Game.Last(output));
            Assert.True(File.Exists(song));
        }

        [Fact]
        public void PaidSong_StaysBuy()
        {
            SeedLastRun();
            string output = _Game.RunLive("click #0", "click \"Night Drive\"", "wait 1");

            Assert.Matches("Label \"Buy\" \\[1250,780", Game.Last(output));
            Assert.DoesNotContain("Window", Game.Last(output));
        }

        [Fact]
        public void Preview_ShowsLoading_ThenPlays_AndPauses()
        {
            SeedLastRun();
            _Server.Song_Pause = TimeSpan.FromSeconds(1);
            string output = _Game.RunLive("click #0", "click \"Textures/Ear-icon\"", "until Pause-icon", "click \"Textures/Pause-icon\"");

            var screens = output.Split("> ");
            Assert.Contains("Texture \"Textures/loading-icon\" [1400,", screens[2]);
            Assert.Contains("Button \"Textures/Pause-icon\" [1450,340", screens[screens.Length - 2]);
            Assert.Contains("Button \"Textures/Ear-icon\" [1450,350", Game.Last(output));
        }

        [Fact]
        public void ServerStopped_TheRefreshFailsCleanly_AndTheLastListStays()
        {
            SeedLastRun();
            _Server.Stop();
            string output = _Game.RunLive("click #0", "press refresh-icon", "until Bundles_UpdateFromServer | Failure", "wait 0.5");

            Assert.Contains("Label \"Night Drive\"", Game.Last(output));
            Assert.Matches("Texture \"file://.*/8_2.jpg\" \\[50,620", Game.Last(output));
            Assert.DoesNotContain("refresh-icon(Refreshing)", Game.Last(output));
            Assert.Equal(File.ReadAllText(ServerList), File.ReadAllText(_Game.DataFile("Bundles.json")));
        }
    }
}
