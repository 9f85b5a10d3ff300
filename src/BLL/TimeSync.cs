/*
 * Serializable time passed since zero with its tempo credit.
 */
using System.Runtime.Serialization;

namespace BLL
{
	[DataContract]
	public class TimeSync
	{
		public TimeSync()
		{
		}

		[DataMember]
		public float TimePassedFromZero { get; set; }
		[DataMember]
		public float TempoCredit { get; set; }
	}
}
