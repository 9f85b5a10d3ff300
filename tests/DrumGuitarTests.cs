using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace YourBand.Tests
{
    /// <summary>Single plays of song 1 on the drum and the guitar, and the menu bar during a play, through the player's
    /// Device_Drum and Device_Guitar_New scenes with no server running.</summary>
    public class DrumGuitarTests
    {
        readonly Game _Game = new Game().Returning();

        /// <summary>Single, song 1, then an instrument of the instrument menu.</summary>
        static string[] ToInstrument(params string[] clicks) => new[] { "click #0", "click \"First Steps\"" }.Concat(clicks).ToArray();

        /// <summary>
        /// The result screen of a play whose every hit is gold: 100 points each times the combo coefficient (x10 for the
        /// first 9 hits, x20 for the next 8, x30 after), scaled to 100000 / ((hits - 16) * 300 + 2400) / 10; five stars.
        /// </summary>
        static void AssertFullMarks(string result, int hits)
        {
            double points = 100 * (10 * Math.Min(hits, 9) + 20 * Math.Clamp(hits - 9, 0, 8) + 30 * Math.Max(hits - 17, 0));
            Assert.Contains("#0 Box \"x" + hits + "\"", result);
            Assert.Contains("#1 Box \"x0\"", result);
            Assert.Contains("#2 Box \"x0\"", result);
            Assert.Contains("Label \"Your score: " + Math.Floor(points * 100000 / (((hits - 16) * 300 + 2400) * 10)), result);
            Assert.Contains("Shown star1 star2 star3 star4 star5", result);
        }

        [Fact]
        public void Drum_EachNoteLightsItsPad_HittingEveryPadInTime_EndsWithFullMarks()
        {
            // Drum.cs: the E number of the note's "P1-E<n>-V100" picks the pad.
            var pads = new Dictionary<string, string> { { "8", "K1" }, { "9", "K1" }, { "7", "K2" }, { "5", "K3" }, { "6", "K3" }, { "1", "K4" }, { "0", "K5" } };
            var notes = Game.Notes("Descriptor_Drum").Select(n => (Pad: pads[Regex.Match(n.Note.GetProperty("Pitches")[0].GetProperty("Instrument_Id").GetString(), "-E(\\d+)-").Groups[1].Value], n.Start)).ToList();
            // A drum note counts up to 0.467 s: each pad is touched 0.1 s after its note starts and left 0.4 s later.
            var play = new Timed();
            foreach (var note in notes)
            {
                play.At(note.Start + 0.1, "touch " + note.Pad);
                play.At(note.Start + 0.5, "touch");
            }
            var screens = Game.Screens(_Game.RunLive(ToInstrument("click #2").Concat(play.Commands).Concat(new[] { "wait 3", "wait 6" }).ToArray()));

            var touched = Enumerable.Range(1, screens.Length - 1).Where(i => screens[i].StartsWith("touch K")).ToList();
            Assert.Equal(notes.Count, touched.Count);
            for (int i = 0; i < notes.Count; i++)
                Assert.Matches("\nLit " + notes[i].Pad + " \\(light_\\d\\)", screens[touched[i] - 1]);
            Assert.DoesNotContain(screens, s => s.Contains("Text_Miss") || s.Contains("Text_Wrong"));
            AssertFullMarks(screens.Last(), notes.Count);
        }

        /// <summary>The slot GuitarNew gives each chord: in order of first use, the slot after its use count (count % 4 + 1),
        /// or the next free one (song 1's parts have four chords at most, so none gives its slot up).</summary>
        static Dictionary<string, int> Slots(IEnumerable<string> chords)
        {
            var slots = new Dictionary<string, int>();
            foreach (var chord in chords.Distinct())
            {
                int slot = chords.Count(c => c == chord) % 4 + 1;
                while (slots.ContainsValue(slot)) slot = slot % 4 + 1;
                slots[chord] = slot;
            }
            return slots;
        }

        [Fact]
        public void ElectricGuitar_ShowsEachChordInItsSlot_AndItsGuideLines_SlotWithStringOrStrum_EndsWithFullMarks()
        {
            var notes = Game.Notes("Descriptor_GuitarElectric");
            var chords = notes.Select(n => n.Note.GetProperty("Chord").GetProperty("Name").GetString()).ToList();
            var slots = Slots(chords);
            // A note of one pitch: its chord's slot held with its string. A chord of several pitches is played on all six
            // strings: the slot held, a finger above the top string (String6, y 850) slides below the lowest (String1,
            // y 250) across the strings' x, in one frame. Each is let go before the note's 0.467 s end.
            var play = new Timed();
            var strings = new List<string>();
            for (int i = 0; i < notes.Count; i++)
            {
                var pitches = notes[i].Note.GetProperty("Pitches");
                string slot = "Chord" + slots[chords[i]];
                strings.Add(pitches.GetArrayLength() > 1 ? "1,2,3,4,5,6" : pitches[0].GetProperty("Technical_String").GetInt32().ToString());
                if (strings[i].Length > 1)
                {
                    play.At(notes[i].Start - 0.2, "touch " + slot + " 1300,950");
                    play.At(notes[i].Start + 0.15, "touch " + slot + " 1300,150");
                }
                else play.At(notes[i].Start + 0.1, "touch " + slot + " String" + strings[i]);
                play.At(notes[i].Start + 0.5, "touch");
            }
            var screens = Game.Screens(_Game.RunLive(ToInstrument("click #3").Concat(play.Commands).Concat(new[] { "wait 3", "wait 6" }).ToArray()));

            var starts = Enumerable.Range(1, screens.Length - 1).Where(i => Regex.IsMatch(screens[i], "^touch Chord\\d (String\\d|1300,950)")).ToList();
            Assert.Contains("Image Convas_Game_BG Convas_Game_BG_Electric", screens[starts[0] - 1]);
            Assert.Equal(notes.Count, starts.Count);
            for (int i = 0; i < notes.Count; i++)
            {
                string slot = "Chord" + slots[chords[i]], before = screens[starts[i] - 1];
                Assert.Contains("Text " + slot + "_Text \"" + chords[i] + "\"", before);
                Assert.Contains("Guide " + slot + " String " + strings[i] + " at ", before);
                if (strings[i].Length == 1) Assert.Contains("\nPressed " + slot + " String" + strings[i], screens[starts[i]]);
            }
            Assert.DoesNotContain(screens, s => s.Contains("Text_Miss") || s.Contains("Text_Wrong"));
            AssertFullMarks(screens.Last(), strings.Sum(s => s.Split(',').Length));
        }

        [Fact]
        public void MenuBar_GuideToggle_InstrumentMute_PauseHoldsTheClock_TempoMidSong_ExitKeepsTheTempoAndGuideForTheAcousticGuitar()
        {
            var script = ToInstrument("click #2", "until Box \"2\"",
                "click \"Textures/Menu-icon\"", "press Menubar_Guideline", "press Menubar_Guideline", "press Menubar_Device_Toggle1", "wait 0.7",
                "press Menubar_Pause", "wait 1", "press Menubar_Device_Toggle1", "press Menubar_Pause", "slider Menubar_Tempocreditslider 1.5",
                "click \"Textures/Menu-icon\"", "click \"Textures/Menu-icon\"", "press Menubar_Guideline", "press Menubar_Exit",
                "click #1", "click \"Acoustic guitar: chords\"", "until Box \"2\"", "click \"Textures/Menu-icon\"");
            var screens = Game.Screens(_Game.RunLive(script));

            // Opened in the drum's count-in: the guide, the tempo, and a toggle for each other part of the song.
            var open = Game.Screen(screens, "click \"Textures/Menu-icon\"");
            Assert.Contains("Slider Menubar_Tempocreditslider 1", open);
            Assert.Contains("Text Menubar_Device_Label1 \"Keyboard\"\nToggle Menubar_Device_Toggle1 on", open);
            Assert.Contains("GuideLine(Clone)", open);
            Assert.DoesNotContain("GuideLine(Clone)", Game.Screen(screens, "press Menubar_Guideline"));
            Assert.Contains("GuideLine(Clone)", Game.Screen(screens, "press Menubar_Guideline", 1));
            // The keyboard muted: once the music starts (with the first note, at 3 s), it plays without the keyboard's track.
            Assert.Contains("Toggle Menubar_Device_Toggle1 off", Game.Screen(screens, "press Menubar_Device_Toggle1"));
            Assert.Contains("Music_Backing 0.2, Music_GuitarAcoustic_1 0.2", Game.Screen(screens, "wait 0.7"));
            // Pause holds the clock and the music; Play (the same button) resumes both, with the keyboard unmuted meanwhile.
            var paused = Game.Screen(screens, "press Menubar_Pause");
            Assert.Contains("Text Menubar_Pause_Text \"Play\"", paused);
            Assert.DoesNotContain("Music_", paused);
            Assert.Equal(Game.Remaining(paused), Game.Remaining(Game.Screen(screens, "wait 1")));
            Assert.DoesNotContain("Music_", Game.Screen(screens, "wait 1"));
            var resumed = Game.Screen(screens, "press Menubar_Pause", 1);
            Assert.Contains("Text Menubar_Pause_Text \"Pause\"", resumed);
            Assert.Contains("Music_Piano 0.2", resumed);
            Assert.Equal("19", Game.Remaining(resumed));
            // Tempo x1.5 between the first two notes: the 19 s left become 12, the music's pitch 1.5, and the second note's pad lights.
            var faster = Game.Screen(screens, "slider");
            Assert.Equal("12", Game.Remaining(faster));
            Assert.Contains("\nPitch 1.5\n", faster);
            Assert.Contains("\nLit K3 ", faster);
            Assert.DoesNotContain("Menubar_", Game.Screen(screens, "click \"Textures/Menu-icon\"", 1));
            // Guide off, then Exit: the instrument menu; the next play, on the classic guitar, keeps the tempo and the guide off.
            Assert.Contains("Box \"Choose your instrument\"", Game.Screen(screens, "press Menubar_Exit"));
            var next = screens.Last();
            Assert.Contains("Image Convas_Game_BG Convas_Game_BG_Classic", next);
            Assert.Contains("Slider Menubar_Tempocreditslider 1.5", next);
            Assert.Contains("Toggle Menubar_Guideline off", next);
            Assert.Equal("13", Game.Remaining(next));
        }
    }
}
