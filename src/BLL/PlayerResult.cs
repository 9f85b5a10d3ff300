/*
 * Serializable result for one player, linking user id, user text, device unique id and a local
 * flag to a BundleResult.
 */
using System.Runtime.Serialization;

namespace BLL
{
	[DataContract]
	public class PlayerResult
	{
		public PlayerResult()
		{

		}


		[DataMember]
		public string UserId { get; set; }
		[DataMember]
		public string UserText { get; set; }
		[DataMember]
		public string DeviceUniqueId { get; set; }
		[DataMember]
		public bool IsLocal { get; set; }

		[DataMember]
		public BundleResult BundleResult { get; set; }
	}
}
