// Stand-in for Sockets.Plugin.TcpSocketListener (SocketsForPCL, callback-style port): accepts TCP connections
// over System.Net.Sockets on the local address of CommsInterface.Setting_Interface.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Sockets.Plugin.Abstractions;

namespace Sockets.Plugin
{
    public class TcpSocketListener
    {
        private TcpListener _Listener;

        /// <summary>Raised on the accept thread for each new connection.</summary>
        public event EventHandler<TcpSocketListenerConnectEventArgs> ConnectionReceived;

        /// <summary>Listens before returning (throws when the port is taken), then calls <paramref name="onDone"/>.
        /// <paramref name="listenOn"/> null means the local address of the setting.</summary>
        public void StartListeningAsync(int port, CommsInterface listenOn, Action onDone)
        {
            var listener = new TcpListener(listenOn != null ? IPAddress.Parse(listenOn.IpAddress) : CommsInterface._Local(), port);
            listener.Start();
            _Listener = listener;
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient accepted;
                    try { accepted = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    try { ConnectionReceived?.Invoke(this, new TcpSocketListenerConnectEventArgs(new TcpSocketClient(accepted))); }
                    catch (Exception e) { UnityEngine.Debug.Log(e); }
                }
            }) { IsBackground = true }.Start();
            onDone?.Invoke();
        }

        public void StopListeningAsync(Action onDone)
        {
            _Listener?.Stop();
            _Listener = null;
            onDone?.Invoke();
        }
    }
}
