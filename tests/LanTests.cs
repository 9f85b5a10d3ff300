using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace YourBand.Tests
{
    /// <summary>
    /// A band on one machine: each player a process of its own with its own data folder, discovery and sockets on
    /// 127.0.0.1, song 1. Scripts run together (Game.Together) and wait for one another through shared flags.
    /// </summary>
    public class LanTests
    {
        /// <summary>A returning player on the loopback interface; a tempo other than 1 is saved in its play options.</summary>
        static Game Player(double tempo = 1)
        {
            var game = new Game().Returning(tempo: tempo);
            game.Settings["SOCKETS_MULTICAST_INTERFACE"] = "127.0.0.1";
            return game;
        }

        /// <summary>Multiplayer, Host or Join, song 1, then the commands that follow (the instrument: #0 keyboard, #2 drum, #4 host only).</summary>
        static object[] Band(string role, params object[] then) => new object[] { "click #1", "click \"" + role + "\"", "click \"First Steps\"" }.Concat(then).ToArray();

        static Func<bool> Waits(ManualResetEventSlim flag) => () => flag.IsSet;

        const string COUNT_IN_2 = "until Box \"2\" [0,0 1920x1080]";

        [Fact]
        public void HostWithThePiano_ClientWithTheDrumFoundByDiscovery_PlayInTime_AndBothEndOnTheBandResult()
        {
            // The host saves tempo 1.5 (13 s of song instead of 20), the client 0.5 (40 s). Both wait in real time once
            // the song starts. The client hits the first note (K5, song clock 3 to 3.67) once its guide is there, misses
            // the next ones (the second ends at 4.33), then touches K8, a pad the song never uses (at about 6.5).
            var joined = new ManualResetEventSlim();
            var outputs = Game.Together(
                () => Player(1.5).RunLive(Band("Host", "click #0", "until Box \"Drum\"", Waits(joined), "click \"Start\"", "wait 3.1", "wait 2.4", "wait 3",
                    "wait 8", "until Drum:", "wait 2", "type #5 Duo", "click \"OK\"")),
                () => Player(0.5).RunLive(Band("Join", "click #2", "until Waiting for the host to start", (Action)joined.Set, "until Box \"3\" [0,0",
                    "wait 3.1", "touch K5", "touch", "wait 2.7", "touch K8", "touch", "wait 8", "until Keyboard:", "wait 2")));
            string host = outputs[0], client = outputs[1];

            Assert.Contains("Others can join at: 127.0.0.1", host);
            Assert.Contains("Multiplayer Client AutoSearch | Found | 127.0.0.1 | 28000", client);
            Assert.Contains("Connected. Waiting for the host to start", client);
            Assert.Contains("Texture \"Textures/Drum_Light\"", host);
            // The client's clock follows the host's: 13 s left at the start, as the host's tempo gives (its own, 40).
            Assert.Matches("Box \"1[23]\" \\[910,21", Game.Screens(client).First(s => s.StartsWith("wait 3.1")));
            // The drum track plays on the host until the client's miss mutes it; the wrong pad then sounds there.
            var hs = Game.Screens(host);
            string music = hs.First(s => s.StartsWith("wait 3.1")), missed = hs.First(s => s.StartsWith("wait 2.4")), wrong = hs.First(s => s.StartsWith("wait 3\n"));
            Assert.Matches("Sound Music_Backing .*Music_Drum 1", music);
            Assert.Contains("Sound Music_Backing", missed);
            Assert.DoesNotContain("Music_Drum", missed);
            Assert.DoesNotContain(" K8 1", missed);
            Assert.Contains(" K8 1", wrong);
            // Both results list both players' scores; only the host names the band.
            Assert.Matches("Label \"Your score: 0\\\\n\\\\nDrum:[1-9]", host);
            Assert.Matches("Label \"Your score: [1-9][0-9]*\\\\n\\\\nKeyboard:0", client);
            Assert.DoesNotContain("Band name", client);
            Assert.Contains("Sending your band's score", Game.Last(host));
        }

        [Fact]
        public void AfterTheSearchRunsOut_TypingTheHostsAddressJoins_AndTheHostLeaving_TakesTheClientBackToTheInstruments()
        {
            var searchOver = new ManualResetEventSlim();
            var hostReady = new ManualResetEventSlim();
            var joined = new ManualResetEventSlim();
            var outputs = Game.Together(
                () => Player().RunLive(Band("Host", "wait 8", Waits(searchOver), "click #0", "until Button \"Start\"", (Action)hostReady.Set, "until Box \"Drum\"",
                    Waits(joined), "key Escape")),
                () => Player().RunLive(Band("Join", "click #2", "wait 14", "until No host found", (Action)searchOver.Set, Waits(hostReady),
                    "type #4 127.0.0.1", "click \"Connect\"", "until Waiting for the host to start", (Action)joined.Set, "until Choose your instrument")));
            string host = outputs[0], client = outputs[1];

            Assert.DoesNotContain("AutoSearch | Found", client);
            Assert.Contains("Multiplayer Client ManualConnect | Start | 127.0.0.1", client);
            Assert.Contains("Box \"Drum\"", host);
            Assert.Contains("Box \"Choose your instrument\"", Game.Last(client));
        }

        [Fact]
        public void AClientChoosingTheHostsInstrument_IsRefused_AndGoesBack()
        {
            var back = new ManualResetEventSlim();
            var outputs = Game.Together(
                () => Player().RunLive(Band("Host", "click #0", "until Button \"Start\"", Waits(back))),
                () => Player().RunLive(Band("Join", "click #0", "until Button \"Back\"", "click \"Back\"", "until Choose your instrument", (Action)back.Set)));
            string host = outputs[0], client = outputs[1];

            Assert.Contains("The host refused: that instrument is taken or the host plays another song.", client);
            Assert.Contains("Box \"Choose your instrument\"", Game.Last(client));
            Assert.Single(Game.Last(host).Split('\n'), l => l.Contains("Box \"Keyboard\""));
        }

        [Fact]
        public void AHostOnly_ShowsTheTimeLeft_AndTheBandResultReachesEveryMember()
        {
            var outputs = Game.Together(
                () => Player(1.5).RunLive(Band("Host", "click #4", "until Box \"Keyboard\"", "until Box \"Drum\"", "click \"Start\"", "wait 6", "wait 9", "until Drum:", "wait 4")),
                () => Player().RunLive(Band("Join", "click #0", COUNT_IN_2, "wait 14", "until Drum:", "wait 1")),
                () => Player().RunLive(Band("Join", "click #2", COUNT_IN_2, "wait 14", "until Keyboard:", "wait 1")));
            string host = outputs[0];

            var hs = Game.Screens(host);
            // 13 s of song at tempo 1.5 and the 3 s count-in.
            Assert.Matches("Box \"00:1[56]\" \\[400,5", hs.First(s => s.StartsWith("click \"Start\"")));
            Assert.Matches("Box \"00:(09|10)\" \\[400,5", hs.First(s => s.StartsWith("wait 6")));
            Assert.DoesNotContain("Label \"Score:", host);
            Assert.Matches("Label \"(Keyboard|Drum):0\\\\n\\\\n(Keyboard|Drum):0", host);
            Assert.Matches("Label \"Your score: 0\\\\n\\\\nDrum:0", outputs[1]);
            Assert.Matches("Label \"Your score: 0\\\\n\\\\nKeyboard:0", outputs[2]);
        }
    }
}
