/*
 * Serializable notification registration request derived from Cloud_DataItem, carrying a handle, a
 * GCM instance id, a saved registration id, and device and user ids.
 */
using System.Runtime.Serialization;
using YourBand.Shared;

namespace BLL.ServiceAPI
{
	[DataContract]
	public class Notification_Register_Arg : Cloud_DataItem
	{
		public Notification_Register_Arg()
			: base()
		{
		}

		[DataMember]
		public string Handle { get; set; }
		[DataMember]
		public string GCM_InstanceID { get; set; }
		[DataMember]
		public string SavedRegistrationId { get; set; }
		[DataMember]
		public string DeviceId { get; set; }
		[DataMember]
		public string UserId { get; set; }
	}
}
