using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BLL
{
	/// <summary>
	/// One language pack, read from Resources/LanguagePacks/{Id}/LanguagePack: the texts by
	/// Language_Strings name and the factor applied to font sizes.
	/// </summary>
	[DataContract]
	public class LanguagePack
	{
		public LanguagePack()
		{
		}

		[DataMember]
		public Int32 Id { get; set; }

		[DataMember]
		public Single FontSize_Factor { get; set; }

		[DataMember]
		public Dictionary<String, String> Strings { get; set; }
	}
}
