using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace YourBand.Tests
{
    /// <summary>A run of the player as its users start it: a data folder, typed commands in, the printed screens out.</summary>
    public sealed class Game
    {
        /// <summary>The folder whose "pd" child is the persistent data path; the game keeps its files in "Your Band" beside it.</summary>
        public string Root { get; } = Directory.CreateTempSubdirectory("yourband").FullName;
        /// <summary>The environment of the player; the game's hosts point at a closed local port unless a test starts the server.</summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>
        {
            { "GAME_WEBAPI_URL", "http://127.0.0.1:1/" },
            { "GAME_DOWNLOADS_URL", "http://127.0.0.1:1" },
        };

        public string DataFile(string name) => Path.Combine(Root, "Your Band", "Data", name);

        /// <summary>The PlayerPrefs file in the persistent data path.</summary>
        public string PrefsFile => Path.Combine(Root, "pd", "PlayerPrefs.txt");

        /// <summary>The repository's root folder.</summary>
        public static string Repo => Path.GetDirectoryName(Here());

        static string Here([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        /// <summary>
        /// Starts as a returning player: English chosen, the first-run tutorial done, these PlayerPrefs ints, the device id
        /// if one is given, and a tempo other than 1 saved in the play options.
        /// </summary>
        public Game Returning(string ints = "", string device = null, double tempo = 1)
        {
            var strings = new List<string>();
            if (device != null) strings.Add("\"DeviceUniqueId\":\"" + device + "\"");
            if (tempo != 1) strings.Add("\"GamePlayOption\":\"{\\\"TempoCredit\\\":" + tempo.ToString(CultureInfo.InvariantCulture) + ",\\\"IsGuideEnabled\\\":true}\"");
            Directory.CreateDirectory(Path.Combine(Root, "pd"));
            File.WriteAllText(PrefsFile, "{\"Ints\":{\"First_Time\":1,\"LanguageId\":1" + ints + "},\"Strings\":{" + string.Join(",", strings) + "}}");
            return this;
        }

        /// <summary>Starts the player, types the commands and quits; returns everything it printed.</summary>
        public string Run(params string[] commands) => RunLive(commands);

        /// <summary>
        /// As Run, but types each command once the screen of the one before is printed, as a person does, so that
        /// real time passes for the network; "until TEXT" types "wait 0.1" (50 ms apart) until the last screen shows TEXT (60 s at most);
        /// an Action runs in the test between two commands; a Func&lt;bool&gt; types "wait 0.1" until it is true (60 s at most).
        /// </summary>
        public string RunLive(params object[] commands)
        {
            var start = new ProcessStartInfo("dotnet", "exec \"" + typeof(Player.Program).Assembly.Location + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Root,
            };
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(Root, "pd");
            foreach (var s in Settings) start.Environment[s.Key] = s.Value;
            var output = new System.Text.StringBuilder();
            int screens = 0, expected = 1;
            using (var p = Process.Start(start))
            {
                p.OutputDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); if (e.Data?.StartsWith("---- screen") == true) screens++; } };
                p.BeginOutputReadLine();
                Func<string, string> type = c =>
                {
                    int from;
                    lock (output) from = output.Length;
                    if (c != null && !p.HasExited) { expected++; p.StandardInput.WriteLine(c); }
                    for (int seen = -1; ; System.Threading.Thread.Sleep(30))
                        lock (output)
                        {
                            if ((screens >= expected && seen == output.Length) || p.HasExited) return output.ToString(from, output.Length - from);
                            seen = output.Length; // the screen is whole once no line came for 30 ms
                        }
                };
                string last = type(null);
                foreach (var c in commands)
                {
                    if (c is Action act) act();
                    else if (c is Func<bool> until) for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 60000 && !until();) last = type("wait 0.1");
                    else if (!((string)c).StartsWith("until ")) last = type((string)c);
                    else for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 60000 && !last.Contains(((string)c).Substring(6)); System.Threading.Thread.Sleep(50)) last = type("wait 0.1");
                }
                if (!p.HasExited) p.StandardInput.WriteLine("quit");
                Assert.True(p.WaitForExit(120000), "the player did not end");
                p.WaitForExit();
                lock (output) return output.ToString();
            }
        }

        /// <summary>
        /// Runs these players' scripts at the same time, each RunLive on its own thread (so each one's frames run while
        /// the others' do), and returns their outputs in order. Scripts wait for one another with shared flags: an Action
        /// that sets one, a Func&lt;bool&gt; that waits for it.
        /// </summary>
        public static string[] Together(params Func<string>[] runs)
        {
            var tasks = runs.Select(r => System.Threading.Tasks.Task.Factory.StartNew(r, System.Threading.Tasks.TaskCreationOptions.LongRunning)).ToArray();
            System.Threading.Tasks.Task.WaitAll(tasks);
            return tasks.Select(t => t.Result).ToArray();
        }

        /// <summary>The screens printed, each beginning with the command that led to it.</summary>
        public static string[] Screens(string output) => output.Split("\n> ").Where(s => !s.StartsWith("quit")).ToArray();

        /// <summary>The last screen printed.</summary>
        public static string Last(string output) => output.Substring(output.LastIndexOf("---- screen", StringComparison.Ordinal));

        /// <summary>The nth screen (from 0) whose command begins so.</summary>
        public static string Screen(string[] screens, string command, int nth = 0) => screens.Where(s => s.StartsWith(command)).ElementAt(nth);

        /// <summary>The index of the first control on a screen whose line holds all the given words.</summary>
        public static string Control(string screen, params string[] words) =>
            screen.Split('\n').Where(l => l.StartsWith("#") && words.All(l.Contains)).Select(l => l.Substring(0, l.IndexOf(' '))).First();

        /// <summary>The seconds left, as the round clock at the top shows them (the box drawn over its shadow).</summary>
        public static string Remaining(string screen)
        {
            var lines = screen.Split('\n');
            return lines[Array.FindIndex(lines, l => l.Contains("Texture \"Textures/circle-shadow\"")) + 1].Split('"')[1];
        }

        /// <summary>A part of song 1 from its descriptor: each note, its start and its end on the song clock (notes follow
        /// the 3 s count-in; a whole note lasts 240/tempo s).</summary>
        public static List<(JsonElement Note, double Start, double End)> Notes(string descriptor)
        {
            var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(Repo, "src", "Resources", "Bundle", "1", descriptor + ".json"))).RootElement;
            double whole = 240 / json.GetProperty("Tempo").GetDouble(), start = 3;
            var notes = new List<(JsonElement, double, double)>();
            foreach (var note in json.GetProperty("Notes").EnumerateArray())
                notes.Add((note, start, start += whole * note.GetProperty("Note_Length").GetDouble()));
            return notes;
        }
    }

    /// <summary>
    /// Commands put at times of the song clock, from the count-in's 1 on (it turns to 2 at 1 s, "until" looks every 0.1 s,
    /// then a second passes): a command other than wait runs the player's 10 frames of 1/30 s and a touch takes hold in the first.
    /// </summary>
    public sealed class Timed
    {
        const double FRAME = 1 / 30.0, COMMAND_SECONDS = 10 * FRAME;
        public readonly List<string> Commands = new List<string> { "until Box \"2\"", "wait 1" };
        double _Clock = 2.05;

        public void At(double time, string command)
        {
            int frames = (int)Math.Round((time - FRAME - _Clock) / FRAME);
            if (frames > 0) Commands.Add("wait " + (frames * FRAME - 0.001).ToString("0.####", CultureInfo.InvariantCulture));
            Commands.Add(command);
            _Clock += Math.Max(frames, 0) * FRAME + COMMAND_SECONDS;
        }
    }
}
