/*
 * Play options whose tempo credit and guide flag are serialized; Other_Devices pairs ints with UI
 * Toggle controls and is kept out of JSON.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine.UI;
using YourBand.Shared;
using Skywave.DataStructure;
using Shared;
using Newtonsoft.Json;

namespace BLL
{
	[DataContract]
	class PlayGame_Option
	{
		public PlayGame_Option()
		{
		}

		[DataMember]
		public float TempoCredit { get; set; }
		[DataMember]
		public bool IsGuideEnabled { get; set; }
		[JsonIgnore]
		public List<Pair<int, Toggle>> Other_Devices { get; set; }
	}
}
