/*
 * Plain holder for a TCP listener port plus device, bundle and unique ids.
 */
namespace BLL.Network
{
	public class Discover
	{
		public Discover()
		{
		}

		public int TCP_Listener_Port { get; set; }
		public int DeviceId { get; set; }
		public int BundleId { get; set; }
		public string UniqueId { get; set; }
	}
}
