namespace BLL
{
	/// <summary>
	/// The game's scenes; the member names are the scene names that are loaded.
	/// </summary>
	public enum Scenes
	{
		Menu_Main,
		Device_Piano,
		Device_Drum,
		Device_Guitar_New,
		Device_HostOnly,
	}
}
