namespace YourBand.Shared
{
	/// <summary>
	/// Outside pages the menus open through Constants.Url_Get.
	/// </summary>
	public enum WebUrls
	{
		Facebook = 1,
		VideoChannel = 2,
		Email = 3,
		Store = 4,
	}
}
