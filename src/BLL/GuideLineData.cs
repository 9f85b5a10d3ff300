namespace BLL
{
	/// <summary>
	/// One coming note for the device to draw its falling guide lines.
	/// </summary>
	public class GuideLineData
	{
		public GuideLineData()
		{
		}

		public NoteDescriptor Note { get; set; }
		/// <summary>
		/// Seconds a guide line takes to reach its key.
		/// </summary>
		public float TimeLength_Guide { get; set; }
		/// <summary>
		/// Seconds before that in which the line already exists.
		/// </summary>
		public float TimeLength_Guide_Initialize { get; set; }
		public float TimePassed_FromZero { get; set; }
	}
}
