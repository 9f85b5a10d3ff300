/*
 * Result holding a username and a saved login token.
 */
using System.Xml.Serialization;
using YourBand.Shared;
using BLL.ServiceData;

namespace BLL.ServiceAPI
{
	public class CustomLogin_Return
	{
		public CustomLogin_Return()
		{

		}

		public string Username { get; set; }
		public string SavedLoginToken { get; set; }
	}
}
