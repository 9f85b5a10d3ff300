using System.Collections.Generic;
using UnityEngine;

namespace BLL
{
	/// <summary>
	/// One press of a device key, from the hit until the finger leaves, with the guides it was
	/// checked against and its score.
	/// </summary>
	public class HittedObject
	{
		public HittedObject()
		{
		}

		public Shared.BaseDeviceObject DeviceObject { get; set; }

		public Vector3 HitPoint_Hitted { get; set; }
		public Vector2 Position_Hitted { get; set; }
		public float TimePassed_FromZero_Hitted { get; set; }

		public List<GuideDescriptor> DescriptorsChecked { get; set; }

		public bool IsHitRemoved { get; set; }
		public Vector2 Position_HitRemoved { get; set; }
		public float TimePassed_FromZero_HitRemoved { get; set; }

		public HittedObjectScoreStates ScoreState { get; set; }
		/// <summary>
		/// 0 to 100, before the device coefficient and ratio.
		/// </summary>
		public float _Score_Raw { get; set; }
	}
}
