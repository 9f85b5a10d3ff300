using System;
using UnityEngine;

namespace BLL
{
	/// <summary>
	/// The light guide of one note: its light and colours, its state, and the key that holds it.
	/// </summary>
	public class GuideDescriptor
	{
		public GuideDescriptor()
		{
			HittedDeviceObject_FirstTimeHitRemoved = -1;
		}

		public int Note_Index { get; set; }
		public NoteDescriptor Note { get; set; }

		public Light Light { get; set; }
		public Color Light_Color_Start { get; set; }
		public Color Light_Color_End { get; set; }
		/// <summary>
		/// The layers of the note's keys, the culling mask of the light.
		/// </summary>
		public int Light_Mask { get; set; }

		public GuideDescriptorStates State { get; set; }
		public Func<float> Increasing_Time_StartFromZero { get; set; }
		public Func<float> Decreasing_Time_StartFromZero { get; set; }

		/// <summary>
		/// The guides of the two notes before this one.
		/// </summary>
		public GuideDescriptor Guide_Before_1 { get; set; }
		public GuideDescriptor Guide_Before_2 { get; set; }

		public bool IsScoreCalculated { get; set; }
		public bool IsCausedMute { get; set; }

		/// <summary>
		/// The key that holds the guide now; null when none.
		/// </summary>
		public Shared.BaseDeviceObject HittedDeviceObject { get; private set; }
		/// <summary>
		/// Song time of the first release of a key that held the guide; -1 until then.
		/// </summary>
		public float HittedDeviceObject_FirstTimeHitRemoved { get; private set; }
		/// <summary>
		/// True once a key has held the guide.
		/// </summary>
		public bool IsAnyKeyPressedInWholePlayTime { get; private set; }

		/// <summary>
		/// A note with no key to play (no pitch mapped to a key) is a silence.
		/// </summary>
		public bool IsSilence()
		{
			return Note.IsEmptyNote();
		}

		/// <summary>
		/// Shorter than 0.7 s, the length under which a hit counts whole however long it is held.
		/// </summary>
		public bool IsShortNote()
		{
			return Note.Manual_Time_Length < 0.7f;
		}

		/// <summary>
		/// Links the key that now holds the guide, or unlinks it (null) and keeps the first release
		/// time.
		/// </summary>
		public void HittedDeviceObject_Set(Shared.BaseDeviceObject deviceObject, float timePassedFromZero)
		{
			if (deviceObject != null)
			{
				IsAnyKeyPressedInWholePlayTime = true;
			}
			else if (HittedDeviceObject != null && HittedDeviceObject_FirstTimeHitRemoved == -1)
			{
				HittedDeviceObject_FirstTimeHitRemoved = timePassedFromZero;
			}
			HittedDeviceObject = deviceObject;
		}
	}
}
