/*
 * Request and response types for saving a leaderboard result. The request carries a BandResult, a
 * unique id, an optional bundle id and the requester's device unique id and user id. The response
 * returns leaderboard items, whose equality uses UniqueId alone, together with best records.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BLL.ServiceAPI;
using BLL.ServiceData;
using YourBand.Shared;


namespace BLL 
{
	[DataContract]
	public class Service_API_Leaderboard_Save_Arg : Cloud_DataItem
	{
		public Service_API_Leaderboard_Save_Arg()
		{

		}

	
		[DataMember]
		public BandResult BandResult { get; set; }

		[DataMember]
		public string UniqueId { get; set; }
		/// <summary>
		/// Nullable, so a request can leave the bundle id unset.
		/// </summary>
		[DataMember]
		public int? BundleId { get; set; }

		[DataMember]
		public string Requester_DeviceUniqueId { get; set; }
		[DataMember]
		public string Requester_UserId { get; set; }
	}

	[DataContract]
	public class Service_API_Leaderboard_Save_Return
	{
		public Service_API_Leaderboard_Save_Return()
		{

		}


		[DataMember]
		public List<Service_Data_LeaderboardItem> Leaderboard { get; set; }

		[DataMember]
		public List<Leaderboard_Record> BestRecords { get; set; }
	}
}
