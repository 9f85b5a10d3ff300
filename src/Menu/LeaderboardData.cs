using System.Collections.Generic;
using BLL;

namespace Menu
{
    /// <summary>
    /// What Menu_Leaderboard shows: the local and online lists (Online is null when offline), the
    /// entry just played and the menu that Back returns to.
    /// </summary>
    public class LeaderboardData
    {
        public LeaderboardData()
        {
        }

        public List<Service_Data_LeaderboardItem> Local { get; set; }
        public List<Service_Data_LeaderboardItem> Online { get; set; }
        public string JustPlayedUniqueId { get; set; }
        public Scene_From BackScene { get; set; }
    }
}
