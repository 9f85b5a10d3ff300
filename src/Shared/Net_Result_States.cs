namespace Shared
{
    /// <summary>
    /// Steps of the result after the song: not sent yet, sending to the host, waiting for the band
    /// result, answered, shown.
    /// </summary>
    public enum Net_Result_States
    {
        NotSend,
        WaitForSend,
        WaitForServerResponse,
        ServerResponded,
        Done,
    }
}
