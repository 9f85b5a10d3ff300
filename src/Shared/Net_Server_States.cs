namespace Shared
{
    /// <summary>
    /// Steps of the host: opening its listener and multicast group, waiting for the band, play.
    /// </summary>
    public enum Net_Server_States
    {
        HostNotStarted,
        HostNotStarted_Sockets_Wait,
        HostNotStarted_Sockets_Success,
        HostNotStarted_Sockets_Listener_Failed,
        HostNotStarted_Sockets_Multicast_Failed,
        HostReady,
        Play_Start,
        Play_InProgress,
        Finished,
    }
}
