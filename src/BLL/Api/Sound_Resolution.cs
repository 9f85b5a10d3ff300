namespace BLL.Api
{
	/// <summary>
	/// Bundle file kinds, as the int pathDevId of PathManager's bundle file helpers.
	/// </summary>
	public static class Sound_Resolution
	{
		/// <summary>
		/// The song's asset bundle (unity3d, from the platform folder).
		/// </summary>
		public const int High = 1;
	}
}
