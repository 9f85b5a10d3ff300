namespace BLL
{
	/// <summary>
	/// The data files that PathManager places (all under PathManagerDirectories.Data).
	/// </summary>
	public enum PathManagerFiles
	{
		Bundles,
		Leaderboard_Local,
		Data_Game,
	}
}
