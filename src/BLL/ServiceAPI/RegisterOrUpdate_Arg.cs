/*
 * Serializable register-or-update request derived from Cloud_DataItem, holding user and provider
 * ids and texts, an email, an int provider code and optional CorporateLoginData. The Response_*
 * and custom-login members belong to the same contract, and RegisterOrUpdate_Return reuses this
 * type as its Data.
 */
using System.Runtime.Serialization;
using YourBand.Shared;
using BLL.ServiceData;

namespace BLL.ServiceAPI
{
	[DataContract]
	public class RegisterOrUpdate_Arg : Cloud_DataItem
	{
		public RegisterOrUpdate_Arg()
		{

		}


		[DataMember]
		public string id { get; set; }

		[DataMember]
		public string id_provider { get; set; }

		[DataMember]
		public string Text { get; set; }

		[DataMember]
		public string Text_Provider { get; set; }


		[DataMember]
		public int Provider { get; set; }

		[DataMember]
		public string Email { get; set; }

		[DataMember]
		public CorporateLoginData CorporateLoginData { get; set; }


		/// <summary>
		/// The picture bytes travel inside the same serialized object as the text fields.
		/// </summary>
		[DataMember]
		public byte[] Response_PictureBytes { get; set; }
		[DataMember]
		public string Response_CustomLogin_Id { get; set; }
		[DataMember]
		public string Response_CustomLogin_Token { get; set; }

		[DataMember]
		public string _CustomLogin_UserId { get; set; }
		[DataMember]
		public string _CustomLogin_Token { get; set; }
		[DataMember]
		public string Request_UniqueId { get; set; }
	}
}
