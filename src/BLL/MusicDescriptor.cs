/*
 * Serializable piece of music with text, tempo and notes; Notes_Fixed is left out of data-contract
 * serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using YourBand.Shared;
using Shared;
using Newtonsoft.Json;

namespace BLL
{
	[DataContract]
	public class MusicDescriptor
	{
		public MusicDescriptor()
		{
		}

		[DataMember]
		public string Text { get; set; }
		[DataMember]
		public List<NoteDescriptor> Notes { get; set; }
		[DataMember]
		public float Tempo { get; set; }
		[IgnoreDataMember]
		public List<NoteDescriptor> Notes_Fixed { get; set; }
	}
}
