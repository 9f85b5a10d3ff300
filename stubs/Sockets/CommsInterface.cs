// Stand-in for Sockets.Plugin.CommsInterface (SocketsForPCL, callback-style port): the device's LAN
// interface, which is the local address that the other socket stand-ins use (setting SOCKETS_MULTICAST_INTERFACE).
using System;
using System.Collections.Generic;
using System.Net;
using Sockets.Plugin.Abstractions;

namespace Sockets.Plugin
{
    public class CommsInterface
    {
        /// <summary>Environment variable: the local IPv4 address for multicast and for the TCP listener
        /// (default 127.0.0.1). While it is a loopback address, TCP connects go to loopback addresses only,
        /// so no traffic leaves this machine.</summary>
        public const string Setting_Interface = "SOCKETS_MULTICAST_INTERFACE";

        public string IpAddress { get; private set; }
        public bool IsLoopback { get; private set; }
        public CommsInterfaceStatus ConnectionStatus { get; private set; }

        /// <summary>This device's LAN interface, as the sockets here use it (synchronous in this port): the address of
        /// the setting, connected. It is the address the other sockets bind and the one a host shows for joining,
        /// so it is not reported as loopback even when the setting is 127.0.0.1 (which stands for the LAN in runs).</summary>
        public static List<CommsInterface> GetAllInterfacesAsync()
        {
            return new List<CommsInterface> { new CommsInterface { IpAddress = _Local().ToString(), IsLoopback = false, ConnectionStatus = CommsInterfaceStatus.Connected } };
        }

        internal static IPAddress _Local()
        {
            return IPAddress.Parse(Environment.GetEnvironmentVariable(Setting_Interface) ?? "127.0.0.1");
        }
    }
}
