namespace BLL.Network
{
	/// <summary>
	/// Steps of a band member's connection: no socket yet, waiting to be verified, ready, ended.
	/// </summary>
	public enum PlayerDataStates
	{
		NotInitialized,
		Verification_Wait,
		Ready,
		Finished,
	}
}
