namespace BLL
{
	/// <summary>
	/// Download addresses of PathManager.GetUrl. Bundles_Thumb is also the file kind 2 (jpg cover)
	/// of the bundle file helpers, which take it as an int.
	/// </summary>
	public enum PathManagerUrls
	{
		Bundles = 0,
		BundleBase_PlatformDependent = 1,
		Bundles_Thumb = 2,
		BundleBase = 3,
	}
}
