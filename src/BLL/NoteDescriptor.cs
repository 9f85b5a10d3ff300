/*
 * Serializable note with pitches, length and chord, plus timing in seconds that is not serialized.
 * A note counts as empty when it has no pitches or when every pitch is empty. A pitch is empty
 * when its device object name is missing or the note lasts under 0.1.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using YourBand.Shared;
using BLL;
using System.Linq;
using Shared;
using UnityEngine;
using Newtonsoft.Json;

namespace BLL
{
	[DataContract]
	public class NoteDescriptor
	{
		public NoteDescriptor()
		{
		}
		
		[DataMember]
		public List<PitchDescriptor> Pitches { get; set; }
		[DataMember]
		public double Note_Length { get; set; }
		[DataMember]
		public ChordDescriptor Chord { get; set; }
		
		[IgnoreDataMember]
		public bool _Tie_IsStart { get; set; }
		[IgnoreDataMember]
		public bool _Tie_IsStop { get; set; }

		public float Manual_Time_StartFromZero { get; set; } // Music'tek zaman başlangıcı
		public float Manual_Time_Length { get; set; }

		/// <summary>
		/// Notes up to 0.7 are capped at 0.35 for the guide line, so 0.5 gives 0.35 and 0.2 stays
		/// 0.2; longer notes keep their length, so 0.8 gives 0.8.
		/// </summary>
		public float Manual_Time_Length_GetForGuideLine()
		{
			float length = 0;
			if (Manual_Time_Length <= 0.7f)
			{
				length = Math.Min(Manual_Time_Length, 0.35f);
			}
			else
			{
				length = Manual_Time_Length;
			}

			return length;
		}

		public double Auto_Time_EndFromZero
		{
			get { return Manual_Time_StartFromZero + Manual_Time_Length; }
			// The setter discards its value, so the end always equals start plus length.
			set { }
		}

		public bool IsEmptyNote()
		{
			if (Pitches == null || Pitches.Count == 0)
			{
				return true;
			}
			return Pitches.All(a1 => IsEmptyPitch(a1));
		}
		public bool IsEmptyPitch(PitchDescriptor pitch)
		{
			const float MinNoteLength = 0.1f;
			bool isEmpty = false;
			var deviceObjectName = pitch._DeviceObject_Name;
			if (string.IsNullOrEmpty(deviceObjectName))
			{
				isEmpty = true;
			}
			else if (Manual_Time_Length < MinNoteLength)
			{
				isEmpty = true;
			}
			return isEmpty;
		}
	}
}
