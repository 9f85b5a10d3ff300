/*
 * Holds one connected player's session: its state, device, band result and a TCP socket served by
 * two threads. Initialize stores the socket and starts a keep-alive thread that sends TCP_Alive
 * every five seconds. It also starts a reader thread that queues incoming packets, then moves
 * State to Verification_Wait. Both threads end when State becomes Finished or IsDisconnected turns
 * true, which any socket exception sets. Other code reaches the queue only through
 * TCP_Packets_UseWithLock, and Terminate ends the session.
 */
using System;
using System.Collections.Generic;
using BLL.Network;
using System.Threading;

namespace Shared
{
    public class PlayerData
    {
        /// <summary>
        /// Until Initialize supplies a socket, _TCP_Socket is null, so TCP_Packet_Send drops
        /// everything.
        /// </summary>
        public PlayerData(float timeCreated)
        {
            Time_Created = timeCreated;
            BandResult_SentTo = false;

            IsServer = false;
            State = PlayerDataStates.NotInitialized;
            IsDisconnected = false;
        }

        /// <summary>
        /// Set by either thread or by a failed send and never reset here; once true, both loops
        /// stop and sends are dropped.
        /// </summary>
        public bool IsDisconnected { get; set; }

        public float Time_Created { get; private set; }
        public PlayerDataStates State { get; set; }

        public bool IsServer { get; set; }
        public Discover NetworkPlayer { get; set; }

        public BLL.DataItem_BundleDevice Device { get; set; }
        public BLL.BandResult Result { get; set; }
        public bool BandResult_SentTo { get; set; }

        #region Network

        private Sockets.Plugin.Abstractions.ITcpSocketClient _TCP_Socket;
        private Thread _TCP_Read_Agent, _TCP_Alive_Agent;

        /// <summary>
        /// These keep partial incoming data between Packet_TCP_Get calls, because the reader passes
        /// the same string by ref and the same list on every loop; only the reader thread touches
        /// them.
        /// </summary>
        private string _Packet_TCP_Get_Data = string.Empty;
        private List<byte> _Packet_TCP_Get_DataBuffer = new List<byte>();

        /// <summary>
        /// Every access must hold _TCP_Packets_Lock, because the reader thread enqueues while other
        /// code drains.
        /// </summary>
        private Queue<Packet> _TCP_Packets = new Queue<Packet>();
        private object _TCP_Packets_Lock = new object();

        public void Initialize(Sockets.Plugin.Abstractions.ITcpSocketClient tcpSocket)
        {
            _TCP_Socket = tcpSocket;

            _TCP_Alive_Agent = new Thread(() =>
            {
                while (State != PlayerDataStates.Finished && IsDisconnected == false)
                {
                    try
                    {
                        // TCP_Packet_Send catches its own send failures and sets IsDisconnected
                        // instead, so the loop exits on its next check, up to five seconds later.
                        TCP_Packet_Send(PacketCommands.TCP_Alive, null);
                    }
                    catch (Exception)
                    {
                        IsDisconnected = true;
                        break;
                    }

                    Thread.Sleep(5000);
                }
            });
            _TCP_Alive_Agent.Start();

            _TCP_Read_Agent = new Thread(() =>
            {
                while (State != PlayerDataStates.Finished && IsDisconnected == false)
                {
                    Packet packetObj = null;
                    try
                    {
                        packetObj = _TCP_Socket.Packet_TCP_Get(ref _Packet_TCP_Get_Data, _Packet_TCP_Get_DataBuffer);
                        // Only non-null results are queued.
                        if (packetObj != null)
                        {
                            lock (_TCP_Packets_Lock)
                            {
                                _TCP_Packets.Enqueue(packetObj);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        IsDisconnected = true;
                        break;
                    }
                }
            });
            _TCP_Read_Agent.Start();

            // Set after both threads start; neither loop waits for it, so they already run while
            // verification is pending.
            State = PlayerDataStates.Verification_Wait;
        }

        public void Terminate()
        {
            // Set first so both loops and TCP_Packet_Send stop before the socket is released.
            State = PlayerDataStates.Finished;

            if (_TCP_Socket != null)
            {
                try
                {
                    // Disposal and clearing happen in the completion callback; an exception from
                    // starting the disconnect is swallowed.
                    _TCP_Socket.DisconnectAsync(() =>
                    {
                        _TCP_Socket.Dispose();
                        _TCP_Socket = null;
                    });
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs the action with this player, its queue and the caller's list while holding the
        /// queue lock, so the reader cannot enqueue meanwhile; keep the action short. A null action
        /// does nothing.
        /// </summary>
        public void TCP_Packets_UseWithLock(Action<PlayerData, Queue<Packet>, List<PlayerData>> action, List<PlayerData> data)
        {
            lock (_TCP_Packets_Lock)
            {
                action?.Invoke(this, _TCP_Packets, data);
            }
        }

        /// <summary>
        /// Dropped without error after Terminate, before Initialize or after a disconnect; a
        /// failing send marks the player disconnected instead of throwing.
        /// </summary>
        public void TCP_Packet_Send(PacketCommands command, object data)
        {
            if (State == PlayerDataStates.Finished || _TCP_Socket == null || IsDisconnected == true)
                return;
            try
            {
                _TCP_Socket.Packet_TCP_Send(command, data);
            }
            catch (Exception)
            {
                IsDisconnected = true;
            }
        }

        #endregion
    }
}
