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
            string first = _Game.Run("click \"LanguagePacks/2/Thumb\"");
            Assert.Contains("Window \"Select Language\"", first);
            Assert.DoesNotContain("Select Language", Game.Last(first));

            string next = _Game.Run();
            Assert.DoesNotContain("Select Language", next);
            Assert.Contains("تنها یا با گروهت بنواز", next);
        }
    }
}
