/*
 * Serializable account data with gamertag, password and its confirmation, email and an int
 * language id.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using YourBand.Shared;

namespace BLL.ServiceData 
{
	[DataContract]
	public class CorporateLoginData
	{
		public CorporateLoginData() 
		{
		}

		[DataMember]
		public string Gamertag { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public string PasswordConfirm { get; set; }

		[DataMember]
		public string Email { get; set; }

		[DataMember]
		public int LanguageId { get; set; }
	}
}
