namespace BLL.Network
{
	/// <summary>
	/// Commands of the LAN packets between the host (ByServer) and the players (ByClient).
	/// </summary>
	public enum PacketCommands
	{
		TCP_Alive,
		Multicast_ByServer_Discover,
		ByClient_ConnectToServer,
		ByServer_VerificationResult,
		ByServer_Play_Start,
		ByServer_Play_TimeSync,
		ByClient_Device_WrongKey_Pressed,
		ByClient_Device_Audio_Mute,
		ByClient_Device_Audio_UnMute,
		ByClient_SendResultToServer,
		ByServer_ResultTaken,
		ByServer_TakeBandResult,
	}
}
