/*
 * Serializable record of a bundle id with its RankN and its value.
 */
using YourBand.Shared;

namespace BLL.ServiceAPI
{
	using System.Runtime.Serialization;
	using BLL.ServiceData;

	[DataContract]
	public class Leaderboard_Record
	{
		public Leaderboard_Record()
		{
		}

		[DataMember]
		public int BundleId { get; set; }

		[DataMember]
		public long RankN { get; set; }

		[DataMember]
		public double Value { get; set; }
	}
}
