using System.IO;
using System.Linq;
using Xunit;

namespace YourBand.Tests
{
    /// <summary>The first-run tutorial, through the player's menus and Device_Piano scene with no server running.</summary>
    public class TutorialTests
    {
        readonly Game _Game = new Game();

        [Fact]
        public void TutorialFromTheOptions_LeadsToThePiano_WaitsForContinueK5AndK3_AtTempo1_ThenSetsFirstTimeAndEnablesTheMenu()
        {
            // A returning player who plays at tempo x1.5 asks for the tutorial again.
            _Game.Returning(tempo: 1.5);
            var screens = Game.Screens(_Game.RunLive("click \"Textures/about-icon\"", "click \"How to play\"", "click \"Play the tutorial\"",
                "click #0", "click \"First Steps\"", "click #2", "click #0", "wait 6", "click \"Continue\"", "wait 1", "click \"Continue\"",
                "touch K1", "touch", "wait 1", "touch K1", "touch K5", "touch", "touch K5", "touch", "wait 1", "touch K3", "touch", "touch K3", "touch",
                "wait 1", "click \"Continue\"", "wait 1"));

            // The play-mode menu: the arrow and hint at Single, nothing else; the song list holds song 1 alone; the
            // instrument menu takes the keyboard alone.
            var playMode = Game.Screen(screens, "click \"Play the tutorial\"");
            Assert.Contains("Label \"Touch Single to play alone\"", playMode);
            Assert.Contains("Image HowTo_Arrow at ", playMode);
            Assert.DoesNotContain("Textures/about-icon", playMode);
            Assert.Contains("Label \"Choose a song\"", Game.Screen(screens, "click #0"));
            Assert.DoesNotContain("International", Game.Screen(screens, "click #0"));
            Assert.Contains("Label \"Choose the keyboard\"", Game.Screen(screens, "click \"First Steps\""));
            Assert.Contains("Box \"Choose your instrument\"", Game.Screen(screens, "click #2"));

            // The piano: the clock stops at each step; Continue turns the boards, then any key, K5 twice and K3 twice go on.
            Assert.Contains("Label \"Welcome to Your Band!", Game.Screen(screens, "wait 6"));
            Assert.Contains("Label \"The bars falling", Game.Screen(screens, "click \"Continue\""));
            Assert.Contains("Label \"Now touch the lit key", Game.Screen(screens, "click \"Continue\"", 1));
            var waitK5 = Game.Screen(screens, "wait 1", 1);
            Assert.Contains("\nLit K5 ", waitK5);
            Assert.Equal(Game.Remaining(waitK5), Game.Remaining(Game.Screen(screens, "touch K1", 1)));
            Assert.DoesNotContain("Pitch", string.Concat(screens));
            Assert.Contains("\nLit K3 ", Game.Screen(screens, "wait 1", 2));
            var end = Game.Screen(screens, "wait 1", 3);
            Assert.Contains("Label \"Well done!", end);
            Assert.Contains("Button \"Continue\"", end);

            // Continue at the end: the play-mode menu with all its buttons, First_Time set, the player's tempo kept.
            Assert.Contains("Textures/about-icon", screens.Last());
            Assert.DoesNotContain("Touch Single to play alone", screens.Last());
            var prefs = File.ReadAllText(_Game.PrefsFile);
            Assert.Contains("\"First_Time\":1", prefs);
            Assert.Contains("1.5", prefs);
        }
    }
}
