/*
 * Records a played device object with its start and end times measured from zero.
 */
using YourBand.Shared;

namespace BLL
{
	public class PlayedNote
	{
		public PlayedNote()
		{
		}

		public Shared.BaseDeviceObject DeviceObject { get; set; }


		public float Time_StartFromZero { get; set; }
		public float Time_EndFromZero { get; set; }
	}
}
