using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The start: does Unity's player part. Builds the scene the game asks for, runs frames, takes typed
    /// commands from standard input and prints the screen after each.
    /// </summary>
    public static class Program
    {
        /// <summary>Frames run after each command, so the game reacts before the screen is printed.</summary>
        const int FRAMES_PER_COMMAND = 10;

        public static int Main(string[] args)
        {
            Start();
            Print(Console.Out);
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("//")) continue;
                Console.WriteLine("> " + line);
                if (line == "quit") break;
                try
                {
                    Run(line);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("! " + ex.Message);
                }
                Print(Console.Out);
            }
            // Unity's player saves PlayerPrefs when the application ends.
            PlayerPrefs.Save();
            // The game's own threads (LAN discovery, sockets) end with the application, as in Unity's player.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>Loads Menu_Main as the first scene, the way the built game starts.</summary>
        public static void Start()
        {
            EngineHost.SceneLoader = name =>
            {
                lock (EngineHost.LogLines)
                    EngineHost.LogLines.Add(SceneBuilder.Build(name) ? "Scene " + name : "Scene not built by the player: " + name);
            };
            SceneBuilder.Build("Menu_Main");
            Frames(FRAMES_PER_COMMAND);
        }

        /// <summary>Runs frames at the pace of real time, so the network's answers arrive as they would in a run.</summary>
        public static void Frames(int count)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
            {
                EngineHost.Frame();
                int ahead = (int)((i + 1) * EngineHost.FrameStep * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) System.Threading.Thread.Sleep(ahead);
            }
        }

        /// <summary>Runs one typed command, then frames.</summary>
        public static void Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1) : "";
            int frames = FRAMES_PER_COMMAND;
            switch (words[0])
            {
                case "click":
                    if (words[1].StartsWith("#") || words[1].StartsWith("\""))
                    {
                        var c = words[1].StartsWith("#") ? ControlAt(words[1]) : ControlWith(rest.Trim('"'));
                        EngineHost.Click(c.Rect.x + c.Rect.width / 2, c.Rect.y + c.Rect.height / 2);
                    }
                    else EngineHost.Click(Float(words[1]), Float(words[2]));
                    break;
                case "type":
                    EngineHost.Type(Index(words[1]), words.Length > 2 ? rest.Substring(rest.IndexOf(' ') + 1) : "");
                    break;
                case "press":
                    Press(Find(rest));
                    break;
                case "slider":
                    Find(words[1]).GetComponent<UnityEngine.UI.Slider>().value = Float(words[2]);
                    break;
                case "touch":
                    EngineHost.Touch(words.Skip(1).Select(TouchPoint).ToArray());
                    break;
                case "key":
                    EngineHost.KeyUp((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                    break;
                case "wait":
                    frames = Math.Max(1, (int)Math.Ceiling(Float(words[1]) / EngineHost.FrameStep));
                    break;
                case "screen":
                    frames = 0;
                    break;
                default:
                    throw new ArgumentException("unknown command: " + words[0]);
            }
            Frames(frames);
        }

        static void Press(GameObject go)
        {
            var toggle = go.GetComponent<UnityEngine.UI.Toggle>();
            if (toggle != null) { toggle.isOn = !toggle.isOn; return; }
            go.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }

        static Vector2 TouchPoint(string word)
        {
            if (word.Contains(','))
            {
                var xy = word.Split(',');
                return new Vector2(Float(xy[0]), Float(xy[1]));
            }
            return SceneBuilder.ScreenPoint(Find(word));
        }

        static GameObject Find(string name)
        {
            return GameObject.Find(name) ?? throw new ArgumentException("no active object " + name);
        }

        static int Index(string word) => int.Parse(word.TrimStart('#'));

        static GuiControl ControlAt(string word)
        {
            int i = Index(word);
            if (i < 0 || i >= EngineHost.Controls.Count) throw new ArgumentException("no control " + word);
            return EngineHost.Controls[i];
        }

        /// <summary>The first shown control of the last frame with this text.</summary>
        static GuiControl ControlWith(string text)
        {
            return EngineHost.Controls.FirstOrDefault(c => !c.Clipped && c.Text == text) ?? throw new ArgumentException("no control \"" + text + "\"");
        }

        static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        static int _LogShown, _UrlShown;

        /// <summary>Prints the screen: the last frame's IMGUI controls, the visible uGUI parts, and what is new in the logs.</summary>
        public static void Print(TextWriter o)
        {
            o.WriteLine("---- screen " + SceneBuilder.Current + " t=" + Time.time.ToString("0.00", CultureInfo.InvariantCulture));
            for (int i = 0; i < EngineHost.Controls.Count; i++)
            {
                var c = EngineHost.Controls[i];
                o.WriteLine(string.Format(CultureInfo.InvariantCulture, "#{0} {1} \"{2}\" [{3:0},{4:0} {5:0}x{6:0}]", i, c.Kind, c.Text?.Replace("\r", "").Replace("\n", "\\n"), c.Rect.x, c.Rect.y, c.Rect.width, c.Rect.height));
            }
            foreach (var line in SceneBuilder.Describe()) o.WriteLine(line);
            for (; _UrlShown < EngineHost.OpenedUrls.Count; _UrlShown++) o.WriteLine("URL " + EngineHost.OpenedUrls[_UrlShown]);
            lock (EngineHost.LogLines)
                for (; _LogShown < EngineHost.LogLines.Count; _LogShown++) o.WriteLine("LOG " + EngineHost.LogLines[_LogShown]);
        }
    }
}
