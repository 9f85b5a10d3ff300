/*
 * Runs the networked shared-play flow of a device scene: the host collects each player's result
 * and hands every player a merged band result, while clients send theirs and wait for it. It also
 * handles disconnects and socket shutdown, manual connection input, host discovery setup, the
 * player list, and the layout of the lobby and loading screens. Most methods work on shared state
 * fields: the result, server and client state fields move through their stages from frame to
 * frame. Host player lists are reached only through _Net_Server_PlayerDatas_Actions. The tail
 * holds the guide timing and missed-note queries used while scoring.
 */
using BLL;
using BLL.Network;

using Skywave;
using Skywave.DataStructure;

using Sockets.Plugin;
using Sockets.Plugin.Abstractions;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Menu;

using UnityEngine;

namespace Shared
{
    public abstract partial class BaseDevice : MonoBehaviour
    {
        void RPC_Server_Device_WrongKey_Pressed(int deviceId, string do_Name)
        {
            // Plays the sound for a wrong key reported for a device. An unknown device id does
            // nothing.
            var thisDevice = Setting_Bundle.Devices.FirstOrDefault(a1 => a1.Id == deviceId);
            if (thisDevice != null)
            {
                // AudioSources are cached per DeviceDevId and then per note name. Each distinct
                // name adds one AudioSource component to this GameObject once, and that component
                // is reused on every later press.
                if (!_RPC_Server_Device_WrongKey_Pressed_AudioSources.ContainsKey(thisDevice.DeviceDevId))
                    _RPC_Server_Device_WrongKey_Pressed_AudioSources.Add(thisDevice.DeviceDevId,
                        new Dictionary<string, AudioSource>());

                if (!_RPC_Server_Device_WrongKey_Pressed_AudioSources[thisDevice.DeviceDevId].ContainsKey(do_Name))
                {
                    // Clip path is "Songs/" plus a per-instrument folder plus the clip name. Any
                    // other device kind loads straight from "Songs/".
                    var path = "Songs/";
                    string clipName = do_Name;
                    switch ((DeviceDevIds)thisDevice.DeviceDevId)
                    {
                        case DeviceDevIds.Piano: path += "Piano/"; break;
                        case DeviceDevIds.Guitar_Acoustic:
                            {
                                // If the name has no underscore, IndexOf returns -1 and the +1
                                // makes it 0, so the whole name is kept behind the "K".
                                clipName = "K" + clipName.Substring(do_Name.IndexOf("_") + 1/* remove "A_" ==> "0" */); path += "Guitar_Acoustic/";
                            }
                            break;
                        case DeviceDevIds.Guitar_Electric: path += "Guitar_Electric/"; break;
                        case DeviceDevIds.Drum: path += "Drum/"; break;
                    }
                    path += clipName;

                    AudioClip wrongClip = (AudioClip)Resources.Load(path, typeof(AudioClip));
                    AudioSource audio1 = this.gameObject.AddComponent<AudioSource>();
                    audio1.playOnAwake = false;
                    audio1.volume = 1f;
                    audio1.clip = wrongClip;
                    _RPC_Server_Device_WrongKey_Pressed_AudioSources[thisDevice.DeviceDevId].Add(do_Name, audio1);
                }

                // Play restarts the cached source, so repeated presses of the same note reuse one
                // component.
                _RPC_Server_Device_WrongKey_Pressed_AudioSources[thisDevice.DeviceDevId][do_Name].Play();
            }
        }



