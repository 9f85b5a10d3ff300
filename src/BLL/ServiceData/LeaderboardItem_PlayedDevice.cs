/*
 * Serializable device id paired with user text, held in
 * Service_Data_LeaderboardItem.PlayedDevices.
 */
using System.Runtime.Serialization;
using YourBand.Shared;

namespace BLL.ServiceData
{
	[DataContract]
	public class LeaderboardItem_PlayedDevice
	{
		public LeaderboardItem_PlayedDevice()
		{
		}

		[DataMember]
		public int DeviceId { get; set; }
		[DataMember]
		public string User_Text { get; set; }
	}
}
