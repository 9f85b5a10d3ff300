/*
 * Drives one play scene frame by frame on top of the state that Start sets up: the song clock
 * _TimePassed_FromZero, the guide list _Guide_Descriptors, the loading overlay _Loading and the
 * server or client network state. Several branches return early, so what runs later in a frame
 * depends on the mode and network state; for example, a waiting host or a verifying client never
 * reaches input or guides. Other threads reach this code only through the action queue drained
 * under _Update_Actions_Lock, or through state fields that socket callbacks set and a later frame
 * reacts to. Guides are created one note at a time, lit through three ramp stages, scored at their
 * note start, and can trigger a timed mute of this device's track.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BLL;
using BLL.Network;

using Skywave;
using Skywave.Linq;

using Menu;

using Skywave.DataStructure;

using Sockets.Plugin;
using Sockets.Plugin.Abstractions;
using UnityEngine.UI;

using System.Threading;



namespace Shared
{
    public abstract partial class BaseDevice
    {


        /// <summary>
        /// Per-frame driver for the whole play scene. The order is: device hooks, queued
        /// main-thread actions, clocks, the loading overlay, networking state machines, end of
        /// song, input, guide lights, scoring, then auto-mute. Any exception is logged and the
        /// frame is dropped, so the next frame starts again from the top.
        /// </summary>
        void Update()
        {
            try
            {
                // Cached first, so every step below that reads _Time_time in this frame sees the
                // same value.
                _Time_time = Time.time;


                // The device hook runs before the going-back check, so it still runs on frames
                // where the rest is skipped.
                Update_Device();
                // Once going back has started, the rest of the frame is skipped.
                if (_Back_IsInProgress) { return; }



                // Actions queued from other threads run here under the lock, so they execute on
                // the Unity main thread.
                lock (_Update_Actions_Lock)
                {
                    // The loop empties the queue completely, including any action that another
                    // queued action adds on this thread, since the lock can be re-entered by the
                    // thread that holds it.
                    while (_Update_Actions.Count > 0)
                    {
                        // If an action throws, the one that threw is already dequeued, and the
                        // rest stay in the queue for the next frame.
                        _Update_Actions.Dequeue().Invoke();
                    }
                }


                Constants.LogManager.Update();

                // Host-only devices skip this, because Start loads a music descriptor only for the
                // device being played.
                if (!_IsHostOnly())
                {
                    // The auto-press delay is an eighth of a 4-beat bar at the song tempo, scaled
                    // by the tempo factor. Example: at 120 BPM with a factor of 1, (240/120)·0.125
                    // is 0.25s.
                    Next_AutoPress_Delay = ((240.0f / Device_Music_Descriptor.Tempo) *
                                            (_Playgame_Option.TempoCredit)) * .125f;
                }


                Device_Update();
                // Scale_Update recomputes scales and the clock layout only when the screen size
                // has changed since the last call.
                Scale_Update();

                if (!_Pause)
                {
                    if (this.GamePlayMode == GamePlayModes.Single ||
                        (this.GamePlayMode == GamePlayModes.Multiplayer_Shared_Server &&
                         _Net_Server_State == Net_Server_States.Play_InProgress) ||
                        (this.GamePlayMode == GamePlayModes.Multiplayer_Shared_Client &&
                         _Net_Client_State == Net_Client_States.Play_InProgress))
                    {
                        // The song clock advances only while unpaused and actually playing in the
                        // current mode. Lobby and wait time don't count.
                        _TimePassed_FromZero += Time.time - _Time_Prevoius;
                    }
                }

                // The previous time is updated even while paused. After a 5s pause, the first
                // frame of play adds only that frame's delta, not the 5s.
                _Time_Prevoius = Time.time;



                // The play duration is the song length in ms, scaled by the tempo factor, plus the
                // 3s count-in. Example: 60000ms at a factor of 1 gives 63s.
                this._Play_DurationFromZero = Setting_Bundle.Duration / (1000f * _Playgame_Option.TempoCredit) + 3f;


                // The fade starts at _HowToPlay_Color_StartTime, which Start sets to 3s after
                // scene start. The rate is negative before that, and Color.Lerp clamps it, so
                // alpha stays 0 until then and reaches 1 after _fadeIn_duration.
                float change_color_rate_multi = ((_Time_time - _HowToPlay_Color_StartTime) / _fadeIn_duration);

                _HowToPlay_Color = Color.Lerp(new Color(1, 1, 1, 0), Color.white, change_color_rate_multi);
                // Start sets HowToPlay only for a playing device that has no First_Time key saved;
                // _HowToPlay_Phase needs at least eight entries.
                if (HowToPlay)
                {
                    if (!_Pause)
                    {
                        // The tutorial pauses at fixed song-clock marks, one per phase. Each phase
                        // flag is cleared once, so each pause happens once. Only one phase can
                        // fire per frame.
                        if (_TimePassed_FromZero > 5.5 && _HowToPlay_Phase[0])
                        {
                            // Each phase calls _PauseOn. While _Pause is true the song clock
                            // stops, so the next mark is only reached after play resumes.
                            _PauseOn();
                            _HowToPlay_Phase[0] = false;
                        }
                        else if (_TimePassed_FromZero > 6 && _HowToPlay_Phase[1])
                        {
                            _PauseOn();
                            _HowToPlay_Phase[1] = false;
                        }

                        else if (_TimePassed_FromZero > 6.2 && _HowToPlay_Phase[2])
                        {
                            _PauseOn();
                            _HowToPlay_Phase[2] = false;
                        }
                        else if (_TimePassed_FromZero > 6.7 && _HowToPlay_Phase[3])
                        {
                            _PauseOn();
                            _HowToPlay_Phase[3] = false;
                        }

                        else if (_TimePassed_FromZero > 7.1 && _HowToPlay_Phase[4])
                        {
                            _PauseOn();
                            _HowToPlay_Phase[4] = false;
                        }

                        else if (_TimePassed_FromZero > 7.5 && _HowToPlay_Phase[5])
                        {
                            _PauseOn();
                            _HowToPlay_Phase[5] = false;
                        }

                        else if (_TimePassed_FromZero > 8 && _HowToPlay_Phase[6])
                        {
                            _PauseOn();
                            _HowToPlay_Phase[6] = false;
                        }

                        else if (_TimePassed_FromZero > 8.7 && _HowToPlay_Phase[7])
                        {
                            _PauseOn();
                            _HowToPlay_Phase[7] = false;
                            // After the last phase pause, the board switches from the first
                            // tutorial text to the second.
                            _HowToPlay_Board = LanguageManager.Get_String(Language_Strings.HowToPlay_2);
                        }
                    }
                }


                // The overlay is updated before this frame's titles, descriptions and buttons are
                // assigned below.
                _Loading.Update();

                if (this.GamePlayMode == GamePlayModes.Multiplayer_Shared_Client)
                {
                    // In client mode the overlay is shown by default and hidden only by the final
                    // else, which covers Play_Start, Play_InProgress and any other state not
                    // listed.
                    _Loading.Wait_Visible = true;

                    if (_Net_Client_State == Net_Client_States.NotConnected_AutoDiscover_WaitForDiscovery)
                    {
                        _Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Search);
                        // For example, a 10s wait period with the timer started at 2s and the time
                        // now 5s gives 7s remaining.
                        float remains = _Net_Client_Discover_Time_WaitPeriod;
                        if (_Net_Client_Discover_Time_Start >= 0)
                        {
                            remains = _Net_Client_Discover_Time_WaitPeriod -
                                      (_Time_time - _Net_Client_Discover_Time_Start);
                            if (remains < 0)
                            {
                                remains = 0;
                            }
                        }

                        // The remaining search time is clamped at 0. Before the timer starts, the
                        // full wait period is shown.
                        _Loading.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_SearchHostSecondRemain, true, new object[] { remains });
                    }
                    else if (_Net_Client_State == Net_Client_States.NotConnected_AutoDiscover_Discovered)
                    {
                        _Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Connect);
                        _Loading.Wait_Description =
                            LanguageManager.Get_String(Language_Strings.Load_Describe_HostFoundConnect);
                    }

                    else if (_Net_Client_State == Net_Client_States.NotConnected_Manual_WaitForInput ||
                             _Net_Client_State == Net_Client_States.NotConnected_Manual_WaitForInput_ConnectFailed)
                    {
                        // A null title leaves the manual-entry screen with only a description, the
                        // input box and the buttons.
                        _Loading.Wait_Title = null;

                        if (_Net_Client_State == Net_Client_States.NotConnected_Manual_WaitForInput)
                        {
                            _Loading.Wait_Description =
                            LanguageManager.Get_String(Language_Strings.Load_Describe_ServerNotFound);
                        }
                        else if (_Net_Client_State == Net_Client_States.NotConnected_Manual_WaitForInput_ConnectFailed)
                        {
                            _Loading.Wait_Description =
                            LanguageManager.Get_String(Language_Strings.Load_Describe_ServerNotFoundAtTheAddress);
                        }


                        _Loading.Wait_Input_Visible = true;
                        _Loading.Wait_InputButton_Text = LanguageManager.Get_String(Language_Strings.Load_Button_Connect);

                        _Loading.Wait_Button_Text = LanguageManager.Get_String(Language_Strings.Load_Button_AutoSearch);
                        _Loading.Wait_Button_Visible = true;
                        // These buttons and actions are assigned again every frame while in a
                        // manual state, each replacing the previous delegate.
                        _Loading.Wait_Button_Action = () =>
                        {
                            // Setting the start back to -1 makes the WaitForDiscovery case restart
                            // the discovery timer on its next frame.
                            _Net_Client_Discover_Time_Start = -1;
                            _Net_Client_State = Net_Client_States.NotConnected_AutoDiscover_WaitForDiscovery;
                        };

                        _Loading.Wait_Input_Action = () =>
                        {
                            try
                            {
                                // Wait_Input_Result is pre-filled by Start with the address saved
                                // under Manual_IP.
                                _Net_Client_ServerIP = _Loading.Wait_Input_Result;

                                // Both ports go back to their base values on every attempt, so a
                                // port typed in an earlier attempt doesn't carry over.
                                _Net_Discover_Multicast_Port = _Net_Discover_Multicast_PortStart;
                                _Net_Server_Listener_Port = _Net_Server_Listener_PortStart;
                                // "host:port" input overrides the listener port that the client
                                // connects to. The entry is kept as typed when the part after the
                                // colon is not an integer.
                                if (_Net_Client_ServerIP.Contains(":"))
                                {
                                    string[] _parts = _Net_Client_ServerIP.Split(':');
                                    if (_parts.Length == 2 && int.TryParse(_parts[1], out _Net_Server_Listener_Port))
                                    {
                                        _Net_Client_ServerIP = _parts[0];
                                    }
                                }


                                // Only an IPv4 address moves the client on to connecting. Other
                                // input leaves the state unchanged, but the entry is still saved.
                                if (_Net_Client_ServerIP.IsIPv4())
                                {
                                    if (GA != null)
                                    {
                                        GA.LogEvent("Multiplayer Client ManualConnect", "Start", _Net_Client_ServerIP, _Net_Server_Listener_Port);
                                    }

                                    // Discovered sends the client state machine below into its TCP
                                    // connect case on a following frame, using
                                    // _Net_Client_ServerIP and _Net_Server_Listener_Port.
                                    _Net_Client_State = Net_Client_States.NotConnected_AutoDiscover_Discovered;
                                }
                            }
                            catch (Exception _ex)
                            {
                                // The ConnectFailed state changes the description to the
                                // at-the-address message while still keeping manual entry open.
                                _Net_Client_State = Net_Client_States.NotConnected_Manual_WaitForInput_ConnectFailed;
                                LogManager.Log(_ex.ToString(), false);
                            }

                            PlayerPrefs.SetString(PlayerPrefs_Keys.Manual_IP.ToString(), _Net_Client_ServerIP);
                            PlayerPrefs.Save();
                        };


                    }
                    else if (_Net_Client_State == Net_Client_States.Connection_Pending)
                    {
                        _Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Wait);
                        _Loading.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_WaitConnect);
                    }
                    else if (_Net_Client_State == Net_Client_States.Connected_Verification_Wait)
                    {
                        _Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Wait);
                        _Loading.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_ConnectWaitVerify);
                    }
                    else if (_Net_Client_State == Net_Client_States.Connected_Verification_Success)
                    {
                        _Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Wait);
                        _Loading.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_ConnectVerifyWaitStart);
                    }
                    else if (_Net_Client_State == Net_Client_States.Connected_Verification_Failure)
                    {
                        // A failed verification offers only a Back button, which leaves the scene
                        // through _Back.
                        _Loading.Wait_Button_Text = LanguageManager.Get_String(Language_Strings.Load_Button_Back);
                        _Loading.Wait_Button_Visible = true;
                        _Loading.Wait_Button_Action = () =>
                        {
                            _Back();
                        };

                        _Loading.Wait_Title = null;
                        _Loading.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_SameDeviceOrDifferSong);
                    }

                    else
                    {
                        _Loading.Wait_Visible = false;
                    }
                }
                else if (this.GamePlayMode == GamePlayModes.Multiplayer_Shared_Server)
                {
                    // The server keeps the overlay visible in every state except a playing host's
                    // Play_InProgress.
                    _Loading.Wait_Visible = true;

                    if (_Net_Server_State == Net_Server_States.HostNotStarted)
                    {
                        // A host-only device sets no title here, so whatever title the overlay
                        // already holds stays.
                        if (!_IsHostOnly()) _Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Start);
                        // While _Net_Server_HostNotStarted_Msg is non-empty, the host doesn't try
                        // to start, and the message is shown after the description.
                        _Loading.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_WaitHostStart) + _Net_Server_HostNotStarted_Msg;
                    }
                    else if (_Net_Server_State == Net_Server_States.HostReady)
                    {
                        _Loading.Wait_Title = null;
                        // The host lists its IPv4 addresses in sorted order, joined by the
                        // localized "or".
                        _Loading.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_BandCompleteStart) +
                                                    _Net_Server_IPs.OrderBy(_a1 => _a1).ToSeperated(LanguageManager.Get_String(Language_Strings.Load_Or));

                        // The count is copied out of the callback so the check below runs after
                        // _Net_Server_PlayerDatas_Actions returns.
                        int data_Count = 0;
                        _Net_Server_PlayerDatas_Actions(data =>
                        {
                            data_Count = data.Count;
                        });

                        // A playing host adds itself to the list when its sockets come up, so it
                        // can start alone. A host-only device needs at least one client in the
                        // list first.
                        if (data_Count > 0)
                        {
                            _Loading.Wait_Button_Text = LanguageManager.Get_String(Language_Strings.Load_Button_Start);
                            _Loading.Wait_Button_Visible = true;
                            // The start button calls Server_PlayerDatas_Play_Start, and the
                            // overlay draws the player list through Server_PlayerDatas_Draw.
                            _Loading.Wait_Button_Action = Server_PlayerDatas_Play_Start;

                            _Loading.Wait_Windows_Do = Server_PlayerDatas_Draw;

                        }
                        else
                        {
                            _Loading.Wait_Button_Visible = false;
                        }
                    }
                    else if (_Net_Server_State == Net_Server_States.Play_InProgress)
                    {
                        // During play, a host-only device keeps the overlay with an empty
                        // description and no button, while a playing host hides it.
                        if (_IsHostOnly())
                        {
                            _Loading.Wait_Button_Text = null;
                            _Loading.Wait_Button_Visible = false;
                            _Loading.Wait_Description = string.Empty;
                        }
                        else
                        {
                            _Loading.Wait_Visible = false;
                        }
                    }
                }



                // Escape is acted on when the key is released; the frame ends right after _Back,
                // before networking and input run.
                if (Input.GetKeyUp(KeyCode.Escape))
                {
                    _Back();
                    return;
                }

                if (this.GamePlayMode == GamePlayModes.Multiplayer_Shared_Server)
                {
                    if (_Net_Server_State == Net_Server_States.HostReady ||
                        _Net_Server_State == Net_Server_States.Play_InProgress ||
                        _Net_Server_State == Net_Server_States.Play_Start)
                    {

                        // This runs inside the player-data lock. Clients that have been unverified
                        // for more than 30s, or have disconnected, are terminated and reported
                        // before the remaining players' packets are processed.
                        var action_server_TCP_workLoop = new Action<List<PlayerData>>(data =>
                        {
                            //Player delete
                            List<PlayerData> data_ToRemove = data.Where(_a1 => !_a1.IsServer &&
                                                                            ((_a1.State ==
                                                                             PlayerDataStates.Verification_Wait &&
                                                                             Time.time - _a1.Time_Created > 30) ||
                                                                            _a1.IsDisconnected)).ToList();

                            // Each removed player is terminated and reported through
                            // Net_PlayerDisconnected before it leaves the list.
                            foreach (PlayerData _itemRemove in data_ToRemove)
                            {
                                _itemRemove.Terminate();
                                Net_PlayerDisconnected(_itemRemove);
                            }
                            // Removal is by reference against the list built above, so only the
                            // entries just reported are dropped.
                            data.RemoveAll(_a1 => data_ToRemove.Contains(_a1));


                            foreach (PlayerData item in data)
                            {
                                // Each remaining player's queued packets go to one shared handler,
                                // which also receives the whole player list.
                                item.TCP_Packets_UseWithLock(_Net_Socket_TCP_Packets_UseWithLock_Body, data);
                            }
                        });


                        // The work loop runs only in HostReady, Play_Start and Play_InProgress, so
                        // no packets are handled before the host's sockets are up.
                        _Net_Server_PlayerDatas_Actions(action_server_TCP_workLoop);
                    }


                    // The host starts only while no host-not-started message is pending and at
                    // least one interface is connected. The listener is started first. Multicast
                    // is joined only after the listener succeeds.
                    if (_Net_Server_State == Net_Server_States.HostNotStarted)
                    {
                        if (!string.IsNullOrEmpty(_Net_Server_HostNotStarted_Msg))
                        {
                            // This return skips the rest of the frame, including input and guides,
                            // for as long as the message stays set.
                            return;
                        }


                        List<CommsInterface> _interfaces = CommsInterface.GetAllInterfacesAsync();
                        // With every interface disconnected, the state stays HostNotStarted and
                        // the check repeats on the next frame.
                        if (_interfaces.Exists(_a1 => _a1.ConnectionStatus != CommsInterfaceStatus.Disconnected))
                        {
                            _GA_Timing_Start_Host_TryStart = _Time_time;

                            if (GA != null)
                            {
                                GA.LogEvent("Multiplayer Host TryStart", "Start", _Net_Discover_Multicast_Address, _Net_Discover_Multicast_Port);
                            }


                            // This list is what the HostReady overlay shows; it keeps connected,
                            // non-loopback interfaces with a non-empty IPv4 address.
                            _Net_Server_IPs = _interfaces.Where(_a1 => _a1.ConnectionStatus != CommsInterfaceStatus.Disconnected && !_a1.IsLoopback && !string.IsNullOrEmpty(_a1.IpAddress) && _a1.IpAddress.IsIPv4()).Select(_a1 => _a1.IpAddress).ToList();

                            // The state leaves HostNotStarted before the sockets start. No branch
                            // handles Sockets_Wait, so later frames don't start the sockets again
                            // while the callbacks are pending.
                            _Net_Server_State = Net_Server_States.HostNotStarted_Sockets_Wait;

                            try
                            {
                                _Net_Server_Listener = new TcpSocketListener();
                                _Net_Server_Listener.ConnectionReceived += _Net_Server_Listener_ConnectionReceived;
                                // The last argument is the callback for a started listener; the
                                // discovery info and the multicast join are set up only inside it.
                                _Net_Server_Listener.StartListeningAsync(_Net_Server_Listener_Port, null,
                                     () =>
                                     {
                                         try
                                         {
                                             // The discovery info carries the bundle id, a fresh
                                             // unique id for this host run and the port the
                                             // listener is actually using.
                                             this._Net_Server_Discover_Info = new Discover()
                                             {
                                                 BundleId = this.Setting_Bundle.Id,
                                                 UniqueId = Guid.NewGuid().ToString(),


                                                 TCP_Listener_Port = this._Net_Server_Listener_Port
                                             };

                                             _Net_Socket_Multicast = new UdpSocketMulticastClient();
                                             _Net_Socket_Multicast.JoinMulticastGroupAsync(_Net_Discover_Multicast_Address, _Net_Discover_Multicast_Port, null, () =>
                                             {
                                                 // Only this callback moves the host to
                                                 // Sockets_Success; the next frame's branch then
                                                 // finishes setup.
                                                 _Net_Server_State = Net_Server_States.HostNotStarted_Sockets_Success;
                                             });
                                         }
                                         catch (Exception)
                                         {
                                             _Net_Server_State = Net_Server_States.HostNotStarted_Sockets_Multicast_Failed;
                                         }
                                     });
                            }
                            catch (Exception)
                            {
                                // This covers only exceptions thrown synchronously while the
                                // listener is created or started.
                                _Net_Server_State = Net_Server_States.HostNotStarted_Sockets_Listener_Failed;
                            }
                        }
                    }
                    else if (_Net_Server_State == Net_Server_States.HostNotStarted_Sockets_Listener_Failed)
                    {
                        if (GA != null)
                        {
                            GA.LogTiming("Network", this._GA_Timing_Calc(_GA_Timing_Start_Host_TryStart), "TryStart", "Failure - Listener");
                            GA.LogEvent("Multiplayer Host TryStart", "Failure", "Listener", _Net_Server_Listener_Port);
                        }

                        //dispose
                        this._Net_Server_Discover_Info = null;

                        // A failed listener retries on the next port. A failed multicast join
                        // advances the multicast port instead.
                        _Net_Server_Listener_Port++;
                        // For example, if the base port fails, the next frame goes back through
                        // HostNotStarted and tries the base port plus one.
                        _Net_Server_State = Net_Server_States.HostNotStarted;
                    }
                    else if (_Net_Server_State == Net_Server_States.HostNotStarted_Sockets_Multicast_Failed)
                    {
                        if (GA != null)
                        {
                            GA.LogTiming("Network", this._GA_Timing_Calc(_GA_Timing_Start_Host_TryStart), "TryStart", "Failure - Multicast");
                            GA.LogEvent("Multiplayer Host TryStart", "Failure", "Multicast", _Net_Discover_Multicast_Port);
                        }

                        //dispose
                        this._Net_Server_Discover_Info = null;

                        _Net_Discover_Multicast_Port++;
                        // The listener port is left as is here, so the retry reuses the listener
                        // port and moves only the multicast port.
                        _Net_Server_State = Net_Server_States.HostNotStarted;
                    }
                    else if (_Net_Server_State == Net_Server_States.HostNotStarted_Sockets_Success)
                    {
                        if (GA != null)
                        {
                            GA.LogTiming("Network", this._GA_Timing_Calc(_GA_Timing_Start_Host_TryStart), "TryStart", "Success");
                            GA.LogEvent("Multiplayer Host TryStart", "Success");
                        }


                        // A host that also plays adds itself as an already-ready server player. A
                        // host-only device doesn't.
                        if (!_IsHostOnly())
                        {
                            // Single requires exactly one bundle device with Setting_DeviceId; any
                            // other count throws.
                            this._Net_Server_PlayerDatas_Actions(_a1 =>
                                                                 _a1.Add((new PlayerData(this._Time_time)
                                                                 {
                                                                     IsServer = true,

                                                                     NetworkPlayer = this._Net_Server_Discover_Info,
                                                                     Device = this.Setting_Bundle
                                                                                  .Devices.Single(_a2 => _a2.Id == this.Setting_DeviceId),
                                                                     State = PlayerDataStates.Ready
                                                                 })));
                        }

                        // Entries made from here on are the ones counted for the HostReady start
                        // button.
                        _Net_Server_State = Net_Server_States.HostReady;
                    }
                    else if (_Net_Server_State == Net_Server_States.HostReady)
                    {
                        // The discovery thread is started once. Returning early skips the
                        // end-of-song, input and guide processing while the host waits for
                        // players.
                        if (_Net_Server_Discover_Thread == null)
                        {
                            // The thread runs _Net_Server_Discover_Thread_Method on its own; this
                            // code never stops or replaces it.
                            _Net_Server_Discover_Thread = new Thread(this._Net_Server_Discover_Thread_Method);
                            _Net_Server_Discover_Thread.Start();
                        }
                        return;
                    }

                    else if (_Net_Server_State == Net_Server_States.Play_Start)
                    {
                        // The return right after means the InProgress time sync begins on the next
                        // frame.
                        _Play_IsStarted = true;


                        _Net_Server_State = Net_Server_States.Play_InProgress;
                        return;
                    }

                    else if (_Net_Server_State == Net_Server_States.Play_InProgress)
                    {
                        // The host sends its clock and tempo to every ready client every 0.25s. A
                        // previous value of 0 means no sync has been sent yet.
                        if (_Net_Server_TimeSync_Previous == 0 || this._Time_time - this._Net_Server_TimeSync_Previous > .25f)
                        {
                            // For example, with the last sync at 10.0s and this frame at 10.3s,
                            // the sync is sent and 10.3 is recorded.
                            _Net_Server_TimeSync_Previous = this._Time_time;

                            this._Net_Server_PlayerDatas_Actions(_a1 =>
                            {
                                foreach (PlayerData _data in _a1.Where(_a2 => _a2.State == PlayerDataStates.Ready))
                                {
                                    if (!_data.IsServer)
                                    {
                                        // Only Ready, non-server players receive the sync, and it
                                        // carries the tempo factor along with the song clock.
                                        _data.TCP_Packet_Send(PacketCommands.ByServer_Play_TimeSync, new TimeSync()
                                        {
                                            TempoCredit = _Playgame_Option.TempoCredit,
                                            TimePassedFromZero = _TimePassed_FromZero
                                        });
                                    }
                                }
                            });
                        }
                    }
                }
                else if (this.GamePlayMode == GamePlayModes.Multiplayer_Shared_Client)
                {
                    // The client keeps draining server packets while verifying or playing. A
                    // dropped connection is reported once per frame until the state changes.
                    if (_Net_Client_State == Net_Client_States.Connected_Verification_Wait ||
                        _Net_Client_State == Net_Client_States.Connected_Verification_Success ||
                        _Net_Client_State == Net_Client_States.Play_InProgress ||
                        _Net_Client_State == Net_Client_States.Play_Start)
                    {
                        // The client's player data stays null until the Discovered case creates
                        // it.
                        if (_Net_Client_PlayerData != null)
                        {
                            if (_Net_Client_PlayerData.IsDisconnected)
                            {
                                // This is checked before packets are drained, so a disconnected
                                // socket's packets are not read.
                                Net_DisconnectedFromServer(true);
                            }
                            else _Net_Client_PlayerData.TCP_Packets_UseWithLock(_Net_Socket_TCP_Packets_UseWithLock_Body, null);
                        }
                    }

                    switch (_Net_Client_State)
                    {
                        case Net_Client_States.NotConnected_AutoDiscover_WaitForDiscovery:

                            // A start time of -1 means the discovery timer has not started. After
                            // the wait period with no host found, the client falls back to manual
                            // address entry.
                            if (_Net_Client_Discover_Time_Start < 0)
                            {
                                // The first frame in this state only records the start time; the
                                // timeout is first checked on the next frame.
                                _Net_Client_Discover_Time_Start = Time.time;
                            }
                            else if (Time.time - _Net_Client_Discover_Time_Start > _Net_Client_Discover_Time_WaitPeriod)
                            {
                                _Net_Client_State = Net_Client_States.NotConnected_Manual_WaitForInput;
                            }


                            // One multicast client is created per search. Its MessageReceived
                            // handler is set before joining, and the join callback is empty.
                            if (_Net_Socket_Multicast == null)
                            {
                                _GA_Timing_Start_AutoSearch = _Time_time;

                                if (GA != null)
                                {
                                    GA.LogEvent("Multiplayer Client AutoSearch", "Start", _Net_Discover_Multicast_Address, _Net_Discover_Multicast_Port);
                                }


                                _Net_Socket_Multicast = new UdpSocketMulticastClient
                                {
                                    MessageReceived = _Net_Socket_Multicast_MessageReceived
                                };

                                _Net_Socket_Multicast.JoinMulticastGroupAsync(_Net_Discover_Multicast_Address, _Net_Discover_Multicast_Port, null, () =>
                                {

                                });

                            }

                            // Searching ends the frame here, so song end, input and guides don't
                            // run.
                            return;
                        case Net_Client_States.NotConnected_AutoDiscover_Discovered:

                            // A host has been found, so discovery multicast is dropped and a TCP
                            // connection is made to the listener port. A synchronous connect
                            // failure goes back to manual entry.
                            if (_Net_Client_PlayerData == null)
                            {
                                // Failures while leaving the multicast group are ignored; its
                                // callback clears the field later, when it completes.
                                try
                                {
                                    if (_Net_Socket_Multicast != null)
                                    {
                                        _Net_Socket_Multicast.DisconnectAsync(() =>
                                        {
                                            _Net_Socket_Multicast = null;
                                        });
                                    }
                                }
                                catch (Exception)
                                { }

                                // The player data is created before connecting, and the null check
                                // above means later frames in this state don't connect again.
                                _Net_Client_PlayerData = new PlayerData(_Time_time)
                                {
                                    IsServer = false,
                                    State = PlayerDataStates.NotInitialized
                                };


                                TcpSocketClient _socket1 = new TcpSocketClient();
                                try
                                {
                                    _GA_Timing_Start_ConnectToServer_Socket = _Time_time;

                                    if (GA != null)
                                    {
                                        GA.LogEvent("Multiplayer Client ConnectToServer", "Socket", "Start");
                                    }


                                    _socket1.ConnectAsync(_Net_Client_ServerIP, _Net_Server_Listener_Port, false, () =>
                                    {
                                        if (GA != null)
                                        {
                                            GA.LogTiming("Network", this._GA_Timing_Calc(_GA_Timing_Start_ConnectToServer_Socket), "ConnectToServer - Socket", "Success");
                                            GA.LogEvent("Multiplayer Client ConnectToServer", "Socket", "Success");
                                        }
                                        // The socket is given to the player data only inside the
                                        // connect callback, and only then does the state move to
                                        // Connection_Pending.
                                        _Net_Client_PlayerData.Initialize(_socket1);

                                        _Net_Client_State = Net_Client_States.Connection_Pending;
                                    });
                                }
                                catch (Exception _e)
                                {
                                    if (GA != null)
                                    {
                                        GA.LogTiming("Network", this._GA_Timing_Calc(_GA_Timing_Start_ConnectToServer_Socket), "ConnectToServer - Socket", "Failure");
                                        GA.LogEvent("Multiplayer Client ConnectToServer", "Socket", "Failure");
                                    }
                                    Constants.LogManager.Exceptions_Add(_e);
                                    // Clearing the player data lets a later Discovered state make
                                    // a fresh connection attempt.
                                    _Net_Client_PlayerData = null;
                                    _Net_Client_State = Net_Client_States.NotConnected_Manual_WaitForInput;
                                }
                            }

                            // Unlike the search state, this case falls through to the rest of the
                            // frame.
                            break;
                        case Net_Client_States.NotConnected_Manual_WaitForInput:

                            // Entering manual entry from a search drops the multicast client once;
                            // the failure is logged through GA with the wait period in whole
                            // seconds.
                            if (_Net_Socket_Multicast != null)
                            {
                                if (GA != null)
                                {
                                    GA.LogTiming("Network", this._GA_Timing_Calc(_GA_Timing_Start_AutoSearch), "AutoSearch", "Failure");
                                    GA.LogEvent("Multiplayer Client AutoSearch", "Failure", "Waited For Seconds", (long)_Net_Client_Discover_Time_WaitPeriod);
                                }

                                // The field is cleared at once rather than in a callback, so this
                                // block runs only once per search.
                                _Net_Socket_Multicast.DisconnectAsync();
                                _Net_Socket_Multicast = null;
                            }



                            break;
                        case Net_Client_States.Connection_Pending:

                            // A pending connection sends a fresh client identity and waits for the
                            // host to verify it.
                            if (_Net_Client_PlayerData != null)
                            {
                                // The current state, Connection_Pending, is stored so that the
                                // Verification_Wait case below still logs its wait event once.
                                _GA_LastReported_ConnectToServer_Verification = _Net_Client_State;
                                _GA_Timing_Start_ConnectToServer_Verification = _Time_time;

                                if (GA != null)
                                {
                                    GA.LogEvent("Multiplayer Client ConnectToServer", "Verification", "Start", 0);
                                }


                                _Net_Client_State = Net_Client_States.Connected_Verification_Wait;


                                var _discover = new Discover()
                                {
                                    BundleId = Setting_Bundle.Id,
                                    DeviceId = Setting_DeviceId,
                                    UniqueId = Guid.NewGuid().ToString(),
                                };

                                // The client keeps the same identity it sends, so it can later be
                                // matched with what the host replies to.
                                this._Net_Client_PlayerData.NetworkPlayer = _discover;

                                this._Net_Client_PlayerData.TCP_Packet_Send(PacketCommands.ByClient_ConnectToServer,
                                    _discover);

                            }
                            else
                            {
                                // Without player data there is nothing to send on, so the client
                                // returns to manual entry.
                                _Net_Client_State = Net_Client_States.NotConnected_Manual_WaitForInput;
                            }
                            break;

                        case Net_Client_States.Connected_Verification_Wait:

                            // Each verification outcome is logged only once, tracked by the last
                            // state reported.
                            if (_GA_LastReported_ConnectToServer_Verification !=
                                Net_Client_States.Connected_Verification_Wait)
                            {
                                _GA_LastReported_ConnectToServer_Verification = this._Net_Client_State;

                                if (GA != null)
                                {
                                    GA.LogEvent("Multiplayer Client ConnectToServer", "Verification", "Wait");
                                }
                            }

                            // Each verification state ends the frame, so the client never reaches
                            // song end, input or guides before play starts.
                            return;
                        case Net_Client_States.Connected_Verification_Success:

                            if (_GA_LastReported_ConnectToServer_Verification !=
                                Net_Client_States.Connected_Verification_Success)
                            {
                                _GA_LastReported_ConnectToServer_Verification = this._Net_Client_State;

                                if (GA != null)
                                {
                                    GA.LogTiming("Network", this._GA_Timing_Calc(_GA_Timing_Start_ConnectToServer_Verification), "ConnectToServer - Verification", "Success");
                                    GA.LogEvent("Multiplayer Client ConnectToServer", "Verification", "Success");
                                }
                            }

                            return;
                        case Net_Client_States.Connected_Verification_Failure:

                            if (_GA_LastReported_ConnectToServer_Verification !=
                                Net_Client_States.Connected_Verification_Failure)
                            {
                                _GA_LastReported_ConnectToServer_Verification = this._Net_Client_State;

                                if (GA != null)
                                {
                                    GA.LogTiming("Network", this._GA_Timing_Calc(_GA_Timing_Start_ConnectToServer_Verification), "ConnectToServer - Verification", "Failure");
                                    GA.LogEvent("Multiplayer Client ConnectToServer", "Verification", "Failure");
                                }
                            }

                            return;
                        case Net_Client_States.Play_Start:

                            // Play starts on the client only when its state reaches Play_Start;
                            // the clock then advances from the next frame.
                            _Play_IsStarted = true;
                            _Net_Client_State = Net_Client_States.Play_InProgress;

                            return;
                    }

                }




                // The song ends one second past the play duration. The result flow starts only
                // while the result state is NotSend, and every frame after the end returns early
                // here.
                if (_TimePassed_FromZero - _Play_DurationFromZero > 1)
                {
                    if (_Net_Result_State == Net_Result_States.NotSend)
                    {
                        // _Play_Ended is set only on the first end frame, where the result state
                        // is still NotSend; it blocks touch from then on.
                        _Play_Ended = true;

                        // When Constants.PlayIsPerfom is false, the scene goes straight back to
                        // song selection. _Back_IsInProgress stops this from running twice.
                        if (!Constants.PlayIsPerfom)
                        {
                            if (_Back_IsInProgress) return;
                            _Back_IsInProgress = true;

                            // Start_After is set before the menu scene loads, so the menu opens
                            // song selection rather than its default screen.
                            Menu.Main.Start_After = () =>
                            {
                                Menu.Main.Instance.Load(new Menu.Menu_SelectSong());
                            };

                            // The bundle is unloaded and a fresh overlay replaces _Loading before
                            // the menu scene starts loading.
                            this.Setting_Bundle.Unload();
                            _Loading = new Menu_Wait();
                            _Loading.Start();
                            _Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Load);
                            _Loading.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_Load);

                            this._LoadLevelAsync(Scenes.Menu_Main);
                        }
                        else
                        {
                            // The local result is computed once here and captured by the result
                            // handlers added below.
                            var bandResult_Local = _BandResult_Local();

                            var device = Setting_Bundle.Devices.FirstOrDefault(_a1 => _a1.Id == Setting_DeviceId);

                            if (GA != null)
                            {
                                GA.LogEvent("Match", GamePlayMode.ToString(), Setting_Bundle.Text, 1);
                                // Score index 0 is logged. When there is no local band result, -1
                                // is logged instead.
                                GA.LogEvent("Match-Score", Setting_Bundle.Text, device == null ? "HostOnly" : device.Text, bandResult_Local == null ? -1 : bandResult_Local.PlayerResults[0].BundleResult.Score);
                            }


                            // Single play needs no network, so the result state jumps straight to
                            // ServerResponded.
                            if (this.GamePlayMode == GamePlayModes.Single)
                            {

                                Setting_Bundle.Unload();
                                _Loading = new Menu_Wait();
                                _Loading.Start();
                                _Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Load);
                                _Loading.Wait_Description = string.Empty;

                                _Net_Result_State = Net_Result_States.ServerResponded;

                                // On every overlay update, this device's track is silenced and the
                                // menu bar hidden, once this device's data is found.
                                _Loading.Wait_Action_Update += (sender, e) =>
                                {
                                    var _device_menu = this._Devices_Data.FirstOrDefault(_a1 => _a1.Device_Id == Setting_DeviceId);
                                    if (_device_menu != null)
                                    {
                                        _device_menu.AudioSource.volume = 0;

                                        this.MenuBar.gameObject.SetActive(false);
                                    }
                                };
                                _Loading.Wait_Action_Update += Result_ServerResponded_Handler(bandResult_Local);
                            }
                            else
                            {
                                Setting_Bundle.Unload();
                                _Loading = new Menu_Wait();
                                _Loading.Start();
                                _Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Sync);
                                _Loading.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_WaitDataSync);

                                _Net_Result_State = Net_Result_States.WaitForSend;
                                // A last try of -1 marks that no result send has been tried yet.
                                _Net_Result_Send_LastTry = -1;

                                _Loading.Wait_Action_Update += Result_WaitForSend_Handler(bandResult_Local);
                            }
                        }
                    }
                    // Every frame after the end returns here, so input, guides and scoring stop
                    // for good.
                    return;
                }

                // Touch is accepted only after the 3s count-in has passed and before the play has
                // ended.
                this._touch_allowed = this._Play_IsStarted && this._TimePassed_FromZero > 3 && !this._Play_Ended;

                if (this._Play_IsStarted && this._TimePassed_FromZero > 3)
                {
                    if (!_MusicAudios_Play_Started)
                    {
                        // The device tracks start once, on the first frame past the count-in, and
                        // the flag keeps them from being started again.
                        this._Devices_Player_Action(_Player_Action_Play);
                        _MusicAudios_Play_Started = true;
                    }
                }


                // The count-in shows one flag per second for seconds 0, 1 and 2. Each flag plays
                // its tick sound once when its second is entered. Clients stay silent.
                if (this._Play_IsStarted)
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        // For example, at 1.4s flag 1 is set, while flags 0 and 2 are reset, so a
                        // flag could sound again if the clock re-entered its second.
                        if (this._TimePassed_FromZero >= i && _TimePassed_FromZero < i + 1)
                        {
                            if (_StartUp_Counter_Show[i] == false)
                            {
                                _StartUp_Counter_Show[i] = true;
                                if (this.GamePlayMode != GamePlayModes.Multiplayer_Shared_Client)
                                {
                                    _StartUp_Counter_AudioSource.Play();
                                }
                            }
                        }
                        else
                        {
                            _StartUp_Counter_Show[i] = false;
                        }
                    }
                }


                // The "On-Off" bool is read from the menu bar's animator; while the menu is open,
                // mute toggles and the tempo slider are applied every frame.
                if (anim_menu.GetBool("On-Off") && this.GamePlayMode != GamePlayModes.Multiplayer_Shared_Client)
                {
                    foreach (var item in this._Playgame_Option.Other_Devices)
                    {
                        var fedevice_menu = item;

                        // Toggles map to device data by the device id stored with each toggle in
                        // Start.
                        var _device_data = this._Devices_Data.FirstOrDefault(_a1 => _a1.Device_Id == fedevice_menu.Data1);

                        // A menu toggle being "on" means the device is unmuted. The two disagree
                        // exactly when isOn equals mute, and only then is the mute changed and
                        // logged.
                        if (_device_data != null && fedevice_menu.Data2.isOn == _device_data.AudioSource.mute)
                        {
                            if (_device_data.Device != null && GA != null)
                            {
                                GA.LogEvent("Match-Menu", "Change_IsMute", string.Format("{0} - {1}", Setting_Bundle.Text, _device_data.Device.Text), fedevice_menu.Data2.isOn ? 0 : 1);
                            }
                            _device_data.AudioSource.mute = !fedevice_menu.Data2.isOn;
                        }
                    }

                    // The tempo is applied from the slider on every frame the menu is open, not
                    // only when it moves.
                    this._Tempo_CheckAndChangeCredit(this.Menubar_Tempocreditslider.value, null);
                    this.Menubar_Tempocredit.text =
                        LanguageManager.Get_String(Language_Strings.Game_Menu_Tempo, true,
                            new object[] { this.Menubar_Tempocreditslider.value });
                }


                // The guide flag follows the toggle every frame, whether or not the menu is open.
                _Playgame_Option.IsGuideEnabled = this.Menubar_Guideline.isOn;


                // A host-only device stops here, before auto-mute, input, guides and scoring.
                if (this._IsHostOnly()) return;


                if (!this.HowToPlay && this.GamePlayMode != GamePlayModes.Multiplayer_Shared_Client)
                {
                    foreach (var item in _Devices_Data)
                    {
                        // A mute is started elsewhere through _Device_Music_Audio_Mute; this loop
                        // only runs its fade and its one-time pause.
                        if (item.Mute_Started_Is)
                        {
                            if (!item.Mute_Muted_Is)
                            {
                                // The fade to silence lasts 0.5s, or the mute length if that is
                                // shorter. The volume falls linearly from the initial volume.
                                // Example: 0.25s into a 0.5s fade, the volume is half the initial
                                // volume.
                                float _mute_duration = .5f;

                                if (item.Mute_TimeLength != null)
                                    _mute_duration = Mathf.Min(_mute_duration, item.Mute_TimeLength.Value);

                                var _mute_duration_passed =
                                    this._TimePassed_FromZero - item.Mute_TimeStarted;

                                if (_mute_duration_passed >= _mute_duration)
                                {
                                    item.AudioSource.volume = 0;
                                    // Mute_Paused_Is is cleared when the fade completes, so the
                                    // pause check below can fire once for this mute.
                                    item.Mute_Muted_Is = true;
                                    item.Mute_Paused_Is = false;
                                }
                                else
                                {
                                    item.AudioSource.volume =
                                        (1 - (_mute_duration_passed / _mute_duration))*item.Volume_Initial;
                                }
                            }


                            // Once a muted device is fully silent, the first non-silent guide that
                            // started within the last 0.05s pauses single play and resets the
                            // streak. Mute_Paused_Is makes this happen once per mute.
                            if (item.Mute_Muted_Is && !item.Mute_Paused_Is)
                            {
                                // The window keeps guides that started 0 to 0.05s ago. For
                                // example, a note at 12.00s with the clock at 12.03s gives -0.03
                                // and qualifies.
                                var _targetNote = this._Guide_Descriptors.Select(_a1 => new
                                                    {
                                                        Descriptor = _a1,
                                                        TimeToStart = _a1.Note.Manual_Time_StartFromZero - _TimePassed_FromZero
                                                    })
                                                    .Where(a => !a.Descriptor.IsSilence() && a.TimeToStart <= 0 && a.TimeToStart >= -.05)
                                                    .OrderBy(a => a.TimeToStart)
                                                    .Select(a => a.Descriptor)
                                                    .FirstOrDefault();

                                if (_targetNote != null)
                                {
                                    // Only single play pauses; in multiplayer the streak is reset
                                    // without pausing.
                                    if (this.GamePlayMode == GamePlayModes.Single && !_Pause)
                                    {
                                        _PauseOn();
                                    }


                                    correct_counter = 0;
                                    // The streak counter is zeroed before _Score_Updated runs, so
                                    // the score is refreshed with the reset streak.
                                    _Score_Updated();
                                    item.Mute_Paused_Is = true;
                                }
                            }
                        }
                    }
                }


                // Input runs only after the count-in, before the end and while the menu is closed.
                // On other frames the press history is kept and no releases are reported.
                if (this._touch_allowed && !anim_menu.GetBool("On-Off"))
                {
                    // The previous presses are snapshotted before clearing. Release detection and
                    // final positions are taken from that snapshot.
                    var _previous_KeyPress_History = _Key_Press_History.ToList();

                    _Key_Press_History.Clear();


                    if (this.Scene_Is2D)
                    {
                        this.Device_2D_RefreshKeyStates();
                        // In 2D the device's own pressed list becomes the history, and each key is
                        // hit with its position passed twice.
                        this._Key_Press_History = this.Device_2D_KeysPressed;

                        foreach (var item in _Key_Press_History)
                        {
                            this._Device_Key_Hited(item.Data1, item.Data2, item.Data2);
                        }


                        var _keysUnPressed = this.Device_2D_KeysUnPressed;

                        foreach (var item in _keysUnPressed)
                        {
                            var fedeviceobject = item;
                            foreach (var item1 in _previous_KeyPress_History
                                                    .Where(_a1 => _a1.Data1 == fedeviceobject.Data1))
                            {
                                // Released 2D keys copy their release position onto matching
                                // entries from last frame, which the release pass below then
                                // reports.
                                item1.Data2 = fedeviceobject.Data2;
                            }
                        }
                    }
                    else
                    {
                        var _keys = new List<KeyValuePair<int, Vector2>>();
                        for (int i = 0; i < Input.touchCount; i++)
                        {
                            // Touches are keyed by their index this frame, so the same finger may
                            // get a different key on another frame.
                            _keys.Add(new KeyValuePair<int, Vector2>(i, Input.touches[i].position));
                        }
                        // A mouse, on a device without touches, is the key -1 while its button is
                        // held and in the frame it is released.
                        if (Input.touchCount == 0 && (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)))
                        {
                            _keys.Add(new KeyValuePair<int, Vector2>(-1, Input.mousePosition));
                        }

                        foreach (var item in _keys)
                        {

                            // Only colliders within 10 world units of the camera can be hit.
                            var ray = Camera.main.ScreenPointToRay(item.Value);
                            RaycastHit hit;
                            bool touched = Physics.Raycast(ray, out hit, 10);


                            if (touched)
                            {
                                // An empty name means the collider isn't a key of this device, and
                                // the touch is ignored.
                                var _objName = this.Device_DeviceObject_Name_ByHit(hit.collider.gameObject);


                                if (!string.IsNullOrEmpty(_objName))
                                {
                                    bool allowTohandle = true;



                                    // Touches that end this frame record their final position on
                                    // the matching held entries and are not treated as new hits.
                                    // The Key < 0 branch handles the mouse path.
                                    if (item.Key >= 0)
                                    {
                                        if (Input.touches[item.Key].phase == TouchPhase.Ended)
                                        {
                                            foreach (var item1 in _previous_KeyPress_History
                                                                    .Where(_a1 => _a1.Data1 == hit.collider.gameObject))
                                            {
                                                item1.Data2 = item.Value;
                                            }

                                            allowTohandle = false;
                                        }
                                    }
                                    else if (item.Key < 0)
                                    {
                                        if (Input.GetMouseButtonUp(0))
                                        {
                                            foreach (var item1 in _previous_KeyPress_History
                                                                    .Where(_a1 => _a1.Data1 == hit.collider.gameObject))
                                            {
                                                item1.Data2 = item.Value;
                                            }

                                            allowTohandle = false;
                                        }
                                    }


                                    if (allowTohandle)
                                    {
                                        // A hit enters the history only when _Device_Key_Hited
                                        // accepts it; rejected hits are never reported as
                                        // released.
                                        if (_Device_Key_Hited(hit.collider.gameObject, item.Value, hit.point))
                                        {
                                            _Key_Press_History.Add(new Pair<GameObject, Vector2>(hit.collider.gameObject,
                                                item.Value));
                                        }
                                    }
                                }
                            }
                        }

                    }

                    // Keys pressed last frame but not this frame are released. Entries that point
                    // at the same device object are grouped, so each group gets its release
                    // callbacks together.
                    var _itemRemoves = _previous_KeyPress_History
                                        .Where(_a1 => !this._Key_Press_History.Exists(_a1_1 => Device_DeviceObject_PointsToSame(_a1.Data1, _a1_1.Data1))).ToList();

                    while (_itemRemoves.Count > 0)
                    {
                        var _itemRemove1 = _itemRemoves.First();
                        var _itemRemoves_tobeDeleted = _itemRemoves
                                                .Where(_a1 => Device_DeviceObject_PointsToSame(_a1.Data1, _itemRemove1.Data1)).ToList();


                        foreach (var _i in _itemRemoves_tobeDeleted)
                        {
                            // _Device_Key_HitRemoved gets the last recorded position, which is the
                            // release position when one was copied above.
                            _Device_Key_HitRemoved(_i.Data1, _i.Data2);
                        }

                        _itemRemoves.RemoveAll(_a1 => _itemRemoves_tobeDeleted.Contains(_a1));

                    }
                }


                if (this._GuideLines_IsEnabled_Prev != this._Playgame_Option.IsGuideEnabled)
                {
                    var _targetDevice = this.Setting_Bundle.Devices.FirstOrDefault(_a1 => _a1.Id == this.Setting_DeviceId);
                    if (GA != null)
                    {
                        GA.LogEvent("Match-Menu", "Change_GuideLine_IsEnabled", string.Format("{0} - {1}", Setting_Bundle.Text, _targetDevice == null ? string.Empty : _targetDevice.Text), this._Playgame_Option.IsGuideEnabled ? 1 : 0);
                    }



                    // The device is told once per change; the previous value is stored only after
                    // it has reacted.
                    this.Device_GuideLine_IsEnabledChanged();

                    _GuideLines_IsEnabled_Prev = this._Playgame_Option.IsGuideEnabled;
                }

                if (this._Playgame_Option.IsGuideEnabled && _Play_IsStarted && !_Pause)
                {
                    var timePassedFromZero_ForGuideLines = this._TimePassed_FromZero;

                    // A note qualifies from its start minus both guide periods until its end. For
                    // example, with periods of 2s and 1s and a note at 10s, it qualifies from 7s
                    // until its end.
                    var currentAddableGuideLines = Device_Music_Descriptor.Notes_Fixed
                                     .Where(_a1 => timePassedFromZero_ForGuideLines > _a1.Manual_Time_StartFromZero - (GUIDE_LINE_PERIOD + GUIDE_LINE_PERIOD_INITIALIZE) &&
                                                   timePassedFromZero_ForGuideLines < _a1.Auto_Time_EndFromZero &&
                                                   !_a1.IsEmptyNote()).ToList();


                    #region GuideLines
                    var guideLineDatas = currentAddableGuideLines.Select(_a1 => new GuideLineData
                    {
                        Note = _a1,

                        TimeLength_Guide = GUIDE_LINE_PERIOD,
                        TimeLength_Guide_Initialize = GUIDE_LINE_PERIOD_INITIALIZE,

                        TimePassed_FromZero = timePassedFromZero_ForGuideLines
                    }).ToList();


                    // The device gets the whole qualifying set every frame, each with the same
                    // clock snapshot.
                    Device_GuideLine_Process(guideLineDatas);
                    #endregion
                }




                // At most one new guide is created per frame, in note order. The creation window
                // opens an early-show duration before the note's start and closes at its end. The
                // play must also be past the 3s count-in.
                if (_Play_Note_Index < _Device_Music_Descriptor.Notes_Fixed.Count &&
                    _TimePassed_FromZero <= this._Play_DurationFromZero)
                {
                    // _Play_Note_Index moves only when a guide is created, so notes are taken
                    // strictly in order.
                    var note_Current = _Device_Music_Descriptor.Notes_Fixed[_Play_Note_Index];


                    if (this._Play_IsStarted && this._TimePassed_FromZero > 3 &&
                        _TimePassed_FromZero >= note_Current.Manual_Time_StartFromZero -
                                                this._Guide_StartEarlier_Duration_Show &&
                        _TimePassed_FromZero <= note_Current.Auto_Time_EndFromZero
                        && !this._Guide_Descriptors.Exists(_a1 => _a1.Note == note_Current))
                    {
                        // The two time functions are lambdas, so the early-show and end-early
                        // durations are read each time they are called, not fixed at creation.
                        var newGuide = new GuideDescriptor
                        {
                            Note_Index = this._Play_Note_Index,
                            Note = note_Current,

                            Light = Device_Guide_Light_Get(_Play_Note_Index),
                            Light_Color_Start = _Guide_Light_Color_1,
                            Light_Color_End = _Play_Note_Index % 2 == 1 ? _Guide_Light_Color_2 : _Guide_Light_Color_3,

                            State = GuideDescriptorStates.Increase_WaitToStart,

                            Increasing_Time_StartFromZero =
                                () => note_Current.Manual_Time_StartFromZero - this._Guide_StartEarlier_Duration_Show,

                            Decreasing_Time_StartFromZero =
                                () => (float)note_Current.Auto_Time_EndFromZero - this._Guide_EndEarlier_Duration_Show,

                            Guide_Before_1 = _Guide_Descriptors.FirstOrDefault(_a1 =>
                                                                               _a1.Note_Index == _Play_Note_Index - 1),
                            Guide_Before_2 = _Guide_Descriptors.FirstOrDefault(_a1 =>
                                                                               _a1.Note_Index == _Play_Note_Index - 2),
                        };


                        int _light_mask = 0;

                        if (!newGuide.Note.IsEmptyNote())
                        {
                            foreach (PitchDescriptor fePitch in note_Current.Pitches)
                            {
                                var targetObject =
                                    this._Device_DeviceObjects.FirstOrDefault(_a1 => _a1.Name == fePitch._DeviceObject_Name);

                                if (targetObject != null)
                                {
                                    // Each matched key object adds its layer's bit to the light's
                                    // culling mask. Masking with 31 keeps the shift inside 0..31,
                                    // so a missing layer (-1) becomes bit 31.
                                    _light_mask |= 1 << (LayerMask.NameToLayer(targetObject.Object.name) & 31);
                                }
                            }
                        }


                        newGuide.Light_Mask = _light_mask;


                        // The guide is added through _Guide_Descriptors_Add, not the list's Add.
                        this._Guide_Descriptors_Add(newGuide);


                        _Play_Note_Index++;
                    }
                }

                // Guides advance through Increase_WaitToStart, Increase_Started, Decreasing and
                // TurnedOff. The first switch can promote a guide so the second switch drives it
                // in the same frame.
                foreach (var item in this._Guide_Descriptors
                               .Where(_a1 => _a1.State != GuideDescriptorStates.TurnedOff))
                {
                    // The first switch handles only the waiting state, so a promoted guide reaches
                    // Increase_Started in the second switch of the same pass.
                    switch (item.State)
                    {
                        case GuideDescriptorStates.Increase_WaitToStart:

                            // A guide may start only once the guide two notes back has turned off.
                            // It must also wait for the guide one note back when that one lights
                            // the same key mask, so consecutive notes on the same keys don't
                            // overlap.
                            if (item.Guide_Before_2 == null ||
                                item.Guide_Before_2.State == GuideDescriptorStates.TurnedOff)
                            {
                                if (item.Guide_Before_1 == null ||
                                    item.Guide_Before_1.Light_Mask != item.Light_Mask ||
                                    item.Guide_Before_1.State == GuideDescriptorStates.TurnedOff)
                                {
                                    // Promotion doesn't check time; the ramp below starts
                                    // measuring from Increasing_Time_StartFromZero.
                                    item.State = GuideDescriptorStates.Increase_Started;
                                }
                            }

                            break;
                    }

                    switch (item.State)
                    {
                        case GuideDescriptorStates.Increase_Started:

                            // A note with no matched key objects has a zero mask. Its light gets
                            // an empty culling mask and the guide is turned off at once, so it
                            // never blocks later guides.
                            if (item.Light_Mask == 0)
                            {
                                if (item.Light != null)
                                {
                                    // The zero mask is written to the light so it lights no keys.
                                    item.Light.cullingMask = item.Light_Mask;
                                }

                                item.State = GuideDescriptorStates.TurnedOff;


                                break;
                            }

                            // Past the decrease start, the guide moves to Decreasing without
                            // updating the light; its fade begins on the next frame.
                            if (_TimePassed_FromZero > item.Decreasing_Time_StartFromZero())
                            {
                                item.State = GuideDescriptorStates.Decreasing;


                                break;
                            }

                            // The ramp runs in three stages. First it fades up to the early
                            // intensity over the early-show delay. Then it rises to full intensity
                            // over the shorter of the configured span and a third of the note's
                            // length. Example: a 0.6s note with a 0.5s span rises over 0.2s.
                            var _fe_Delay = _Guide_StartEarlier_Duration_Show;
                            // The second stage is capped at a third of the note's length, so short
                            // notes still reach full intensity before they end.
                            var _fe_Duration =
                                Mathf.Min(_Guide_StartEarlierToNormal_Duration_Show,
                                ((1f) / 3f) * item.Note.Manual_Time_Length);

                            var _fe_time_of_note = _TimePassed_FromZero - item.Increasing_Time_StartFromZero();

                            float _fe_intensity;
                            Color? _fe_color;
                            // For example, with a 0.5s delay, at 0.25s the light shows the early
                            // colour at half the early maximum.
                            if (_fe_time_of_note <= _fe_Delay)
                            {
                                _fe_color = _Guide_StartEarlier_Color;

                                var _fe_rate = _fe_time_of_note / _fe_Delay;
                                _fe_intensity = _fe_rate * this._Guide_StartEarlier_Intensity_Max;
                            }
                            else if (_fe_time_of_note <= _fe_Delay + _fe_Duration)
                            {
                                _fe_color = item.Light_Color_End;

                                // For example, with a 0.5s delay and a 0.2s duration, at 0.6s the
                                // rate is 0.5, halfway from the early maximum to the full one.
                                var _fe_rate = (_fe_time_of_note - _fe_Delay) / _fe_Duration;
                                _fe_intensity = this._Guide_StartEarlier_Intensity_Max +
                                                (_fe_rate *
                                                 (this._Guide_Intensity_Max - this._Guide_StartEarlier_Intensity_Max));
                            }
                            else
                            {
                                _fe_color = item.Light_Color_End;
                                _fe_intensity = this._Guide_Intensity_Max;
                            }

                            // The rising stages pass a colour; the fade-out below passes none.
                            Device_ShowGuide(item, _fe_color, _fe_intensity);


                            break;

                        case GuideDescriptorStates.Decreasing:


                            // The fade-out runs linearly from full intensity to zero over the
                            // end-early span. After that the guide is marked TurnedOff.
                            _fe_time_of_note = _TimePassed_FromZero - item.Decreasing_Time_StartFromZero();
                            if (_fe_time_of_note >= this._Guide_EndEarlier_Duration_Show)
                            {
                                // The last call sends intensity 0 before the guide leaves the loop
                                // as TurnedOff.
                                _fe_intensity = 0;
                                item.State = GuideDescriptorStates.TurnedOff;
                            }
                            else
                            {
                                var _fe_rate = _fe_time_of_note / this._Guide_EndEarlier_Duration_Show;
                                // For example, halfway through the end-early span, the intensity
                                // is half of _Guide_Intensity_Max.
                                _fe_intensity = (1 - _fe_rate) * this._Guide_Intensity_Max;
                            }

                            Device_ShowGuide(item, null, _fe_intensity);


                            break;
                    }
                }


                // A guide is scored once, the first frame the song clock reaches its note start.
                // IsScoreCalculated keeps it from being scored twice, and silences are never
                // scored.
                foreach (var item in this._Guide_Descriptors
                        .Where(_a1 => !_a1.IsScoreCalculated && !_a1.IsSilence() && _TimePassed_FromZero >= _a1.Note.Manual_Time_StartFromZero))
                {
                    // Scoring follows the state loop, so a guide created this frame can be scored
                    // in the same frame.
                    this._Score_Calculate_ByDescriptor(item);
                }


                // New mute causes are looked for only while this device's data exists and no mute
                // is running on it.
                if (_Scene_DeviceData != null &&
                    !_Scene_DeviceData.Mute_Started_Is)
                {

#region Mute Causes
                    // A finished guide causes a mute at most once. A short note causes it if no
                    // key was pressed during the whole play time. A long note causes it if nothing
                    // is held now and the key was never released, or was released before the
                    // note's second half began. Example: a note ending at 10s with a length of 2s
                    // needs the first release at 9s or later to avoid muting.
                    var _changeVolumeGuide_ToZero = this._Guide_Descriptors
                                                .Where(_a1 => !_a1.IsSilence() &&
                                                            _a1.State == GuideDescriptorStates.TurnedOff &&
                                                            !_a1.IsCausedMute)
                                                .Select(_a1 => new
                                                {
                                                    Guide = _a1,
                                                    Cause_ShortNote = _a1.IsShortNote() &&
                                                                      !_a1.IsAnyKeyPressedInWholePlayTime
                                                })
                                                .Select(_a1 => new
                                                {
                                                    Short = _a1,
                                                    Cause_LongNote = !_a1.Guide.IsShortNote() &&
                                                                     _a1.Guide.HittedDeviceObject == null &&
                                                                     (_a1.Guide.
                                                                         HittedDeviceObject_FirstTimeHitRemoved
                                                                             == -1 ||
                                                                         _a1.Guide.
                                                                             HittedDeviceObject_FirstTimeHitRemoved <
                                                                         _a1.Guide.Note.Auto_Time_EndFromZero -
                                                                         _a1.Guide.Note.Manual_Time_Length * (1f / 2f))
                                                })
                                                .Where(_a1 => _a1.Short.Cause_ShortNote || _a1.Cause_LongNote)
                                                .Select(_a1 => new
                                                {
                                                    GuideDescriptor = _a1.Short.Guide,
                                                    Cause_Text = string.Format("{0}: {1}, {2}",
                                                                    _a1.Short.Cause_ShortNote ? "Short" : "Long",
                                                                    _a1.Short.Guide.Note_Index,
                                                                    _a1.Short.Cause_ShortNote ? string.Empty : _a1.Short.Guide.HittedDeviceObject_FirstTimeHitRemoved + " < " + (_a1.Short.Guide.Note.Auto_Time_EndFromZero - _a1.Short.Guide.Note.Manual_Time_Length * (1f / 2f)))
                                                })
                                                .ToList();
#endregion


                    if (_changeVolumeGuide_ToZero.Count > 0)
                    {
                        // All causes found this frame are logged together as one message, a line
                        // each.
                        LogManager.Log(string.Join("\n", _changeVolumeGuide_ToZero.Select(_a1 => _a1.Cause_Text).ToArray()), false);

                        foreach (var _changeVolumeGuide_ToZeroItem in _changeVolumeGuide_ToZero)
                        {
                            // Marking each cause keeps the same guide from causing a mute again.
                            _changeVolumeGuide_ToZeroItem.GuideDescriptor.IsCausedMute = true;
                        }


                        // The mute runs up to the next sounding note after the highest-indexed
                        // guide that caused it. Empty notes whose start has already passed are
                        // skipped.
                        var changeVolume_Max_Index = _changeVolumeGuide_ToZero.Max(_a1 => _a1.GuideDescriptor.Note_Index);
                        // The search starts right after the highest-indexed cause, so later causes
                        // in the same frame don't shorten the mute.
                        var changeVolume_Current_Next_Note_Index = changeVolume_Max_Index + 1;



                        // Only empty notes whose start has passed are skipped; an empty note still
                        // ahead stops the search and becomes the target.
                        while (changeVolume_Current_Next_Note_Index < this.Device_Music_Descriptor.Notes_Fixed.Count &&
                                this.Device_Music_Descriptor.Notes_Fixed[changeVolume_Current_Next_Note_Index].IsEmptyNote() &&
                                this.Device_Music_Descriptor.Notes_Fixed[changeVolume_Current_Next_Note_Index].Manual_Time_StartFromZero <= this._TimePassed_FromZero)
                        {
                            ++changeVolume_Current_Next_Note_Index;
                        }



                        if (changeVolume_Current_Next_Note_Index < this.Device_Music_Descriptor.Notes_Fixed.Count)
                        {
                            // The mute length is three quarters of the gap to that next note.
                            // Example: the next note starts 2s from now, so the audio is muted for
                            // 1.5s. Past the last note, a null length is passed instead.
                            this._Device_Music_Audio_Mute(((Device_Music_Descriptor.Notes_Fixed[changeVolume_Current_Next_Note_Index].Manual_Time_StartFromZero - this._TimePassed_FromZero ))* (3f / 4f));
                        }
                        else
                        {
                            this._Device_Music_Audio_Mute(null);
                        }
                    }
                }
                else
                {
                    // While this device's mute is running, or there is no scene device data, the
                    // call passes a null length.
                    this._Device_Music_Audio_Mute(null);
                }


                // half_past becomes true once the song, not counting the 3s count-in, is more than
                // half over.
                half_past = (_Play_IsStarted && _TimePassed_FromZero - 3 > ((_Play_DurationFromZero - 3) / 2));

                // While the menu is open, the coefficient is recomputed every frame, and its
                // animation plays only when the shown text changes.
                if (anim_menu.GetBool("On-Off"))
                {
                    this._Score_CoefficientUpdate();
                }


                // x is taken from the menu bar's world position, and y is its local y negated.
                Menu_DeltaPosition = new Vector2(MenuBar.transform.position.x,
                    -MenuBar.transform.localPosition.y);
            }
            catch (Exception _ex)
            {
                Constants.LogManager.Exceptions_Add(_ex);
            }
        }

    }
}