        void RPC_Server_TakeResult(string bandR_Json, List<PlayerData> players_WithDevice)
        {
            // An empty payload counts as a real "no result" only on a host-only device. There, the
            // host has no instrument result of its own to add.
            bool nullResultFromClient = string.IsNullOrEmpty(bandR_Json) && _IsHostOnly();

            LogManager.Log(string.Format("RPC_Server_TakeResult:\n{0}", bandR_Json));
            var bandR = nullResultFromClient ? null : YourBand.Shared.Constants.Json_DeserializeObject<BandResult>(bandR_Json);
            LogManager.Log(string.Format("RPC_Server_TakeResult:\n{0}", bandR));
            // The sender is found by matching the device id in the first player result of the band
            // result against each player's device.
            var qData1 = nullResultFromClient ? null :
                players_WithDevice.FirstOrDefault(a1 => a1.Device.Id == bandR.PlayerResults.First().BundleResult.DeviceId);
            LogManager.Log(string.Format("RPC_Server_TakeResult:\n{0}", qData1));

            // A result is stored only for a known player that has none yet. A repeat send of an
            // already stored result is dropped here with no reply.
            if (nullResultFromClient || (qData1 != null && qData1.Result == null))
            {
                LogManager.Log(string.Format("RPC_Server_TakeResult:\n{0}", "qData1 OK"));

                if (nullResultFromClient)
                    RPC_Client_ResultTaken();
                else
                {
                    qData1.Result = bandR;

                    // The host's own player is acknowledged by a direct call. Remote players get a
                    // ByServer_ResultTaken packet, which moves them out of their send loop.
                    if (qData1.IsServer)
                        RPC_Client_ResultTaken();
                    else
                        qData1.TCP_Packet_Send(PacketCommands.ByServer_ResultTaken, string.Empty);
                }

                LogManager.Log(string.Format("RPC_Server_TakeResult:\n{0}", "RPC RPC_Client_ResultTaken OK"));

                // Checked after every accepted result. The merge below runs only once the last
                // missing result has arrived.
                RPC_Server_TakeResult_PlayerDatas_Actions(players_WithDevice);
            }
        }

        void RPC_Server_TakeResult_PlayerDatas_Actions(List<PlayerData> players_WithDevice)
        {
            // All() is true on an empty list, so with no device players this goes straight to the
            // host-only branch with nothing to merge.
            if (players_WithDevice.All(a1 => a1.Result != null))
            {
                foreach (var q in players_WithDevice)
                {
                    var fePlayer = q; //safe_copy
                    // Gathers every player result from all other players, copied with IsLocal
                    // false. Example: players A, B and C each hold one result, so A's band result
                    // becomes [A's own, B, C] with B and C marked non-local.
                    var others = players_WithDevice.SelectMany(a1 => a1.Result.PlayerResults, (a1, b1) => new { a1, b1 }).Where(a => a.a1.Result != fePlayer.Result)
                        .Select(a => new PlayerResult
                        {
                            IsLocal = false,
                            DeviceUniqueId = a.b1.DeviceUniqueId,
                            BundleResult = a.b1.BundleResult,
                            UserId = a.b1.UserId,
                            UserText = a.b1.UserText
                        })
                        .ToList();

                    var bandR_New = new BandResult
                    {
                        Text = fePlayer.Result.Text,
                        PlayerResults = fePlayer.Result.PlayerResults.ToList()
                    };
                    bandR_New.PlayerResults.AddRange(others);

                    try
                    {
                        // The host recognizes its own player by the UniqueId it created in
                        // Server_Listener_Start. Its band result is kept locally instead of being
                        // sent over TCP.
                        if (fePlayer.NetworkPlayer.UniqueId == _Net_Server_Discover_Info.UniqueId)
                            _Net_Server_MyBandResult = bandR_New;
                        else
                        {
                            fePlayer.TCP_Packet_Send(PacketCommands.ByServer_TakeBandResult, bandR_New);
                            fePlayer.BandResult_SentTo = true;
                        }
                    }
                    catch (Exception ex1)
                    {
                        // A failed send is logged and the loop goes on, so one broken connection
                        // doesn't stop the other players from getting their results.
                        Constants.LogManager.Exceptions_Add(ex1);
                    }

                    LogManager.Log(string.Format("RPC_Server_TakeResult:\n{0}",
                        string.Format("RPC_Client_TakeBandResult Called for player of device: {0}", q.Device.Text)));
                }

                // A host-only device has no result of its own. It builds a band result from every
                // player's results, all marked non-local. The text is taken from the first player,
                // or is empty when there are none.
                if (_IsHostOnly())
                {
                    var fePlayer = players_WithDevice.FirstOrDefault();

                    var others = players_WithDevice.SelectMany(a1 => a1.Result.PlayerResults, (a1, b1) => new { a1, b1 })
                        .Select(a => new PlayerResult
                        {
                            IsLocal = false,
                            DeviceUniqueId = a.b1.DeviceUniqueId,
                            BundleResult = a.b1.BundleResult,
                            UserId = a.b1.UserId,
                            UserText = a.b1.UserText
                        })
                        .ToList(); //similar to above code

                    var bandR_New = new BandResult
                    {
                        Text = fePlayer == null ? string.Empty : fePlayer.Result.Text,
                        PlayerResults = others
                    };

                    _Net_Server_MyBandResult = bandR_New;

                    LogManager.Log(string.Format("RPC_Server_TakeResult:\n{0}",
                        string.Format("RPC_Client_TakeBandResult Called for player of device: {0}", "Host Only")));
                }
            }
        }

