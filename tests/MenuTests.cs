/*
 * Drives the whole game through scripted runs of the Menu_Main scene. Each Run starts the game
 * again on the same data folder, applies commands such as click (by label, texture, index or
 * position), press, key, type, wait and screen, and returns a text dump. In that dump each
 * command's echo begins with "> ", so splitting on "> " gives one screen per step, with index 0
 * before any command; Game.Last picks the final screen. Returning() seeds preferences, and its
 * string argument adds entries such as BundlesVersion or lastSongId. What one run saves is checked
 * in the next run or in the prefs and data files.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace YourBand.Tests
{
    /// <summary>The menus, driven through the player's Menu_Main scene with no server running.</summary>
    public class MenuTests
    {
        readonly Game _Game = new Game();

        [Fact]
        public void FirstStart_AsksTheLanguage_ThenShowsThePlayModeMenu_AndRemembersTheChoice()
        {
            // On a first start the language window shows; after pack 2 is picked, it is gone from
            // the final screen.
            string first = _Game.Run("click \"LanguagePacks/2/Thumb\"");
            Assert.Contains("Window \"Select Language\"", first);
            Assert.DoesNotContain("Select Language", Game.Last(first));

            // A run with no commands shows only the start screen: the menu is in the chosen
            // language, and the window does not come back.
            string next = _Game.Run();
            Assert.DoesNotContain("Select Language", next);
            Assert.Contains("تنها یا با گروهت بنواز", next);

            // For a returning player, clicking the LanguagePacks/1 thumb opens the window again,
            // and picking 2 switches the menu.
            string flag = new Game().Returning().Run("click \"LanguagePacks/1/Thumb\"", "click \"LanguagePacks/2/Thumb\"");
            Assert.Contains("Window \"Select Language\"", flag);
            Assert.Contains("تنها یا با گروهت بنواز", Game.Last(flag));
        }

        [Fact]
        public void PlayMode_MultiplayerShowsHostAndJoin_BackClosesThem_ThenQuits()
        {
            // Segments are: 0 before any command, 1 after click #1 (Host and Join), 2 after the
            // first Escape (both gone), 3 after the second. A length of 4 means the final screen
            // command added no segment, because the game has quit.
            string output = _Game.Returning().Run("click #1", "key Escape", "key Escape", "screen");

            var screens = output.Split("> ");
            Assert.Contains("Button \"Host\"", screens[1]);
            Assert.Contains("Button \"Join\"", screens[1]);
            Assert.DoesNotContain("Button \"Host\"", screens[2]);
            Assert.Equal(4, screens.Length);
        }

        [Fact]
        public void Options_ShowCreditsAndHowToPlay_OpenTheirUrls_AndTutorialClearsTheFirstRunFlag()
        {
            // Opens each credits and help link in turn and finally starts the tutorial.
            string output = _Game.Returning().Run("click \"Textures/facebook-icon\"", "click \"Textures/about-icon\"", "click \"Feedback\"", "click \"Rate us\"",
                "click \"How to play\"", "click \"Multiplayer video\"", "click \"Play the tutorial\"");

            // The credits screen shows the version.
            Assert.Contains("Version:1.0.0", output);
            // Each link is opened as a URL line in the run's output.
            foreach (var url in new[] { "https://facebook.example/yourband", "mailto:feedback@support.example", "https://store.example/yourband", "https://video.example/yourband" })
                Assert.Contains("URL " + url, output);
            // The tutorial's first hint is on the final screen.
            Assert.Contains("Touch Single to play alone", Game.Last(output));
            // Starting the tutorial removes First_Time from the saved preferences.
            Assert.DoesNotContain("First_Time", File.ReadAllText(_Game.PrefsFile));
        }

        [Fact]
        public void SongList_ShowsTheTabsAndRows_RemembersTheTab_AndContinuesTheLastSong()
        {
            // The data folder gets the server's version 8 list, and the preferences record version
            // 8 and song 1 as the last song, so the saved list is used as it stands.
            Directory.CreateDirectory(Path.GetDirectoryName(_Game.DataFile("Bundles.json")));
            File.Copy(Path.Combine(Game.Repo, "stubs", "Server", "Data", "YourBand", "Bundles_8.json"), _Game.DataFile("Bundles.json"));
            _Game.Returning(",\"BundlesVersion\":8,\"lastSongId\":1");

            // Segment 1, after click #0, is the song list; the tab marker is at x 200.
            string output = _Game.Run("click #0", "click \"Persian\"");
            var international = output.Split("> ")[1];
            Assert.Contains("Label \"First Steps\"", international);
            Assert.Contains("Label \"Download\"", international);
            Assert.Contains("Label \"Buy\"", international);
            Assert.Contains("Texture \"Textures/tab-on\" [200,", international);

            // In the next run the marker sits at x 540, on the tab clicked in the run before.
            string next = _Game.Run("click #0", "click \"First Steps\"");
            Assert.Contains("Texture \"Textures/tab-on\" [540,", next);
            Assert.Contains("Shown device_light_1", Game.Last(next));
        }

        [Fact]
        public void InstrumentMenu_LightsTheSongsInstruments_ShowsTheVariants_AndAsksForTheDeviceScene()
        {
            // Picking the melody variant and waiting 2 seconds reaches the loading screen and then
            // the guitar device scene.
            string single = _Game.Returning().Run("click #0", "click \"First Steps\"", "click 560 800", "click \"Acoustic guitar: melody\"", "wait 2");
            // Four instruments of the song are lit and the fifth is dark.
            Assert.Contains("Shown device_light_1 device_light_2 device_light_3 device_light_4 device_dark_5", single);
            Assert.Contains("Button \"Acoustic guitar: chords\"", single);
            Assert.Contains("Loading", single);
            // The scene log line must appear after the melody choice.
            Assert.Contains("LOG Scene", single.Substring(single.IndexOf("Acoustic guitar: melody\"")));
            Assert.Contains("Device_Guitar_New", single);

            // Hosting the same song lights the fifth instrument too and marks it Host only.
            string host = new Game().Returning().Run("click #1", "click \"Host\"", "click \"First Steps\"");
            Assert.Contains("device_light_5", Game.Last(host));
            Assert.Contains("Host only", Game.Last(host));
        }

        [Fact]
        public void SignIn_OpensFromTheBadge_AndComplainsOfEmptyFieldsAndMismatchedPasswords()
        {
            // Segment 1 is the sign-up form and 3 the result of submitting it empty. The fields at
            // indexes 3, 5, 7 and 9 are then filled with two different passwords.
            string output = _Game.Returning().Run("press SignIn_Icon", "click \"Sign up\"", "click \"Sign up\"", "click \"OK\"",
                "type #3 bob", "type #5 a1", "type #7 b2", "type #9 bob@mail.example", "click \"Sign up\"");

            var screens = output.Split("> ");
            Assert.Contains("Label \"Gamertag\"", screens[1]);
            Assert.Contains("Please fill in every field.", screens[3]);
            Assert.Contains("The passwords do not match.", Game.Last(output));
        }

        [Fact]
        public void LocalLeaderboard_OpensFromTheSongList_AndEscapeGoesBack()
        {
            // Segment 3, after the 15-second wait, shows the local board; segment 4, after Escape,
            // is the song list again.
            string output = _Game.Returning().Run("click #0", "click \"Textures/leader-board-icon\"", "wait 15", "key Escape");

            var screens = output.Split("> ");
            Assert.Contains("\"Local\"", screens[3]);
            Assert.Contains("Label \"First Steps\"", screens[4]);
        }

        [Fact]
        public void AnExceptionLoggedInARun_IsOfferedForSendingAtTheNextStart_AndSendOpensTheMail()
        {
            // The log of a previous run: one report not yet offered for sending, and an empty
            // result queue.
            Directory.CreateDirectory(Path.GetDirectoryName(_Game.DataFile("Data_Game.json")));
            File.WriteAllText(_Game.DataFile("Data_Game.json"), "{\"Feedback_Exceptions\":[{\"Description\":\"System.Exception: boom\",\"IsAskedToSend\":false}],\"Leaderboard_Online_ToSend\":[]}");

            // Send opens a mailto URL that carries the report.
            string output = _Game.Returning().Run("click \"Send\"");

            Assert.Contains("URL mailto:feedback@support.example?subject=", output);
            Assert.Contains("boom", output);
        }
    }
}
