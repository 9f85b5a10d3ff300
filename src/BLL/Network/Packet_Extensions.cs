using System.Collections.Generic;
using System.IO;
using System.Text;
using Sockets.Plugin;
using Sockets.Plugin.Abstractions;
using YourBand.Shared;

namespace BLL.Network
{
	/// <summary>
	/// Packets over the LAN sockets: on TCP one JSON packet a line in UTF-8; on multicast one JSON
	/// packet a datagram in UTF-16 (Encoding.Unicode, as the receiver decodes it).
	/// </summary>
	public static class Packet_Extensions
	{
		public static void Packet_TCP_Send(this ITcpSocketClient socket, PacketCommands command, object data)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(Packet.Create(command, data).Json_SerializeObject() + "\n");
			// The keep-alive thread and the game send on the same socket: one whole line at a time.
			lock (socket)
			{
				socket.WriteStream.Write(bytes, 0, bytes.Length);
				socket.WriteStream.Flush();
			}
		}

		/// <summary>
		/// Reads the socket once (blocking) unless a whole line is already waiting, and returns the
		/// next packet, or null while none is complete. <paramref name="data"/> keeps the text read
		/// and not yet parsed, <paramref name="dataBuffer"/> the bytes not yet ended by a line break.
		/// Throws when the connection is closed.
		/// </summary>
		public static Packet Packet_TCP_Get(this ITcpSocketClient socket, ref string data, List<byte> dataBuffer)
		{
			if (data.IndexOf('\n') < 0)
			{
				byte[] bytes = new byte[4096];
				int count = socket.ReadStream.Read(bytes, 0, bytes.Length);
				if (count <= 0)
				{
					throw new IOException("The connection is closed.");
				}
				for (int i = 0; i < count; i++)
				{
					dataBuffer.Add(bytes[i]);
				}

				// Only whole lines are decoded, so a character split between two reads stays whole.
				int lineEnd = dataBuffer.LastIndexOf((byte)'\n');
				if (lineEnd < 0)
				{
					return null;
				}
				data += Encoding.UTF8.GetString(dataBuffer.ToArray(), 0, lineEnd + 1);
				dataBuffer.RemoveRange(0, lineEnd + 1);
			}

			int end = data.IndexOf('\n');
			string json = data.Substring(0, end);
			data = data.Substring(end + 1);
			return json.Json_DeserializeObject<Packet>();
		}

		public static void Packet_Multicast_Send_ToMany(this UdpSocketMulticastClient socket, PacketCommands command, object data)
		{
			socket.SendMulticastAsync(Encoding.Unicode.GetBytes(Packet.Create(command, data).Json_SerializeObject()));
		}
	}
}