        void RPC_Client_ResultTaken()
        {
            // Moving out of WaitForSend is what stops the once-a-second resend in
            // Result_WaitForSend_Handler.
            _Net_Result_State = Net_Result_States.WaitForServerResponse;
        }

        void RPC_Client_TakeBandResult(BandResult bandR)
        {
            // The band result is set before the state. The ServerResponded check in
            // Result_ServerResponded_Handler then reads a filled value.
            _Net_Result_BandResult = bandR;
            _Net_Result_State = Net_Result_States.ServerResponded;
        }

        void Net_PlayerDisconnected(PlayerData player)
        {
            // Disconnects are ignored while a level is loading or after play has ended, since the
            // scene is being left anyway.
            if (_LoadLevelAsync_IsStarted)
                return;

            if (_Play_Ended)
                return;

            LogManager.Log("Clean up after player " + player);
            _Net_Server_Players_DeviceIds_Remove(player);
        }

        void _Net_Server_Players_DeviceIds_Remove(PlayerData q1)
        {
            // Only during play is the leaving player's instrument unmuted. This keeps its part
            // audible without the player.
            if (_Net_Server_State == Net_Server_States.Play_InProgress &&
                q1.Device != null)
                RPC_Server_Device_Audio_UnMute(q1.Device.Id);
        }

        void Net_DisconnectedFromServer(bool isDisconnected)
        {
            if (_LoadLevelAsync_IsStarted)
                return;

            if (_Play_Ended)
                return;

            // The log text depends on whether this device hosts and, for a client, whether the
            // link was lost or closed on purpose. Every path then returns through _Back.
            if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Server)
                LogManager.Log("Local server connection disconnected");
            else if (isDisconnected)
                LogManager.Log("Lost connection to the server");
            else
                LogManager.Log("Successfully diconnected from the server");

            _Back();
        }

