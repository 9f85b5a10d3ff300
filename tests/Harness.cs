using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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

        /// <summary>The repository's root folder.</summary>
        public static string Repo => Path.GetDirectoryName(Here());

        static string Here([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        /// <summary>Starts as a returning player: English chosen, the first-run tutorial done, and these PlayerPrefs ints.</summary>
        public Game Returning(string ints = "")
        {
            Directory.CreateDirectory(Path.Combine(Root, "pd"));
            File.WriteAllText(Path.Combine(Root, "pd", "PlayerPrefs.txt"), "{\"Ints\":{\"First_Time\":1,\"LanguageId\":1" + ints + "}}");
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

        /// <summary>The index of the first control on a screen whose line holds all the given words.</summary>
        public static string Control(string screen, params string[] words) =>
            screen.Split('\n').Where(l => l.StartsWith("#") && words.All(l.Contains)).Select(l => l.Substring(0, l.IndexOf(' '))).First();
    }
}
