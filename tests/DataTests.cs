/*
 * Exercises the BLL data layer, the language packs and the exception log by calling them directly,
 * without any scene. The constructor writes pending saves and points the persistent data path at a
 * folder under this Game's root. It then resets the engine and makes DataManager initialize again
 * there, so every test begins from what Initialize seeds. Restart then acts as a later start in
 * the same folder. Edits made through Bundles_Actions, Data_Game_Actions or the exception log are
 * checked after it.
 */
using System;
using System.IO;
using System.Linq;
using BLL;
using UnityEngine;
using Xunit;

namespace YourBand.Tests
{
    /// <summary>The data layer, language packs and exception log, run in this process on a fresh data folder each.</summary>
    public class DataTests
    {
        readonly Game _Game = new Game();

        public DataTests()
        {
            // Writes any saves still queued from earlier use before the data path is switched
            // below.
            DataManager.Update();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(_Game.Root, "pd"));
            EngineHost.Reset();
            // Cleared so that Initialize runs again, now on the new folder.
            DataManager.IsInitialized = false;
            DataManager.Initialize();
        }

        /// <summary>The next start: the queued saves are written by Update, then the data is read again.</summary>
        static void Restart()
        {
            DataManager.Update();
            DataManager.IsInitialized = false;
            DataManager.Initialize();
        }

        [Fact]
        public void Initialize_SeedsTheDataFolderFromResources_AndReadsItBackOnTheNextStart()
        {
            // After Update has written them, both seeded files are on disk.
            DataManager.Update();
            Assert.True(File.Exists(_Game.DataFile("Bundles.json")));
            Assert.True(File.Exists(_Game.DataFile("Data_Game.json")));
            // This edit lambda returns true and its text is read back after Restart; the reading
            // lambdas below return false.
            DataManager.Bundles_Actions(bundles => { bundles.First(b => b.Id == 1).Text = "Kept"; return true; });

            Restart();

            string text = null;
            DataManager.Bundles_Actions(bundles => { text = bundles.First(b => b.Id == 1).Text; return false; });
            Assert.Equal("Kept", text);
        }

        [Fact]
        public void Initialize_FallsBackToTheSeed_WhenTheSavedListIsOfAnotherVersion()
        {
            DataManager.Bundles_Actions(bundles => { bundles.First(b => b.Id == 1).Text = "Old"; return true; });
            DataManager.Update();
            // The list was saved under the current version; recording 7 makes the versions differ,
            // so on Restart the list comes from the seed and "Old" is gone.
            PlayerPrefs.SetInt(PlayerPrefs_Keys.BundlesVersion.ToString(), 7);

            Restart();

            string text = null;
            DataManager.Bundles_Actions(bundles => { text = bundles.First(b => b.Id == 1).Text; return false; });
            Assert.NotEqual("Old", text);
        }

        [Fact]
        public void LogManager_KeepsEachExceptionReportOnce_InTheSavedGameData()
        {
            var ex = new InvalidOperationException("boom");
            Shared.Constants.LogManager.Exceptions_Add(ex);
            // The same exception is logged twice, yet exactly one unsent report is expected.
            Shared.Constants.LogManager.Exceptions_Add(ex);

            Restart();

            int count = 0;
            DataManager.Data_Game_Actions(data => { count = data.Feedback_Exceptions.Count(f => f.Description.Contains("boom") && !f.IsAskedToSend); return false; });
            Assert.Equal(1, count);
        }

        [Fact]
        public void LanguageManager_ReturnsEachPacksStrings_AndKeepsTheChoice()
        {
            LanguageManager.LanguageId_SelectedByUser = 1;
            // The same key with the argument 42 is formatted in pack 1 and in pack 2; both must
            // contain 42 and read differently.
            string english = LanguageManager.Get_String(Language_Strings.Menu_Result_YourScore, true, new object[] { 42 });
            LanguageManager.LanguageId_SelectedByUser = 2;
            string persian = LanguageManager.Get_String(Language_Strings.Menu_Result_YourScore, true, new object[] { 42 });

            Assert.Contains("42", english);
            Assert.Contains("42", persian);
            Assert.NotEqual(english, persian);
            foreach (int id in new[] { 1, 2 })
            {
                LanguageManager.LanguageId_SelectedByUser = id;
                // In either pack, no key may come back as its own enum name.
                Assert.All(Enum.GetValues<Language_Strings>(), key => Assert.NotEqual(key.ToString(), LanguageManager.Get_String(key)));
            }
            // After the engine resets, the last selection (2) is still reported, so the choice
            // persists.
            EngineHost.Reset();
            Assert.Equal(2, LanguageManager.LanguageId_SelectedByUser);
        }
    }
}
