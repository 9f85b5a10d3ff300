/*
 * Carries a scene to load along with a device type and a device id.
 */
using YourBand.Shared;

namespace BLL
{
	public class PlaySettings
	{
		public PlaySettings()
		{
		}

		public Scenes Scene_To_Load { get; set; }
		public string Device_Type { get; set; }
		public int Device_Id { get; set; }
	}
}
