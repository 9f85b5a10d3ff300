/*
 * Serializable pitch with step, alter, octave, fret, string and instrument id. It also holds a
 * device object name and a list of hit objects, both kept out of JSON.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using YourBand.Shared;
using BLL;
using Newtonsoft.Json;
using Shared;


namespace BLL
{
	[DataContract]
	public class PitchDescriptor
	{
		/// <summary>
		/// The backing list starts empty, so _HittedObjects is not null unless it is set to null.
		/// </summary>
		private List<HittedObject> __HittedObjects = new List<HittedObject>();

		public PitchDescriptor()
		{
		}

		[DataMember]
		public string Step { get; set; }
		[DataMember]
		public float Alter { get; set; }
		[DataMember]
		public int Octave { get; set; }
		[DataMember]
		public int Technical_Fret { get; set; }
		[DataMember]
		public int Technical_String { get; set; }
		[DataMember]
		public string Instrument_Id { get; set; }

		/// <summary>
		/// NoteDescriptor.IsEmptyPitch treats a null or empty name as an empty pitch.
		/// </summary>
		[JsonIgnore]
		public string _DeviceObject_Name { get; set; }
		
		[JsonIgnore]
		public List<HittedObject> _HittedObjects { get { return __HittedObjects; } set { __HittedObjects = value; } }
	}

	
}
