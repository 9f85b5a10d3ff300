/*
 * Pairs a RegisterOrUpdate_Arg as Data with an int ResponseCode.
 */
using System.Runtime.Serialization;
using YourBand.Shared;
using BLL.ServiceData;

namespace BLL.ServiceAPI
{
	[DataContract]
	public class RegisterOrUpdate_Return
	{
		public RegisterOrUpdate_Return()
		{

		}


		[DataMember]
		public RegisterOrUpdate_Arg Data { get; set; }

		[DataMember]
		public int ResponseCode { get; set; }
	}
}
