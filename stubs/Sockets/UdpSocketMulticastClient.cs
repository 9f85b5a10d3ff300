// Stand-in for Sockets.Plugin.UdpSocketMulticastClient (SocketsForPCL, callback-style port): UDP multicast over
// System.Net.Sockets, on the local interface of CommsInterface.Setting_Interface (default 127.0.0.1).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Sockets.Plugin.Abstractions;

namespace Sockets.Plugin
{
    public class UdpSocketMulticastClient
    {
        private volatile UdpClient _Udp;
        private IPEndPoint _Group;

        /// <summary>Called on the receive thread for each datagram that reaches the group's port.</summary>
        public EventHandler<UdpSocketMessageReceivedEventArgs> MessageReceived { get; set; }

        /// <summary>Binds the port (shared with other sockets), joins the group before returning (throws on
        /// failure), then calls <paramref name="onDone"/>. <paramref name="multicastOn"/> null means the setting's interface.</summary>
        public void JoinMulticastGroupAsync(string multicastAddress, int port, CommsInterface multicastOn, Action onDone)
        {
            IPAddress local = multicastOn != null ? IPAddress.Parse(multicastOn.IpAddress) : CommsInterface._Local();
            IPAddress group = IPAddress.Parse(multicastAddress);
            var udp = new UdpClient(AddressFamily.InterNetwork);
            try
            {
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, port));
                udp.JoinMulticastGroup(group, local);
                udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, local.GetAddressBytes());
                udp.MulticastLoopback = true;
            }
            catch (Exception) { udp.Dispose(); throw; }
            _Udp = udp;
            _Group = new IPEndPoint(group, port);
            new Thread(() =>
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data;
                    try { data = udp.Receive(ref from); }
                    catch (Exception) { return; }
                    if (_Udp != udp) return;
                    try { MessageReceived?.Invoke(this, new UdpSocketMessageReceivedEventArgs(from.Address.ToString(), data)); }
                    catch (Exception e) { UnityEngine.Debug.Log(e); }
                }
            }) { IsBackground = true }.Start();
            onDone?.Invoke();
        }

        /// <summary>Sends <paramref name="data"/> to the joined group and port.</summary>
        public void SendMulticastAsync(byte[] data, Action onDone = null)
        {
            _Udp.Send(data, data.Length, _Group);
            onDone?.Invoke();
        }

        /// <summary>Leaves the group and closes the socket, then calls <paramref name="onDone"/> (may be null).</summary>
        public void DisconnectAsync(Action onDone = null)
        {
            UdpClient udp = _Udp;
            _Udp = null;
            udp?.Close();
            onDone?.Invoke();
        }
    }
}
