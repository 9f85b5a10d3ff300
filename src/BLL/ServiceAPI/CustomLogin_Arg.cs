/*
 * Username and password payload, derived from Cloud_DataItem.
 */
using System.Xml.Serialization;
using YourBand.Shared;
using BLL.ServiceData;

namespace BLL.ServiceAPI
{
	public class CustomLogin_Arg : Cloud_DataItem
	{
		public CustomLogin_Arg()
			: base()
		{

		}

		public string Username { get; set; }
		public string Password { get; set; }
	}
}
