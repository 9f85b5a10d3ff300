using System.Collections.Generic;
using BLL.ServiceAPI;

namespace BLL
{
	/// <summary>
	/// The game data kept between runs (Data/Data_Game.json, through DataManager).
	/// </summary>
	public class Data_Game
	{
		public Data_Game()
		{
		}

		public List<Feedback_Exception> Feedback_Exceptions { get; set; }
		/// <summary>
		/// Score saves that did not reach the server; DataManager sends them again.
		/// </summary>
		public List<Service_API_Leaderboard_Save_Arg> Leaderboard_Online_ToSend { get; set; }
		/// <summary>
		/// null when nobody is logged in.
		/// </summary>
		public RegisterOrUpdate_Arg LoggedIn_User { get; set; }
	}
}