        void _Net_Sockets_Terminate()
        {
            // A client marks itself finished, closes discovery and terminates its own connection.
            if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Client)
            {
                _Net_Client_State = Net_Client_States.Finished;
                if (_Net_Socket_Multicast != null)
                {
                    try
                    {
                        // A field is cleared only if DisconnectAsync does not throw. Exceptions
                        // during shutdown are swallowed so the rest of the teardown still runs.
                        _Net_Socket_Multicast.DisconnectAsync(null);
                        _Net_Socket_Multicast = null;
                    }
                    catch (Exception)
                    {
                    }
                }
                if (_Net_Client_PlayerData != null)
                    _Net_Client_PlayerData.Terminate();
            }
            else if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Server)
            {
                // The host also stops accepting TCP connections and terminates every player not
                // already Finished.
                _Net_Server_State = Net_Server_States.Finished;
                if (_Net_Socket_Multicast != null)
                {
                    try
                    {
                        _Net_Socket_Multicast.DisconnectAsync(null);
                        _Net_Socket_Multicast = null;
                    }
                    catch (Exception)
                    {
                    }
                }
                if (_Net_Server_Listener != null)
                {
                    try
                    {
                        _Net_Server_Listener.StopListeningAsync(null);
                        _Net_Server_Listener = null;
                    }
                    catch (Exception)
                    {
                    }
                }

                _Net_Server_PlayerDatas_Actions(data =>
                {
                    foreach (var q in data.Where(a1 => a1.State != PlayerDataStates.Finished))
                        q.Terminate();
                });
            }
        }

        void Client_Discovery_Time_Start()
        {
            _Net_Client_Discover_Time_Start = -1;
            _Net_Client_State = Net_Client_States.NotConnected_AutoDiscover_WaitForDiscovery;
        }

        void Client_MenuWait_DoConnect()
        {
            try
            {
                // Both ports are reset to their start values before parsing. A port typed on an
                // earlier attempt therefore doesn't carry over.
                _Net_Client_ServerIP = _Loading.Wait_Input_Result;
                _Net_Discover_Multicast_Port = _Net_Discover_Multicast_PortStart;
                _Net_Server_Listener_Port = _Net_Server_Listener_PortStart;
                if (_Net_Client_ServerIP.Contains(":"))
                {
                    var s = _Net_Client_ServerIP.Split(':');
                    // "ip:port" overrides only the listener port, and only when exactly one colon
                    // sits before a number. Otherwise the whole text is kept and later fails the
                    // IPv4 check.
                    if (s.Length == 2 && int.TryParse(s[1], out _Net_Server_Listener_Port))
                        _Net_Client_ServerIP = s[0];
                }

                // Text that isn't IPv4 leaves the client state unchanged, so the input screen
                // stays up. A thrown exception switches to the connect-failed state.
                if (_Net_Client_ServerIP.IsIPv4())
                {
                    if (GA != null)
                        GA.LogEvent("Multiplayer Client ManualConnect",
                            "Start", _Net_Client_ServerIP, _Net_Server_Listener_Port);
                    // A manual address skips discovery by entering the same Discovered state that
                    // auto-discovery reaches.
                    _Net_Client_State = Net_Client_States.NotConnected_AutoDiscover_Discovered;
                }
            }
            catch (Exception exce1)
            {
                _Net_Client_State = Net_Client_States.NotConnected_Manual_WaitForInput_ConnectFailed;
                LogManager.Log(exce1.ToString());
            }

            PlayerPrefs.SetString(PlayerPrefs_Keys.Manual_IP.ToString(), _Net_Client_ServerIP);
            PlayerPrefs.Save();
        }

        void Client_MenuWait_DoReturn()
        {
            _Back();
        }

        static string Network_IpAddress_Self(string a1) { return a1; }

        void Server_Listener_Start()
        {
            try
            {
                // Each host start makes a new GUID. RPC_Server_TakeResult_PlayerDatas_Actions
                // later uses it to tell the host's own player apart from remote ones.
                _Net_Server_Discover_Info = new BLL.Network.Discover
                {
                    BundleId = Setting_Bundle.Id,
                    UniqueId = Guid.NewGuid().ToString(),
                    TCP_Listener_Port = _Net_Server_Listener_Port
                };
                _Net_Socket_Multicast = new UdpSocketMulticastClient();
                // Success is recorded only inside the join callback. A synchronous exception marks
                // the multicast as failed instead.
                _Net_Socket_Multicast.JoinMulticastGroupAsync(_Net_Discover_Multicast_Address, _Net_Discover_Multicast_Port,
                    null, () =>
                    {
                        _Net_Server_State = Net_Server_States.HostNotStarted_Sockets_Success;
                    });
            }
            catch (Exception)
            {
                _Net_Server_State = Net_Server_States.HostNotStarted_Sockets_Multicast_Failed;
            }
        }

        void Server_MyPlayerData_Initialize(List<PlayerData> data)
        {
            // The host joins its own list as a ready player with IsServer set. Single throws if no
            // bundle device, or more than one, has the selected id.
            data.Add(new PlayerData(_Time_time)
            {
                IsServer = true,
                NetworkPlayer = _Net_Server_Discover_Info,
                Device = Setting_Bundle.Devices.Single(a1 => a1.Id == Setting_DeviceId),
                State = PlayerDataStates.Ready
            });
        }

        void Server_TimeSync(List<PlayerData> data)
        {
            // Only ready remote players get time sync. The host's own entry is skipped because it
            // already runs on the local clock.
            foreach (var q in data.Where(a1 => a1.State == PlayerDataStates.Ready))
            {
                if (!q.IsServer)
                    q.TCP_Packet_Send(PacketCommands.ByServer_Play_TimeSync,
                        new TimeSync
                        {
                            TempoCredit = _Playgame_Option.TempoCredit,
                            TimePassedFromZero = _TimePassed_FromZero
                        });
            }
        }

        static void Action_Empty()
        {
        }

        void Client_Multicast_Clear()
        {
            _Net_Socket_Multicast = null;
        }

        void Client_ConnectTo_Socket(Sockets.Plugin.TcpSocketClient socket1)
        {
            if (GA != null)
            {
                GA.LogTiming("Network", _GA_Timing_Calc(_GA_Timing_Start_ConnectToServer_Socket), "ConnectToServer - Socket", "Success");
                GA.LogEvent("Multiplayer Client ConnectToServer", "Socket", "Success", 0);
            }
            _Net_Client_PlayerData.Initialize(socket1);
            _Net_Client_State = Net_Client_States.Connection_Pending;
        }

        void Server_PlayerDatasUpdate(List<PlayerData> data)
        {
            // Removes remote players that waited in verification more than 30 seconds of Time.time
            // or are flagged disconnected. The host's own entry is never removed here.
            var removes = data.Where(a1 => !a1.IsServer &&
                (a1.State == PlayerDataStates.Verification_Wait && Time.time - a1.Time_Created > 30f
                || a1.IsDisconnected))
                .ToList();
            foreach (var r in removes)
            {
                // Each removed player is terminated and cleaned up before it leaves the list, so a
                // muted instrument is unmuted during play.
                r.Terminate();
                Net_PlayerDisconnected(r);
            }
            data.RemoveAll(a1 => removes.Contains(a1));

            foreach (var a in data)
            {
                // The remaining players then handle their queued packets under their own lock, and
                // each gets the whole list.
                a.TCP_Packets_UseWithLock(_Net_Socket_TCP_Packets_UseWithLock_Body, data);
            }
        }

        static bool CommsInterface_IsKnown(CommsInterface a1) { return a1.ConnectionStatus != CommsInterfaceStatus.Unknown; }

        /// <summary>
        /// Accepts only non-loopback interfaces with a known status and a non-empty IPv4 address.
        /// </summary>
        static bool CommsInterface_IsIPv4Lan(CommsInterface a1) { return a1.ConnectionStatus != CommsInterfaceStatus.Unknown && !a1.IsLoopback && !string.IsNullOrEmpty(a1.IpAddress) && a1.IpAddress.IsIPv4(); }

        static string CommsInterface_IpAddress(CommsInterface a1) { return a1.IpAddress; }

        string Server_Listener_EndPoint(string a1)
        {
            return string.Format("{0}:{1}", a1, _Net_Server_Listener_Port);
        }

        int Server_PlayerDatas_Count()
        {
            int data_Count = 0;
            // The count is set inside the callback. It stays 0 unless the wrapper runs the action
            // before it returns.
            _Net_Server_PlayerDatas_Actions(data => data_Count = data.Count);
            return data_Count;
        }

        void Server_PlayerDatas_Draw()
        {
            // Lays ready players out left to right, 300 scaled units apart. Example: the third
            // player (counter 2) gets its box at 600 * Scale.x and its image at (400 * Scale.x)
            // plus that device's width offset.
            _Net_Server_PlayerDatas_Actions(new Action<List<PlayerData>>(data1 =>
            {
                int counter = 0;
                float x = 0f;
                Texture texture = null;
                foreach (var q in data1.Where(a1 => a1.State == PlayerDataStates.Ready))
                {
                    // An unmatched device id keeps the previous player's image and offset, or null
                    // and 0 for the first player.
                    switch (q.Device.DeviceDevId)
                    {
                        case (int)DeviceDevIds.Piano: x = Piano_Width; texture = Piano_Image; break;
                        case (int)DeviceDevIds.Guitar_Acoustic: x = Guitar_A_Width; texture = Guitar_A_Image; break;
                        case (int)DeviceDevIds.Drum: x = Drum_Width; texture = Drum_Image; break;
                        case (int)DeviceDevIds.Guitar_Electric: x = Guitar_E_Width; texture = Guitar_E_Image; break;
                        default: break;
                    }
                    // Image width and height are both scaled by Scale.x, so it stays square at any
                    // aspect ratio.
                    GUI.DrawTexture(new Rect((-200 + counter * 300) * Constants.Scale.x + x, 180 * Constants.Scale.y, 800 * Constants.Scale.x, 800 * Constants.Scale.x), texture);
                    GUI.Box(new Rect((counter * 300) * Constants.Scale.x, 300 * Constants.Scale.y, 600 * Constants.Scale.x, 200 * Constants.Scale.x), q.Device.Text, Skin_Loading.box);
                    counter++;
                }
            }));
        }

        void Server_PlayerDatas_Play_Start()
        {
            _Net_Server_PlayerDatas_Actions(Server_PlayerDatas_Play_Start_Body);
        }

        /// <summary>
        /// The host starts locally through RPC_Play_Start. Remote ready players get a
        /// ByServer_Play_Start packet, and a host-only device also starts locally.
        /// </summary>
        void Server_PlayerDatas_Play_Start_Body(List<PlayerData> data1)
        {
            foreach (var q in data1.Where(a1 => a1.State == PlayerDataStates.Ready))
            {
                if (q.IsServer)
                    RPC_Play_Start();
                else
                    q.TCP_Packet_Send(PacketCommands.ByServer_Play_Start, string.Empty);
            }
            if (_IsHostOnly())
                RPC_Play_Start();

            // Once play starts, discovery and the listener are shut down, so no new players can
            // find or join the host.
            if (_Net_Socket_Multicast != null)
            {
                try
                {
                    _Net_Socket_Multicast.DisconnectAsync(null);
                    _Net_Socket_Multicast = null;
                }
                catch (Exception)
                {
                }
            }
            if (_Net_Server_Listener != null)
            {
                try
                {
                    _Net_Server_Listener.StopListeningAsync(null);
                    _Net_Server_Listener = null;
                }
                catch (Exception)
                {
                }
            }

            _Loading.Wait_Button_Visible = false;
        }

        /// <summary>
        /// Same layout as Server_PlayerDatas_Draw, but it takes the list directly for callers that
        /// already hold it.
        /// </summary>
        void Server_PlayerDatas_Loading(List<PlayerData> data)
        {
            int counter = 0;
            float x = 0f;
            Texture texture = null;
            foreach (var q in data.Where(a1 => a1.State == PlayerDataStates.Ready))
            {
                switch (q.Device.DeviceDevId)
                {
                    case (int)DeviceDevIds.Piano: x = Piano_Width; texture = Piano_Image; break;
                    case (int)DeviceDevIds.Guitar_Acoustic: x = Guitar_A_Width; texture = Guitar_A_Image; break;
                    case (int)DeviceDevIds.Drum: x = Drum_Width; texture = Drum_Image; break;
                    case (int)DeviceDevIds.Guitar_Electric: x = Guitar_E_Width; texture = Guitar_E_Image; break;
                    default: break;
                }
                GUI.DrawTexture(new Rect((-200 + counter * 300) * Constants.Scale.x + x, 180 * Constants.Scale.y, 800 * Constants.Scale.x, 800 * Constants.Scale.x), texture);
                GUI.Box(new Rect((counter * 300) * Constants.Scale.x, 300 * Constants.Scale.y, 600 * Constants.Scale.x, 200 * Constants.Scale.x), q.Device.Text, Skin_Loading.box);
                counter++;
            }
        }

        EventHandler Result_ServerResponded_Handler(BandResult bandResult_Local)
        {
            // The handler acts only in ServerResponded. It sets Done before loading the main menu
            // so the result screen is queued only once.
            return (sw1, ew1) =>
            {
                if (_Net_Result_State == Net_Result_States.ServerResponded)
                {
                    // Every mode but a client owns the result screen.
                    var menuR1 = new Menu_Result { BandResult = bandResult_Local, IsOwner = GamePlayMode != GamePlayModes.Multiplayer_Shared_Client };
                    Main.Start_After = () => Main.Instance.Load(menuR1);
                    _Net_Result_State = Net_Result_States.Done;
                    _LoadLevelAsync(Scenes.Menu_Main);
                }
            };
        }

        /// <summary>
        /// The result of a shared play, a step each frame after the song. While WaitForSend, once a
        /// second: a client sends its result to the host (NETWORK_QUICK_DELIVERY_SEND_TIMES tries, until
        /// the host's ByServer_ResultTaken), and the host hands its own result (empty on a host-only
        /// device, whose band may have answered already) to RPC_Server_TakeResult. Once every result
        /// is in, the host keeps its band result in _Net_Server_MyBandResult and, a second after
        /// sending the others theirs, takes it as answered; a client is answered by
        /// ByServer_TakeBandResult. The band result then goes to the result screen.
        /// </summary>
        EventHandler Result_WaitForSend_Handler(BandResult bandResult_Local)
        {
            // The counter lives in the closure, so each handler instance gets its own try budget.
            int tries = 0;
            return (sw1, ew1) =>
            {
                // The first attempt goes out at once, because LastTry is negative. Later attempts
                // come only after more than one second.
                if (_Net_Result_State == Net_Result_States.WaitForSend && (_Net_Result_Send_LastTry < 0 || _Time_time - _Net_Result_Send_LastTry > 1))
                {
                    _Net_Result_Send_LastTry = _Time_time;
                    if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Client)
                    {
                        // Post-increment sends exactly NETWORK_QUICK_DELIVERY_SEND_TIMES packets,
                        // for tries 0 up to N-1. After that the client just waits.
                        if (tries++ < NETWORK_QUICK_DELIVERY_SEND_TIMES)
                            _Net_Client_PlayerData.TCP_Packet_Send(PacketCommands.ByClient_SendResultToServer, bandResult_Local);
                    }
                    else if (_Net_Server_MyBandResult != null)
                        RPC_Client_ResultTaken();
                    else
                        _Net_Server_PlayerDatas_Actions(data => RPC_Server_TakeResult(bandResult_Local == null ? string.Empty : YourBand.Shared.Constants.Json_SerializeObject(bandResult_Local), data.Where(a1 => a1.Device != null).ToList()));
                }
                // A value of 0 marks the hand-off time as unset. The first frame stores the time,
                // and a later frame past one second adopts the host's band result.
                if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Server && _Net_Result_State == Net_Result_States.WaitForServerResponse && _Net_Server_MyBandResult != null)
                {
                    if (_Net_Server_ResultSentToAll_Time == 0)
                        _Net_Server_ResultSentToAll_Time = _Time_time;
                    else if (_Time_time - _Net_Server_ResultSentToAll_Time > 1)
                    {
                        _Net_Result_BandResult = _Net_Server_MyBandResult;
                        _Net_Result_State = Net_Result_States.ServerResponded;
                    }
                }
                // Runs every frame with the current band result, so the result screen opens in the
                // same frame the state reaches ServerResponded.
                Result_ServerResponded_Handler(_Net_Result_BandResult)(sw1, ew1);
            };
        }

        static void SceneManager_LevelLoaded_Menu()
        {
            Main.Instance.Load(new Menu_SelectSong());
        }

        IEnumerable<GuideDescriptor> Guides_Start_Due(IEnumerable<GuideDescriptor> guides)
        {
            // Selects non-silent guides whose start passed within the last 0.05 seconds, most
            // overdue first. Example: start 10.00 at time 10.03 gives -0.03, which is kept; at
            // 10.06 it gives -0.06, which is dropped.
            return from a1 in guides
                   let temp1 = a1.Note.Manual_Time_StartFromZero - _TimePassed_FromZero
                   where !a1.IsSilence() && temp1 <= 0d && temp1 >= -0.05
                   orderby temp1
                   select a1;
        }

        /// <summary>
        /// True when no pressed-key history entry points to the same device object as this detected
        /// key.
        /// </summary>
        bool Keys_Detected_Remove(Pair<GameObject, Vector2> x1) { return !_Key_Press_History.Exists(a1 => Device_DeviceObject_PointsToSame(x1.Data1, a1.Data1)); }

        bool Device_IsSetting(DataItem_BundleDevice a1) { return a1.Id == Setting_DeviceId; }

        static bool Guide_IsNotTurnedOff(GuideDescriptor a1) { return a1.State != GuideDescriptorStates.TurnedOff; }

        /// <summary>
        /// Due once play time reaches the note's start, until its score is marked calculated.
        /// </summary>
        bool Guide_IsScoreDue(GuideDescriptor a1) { return !a1.IsScoreCalculated && !a1.IsSilence() && _TimePassed_FromZero >= a1.Note.Manual_Time_StartFromZero; }

        /// <summary>
        /// Counts as missed only when turned off without having been muted on purpose. Silence
        /// guides are excluded.
        /// </summary>
        static bool Guide_IsMissedTurnedOff(GuideDescriptor a1) { return !a1.IsSilence() && a1.State == GuideDescriptorStates.TurnedOff && !a1.IsCausedMute; }

        static IEnumerable<IGrouping<string, int>> Guides_Missed_Causes(IEnumerable<GuideDescriptor> guides)
        {
            // A short note is missed if no key was pressed during the whole play. A long note is
            // missed if it isn't being hit and was either never released (-1) or released before
            // its end minus half its length. Example: end 12.0 and length 2.0 give a threshold of
            // 11.0, so a release at 10.5 counts.
            return (from a1 in guides
                    let a1_Cause_ShortNote = a1.IsShortNote() && !a1.IsAnyKeyPressedInWholePlayTime
                    let a1_Cuase_LongNote = !a1.IsShortNote() && a1.HittedDeviceObject == null &&
                        (a1.HittedDeviceObject_FirstTimeHitRemoved == -1f ||
                        a1.HittedDeviceObject_FirstTimeHitRemoved < a1.Note.Auto_Time_EndFromZero - a1.Note.Manual_Time_Length * 1f / 2f)
                    where a1_Cause_ShortNote || a1_Cuase_LongNote
                    select new
                    {
                        // Short causes read like "Short: 5, " with an empty tail. Entries with
                        // identical text group together, and each group holds their note indices.
                        GuideDescriptor = a1,
                        Cause_Text = string.Format("{0}: {1}, {2}",
                            a1_Cause_ShortNote ? "Short" : "Long",
                            a1.Note_Index,
                            a1_Cause_ShortNote ? string.Empty : string.Format("{0} < {1}",
                                a1.HittedDeviceObject_FirstTimeHitRemoved,
                                a1.Note.Auto_Time_EndFromZero - a1.Note.Manual_Time_Length * 1f / 2f))
                    })
                    .GroupBy(a1 => a1.Cause_Text, a1 => a1.GuideDescriptor.Note_Index);
        }
    }
}
