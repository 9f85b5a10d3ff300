/*
 * Scores player hits against guide notes, grades each correct hit into a sol colour, and keeps the
 * running score and combo multiplier up to date. It also draws the in-game immediate-mode GUI: the
 * start countdown, score, time clock, menu button, how-to-play tutorial and host-only timer. It
 * leaves the play scene back to the menu and builds the local player's result. On the network side
 * it handles queued TCP packets, UDP multicast discovery, the server's discovery loop and the RPC
 * handlers those packets trigger. Scoring feeds final_score, _score_Sols and correct_counter,
 * which the GUI and _BandResult_Local later read.
 */
using BLL;
using BLL.Network;
using Menu;
using Skywave.DataStructure;
using Sockets.Plugin.Abstractions;
using YourBand.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Shared
{
    public abstract partial class BaseDevice : MonoBehaviour
    {
        /// <summary>
        /// Scores one descriptor in two phases. Before the note's end plus the invalid-delay
        /// window, it gives raw scores to released hits and marks hits Correct early only when
        /// every non-empty pitch is fully played. After that window it settles each hit as Missed
        /// or Correct. IsScoreCalculated is set true first and put back to false whenever work is
        /// still pending.
        /// </summary>
        private void _Score_Calculate_ByDescriptor(GuideDescriptor descriptorToCalc)
        {
            // True once elapsed time has passed the note end plus
            // _Guide_EndDelay_Duration_NotValid. After that point no new hit can count, so states
            // are final.
            var theEnd = (_TimePassed_FromZero > descriptorToCalc.Note.Auto_Time_EndFromZero + _Guide_EndDelay_Duration_NotValid);
            descriptorToCalc.IsScoreCalculated = true;

            var allArePlayed = true;
            var allNotMissed = true;
            foreach (var pitch in descriptorToCalc.Note.Pitches)
            {
                if (descriptorToCalc.Note.IsEmptyPitch(pitch))
                {
                    continue;
                }

                // After the end, a pitch that was never hit is skipped, so it does not clear
                // allNotMissed. If every pitch is unhit, the note counts as fully missed.
                if (pitch._HittedObjects == null && theEnd)
                {
                    continue;
                }

                if (theEnd == false)
                {
                    // Before the end, a pitch with no hits yet means the note is not completely
                    // played.
                    if (pitch._HittedObjects == null || pitch._HittedObjects.Count == 0)
                    {
                        allArePlayed = false;
                        continue;
                    }
                }

                // Only hits not yet settled are scored. Hits still held down are skipped because
                // their release time is not known yet.
                foreach (var feHO in pitch._HittedObjects.Where(a1 => a1.ScoreState == HittedObjectScoreStates.Unknown))
                {
                    if (feHO.IsHitRemoved == false)
                    {
                        continue;
                    }
                    var noteStart = descriptorToCalc.Note.Manual_Time_StartFromZero;
                    var noteEnd = (float)descriptorToCalc.Note.Auto_Time_EndFromZero;

                    float score;
                    // A press that starts before the early invalid bound, or a release after the
                    // late invalid bound, scores zero.
                    if (feHO.TimePassed_FromZero_Hitted < noteStart - _Guide_StartEarlier_Duration_NotValid || feHO.TimePassed_FromZero_HitRemoved > noteEnd + _Guide_EndDelay_Duration_NotValid)
                    {
                        score = 0;
                    }
                    else if (noteEnd - noteStart < 0.7f || Device_IsAlwaysGold_ForNoteLength(noteEnd - noteStart))
                    {
                        // Notes shorter than 0.7 seconds, or lengths the device treats as always
                        // gold, get a full 100 without measuring overlap.
                        score = 100;
                    }
                    else
                    {
                        // The hit interval is clipped to the accept window, and its length is
                        // taken as a percentage of Manual_Time_Length, capped at 100. Example:
                        // note 10 to 12 s, length 2, hit 10.2 to 11.8 inside the window gives
                        // 1.6*100/2 = 80. A negative overlap gives a negative score, which counts
                        // as missed.
                        var hitStart = Mathf.Max(feHO.TimePassed_FromZero_Hitted, noteStart - _Guide_StartEarlier_Duration_Accept);
                        var hitEnd = Mathf.Min(feHO.TimePassed_FromZero_HitRemoved, noteEnd + _Guide_EndDelay_Duration_Accept);
                        score = Mathf.Min(Mathf.RoundToInt((hitEnd - hitStart) * 100 / descriptorToCalc.Note.Manual_Time_Length), 100);
                    }

                    feHO._Score_Raw = score;

                    // Before the end, only the raw score is kept. The state stays Unknown so the
                    // hit is scored again on a later call.
                    if (theEnd == false)
                    {
                        continue;
                    }
                    // Zero or negative marks the hit Missed. A positive score marks it Correct and
                    // adds it to the total through _CorrectActions.
                    if (score <= 0)
                    {
                        feHO.ScoreState = HittedObjectScoreStates.Missed;
                    }
                    else
                    {
                        feHO.ScoreState = HittedObjectScoreStates.Correct;
                        _CorrectActions(feHO);
                    }
                }
                if (theEnd)
                {
                    // A hit still Unknown at the end (for example, still held) keeps the
                    // descriptor unfinished.
                    if (pitch._HittedObjects.Exists(a1 => a1.ScoreState == HittedObjectScoreStates.Unknown))
                    {
                        descriptorToCalc.IsScoreCalculated = false;
                    }
                    // Any hit that was not missed means the note was not completely missed.
                    if (pitch._HittedObjects.Exists(a1 => a1.ScoreState != HittedObjectScoreStates.Missed))
                    {
                        allNotMissed = false;
                    }
                }
                else
                {
                    // Before the end, any hit with no positive raw score means the note is not yet
                    // completely played.
                    if (pitch._HittedObjects.Exists(a1 => a1._Score_Raw <= 0))
                    {
                        allArePlayed = false;
                    }
                }

            }
            if (theEnd)
            {
                // A settled note with every hit missed resets the combo counter. The miss text
                // animation is limited to once every 0.5 s and is not shown during the tutorial.
                if (descriptorToCalc.IsScoreCalculated && allNotMissed)
                {
                    correct_counter = 0;
                    if (_Time_time > _Missed_Anim_Time + 0.5f)
                    {
                        if (HowToPlay == false)
                        {
                            animatorM.Play("TextCurve", -1, 0);
                        }
                        _Missed_Anim_Time = _Time_time;
                    }
                    _Score_Updated();
                }
            }
            else if (allArePlayed)
            {
                // Every non-empty pitch has released, positively scored hits, so every hit in
                // those lists is marked Correct now rather than waiting for the end.
                foreach (var pitch in descriptorToCalc.Note.Pitches)
                {
                    if (descriptorToCalc.Note.IsEmptyPitch(pitch) || pitch._HittedObjects == null)
                    {
                        continue;
                    }

                    foreach (var feHO in pitch._HittedObjects)
                    {
                        feHO.ScoreState = HittedObjectScoreStates.Correct;
                        _CorrectActions(feHO);
                    }
                }
            }
            else
            {
                // Not finished and not completely played, so the descriptor stays open for another
                // pass.
                descriptorToCalc.IsScoreCalculated = false;
            }
        }

        private void _CorrectActions(HittedObject feHO)
        {
            // Grades the raw score. Values of 80 and up are Gold, above 60 are Silver, 40 and up
            // are Bronze, and anything else is Green. The Silver bound is a float just above 60,
            // so exactly 60 is Bronze and 75 is Silver.
            Sols sol;
            if (feHO._Score_Raw >= 80)
            {
                sol = Sols.Gold;

            }
            else if (feHO._Score_Raw >= 60.000004f)
            {
                sol = Sols.Silver;
            }
            else if (feHO._Score_Raw >= 40)
            {
                sol = Sols.Bronze;
            }
            else
            {
                sol = Sols.Green;
            }

            Color color;
            switch (sol)
            {
                case Sols.Gold:
                    color = Gold_colour;
                    break;
                case Sols.Silver:
                    color = Silver_colour;
                    break;
                case Sols.Bronze:
                    color = Bronz_colour;
                    break;
                case Sols.Green:
                    color = Color.green;
                    break;
                default:
                    color = Color.green;
                    break;
            }
            // Shows the spinning sol in the grade colour at the point where the hit was made.
            Device_CorrectAnimation_Show(feHO.HitPoint_Hitted, color);

            // Adds the weighted score. Example: raw 80 with coefficient 2 and ratio 1 adds 160.
            // The sol is stored for the result counts, and the combo counter rises before the
            // multiplier is recomputed.
            final_score += (feHO._Score_Raw * _Score_Coefficient * _Score_Ratio);
            _score_Sols.Add(sol);
            correct_counter += 1;

            _Score_Updated();
        }

        
        #region Devices Virtual
        
        protected virtual void Device_CorrectAnimation_Show(Vector3 hitPoint, Color color)
        {
            // Reuses five pooled sol objects in turn, with sol_counter_turn wrapping from 4 back
            // to 0. The three arrays need at least five entries each.
            _Sol_Parent_Objects[sol_counter_turn].transform.position = hitPoint;
            _Sol_Renderers[sol_counter_turn].material.color = color;
            animator_Correct[sol_counter_turn].Play("Fade_spinningSole", -1, 0);
            sol_counter_turn++;
            if (sol_counter_turn == 5)
            {
                sol_counter_turn = 0;
            }

        }
        #endregion
        private void _Score_Updated()
        {
            // Keeps the score from going below zero, then picks the combo tier.
            if (final_score < 0)
                final_score = 0;

            // More than 16 consecutive corrects gives tier 3, 9 to 16 gives tier 2, and fewer
            // gives tier 1. For example, the 17th correct moves to 3. A full miss resets
            // correct_counter to 0, which drops back to tier 1.
            if (correct_counter > 16)
            {
                _Score_Coefficient_1 = 3;
            }
            else if (correct_counter > 8)
            {
                _Score_Coefficient_1 = 2;
            }
            else
            {
                _Score_Coefficient_1 = 1;
            }
            _Score_CoefficientUpdate();
        }

        #region On GUI
        private void OnGUI()
        {
            // The whole drawing pass is wrapped so that an exception is logged to LogManager and
            // does not break the GUI callback.
            try
            {
                // Once _Back has started, nothing more is drawn.
                if (_Back_IsInProgress)
                {
                    return;
                }

                _Loading.OnGUI();
                // && binds tighter than ||, so the Play_InProgress checks apply only to their own
                // shared client or server mode. Single and plain multiplayer always show the
                // countdown.
                if (GamePlayMode == GamePlayModes.Single || GamePlayMode == GamePlayModes.Multiplayer || GamePlayMode == GamePlayModes.Multiplayer_Shared_Client && _Net_Client_State == Net_Client_States.Play_InProgress || GamePlayMode == GamePlayModes.Multiplayer_Shared_Server && _Net_Server_State == Net_Server_States.Play_InProgress)
                {
                    #region Counter Show

                    // Each of the three flags shows a full-screen digit: flag 0 shows "3", flag 1
                    // shows "2", and flag 2 shows "1".
                    for (var i = 0; i < 3; i++)
                    {
                        if (_StartUp_Counter_Show[i])
                        {
                            skin_Game.box.fontSize = Mathf.CeilToInt(500 * Mathf.Min(scale.x, scale.y));
                            skin_Game.box.alignment = TextAnchor.MiddleCenter;
                            var rect = new Rect(0, 0, Screen.width, Screen.height);
                            GUI.Box(rect, (3 - i).ToString(), skin_Game.box);
                        }
                    }
                    // During the first 3 seconds with no digit showing, an empty full-screen box
                    // still covers the screen.
                    if (_StartUp_Counter_Show.Any(a1 => a1 == true) == false &&
                        _TimePassed_FromZero <= 3)
                    {
                        var rect = new Rect(0, 0, Screen.width, Screen.height);
                        GUI.Box(rect, string.Empty, skin_Game.box);
                    }
                    #endregion

                }
                skin_Game.label.fontSize = Mathf.CeilToInt(40 * Mathf.Min(scale.x, scale.y));
                if (Setting_DeviceId >= 0 && _Play_IsStarted)
                {
                    // The first 3 seconds are the countdown, so both the duration and the elapsed
                    // time are shifted by 3 and held at 0 or more.
                    var playDuration = Mathf.Max(0, _Play_DurationFromZero - 3);
                    var playTimePassed = Mathf.Max(0, _TimePassed_FromZero - 3);//skip 3 seconds

                    var rect_TimeClock = new Rect(_TimeClock_Pos.x, _TimeClock_Pos.y, _TimeClock_Diameters.x, _TimeClock_Diameters.y);
                    GUI.Label(new Rect(130 * Constants.Scale.x, 10 * Constants.Scale.y, 600 * Constants.Scale.x, 100 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.Game_Score, true, Mathf.FloorToInt(final_score).ToString()), skin_Game.label);

                    
                    #region Score Clock
                    // The clock is built from two half discs. Before half_past, the right black
                    // half rotates by the elapsed fraction of 360 degrees. After it, the left
                    // black half rotates by that angle minus 180. Example: 60 s of play with 15 s
                    // passed gives 90 degrees. GUI.matrix is restored after each rotation so later
                    // drawing is not rotated, and a zero duration uses angle 0 to avoid dividing
                    // by zero.
                    GUI.DrawTexture(rect_TimeClock, left_white);

                    if (_TimePassed_FromZero < _Play_DurationFromZero)
                    {
                        if (half_past == false)
                        {
                            GUI.DrawTexture(rect_TimeClock, left_black);

                        }
                        else
                        {
                            GUIUtility.RotateAroundPivot(playDuration == 0 ? 0 : ((playTimePassed) * 360) / playDuration - 180, _TimeClock_CentorPoint);
                            GUI.DrawTexture(rect_TimeClock, left_black);
                            GUI.matrix = _TimeClock_GUI_DefaultMatrix;
                        }
                        GUI.DrawTexture(rect_TimeClock, right_white);//right_white
                        if (half_past == false)
                        {
                            GUIUtility.RotateAroundPivot(playDuration == 0 ? 0 : ((playTimePassed) * 360) / playDuration, _TimeClock_CentorPoint);
                            GUI.DrawTexture(rect_TimeClock, right_black);//right_black
                            GUI.matrix = _TimeClock_GUI_DefaultMatrix;
                        }
                    }
                    GUI.DrawTexture(rect_TimeClock, circle_shadow);

                    skin_Game.box.fontSize = (int)(30 * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
                    // The number in the clock is the whole seconds left, never below zero.
                    GUI.Box(rect_TimeClock, Mathf.Floor(Mathf.Max(playDuration - playTimePassed, 0)).ToString(), skin_Game.box);

                    #endregion
                }

                if (HowToPlay == false)
                {
                    // The corner button toggles the animator's "On-Off" bool. Turning it on plays
                    // the open animation, and turning it off goes through _MenuBar_Close.
                    if (GUI.Button(new Rect(-20 * Constants.Scale.x, -20 * Constants.Scale.y, 130 * Constants.Scale.x, 130 * Constants.Scale.y), _T_Menu, skin_Game.button))
                    {
                        anim_menu.SetBool("On-Off", !anim_menu.GetBool("On-Off"));

                        if (anim_menu.GetBool("On-Off") == true)
                        {
                            anim_menu.Play("Menubar_Open");
                        }
                        else
                        {
                            _MenuBar_Close();
                        }
                    }
                }
                else
                {
                    // Tutorial mode shows the instruction board and a continue button in the
                    // shared tutorial colour instead of the menu button.
                    Skin_Howtoplay.label.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(40) * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
                    Skin_Howtoplay.button.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(40) * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
                    Skin_Howtoplay.label.normal.textColor = _HowToPlay_Color;
                    GUI.Label(new Rect(Screen.width * 0, Screen.height * 0.1f, Screen.width, Screen.height / 2), _HowToPlay_Board, Skin_Howtoplay.label);

                    Skin_Howtoplay.button.normal.textColor = _HowToPlay_Color;
                    // The continue button appears when phase 2 is set or phase 7 is not. A click
                    // is only acted on while the game is paused.
                    if (_HowToPlay_Phase[2] || _HowToPlay_Phase[7] == false)
                    {
                        if (GUI.Button(new Rect(Screen.width * 0.3f, Screen.height * 0.2f, Screen.width * 0.4f, Screen.height * 0.4f), LanguageManager.Get_String(Language_Strings.HowToPlay_Continue), Skin_Howtoplay.button) && _Pause)
                        {
                            // With phase 7 set, play resumes and the colour fade timer restarts.
                            // Depending on phases 0 to 2, the board moves to the third or fourth
                            // instruction.
                            if (_HowToPlay_Phase[7])
                            {
                                _Pause = false;
                                _Devices_Player_Action(_Player_Action_Play);

                                _HowToPlay_Color_StartTime = _Time_time;
                                if ((_HowToPlay_Phase[0] == false) && _HowToPlay_Phase[1])
                                {
                                    _HowToPlay_Board = LanguageManager.Get_String(Language_Strings.HowToPlay_3);
                                }
                                else if ((_HowToPlay_Phase[0] == false) && _HowToPlay_Phase[1] == false && _HowToPlay_Phase[2])
                                {
                                    _HowToPlay_Board = LanguageManager.Get_String(Language_Strings.HowToPlay_4);
                                }

                            }
                            else
                            {
                                // Otherwise the tutorial is over. The first-time flag is stored so
                                // it is not shown again, the play-mode menu is queued for the main
                                // menu, and the scene is left behind a wait screen.
                                if (GA != null)
                                {
                                    GA.LogEvent("HowTo", "Finished", String.Empty, 0);
                                }
                                PlayerPrefs.SetInt(PlayerPrefs_Keys.First_Time.ToString(), 1);
                                PlayerPrefs.Save();

                                Menu.Main.Start_After = () =>
                                {
                                    Menu.Main.Instance.Load(new Menu_PlayMode());
                                };
                                Setting_Bundle.Unload();
                                _Loading = new Menu_Wait();
                                _Loading.Start();
                                _Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Load);
                                _Loading.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_Load);

                                _LoadLevelAsync(Scenes.Menu_Main);

                            }
                        }

                    }
                }

                // Host-only mode shows the remaining play time as mm:ss. Example: 125 s shows
                // "02:05". TimeSpan.Minutes drops whole hours.
                if (_IsHostOnly())
                {
                    var remain = System.TimeSpan.FromSeconds(Mathf.Max(0, _Play_DurationFromZero - _TimePassed_FromZero));

                    Skin_HostOnly.box.fontSize = Mathf.CeilToInt(100 * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
                    GUI.Box(new Rect(400 * Constants.Scale.x,
                        5 * Constants.Scale.y,
                        1000 * Constants.Scale.x,
                        200 * Constants.Scale.y), string.Format("{0:00}:{1:00}", remain.Minutes, remain.Seconds), Skin_HostOnly.box);
                }
                // Device-specific GUI is drawn next, and the log overlay is drawn last so it sits
                // on top.
                Device_OnGUI();

                Constants.LogManager.OnGUI();

            }
            catch (Exception exc)
            {
                Constants.LogManager.Exceptions_Add(exc);
            }
        }
        #endregion
        private void _Back()
        {
            // Runs only once. The same flag also stops OnGUI from drawing while the scene unloads.
            if (_Back_IsInProgress)
            {
                return;
            }

            _Back_IsInProgress = true;

            #region Save play Options
            // Play options are saved as JSON before leaving so the next session can read them.
            PlayerPrefs.SetString(PlayerPrefs_Keys.GamePlayOption.ToString(), _Playgame_Option.Json_SerializeObject(true));
            PlayerPrefs.Save();
            #endregion
            #region Terminate Network

            _Net_Sockets_Terminate();
            #endregion
            // The main menu is set to open the device selection menu, then the bundle is unloaded
            // and the main menu scene loads behind a wait screen.
            Main.Start_After = () =>
            {
                Main.Instance.Load(new Menu_Devices());
            };
            Setting_Bundle.Unload();
            _Loading = new Menu_Wait();
            _Loading.Start();
            _Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Load);
            _Loading.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_Load);
            _LoadLevelAsync(Scenes.Menu_Main);
        }
        private void _LoadLevelAsync(Scenes scene)
        {
            // In a shared client or server game not yet marked Finished, the state is marked
            // Finished and the sockets are terminated before the scene changes. Other modes load
            // the scene directly.
            _LoadLevelAsync_IsStarted = true;
            var doTerminate = false;
            if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Client && _Net_Client_State != Net_Client_States.Finished)
            {
                doTerminate = true;
                _Net_Client_State = Net_Client_States.Finished;
            }
            else if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Server && _Net_Server_State != Net_Server_States.Finished)
            {
                doTerminate = true;

                _Net_Server_State = Net_Server_States.Finished;
            }

            if (doTerminate)
            {
                _Net_Sockets_Terminate();
            }
            SceneManager.LoadSceneAsync(scene.ToString());
        }

        public BandResult _BandResult_Local()
        {

            // Host-only mode has no local player, so it returns null.
            if (_IsHostOnly())
            {
                return null;
            }
            var bandResult = new BandResult();

            bandResult.PlayerResults = new List<PlayerResult>();


            var gold = 0;
            var silver = 0;
            var bronze = 0;

            // Counts gold, silver and bronze sols. Green sols are recorded but are not counted.
            foreach (var sol in _score_Sols)
            {
                switch (sol)
                {
                    case Sols.Gold:
                        gold += 1;
                        break;
                    case Sols.Silver:
                        silver += 1;
                        break;
                    case Sols.Bronze:
                        bronze += 1;
                        break;
                    case Sols.Green:
                        break;
                    default:
                        break;
                }
            }

            // Stars compare the score with HighScore_Union using strict greater-than. Example:
            // with 1000, a score of 650 gives 4 stars, and exactly 800 also gives 4. A score of 0
            // always gives 1 star.
            if (final_score > (HighScore_Union * 0.8))
            {
                final_star = 5;
            }
            else if (final_score > (HighScore_Union * 0.6))
            {
                final_star = 4;
            }
            else if (final_score > (HighScore_Union * 0.4))
            {
                final_star = 3;
            }
            else if (final_score > (HighScore_Union * 0.2))
            {
                final_star = 2;
            }
            else
            {
                final_star = 1;
            }

            // When no user is logged in, the user id and text are empty strings.
            var player = new PlayerResult
            {
                BundleResult = new BundleResult(),
                UserId = DataManager.LoggedIn_User == null ? String.Empty : DataManager.LoggedIn_User.id,
                UserText = DataManager.LoggedIn_User == null ? String.Empty : DataManager.LoggedIn_User.Text
            };

            player.BundleResult.Actions_Gold = gold;
            player.BundleResult.Actions_Silver = silver;
            player.BundleResult.Actions_Bronze = bronze;
            player.BundleResult.DeviceId = Setting_DeviceId;
            player.BundleResult.Stars = final_star;
            // The score is floored to an integer, matching what the GUI shows.
            player.BundleResult.Score = Mathf.FloorToInt(final_score);
            player.BundleResult.BundleId = Setting_Bundle.Id;
            player.IsLocal = true;
            player.DeviceUniqueId = Constants.DeviceUniqueId_Get();

            bandResult.PlayerResults.Add(player);
            return bandResult;
        }
        
        private void _Net_Socket_TCP_Packets_UseWithLock_Body(PlayerData player, Queue<Packet> player_Packets, List<PlayerData> players_All)
        {
            
            // Empties the queue in order, dispatching each packet by command. Unmatched commands
            // are dropped. Some commands also check the game mode or network state, while play
            // start, mute, unmute, wrong-key, result-taken, band-result and time-sync run in any
            // mode. Player lists passed on are filtered to players that have a device assigned.
            while (player_Packets.Count > 0)
            {
                var packet = player_Packets.Dequeue();

                #region PacketCommands.ByClient_SendResult_ToServer
                if (packet.Command == PacketCommands.ByClient_SendResultToServer)
                {
                    if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Server)
                    {
                        RPC_Server_TakeResult(packet.Data, players_All.Where(a1 => a1.Device != null).ToList());
                    }

                }
                #endregion
                #region PacketCommands.ByClient_ConnectToServer
                else if (packet.Command == PacketCommands.ByClient_ConnectToServer)
                {
                    // A connect request is handled only by a server whose host is ready.
                    if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Server && _Net_Server_State == Net_Server_States.HostReady)
                    {
                        RPC_Server_Connected(player, players_All.Where(a1 => a1.Device != null).ToList(), packet.Data.Json_DeserializeObject<Discover>());
                    }
                }
                #endregion
                #region PacketCommands.ByServer_VerificationResult
                else if (packet.Command == PacketCommands.ByServer_VerificationResult)
                {
                    // A verification reply is handled only by a client that is waiting for
                    // verification.
                    if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Client && _Net_Client_State == Net_Client_States.Connected_Verification_Wait)
                    {
                        RPC_Client_VerifyResult(packet.Data.Json_DeserializeObject<bool>());
                    }
                }
                #endregion
                #region PacketCommands.ByServer_Play_Start
                else if (packet.Command == PacketCommands.ByServer_Play_Start)
                {
                    RPC_Play_Start();
                }
                #endregion
                #region PacketCommands.ByClient_Device_WrongKey_Pressed
                else if (packet.Command == PacketCommands.ByClient_Device_WrongKey_Pressed)
                {
                    var pair = packet.Data.Json_DeserializeObject<Skywave.DataStructure.Pair<int, string>>();
                    RPC_Server_Device_WrongKey_Pressed(pair.Data1, pair.Data2);
                }
                #endregion
                #region PacketCommands.ByClient_Device_Audio_Mute
                else if (packet.Command == PacketCommands.ByClient_Device_Audio_Mute)
                {
                    var DevIdTime = packet.Data.Json_DeserializeObject<Skywave.DataStructure.Pair<int, float?>>();
                    RPC_Server_Device_Audio_Mute(DevIdTime);
                }
                #endregion
                #region PacketCommands.ByClient_Device_Audio_UnMute
                else if (packet.Command == PacketCommands.ByClient_Device_Audio_UnMute)
                {
                    var DevId = packet.Data.Json_DeserializeObject<int>();
                    RPC_Server_Device_Audio_UnMute(DevId);
                }
                #endregion
                #region PacketCommands.ByServer_ResultTaken
                else if (packet.Command == PacketCommands.ByServer_ResultTaken)
                {
                    RPC_Client_ResultTaken();
                }
                #endregion
                #region PacketCommands.ByServer_TakeBandResult
                else if (packet.Command == PacketCommands.ByServer_TakeBandResult)
                {
                    RPC_Client_TakeBandResult(packet.Data.Json_DeserializeObject<BandResult>());
                }
                #endregion
                #region PacketCommands.ByServer_Play_TimeSync
                else if (packet.Command == PacketCommands.ByServer_Play_TimeSync)
                {
                    RPC_ByServer_Play_TimeSync(packet.Data.Json_DeserializeObject<TimeSync>());
                }
                #endregion
            }
        }
        
        private void RPC_ByServer_Play_TimeSync(TimeSync dataTimeSync)
        {
            // Passes the server's tempo credit and elapsed time to the tempo check so the client
            // can align with the server.
            _Tempo_CheckAndChangeCredit(dataTimeSync.TempoCredit, dataTimeSync.TimePassedFromZero);
        }
        private void _Net_Server_Listener_ConnectionReceived(object sender, TcpSocketListenerConnectEventArgs e)
        {
            // Each accepted TCP connection becomes a non-server player in the NotInitialized
            // state. It is bound to its socket and added under the shared lock.
            _Net_Server_PlayerDatas_Actions(data =>
            {
                var player = new PlayerData(_Time_time)
                {
                    IsServer = false,
                    State = BLL.Network.PlayerDataStates.NotInitialized
                };

                player.Initialize(e.SocketClient);

                data.Add(player);
            });
        }
        private void _Net_Server_PlayerDatas_Actions(Action<List<PlayerData>> actions)
        {
            // This is the locked way to reach the player list. A null callback still takes the
            // lock but does nothing.
            lock (_Net_Server_PlayerDatas_Lock)
            {
                if (actions != null)
                {
                    actions(_Net_Server_PlayerDatas_NoDirectAccess);
                }
            }
        }
        private void _Net_Socket_Multicast_MessageReceived(object sender, UdpSocketMessageReceivedEventArgs e)
        {
            // Multicast messages are handled one at a time and are ignored unless this client is
            // waiting for discovery.
            lock (_Net_Socket_MessageReceived_Lock)
            {
                if (_Net_Client_State != Net_Client_States.NotConnected_AutoDiscover_WaitForDiscovery)
                {
                    //not discovering
                    return;
                }
                // The payload is decoded as UTF-16. Newlines are replaced so each log entry stays
                // on one line.
                var data = Encoding.Unicode.GetString(e.ByteData, 0, e.ByteData.Length);
                var data_Safe = data.Replace("\n", " ");
                try
                {
                    var packet = data.Json_DeserializeObject<Packet>();

                    // Packet ids already seen are ignored. Only the last 100 ids are kept; for
                    // example, at 101 ids the oldest one is dropped.
                    if (_Net_Socket_Message_ProcessedIds.Contains(packet.Id))
                    {
                        LogManager.Log(string.Format("Broadcast Already Processed: {0}", data_Safe), false);
                        return;
                    }
                    _Net_Socket_Message_ProcessedIds.Add(packet.Id);
                    if (_Net_Socket_Message_ProcessedIds.Count > 100)
                    {
                        _Net_Socket_Message_ProcessedIds = _Net_Socket_Message_ProcessedIds.Skip(_Net_Socket_Message_ProcessedIds.Count - 100).ToList();
                    }

                    LogManager.Log(string.Format("Broadcast Action: {0}", data_Safe), false);

                    if (packet.Command == PacketCommands.Multicast_ByServer_Discover && GamePlayMode == GamePlayModes.Multiplayer_Shared_Client && _Net_Client_State == Net_Client_States.NotConnected_AutoDiscover_WaitForDiscovery)
                    {
                        var discover = packet.Data.Json_DeserializeObject<Discover>();
                        LogManager.Log(string.Format("Server Broadcast Received, BundleId: {0}", discover.BundleId), false);
                        // Only a server playing the same bundle is taken. Its address and TCP port
                        // are stored, and the analytics call is queued through Update_Actions_Add
                        // rather than made here.
                        if (discover.BundleId == Setting_Bundle.Id)
                        {
                            LogManager.Log(string.Format("Server Broadcast Received And Matched Bundle"), false);
                            _Net_Client_ServerIP = e.RemoteAddress;
                            _Net_Server_Listener_Port = discover.TCP_Listener_Port;
                            Update_Actions_Add(() =>
                            {
                                var ga = GA;
                                if (ga != null)
                                {
                                    ga.LogTiming("Network", _GA_Timing_Calc(_GA_Timing_Start_AutoSearch), "AutoSearch", "Success");
                                    ga.LogEvent("Multiplayer Client AutoSearch", "Found", _Net_Client_ServerIP, _Net_Server_Listener_Port);
                                }
                            });
                            _Net_Client_State = Net_Client_States.NotConnected_AutoDiscover_Discovered;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        private void _Net_Server_Discover_Thread_Method()
        {
            try
            {
                // Runs while the host is ready and discovery is active, and ends as soon as either
                // condition stops holding.
                while (true)
                {
                    if (_Net_Server_State == Net_Server_States.HostReady && _Net_Discover_IsPlaying)
                    {
                        // A negative previous time means nothing has been sent yet. After that, a
                        // send waits until more than a second of _Time_time has passed.
                        if (_Net_Server_Discover_Send_PrevTime < 0 || _Time_time - _Net_Server_Discover_Send_PrevTime > 1)
                        {
                            _Net_Server_Discover_Send_PrevTime = _Time_time;
                            _Net_Socket_Multicast.Packet_Multicast_Send_ToMany(PacketCommands.Multicast_ByServer_Discover, _Net_Server_Discover_Info);
                        }

                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
                    }
                    else
                    {
                        break;
                    }
                }

            }
            catch (Exception exc)
            {
                // A failure in the loop is saved as the host-ready message.
                _Net_Server_HostReady_Msg = exc.ToString();
            }
        }

        #region Network RPCs

        /// <summary>
        /// Called by server when a new player has been connected, so the player can be verified and its device configured
        /// </summary>
        /// <param name="player"></param>
        private void RPC_Server_Connected(PlayerData player, List<PlayerData> players_WithDevice, Discover pDiscover)
        {
            // Rejects a different bundle, or a device id already held by a player with a different
            // unique id. The same unique id reconnecting to its own device is accepted again
            // without being reassigned.
            if (Setting_Bundle.Id != pDiscover.BundleId || players_WithDevice.Exists(a1 => a1.Device.Id == pDiscover.DeviceId) && players_WithDevice.Any(a1 => a1.Device.Id == pDiscover.DeviceId && a1.NetworkPlayer.UniqueId == pDiscover.UniqueId) == false)
            {
                player.TCP_Packet_Send(PacketCommands.ByServer_VerificationResult, false);
            }
            else
            {
                player.TCP_Packet_Send(PacketCommands.ByServer_VerificationResult, true);
                // A free device is assigned only if the player is still connected. Single throws
                // unless the bundle has exactly one device with that id.
                if (player.IsDisconnected == false)
                {
                    if (players_WithDevice.Exists(a1 => a1.Device.Id == pDiscover.DeviceId) == false)
                    {
                        #region Set Player Info and Device
                        player.NetworkPlayer = pDiscover;
                        player.Device = Setting_Bundle.Devices.Single(a1 => a1.Id == pDiscover.DeviceId);
                        player.State = PlayerDataStates.Ready;
                        #endregion

                    }
                }
            }
        }

        /// <summary>
        /// Called by SERVER to client to verify and notify result
        /// </summary>
        /// <param name="isVerified"></param>
        private void RPC_Client_VerifyResult(bool isVerified)
        {
            // Success also marks the client's own player data Ready. Failure changes only the
            // connection state.
            if (isVerified)
            {
                _Net_Client_State = Net_Client_States.Connected_Verification_Success;
                _Net_Client_PlayerData.State = PlayerDataStates.Ready;
            }
            else
            {
                _Net_Client_State = Net_Client_States.Connected_Verification_Failure;
            }
        }

        private void RPC_Play_Start()
        {
            // The server sets its own state. Every other mode sets the client state.
            if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Server)
            {
                _Net_Server_State = Net_Server_States.Play_Start;
            }
            else
            {
                _Net_Client_State = Net_Client_States.Play_Start;

            }
        }

        

        private void RPC_Server_Device_Audio_Mute(Skywave.DataStructure.Pair<int, float?> muteData)
        {
            // Uses the first device data with that id. A mute that has already started is ignored.
            // A new mute clears the muted and paused flags, records the start time and stores the
            // optional length, which may be null.
            var dData = _Devices_Data.FirstOrDefault(a1 => a1.Device_Id == muteData.Data1);
            if (dData != null && dData.Mute_Started_Is == false)
            {
                dData.Mute_Started_Is = true;
                dData.Mute_Muted_Is = false;
                dData.Mute_Paused_Is = false;
                dData.Mute_TimeStarted = _TimePassed_FromZero;
                dData.Mute_TimeLength = muteData.Data2;
            }
        }

        private void RPC_Server_Device_Audio_UnMute(int deviceId)
        {
            // Unmuting applies only to a mute that has started, and restores the device's initial
            // volume.
            var dData = _Devices_Data.FirstOrDefault(a1 => a1.Device_Id == deviceId);
            if (dData != null && dData.Mute_Started_Is)
            {
                dData.Mute_Started_Is = false;
                dData.AudioSource.volume = dData.Volume_Initial;
            }
        }

        #endregion
    }
}
