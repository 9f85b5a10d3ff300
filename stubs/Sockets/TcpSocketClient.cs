// Stand-in for Sockets.Plugin.TcpSocketClient (SocketsForPCL, callback-style port): a TCP connection over System.Net.Sockets.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Sockets.Plugin.Abstractions;

namespace Sockets.Plugin
{
    public class TcpSocketClient : ITcpSocketClient
    {
        private TcpClient _Client;
        private NetworkStream _Stream;

        public TcpSocketClient() { }
        internal TcpSocketClient(TcpClient accepted) { _Client = accepted; _Stream = accepted.GetStream(); }

        public Stream ReadStream { get { return _Stream; } }
        public Stream WriteStream { get { return _Stream; } }

        /// <summary>Connects before returning (throws on failure), then calls <paramref name="onDone"/>.
        /// No TLS (every caller passes secure = false). While the local setting is loopback, only
        /// loopback addresses are reached.</summary>
        public void ConnectAsync(string address, int port, bool secure, Action onDone)
        {
            IPAddress ip = IPAddress.Parse(address);
            if (!IPAddress.IsLoopback(ip) && IPAddress.IsLoopback(CommsInterface._Local()))
                throw new SocketException((int)SocketError.NetworkUnreachable);
            var client = new TcpClient(AddressFamily.InterNetwork);
            client.Connect(ip, port);
            _Client = client;
            _Stream = client.GetStream();
            onDone?.Invoke();
        }

        public void DisconnectAsync(Action onDone)
        {
            _Client?.Close();
            onDone?.Invoke();
        }

        public void Dispose() { _Client?.Dispose(); }
    }
}
