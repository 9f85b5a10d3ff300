// Stand-in for the string helpers of Skywave (the maker's library).
using System.Net;
using System.Net.Sockets;

namespace Skywave
{
    public static class StringExtensions
    {
        /// <summary>True for a dotted IPv4 address of four parts, e.g. "192.168.1.5".</summary>
        public static bool IsIPv4(this string text)
        {
            return text != null && text.Split('.').Length == 4 && IPAddress.TryParse(text, out IPAddress a) && a.AddressFamily == AddressFamily.InterNetwork;
        }
    }
}
