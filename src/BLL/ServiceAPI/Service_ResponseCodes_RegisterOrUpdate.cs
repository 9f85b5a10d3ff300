namespace BLL.ServiceAPI
{
	/// <summary>
	/// RegisterOrUpdate_Return.ResponseCode values; the numbers are the server's.
	/// </summary>
	public enum Service_ResponseCodes_RegisterOrUpdate
	{
		Success = 1,
		GamerTagExists = 2,
		CorporateLogin_RegisterSuccess_NeedsToConfirm = 3,
		CorporateLogin_EmailExists = 4,
		CorporateLogin_IncorrectUserPass = 5,
		CorporateLogin_NotConfirmed = 6,
	}
}
