// Stand-in for Sockets.Plugin.CommsInterface (SocketsForPCL, callback-style port): this machine's network
// interfaces, and the local address that the other socket stand-ins use (setting SOCKETS_MULTICAST_INTERFACE).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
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

        /// <summary>The IPv4 addresses of this machine's interfaces (synchronous in this port).</summary>
        public static List<CommsInterface> GetAllInterfacesAsync()
        {
            return NetworkInterface.GetAllNetworkInterfaces().SelectMany(n =>
            {
                bool loopback = n.NetworkInterfaceType == NetworkInterfaceType.Loopback;
                OperationalStatus s = n.OperationalStatus;
                // Linux reports its loopback interface as Unknown although it is always up.
                var status = s == OperationalStatus.Up || (loopback && s == OperationalStatus.Unknown) ? CommsInterfaceStatus.Connected
                    : s == OperationalStatus.Down ? CommsInterfaceStatus.Disconnected : CommsInterfaceStatus.Unknown;
                return n.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(a => new CommsInterface { IpAddress = a.Address.ToString(), IsLoopback = loopback || IPAddress.IsLoopback(a.Address), ConnectionStatus = status });
            }).ToList();
        }

        internal static IPAddress _Local()
        {
            return IPAddress.Parse(Environment.GetEnvironmentVariable(Setting_Interface) ?? "127.0.0.1");
        }
    }
}
