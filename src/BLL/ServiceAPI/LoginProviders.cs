namespace BLL.ServiceAPI
{
	/// <summary>
	/// Sign-in providers; CorporateLogin is the game's own gamertag and password.
	/// </summary>
	public enum LoginProviders
	{
		Facebook = 1,
		Microsoft = 2,
		Google = 3,
		CorporateLogin = 4,
	}
}
