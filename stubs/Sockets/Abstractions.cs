// Stand-in for Sockets.Plugin.Abstractions (SocketsForPCL, in the callback-style port that the game calls):
// the shared socket types.
using System;
using System.IO;

namespace Sockets.Plugin.Abstractions
{
    public enum CommsInterfaceStatus
    {
        Unknown,
        Connected,
        Disconnected
    }

    /// <summary>One TCP connection: the same network stream to read and to write.</summary>
    public interface ITcpSocketClient : IDisposable
    {
        Stream ReadStream { get; }
        Stream WriteStream { get; }
        /// <summary>Closes the connection, then calls <paramref name="onDone"/> (may be null).</summary>
        void DisconnectAsync(Action onDone);
    }

    public class TcpSocketListenerConnectEventArgs : EventArgs
    {
        public TcpSocketListenerConnectEventArgs(ITcpSocketClient socketClient) { SocketClient = socketClient; }
        public ITcpSocketClient SocketClient { get; private set; }
    }

    public class UdpSocketMessageReceivedEventArgs : EventArgs
    {
        public UdpSocketMessageReceivedEventArgs(string remoteAddress, byte[] byteData)
        {
            RemoteAddress = remoteAddress; ByteData = byteData;
        }

        public string RemoteAddress { get; private set; }
        public byte[] ByteData { get; private set; }
    }
}
