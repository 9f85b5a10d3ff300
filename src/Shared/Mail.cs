using System;
using UnityEngine;

namespace YourBand.Shared
{
	public static class Mail
	{
		/// <summary>
		/// Opens the mail client with a new message through a mailto: URL.
		/// </summary>
		public static void Send(string to, string subject, string body)
		{
			Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}", to, Uri.EscapeDataString(subject ?? string.Empty), Uri.EscapeDataString(body ?? string.Empty)));
		}
	}
}
