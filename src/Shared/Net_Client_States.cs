namespace Shared
{
    /// <summary>
    /// Steps of a band member's device: finding the host, connecting, verification, play.
    /// </summary>
    public enum Net_Client_States
    {
        NotConnected_AutoDiscover_WaitForDiscovery,
        NotConnected_AutoDiscover_Discovered,
        NotConnected_Manual_WaitForInput,
        NotConnected_Manual_WaitForInput_ConnectFailed,
        Connection_Pending,
        Connected_Verification_Wait,
        Connected_Verification_Success,
        Connected_Verification_Failure,
        Play_Start,
        Play_InProgress,
        Finished,
    }
}
