using System;
using System.Collections.Generic;
using BLL.ServiceData;

namespace BLL
{
	public class Service_Data_LeaderboardItem : IEquatable<Service_Data_LeaderboardItem>
	{
		public Service_Data_LeaderboardItem()
		{
			
		}

		public string UniqueId { get; set; }
		public int BundleId { get; set; }
		public string Text { get; set; }
		public long RowN { get; set; }
		public double Value { get; set; }
		public long RankN { get; set; }
		[Obsolete("Use PlayedDevices")]
		public List<int> PlayedDeviceIds { get; set; }
		public List<LeaderboardItem_PlayedDevice> PlayedDevices { get; set; }

		/// <summary>
		/// Equality and the hash code use UniqueId alone and throw if this item's UniqueId or other is null.
		/// </summary>
		public bool Equals(Service_Data_LeaderboardItem other)
		{
			return UniqueId.Equals(other.UniqueId);
		}

		public override int GetHashCode()
		{
			return UniqueId.GetHashCode();
		}
	}

	
}
