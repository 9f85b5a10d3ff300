/*
 * Runs the game against an HTTP server hosted in this process. The server works on a copy of the
 * server data in a new temporary folder, so a test can edit the server's files and inspect what
 * the game downloads. The constructor finds a free loopback port, starts ServerHost on it and
 * points the game's API and download settings there; Dispose stops it. RunLive scripts mix
 * commands, "until" steps that wait for text to appear, Action steps run between them (editing
 * files, asserting, changing Song_Pause) and Func<bool> conditions to wait on. Api and Result post
 * to the same server as another device would, so a leaderboard test can fill the server before the
 * game asks.
 */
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
    /// <summary>
    /// The song list, downloads, previews, accounts, leaderboards, the result queue and push registration against the
    /// server stand-in (started in this process on a free port); the Unity IAP store in this process.
    /// </summary>
    public sealed class OnlineTests : IDisposable
    {
        /// <summary>
        /// Each test instance has its own server data folder, so edits here never reach another
        /// test.
        /// </summary>
        readonly string _ServerData = Directory.CreateTempSubdirectory("yourband-server").FullName;
        readonly ServerHandle _Server;
        readonly Game _Game = new Game().Returning();

        public OnlineTests()
        {
            Copy(Path.Combine(Game.Repo, "stubs", "Server", "Data"), _ServerData);
            // Binding port 0 lets the system pick a free port. The listener is stopped at once so
            // that the server can bind the same port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _Server = ServerHost.Start(port, _ServerData);
            // BaseUrl ends in a slash, since Api appends "api/" to it; the downloads setting takes
            // it without the slash.
            _Game.Settings["GAME_WEBAPI_URL"] = _Server.BaseUrl;
            _Game.Settings["GAME_DOWNLOADS_URL"] = _Server.BaseUrl.TrimEnd('/');
        }

        public void Dispose() => _Server.Stop();

        /// <summary>
        /// Copies every file under from into to, keeping relative paths. File.Copy throws on an
        /// existing target, and the fresh folder holds none.
        /// </summary>
        static void Copy(string from, string to)
        {
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, f));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(f, target);
            }
        }

        /// <summary>
        /// The server's version 8 song list; tests edit it to change what the next refresh returns.
        /// </summary>
        string ServerList => Path.Combine(_ServerData, "YourBand", "Bundles_8.json");

        /// <summary>The data folder as a run with the server left it: the server's list and covers; the device id if given.</summary>
        void SeedLastRun(string device = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_Game.DataFile("Bundles.json")));
            File.Copy(ServerList, _Game.DataFile("Bundles.json"));
            // Covers for the five songs are seeded with dummy text, so the list shows them without
            // a download.
            foreach (var id in new[] { 1, 2, 3, 5, 6 }) File.WriteAllText(_Game.DataFile("8_" + id + ".jpg"), "cover");
            // Records version 8 to match the copied list.
            _Game.Returning(",\"BundlesVersion\":8", device);
        }

        [Fact]
        public void SongList_IsRefreshedFromTheServer_WithCovers_AtStartAndByEachPressOfTheRefreshIcon()
        {
            // Waits for the start-up refresh, opens the list and waits for cover 3. It then
            // renames a song on the server twice, and after each rename presses the refresh icon
            // and waits for the new name.
            string output = _Game.RunLive("until Bundles_UpdateFromServer | Success", "click #0", "until 8_3.jpg",
                (Action)(() => File.WriteAllText(ServerList, File.ReadAllText(ServerList).Replace("Morning Walk", "Morning Run"))),
                "press refresh-icon", "until Morning Run",
                (Action)(() => File.WriteAllText(ServerList, File.ReadAllText(ServerList).Replace("Morning Run", "Morning Jog"))),
                "press refresh-icon", "until Morning Jog");

            // The saved list holds the server's ids: 1, 2, 3, 5 and 6.
            Assert.Equal(new[] { 1, 2, 3, 5, 6 }, JArray.Parse(File.ReadAllText(_Game.DataFile("Bundles.json"))).Select(b => (int)b["Id"]).OrderBy(i => i));
            // This test seeded no covers, so cover 2 holds what the server sent.
            Assert.Equal("placeholder cover 2", File.ReadAllText(_Game.DataFile("8_2.jpg")));
            Assert.Contains("Label \"Morning Walk\"", output);
            Assert.Matches("Texture \"file://.*/8_2.jpg\" \\[50,620", output);
            Assert.Contains("Label \"Morning Jog\"", Game.Last(output));
            // By the end the refresh icon has left its Refreshing state.
            Assert.DoesNotContain("refresh-icon(Refreshing)", Game.Last(output));
        }

        [Fact]
        public void FreeSong_Downloads_BackCancels_DeleteRemovesIt_AndTheDownloadedSongLoads()
        {
            SeedLastRun();
            // Song 2 is the last song, so the top of the list offers to continue it while it is
            // downloaded.
            _Game.Returning(",\"BundlesVersion\":8,\"lastSongId\":2");
            // A 3-second pause in the server's song download keeps it running long enough for
            // Escape at 50 % to cancel it; the first Action removes the pause.
            _Server.Song_Pause = TimeSpan.FromSeconds(3);
            string song = _Game.DataFile("8_2.unity3d");

            // Sequence: cancel the download, download in full, delete, download again, open the
            // song, then pick at 250,850 and wait for the piano scene.
            string output = _Game.RunLive("click #0", "click \"Morning Walk\"", "until 50 %", "key Escape", "until Morning Walk",
                (Action)(() => { Assert.False(File.Exists(song)); _Server.Song_Pause = TimeSpan.Zero; }),
                "click \"Morning Walk\"", "until Delete-icon", (Action)(() => Assert.True(File.Exists(song))),
                "click \"Textures/Delete-icon\"", (Action)(() => Assert.False(File.Exists(song))),
                "click \"Morning Walk\"", "until Delete-icon", "click \"Morning Walk\"", "click 250 850", "until Device_Piano");

            var screens = output.Split("> ");
            // Continue (the last song, at the top) is offered only while that song is downloaded.
            const string Continue = "Label \"Morning Walk\" [600,5 ";
            // Index of the segment that echoes the delete click: the segment before it still shows
            // Continue, and this one no longer does.
            int deleted = Array.FindIndex(screens, s => s.StartsWith("click \"Textures/Delete-icon\""));
            // Continue is absent when the list first opens, since song 2 is not yet downloaded.
            Assert.DoesNotContain(Continue, Game.Screen(screens, "click #0"));
            Assert.Contains(Continue, screens[deleted - 1]);
            Assert.DoesNotContain(Continue, screens[deleted]);
            // Progress is shown inside the Your Band window.
            Assert.Contains("Window \"Your Band\"", screens.First(s => s.Contains("50 %")));
            // After deletion the row offers Download again.
            Assert.Matches("Label \"Download\" \\[1250,620", screens[deleted]);
            Assert.Contains("Loading", output);
            Assert.Contains("Device_Piano", Game.Last(output));
            Assert.True(File.Exists(song));
        }

        [Fact]
        public void PaidSong_StaysBuy()
        {
            SeedLastRun();
            // Opening a paid song leaves the Buy label in place and opens no window within a
            // second.
            string output = _Game.RunLive("click #0", "click \"Night Drive\"", "wait 1");

            Assert.Matches("Label \"Buy\" \\[1250,780", Game.Last(output));
            Assert.DoesNotContain("Window", Game.Last(output));
        }

        [Fact]
        public void Preview_ShowsLoading_ThenPlays_AndPauses()
        {
            SeedLastRun();
            // The server pause keeps the preview loading long enough to be seen in segment 2, just
            // after the ear icon is clicked.
            _Server.Song_Pause = TimeSpan.FromSeconds(3);
            string output = _Game.RunLive("click #0", "click \"Textures/Ear-icon\"", "until Pause-icon", "click \"Textures/Pause-icon\"");

            var screens = output.Split("> ");
            Assert.Contains("Texture \"Textures/loading-icon\"", screens[2]);
            // The pause button shows before the final click, and afterwards the ear icon returns
            // at its own position.
            Assert.Contains("Button \"Textures/Pause-icon\" [1450,340", screens[screens.Length - 3]);
            Assert.Contains("Button \"Textures/Ear-icon\" [1450,350", Game.Last(output));
        }

        [Fact]
        public void ServerStopped_TheRefreshFailsCleanly_AndTheLastListStays()
        {
            SeedLastRun();
            // The server is stopped before the run, so both the start-up refresh and the pressed
            // refresh fail.
            _Server.Stop();
            string output = _Game.RunLive("click #0", "press refresh-icon", "until Bundles_UpdateFromServer | Failure", "wait 0.5");

            Assert.Contains("Label \"Night Drive\"", Game.Last(output));
            Assert.Matches("Texture \"file://.*/8_2.jpg\" \\[50,620", Game.Last(output));
            Assert.DoesNotContain("refresh-icon(Refreshing)", Game.Last(output));
            // The saved list is still exactly the seeded copy.
            Assert.Equal(File.ReadAllText(ServerList), File.ReadAllText(_Game.DataFile("Bundles.json")));
        }
    
        /// <summary>A band result as the game sends it (Service_API_Leaderboard_Save_Arg), from the given device.</summary>
        static JObject Result(string uniqueId, string band, int score, string device) => JObject.FromObject(new
        {
            UniqueId = uniqueId, BundleId = 1, Requester_DeviceUniqueId = device,
            BandResult = new { Text = band, PlayerResults = new[] { new { UserText = "", DeviceUniqueId = device, IsLocal = true, BundleResult = new { BundleId = 1, DeviceId = 1, Score = score, Stars = 3 } } } },
        });

        /// <summary>Calls the server's web API as another device would.</summary>
        JObject Api(string name, object arg)
        {
            // Posts the JSON of arg to api/ plus name and blocks for the reply, which
            // JObject.Parse requires to be a JSON object.
            using (var http = new System.Net.Http.HttpClient())
                return JObject.Parse(http.PostAsync(_Server.BaseUrl + "api/" + name, new System.Net.Http.StringContent(JObject.FromObject(arg).ToString())).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>A returning player with a known device id and this game data.</summary>
        void Seed(string device, object dataGame)
        {
            // Data_Game.json is replaced by the given object, serialized as it is.
            SeedLastRun(device);
            File.WriteAllText(_Game.DataFile("Data_Game.json"), JObject.FromObject(dataGame).ToString());
        }

        [Fact]
        public void Accounts_SignUp_RefuseTakenNames_LogIn_KeepTheBadgeAcrossARestart_AndLogOut()
        {
            string first = _Game.RunLive("press SignIn_Icon", "click \"Sign up\"", "type #3 bob", "type #5 pw1", "type #7 pw1", "type #9 bob@mail.example",
                "click \"Sign up\"", "until You are signed up!", "click \"OK\"",
                "click \"Sign up\"", "type #5 pw1", "type #7 pw1", "click \"Sign up\"", "until This gamertag is taken.", "click \"OK\"",
                "type #3 ann", "type #5 pw1", "type #7 pw1", "click \"Sign up\"", "until This email is already registered.", "click \"OK\"",
                "click \"Log in\"", "type #3 bob", "type #5 nope", "click \"Log in\"", "until Wrong gamertag or password.", "click \"OK\"",
                "type #5 pw1", "click \"Log in\"", "until Text Text \"bob\"");
            string next = _Game.RunLive("press SignIn_Icon", "click \"Log out\"", "key Escape");

            Assert.Contains("Box \"This email is already registered.\"", first);
            Assert.Contains("Text Text \"bob\"", next.Substring(0, next.IndexOf("> ")));
            Assert.Contains("Label \"You are logged in as bob.\"", next);
            Assert.Contains("Text Text \"Sign in\"", Game.Last(next));
            Assert.DoesNotContain("\"UserId\"", File.ReadAllText(_Game.DataFile("Data_Game.json")).Replace("\"UserId\": null", ""));
        }

        [Fact]
        public void SongLeaderboard_ListsTheServersEntries_BesideTheLocalOnes_ListingTheUsersOwnPlayOnce_AndTheRowShowsTheBestRank()
        {
            // Signed in as Rostam, with two local results for song 1: Home band (300), and Us
            // (500) played by Rostam.
            Seed("dev-me", new { Feedback_Exceptions = new object[0], Leaderboard_Online_ToSend = new object[0], LoggedIn_User = new { id = "u1", Text = "Rostam" } });
            File.WriteAllText(_Game.DataFile("Leaderboard_Local.json"), "[{\"UniqueId\":\"l1\",\"BundleId\":1,\"Text\":\"Home band\",\"Value\":300,\"PlayedDevices\":[]},"
                + "{\"UniqueId\":\"r2\",\"BundleId\":1,\"Text\":\"Us\",\"Value\":500,\"PlayedDevices\":[{\"DeviceId\":1,\"User_Text\":\"Rostam\"}]}]");
            // The server gets a better score, 900, from another device, and the same Us result r2
            // from this device under Rostam.
            Api("Leaderboard_Save_2", Result("r1", "Rivals", 900, "dev-other"));
            var us = Result("r2", "Us", 500, "dev-me");
            us["BandResult"]["PlayerResults"][0]["UserText"] = "Rostam";
            Api("Leaderboard_Save_2", us);

            // After a refresh the song row shows 2nd, this device's best rank behind 900. The
            // board opens on the local list, and the screen after the final click is the global
            // list.
            string output = _Game.RunLive("click #0", "press refresh-icon", "until \"2nd\"", "click \"Textures/leader-board-icon\"", "until Home band", "click 1850 500");

            Assert.Matches("Label \"2nd\" \\[1250,300", output);
            // Everything before the last click; its final screen is the local board.
            var local = output.Substring(0, output.LastIndexOf("> click"));
            Assert.DoesNotContain("Box \"Rivals\"", local);
            // Us appears once even though it is both a local result and a server entry.
            Assert.Single(Game.Last(local).Split('\n'), l => l.Contains("Box \"Us\""));
            var global = Game.Last(output);
            // The global board ranks Rivals 1st with 900 and Us 2nd with 500.
            Assert.Matches("Box \"1\"[^\n]*\n[^\n]*Box \"Rivals\"[^\n]*\n[^\n]*Box \"900\"", global);
            Assert.Matches("Box \"2\"[^\n]*\n[^\n]*Box \"Us\"[^\n]*\n[^\n]*Box \"500\"", global);
        }

        [Fact]
        public void QueuedResult_IsKeptWhileTheServerIsStopped_AndSentAtTheNextStart()
        {
            // One result waits in the queue. Nothing listens on loopback port 1, so the refresh
            // fails and the result stays in the saved data.
            Seed("dev-me", new { Feedback_Exceptions = new object[0], Leaderboard_Online_ToSend = new[] { Result("q1", "Queued band", 700, "dev-me") } });
            // Copy of the working settings, restored after the offline run.
            var online = new System.Collections.Generic.Dictionary<string, string>(_Game.Settings);
            _Game.Settings["GAME_WEBAPI_URL"] = "http://127.0.0.1:1/";
            _Game.Settings["GAME_DOWNLOADS_URL"] = "http://127.0.0.1:1";
            _Game.RunLive("until Bundles_UpdateFromServer | Failure");
            Assert.Contains("q1", File.ReadAllText(_Game.DataFile("Data_Game.json")));

            foreach (var s in online) _Game.Settings[s.Key] = s.Value;
            // Back online, the run lasts until the saved data no longer mentions q1, that is until
            // the queue has been sent.
            _Game.RunLive((Func<bool>)(() => !File.ReadAllText(_Game.DataFile("Data_Game.json")).Contains("q1")));

            Assert.DoesNotContain("q1", File.ReadAllText(_Game.DataFile("Data_Game.json")));
            // A request for song 1's board without a band result reads the server's board back.
            // The queued band is first, and this device's best rank is 1.
            var board = Api("Leaderboard_Save_2", new { BundleId = 1, Requester_DeviceUniqueId = "dev-me" });
            Assert.Equal("Queued band", (string)board["Leaderboard"][0]["Text"]);
            Assert.Equal(1, (int)board["BestRecords"][0]["RankN"]);
        }

        [Fact]
        public void PushRegistration_GivesEachDeviceItsOwnId_CarriesTheSignedInUser_AndItsIdIsKept()
        {
            Seed("dev-me", new { Feedback_Exceptions = new object[0], Leaderboard_Online_ToSend = new object[0], LoggedIn_User = new { id = "u1", Text = "Rostam" } });
            // A second player with the same settings but no seeded device id.
            var other = new Game().Returning();
            foreach (var s in _Game.Settings) other.Settings[s.Key] = s.Value;
            // Reads the registration id from the Strings section of a game's prefs file.
            Func<Game, string> id = g => (string)JObject.Parse(File.ReadAllText(g.PrefsFile))["Strings"]["Notification_RegistrationId"];
            var server = new StringWriter();
            var console = Console.Out;
            // The server logs registrations to the console. Output is captured here and restored
            // in finally, even if a run throws.
            Console.SetOut(server);
            try
            {
                // Each game runs until its prefs hold a registration id.
                foreach (var g in new[] { _Game, other }) g.RunLive((Func<bool>)(() => File.ReadAllText(g.PrefsFile).Contains("Notification_RegistrationId")));
            }
            finally { Console.SetOut(console); }

            // The id must begin with the shown prefix and must differ between the two devices.
            Assert.StartsWith("reg_gcm-reg-YOUR_GCM_SENDER_ID-", id(_Game));
            Assert.NotEqual(id(_Game), id(other));
            // The server's log line links that id to device dev-me and to the signed-in user u1.
            Assert.Contains("Notification_Register: " + id(_Game) + ", device dev-me, user u1", server.ToString());
        }

        [Fact]
        public void UnityIapStore_Initializes_ReportsBalanceZero_AndAFailedPurchase()
        {
            // Same in-process data setup as in DataTests, on this game's folder, so the store runs
            // with the data layer initialized.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(_Game.Root, "pd"));
            UnityEngine.EngineHost.Reset();
            BLL.DataManager.IsInitialized = false;
            BLL.DataManager.Initialize();
            // Initialize and a purchase of song_3: each store event must fire exactly once across
            // both calls, and song_3 must keep a balance of 0.
            var store = new global::Shared.StoreManager_UnityIAP();
            int initialized = 0, changed = 0;
            store.OnStoreInitialized += (s, e) => initialized++;
            store.OnStoreProductsStateChanged += (s, e) => changed++;

            store.Initialize();
            store.BuyItem("song_3");

            Assert.Equal(1, initialized);
            Assert.Equal(1, changed);
            Assert.Equal(0, store.GetItemBalance("song_3"));
        }
    }
}
