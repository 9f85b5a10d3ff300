using System;

namespace BLL
{
	/// <summary>
	/// A stored exception report, offered to the user for sending by mail.
	/// </summary>
	public class Feedback_Exception
	{
		public Feedback_Exception()
		{
		}

		public string Description { get; set; }
		public DateTime Insert_Date { get; set; }
		public bool IsAskedToSend { get; set; }
		public bool IsSent { get; set; }
	}
}
