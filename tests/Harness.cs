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
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        public string DataFile(string name) => Path.Combine(Root, "Your Band", "Data", name);

        /// <summary>Starts the player, types the commands and quits; returns everything it printed.</summary>
        public string Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", "exec \"" + typeof(Player.Program).Assembly.Location + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Root,
            };
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(Root, "pd");
            foreach (var s in Settings) start.Environment[s.Key] = s.Value;
            using (var p = Process.Start(start))
            {
                var output = p.StandardOutput.ReadToEndAsync();
                foreach (var c in commands) p.StandardInput.WriteLine(c);
                p.StandardInput.WriteLine("quit");
                p.StandardInput.Close();
                Assert.True(p.WaitForExit(120000), "the player did not end");
                return output.Result;
            }
        }

        /// <summary>The last screen printed.</summary>
        public static string Last(string output) => output.Substring(output.LastIndexOf("---- screen", StringComparison.Ordinal));

        /// <summary>The index of the first control on a screen whose line holds all the given words.</summary>
        public static string Control(string screen, params string[] words) =>
            screen.Split('\n').Where(l => l.StartsWith("#") && words.All(l.Contains)).Select(l => l.Substring(0, l.IndexOf(' '))).First();
    }
}
