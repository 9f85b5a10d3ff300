using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace YourBand.Tests
{
    /// <summary>A single play of song 1 on the piano, driven through the player's Device_Piano scene with no server running.</summary>
    public class PianoTests
    {
        readonly Game _Game = new Game().Returning();

        /// <summary>Single, song 1, the keyboard (the first picture of the instrument menu).</summary>
        static readonly string[] ToPiano = { "click #0", "click \"First Steps\"", "click #0" };

        /// <summary>The piano part of song 1: the key of each note, and its start and end on the song clock. Keys as on the
        /// keyboard: white C D E F G A B are K3 K4 K5 K6 K7 K1 K2, and a C of octave 5 is the high C, K13.</summary>
        static List<(string Key, double Start, double End)> Notes()
        {
            var keys = new Dictionary<string, string> { { "C", "K3" }, { "D", "K4" }, { "E", "K5" }, { "F", "K6" }, { "G", "K7" }, { "A", "K1" }, { "B", "K2" } };
            return Game.Notes("Descriptor_Piano").Select(n =>
            {
                var pitch = n.Note.GetProperty("Pitches")[0];
                string step = pitch.GetProperty("Step").GetString();
                return (step == "C" && pitch.GetProperty("Octave").GetInt32() >= 5 ? "K13" : keys[step], n.Start, n.End);
            }).ToList();
        }

        /// <summary>
        /// The count-in, then commands that play the notes, one finger sliding from key to key: each key is touched 0.15 s
        /// after its note starts and left as the next one is touched, so each is held for its note's whole length; the
        /// finger lifts after the last note.
        /// </summary>
        static string[] Play(IList<(string Key, double Start, double End)> notes, params string[] then)
        {
            var play = new Timed();
            foreach (var note in notes) play.At(note.Start + 0.15, "touch " + note.Key);
            play.At(notes.Last().End + 0.15, "touch");
            return ToPiano.Concat(play.Commands).Concat(then).ToArray();
        }

        static string Score(string screen) => screen.Split('\n').First(l => l.Contains("Label \"Score: ")).Split('"')[1];

        [Fact]
        public void HittingEveryNote_LightsEachKey_EndsOnTheResultScreen_WithTheFullScoreAndFiveStars_AndOkSavesTheBandAndShowsTheLeaderboard()
        {
            var notes = Notes();
            string output = _Game.RunLive(Play(notes, "wait 3", "wait 6", "type #5 The Keys", "click \"OK\"", "wait 16"));

            foreach (var digit in new[] { "3", "2", "1" }) Assert.Contains("#0 Box \"" + digit + "\" [0,0 1920x1080]", output);
            var touched = Game.Screens(output).Where(s => s.StartsWith("touch K")).ToList();
            Assert.Equal(notes.Count, touched.Count);
            for (int i = 0; i < notes.Count; i++)
                Assert.Matches("\nLit " + notes[i].Key + " \\(light_" + (i % 2 + 1) + "\\)", touched[i]);
            foreach (var coefficient in new[] { "x10", "x20", "x30" }) Assert.Contains("TextMesh coefficent \"" + coefficient + "\"", output);
            Assert.DoesNotContain("Text_Miss", output);
            Assert.DoesNotContain("Text_Wrong", output);

            // 19 gold notes: 100 points each times the combo coefficient (x10 for 9, x20 for 8, x30 for 2), scaled to
            // 100000 / ((19 - 16) * 300 + 2400) / 10.
            var result = Game.Screens(output).Single(s => s.StartsWith("wait 6"));
            Assert.Contains("#0 Box \"x19\"", result);
            Assert.Contains("#1 Box \"x0\"", result);
            Assert.Contains("#2 Box \"x0\"", result);
            Assert.Contains("Label \"Your score: 93939", result);
            Assert.Contains("Shown star1 star2 star3 star4 star5", result);
            Assert.DoesNotContain("star6", result);

            // OK: the band saved to the local leaderboard and queued for the online save, and the leaderboard shown.
            var leaderboard = Game.Last(output);
            Assert.Contains("Label \"Local\"", leaderboard);
            Assert.Matches("Box \"1\" .*\n.*Box \"The Keys\" .*\n.*Box \"93939\"", leaderboard);
            using var game = JsonDocument.Parse(File.ReadAllText(_Game.DataFile("Data_Game.json")));
            var queued = game.RootElement.GetProperty("Leaderboard_Online_ToSend").EnumerateArray().Single();
            Assert.Equal("The Keys", queued.GetProperty("BandResult").GetProperty("Text").GetString());
            Assert.Equal(93939, queued.GetProperty("BandResult").GetProperty("PlayerResults")[0].GetProperty("BundleResult").GetProperty("Score").GetDouble());
            using var local = JsonDocument.Parse(File.ReadAllText(_Game.DataFile("Leaderboard_Local.json")));
            var entry = local.RootElement.EnumerateArray().Single();
            Assert.Equal(queued.GetProperty("UniqueId").GetString(), entry.GetProperty("UniqueId").GetString());
            Assert.Equal("The Keys", entry.GetProperty("Text").GetString());
        }

        [Fact]
        public void AMissedNote_SilencesTheMusic_AndHoldsTheClockAtTheNextNote_UntilAKeyIsHit()
        {
            var notes = Notes();
            // Notes 0 to 2 played, note 3 left, and the finger back at note 4 after a while.
            var screens = Game.Screens(_Game.RunLive(Play(notes.Take(3).ToList(), "wait 2", "wait 2", "touch " + notes[4].Key, "wait 1")));

            Assert.Contains("Music_Piano 1", screens.Last(s => s.StartsWith("touch " + notes[2].Key)));
            var held = screens.Where(s => s.StartsWith("wait 2")).ToArray();
            foreach (var screen in held)
            {
                Assert.Equal(Game.Remaining(held[0]), Game.Remaining(screen));
                Assert.Contains("\nLit " + notes[4].Key + " (light_1)", screen);
                Assert.DoesNotContain("Music_Piano", screen);
            }
            Assert.Contains("Music_Piano 1", screens.Last(s => s.StartsWith("touch")));
            Assert.NotEqual(Game.Remaining(held[0]), Game.Remaining(screens.Last()));
            Assert.Contains("Text Text_Miss \"Miss\"", screens.Last());
        }

        [Fact]
        public void AWrongKey_LowersTheScore()
        {
            var notes = Notes();
            var screens = Game.Screens(_Game.RunLive(Play(notes.Take(1).ToList(), "touch K10")));

            string scored = Score(screens[screens.Length - 2]), after = Score(screens.Last());
            Assert.NotEqual("Score: 0", scored);
            Assert.True(int.Parse(after.Substring(7)) < int.Parse(scored.Substring(7)), after + " after " + scored);
            Assert.Contains("Text Text_Wrong \"Wrong\"", screens.Last());
        }
    }
}
