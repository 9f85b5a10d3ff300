/*
 * Network message with a command and its payload as JSON text; Create gives each packet a new GUID
 * string id.
 */
using System;
using Shared;
using YourBand.Shared;

namespace BLL.Network
{
	public class Packet
	{
		public Packet()
		{
		}

		public string Id { get; set; }
		public PacketCommands Command { get; set; }
		public string Data { get; set; }

		public static Packet Create(PacketCommands command, object data)
		{
			return new Packet { Id = Guid.NewGuid().ToString(), Command = command, Data = YourBand.Shared.Constants.Json_SerializeObject(data) };
		}
	}
}
