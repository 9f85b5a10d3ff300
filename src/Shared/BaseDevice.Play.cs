/*
 * Handles what happens during play: note timing is recomputed when the tempo credit changes, music
 * is muted and unmuted, and key presses are matched to guides and note pitches for scoring.
 * Device_ProcessNotes builds Notes_Fixed with lengths and start times in seconds.
 * _Tempo_CheckAndChangeCredit, the guide list and the hit matching all compare those times with
 * _TimePassed_FromZero. Audio actions go to every entry of _Devices_Data, except in the
 * shared-client mode, where mute and unmute are sent as TCP packets instead. A press creates a
 * HittedObject that stays in _HittedObjects_Cache until the key is released, and it is tried
 * against candidate pitches until it settles as scored or Incorrect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLL;
using BLL.Network;
using UnityEngine.SceneManagement;
using Skywave.DataStructure;

namespace Shared
{
	public abstract partial class BaseDevice : UnityEngine.MonoBehaviour
	{
        #region methods

        /// <summary>
        /// Applies a guide's settings to its light. With no Light nothing changes, and a null color
        /// keeps the light's current color while the mask and intensity are still set.
        /// </summary>
        public virtual void Device_ShowGuide(BLL.GuideDescriptor feGuideDesc, UnityEngine.Color? color, float intensity)
        {
            if (feGuideDesc.Light != null)
            {
                feGuideDesc.Light.cullingMask = feGuideDesc.Light_Mask;

                if (color != null)
                {
                    feGuideDesc.Light.color = (UnityEngine.Color)color;
                }
                feGuideDesc.Light.intensity = intensity;
            }
        }
        /// <summary>
        /// Closes only when the animator's "On-Off" bool is true, so calling this on a closed menu
        /// neither replays the close animation nor saves PlayerPrefs.
        /// </summary>
        public void MenuBar_CloseIfOpen()
        {

            if (anim_menu.GetBool("On-Off") == true)
            {
                anim_menu.SetBool("On-Off", false);
                _MenuBar_Close();
            }
        }
        private void _MenuBar_Close()
        {
            anim_menu.Play("Menubar_Close");
            // Pending preference changes are written to disk each time the menu closes.
            UnityEngine.PlayerPrefs.Save();
        }

        /// <summary>
        /// Applies a new tempo credit and/or a forced playback position. When either changes state,
        /// the guides are reset and the note cursor is recomputed, so matching resumes from the new
        /// time.
        /// </summary>
        void _Tempo_CheckAndChangeCredit(float tempoCreditNew, float? forcedTimePassedFromZero = null)
        {

            bool changed = false;

            // Comparing with the last value seen means repeated calls with the same credit skip
            // the rebuild and the rescale.
            if (_Tempo_CheckAndChangeCredit_TempoCredit_Prev != tempoCreditNew)
            {
                _Tempo_CheckAndChangeCredit_TempoCredit_Prev = tempoCreditNew;

                if (GA != null)
                {
                    GA.LogEvent("Match-Menu", "Change_Tempo", Setting_Bundle.Text, (long)tempoCreditNew);
                }

                // Notes are rebuilt first so that Notes_Fixed already holds the new lengths when
                // the cursor is searched below. The 3 passed here is the start delay, and the same
                // 3 is used in the rescale that follows.
                Device_ProcessNotes(tempoCreditNew, 3f);

                // Time past the 3 second lead-in is scaled by the old credit over the new one,
                // because note lengths scale by the inverse of the credit. Example: at 13 s, going
                // from credit 1 to 2 gives (13 - 3) * (1 / 2) + 3 = 8 s.
                _TimePassed_FromZero = _TimePassed_FromZero - 3f;
                _TimePassed_FromZero = _TimePassed_FromZero * (_Playgame_Option.TempoCredit / tempoCreditNew);
                _TimePassed_FromZero += 3;

                // This must come after the rescale, which reads the old credit.
                _Playgame_Option.TempoCredit = tempoCreditNew;

                // Audio pitch follows the credit, so faster notes also mean faster music.
                _Devices_Player_Action(_Player_Action_SetPitch);
                changed = true;
            }

            if (forcedTimePassedFromZero != null)
            {

                // A forced position within one second of the local time is ignored, so small drift
                // does not cause a reset.
                if (UnityEngine.Mathf.Abs(_TimePassed_FromZero - (float)forcedTimePassedFromZero) > 1f)
                {
                    _TimePassed_FromZero = (float)forcedTimePassedFromZero;
                    changed = true;
                }
            }

            if (changed == true)
            {

                // Every active guide is switched off and its light set to zero intensity, since
                // its timing refers to the old position.
                foreach (var g in _Guide_Descriptors.Where(a1 => a1.State != BLL.GuideDescriptorStates.TurnedOff))
                {
                    if (g.Light != null)
                        g.Light.intensity = 0;
                    g.State = BLL.GuideDescriptorStates.TurnedOff;
                }

                // Drops guides whose show time (note start minus
                // _Guide_StartEarlier_Duration_Show) is still ahead of the new time. Guides that
                // are already due stay in the list, switched off, so the cursor search skips their
                // notes.
                _Guide_Descriptors.RemoveAll(a1 => _Guide_Descriptors.Where(b1 => _TimePassed_FromZero < b1.Note.Manual_Time_StartFromZero - _Guide_StartEarlier_Duration_Show).ToList().Contains(a1));

                // The next guide is made for the first note, of the rebuilt list, that has not ended and has no guide.
                if (Device_Music_Descriptor != null)
                {
                    _Play_Note_Index = Device_Music_Descriptor.Notes_Fixed.FindIndex(a1 => a1.Auto_Time_EndFromZero >= _TimePassed_FromZero && !_Guide_Descriptors.Exists(b1 => b1.Note == a1));
                    // A negative index means every note has ended or already has a guide, so the
                    // cursor is parked past the end of the list.
                    if (_Play_Note_Index < 0) _Play_Note_Index = Device_Music_Descriptor.Notes_Fixed.Count;
                }

            }

        }
        /// <summary>
        /// Rebuilds Notes_Fixed from Notes, with lengths in seconds and consecutive start times.
        /// Manual_Time_Length on the Notes objects is overwritten each call from Note_Length, so
        /// repeated calls do not compound.
        /// </summary>
        public virtual void Device_ProcessNotes(float tempoCredit, float delayStart)
        {
            if (Device_Music_Descriptor == null) return;

            // A higher credit means a higher effective tempo and shorter notes.
            float tempo = Device_Music_Descriptor.Tempo * tempoCredit;

            List<NoteDescriptor> list_with_events = new List<NoteDescriptor>();
            for (int i = 0; i < Device_Music_Descriptor.Notes.Count; i++)
            {
                var note = Device_Music_Descriptor.Notes[i];
                // Example: tempo 120, credit 1 and Note_Length 0.25 give 240 / 120 * 0.25 = 0.5 s.
                float len = 240 / tempo * (float)note.Note_Length;
                // A long note accepted by Device_IsAlwaysGold_ForNoteLength is split in two. The
                // note keeps 0.7 * 2 / 3 ≈ 0.467 s, and a new pitchless note with the same chord
                // fills the rest: len 2 becomes 0.467 s plus 1.533 s, so the total is unchanged.
                if (len > 0.7f && Device_IsAlwaysGold_ForNoteLength(len))
                {
                    note.Manual_Time_Length = (0.7f * 2) / 3;
                    list_with_events.Add(note);
                    list_with_events.Add(new NoteDescriptor()
                    {
                        Manual_Time_Length = len - note.Manual_Time_Length,
                        Chord = note.Chord,
                        Pitches = new List<PitchDescriptor>(),
                    });
                }
                else
                {
                    note.Manual_Time_Length = len;
                    list_with_events.Add(note);
                }
            }

            Device_Music_Descriptor.Notes_Fixed = list_with_events;

            // Manual_Time_StartFromZero of notes
            for (int i = 0; i < Device_Music_Descriptor.Notes_Fixed.Count; i++)
            {
                // Start times are a running sum: the first note starts at delayStart and each
                // later note starts when the previous one ends.
                if (i == 0)
                {
                    Device_Music_Descriptor.Notes_Fixed[i].Manual_Time_StartFromZero = delayStart;
                }
                else
                {
                    Device_Music_Descriptor.Notes_Fixed[i].Manual_Time_StartFromZero =
                        Device_Music_Descriptor.Notes_Fixed[i - 1].Manual_Time_StartFromZero +
                        Device_Music_Descriptor.Notes_Fixed[i - 1].Manual_Time_Length;
                }
            }

            // Each pitch gets the name of the device object that plays it, and hit matching
            // compares this name with the pressed key. Filler notes have empty Pitches, so they
            // get no names.
            if (_Device_Music_Descriptor != null)
            {
                foreach (var note in _Device_Music_Descriptor.Notes_Fixed)
                {
                    foreach (var pitch in note.Pitches)
                    {
                        pitch._DeviceObject_Name = Device_DeviceObject_Name_ByNote(pitch, note);
                    }
                }
            }
        }
        private void _Player_Action_SetPitch(UnityEngine.AudioSource source)
        {
            source.pitch = _Playgame_Option.TempoCredit;
        }
        private void _Player_Action_Play(UnityEngine.AudioSource source)
        {
            source.Play();
        }
        private void _Player_Action_Pause(UnityEngine.AudioSource source)
        {
            source.Pause();
        }
        /// <summary>
        /// Runs an audio action on every device's AudioSource. It does nothing for the shared
        /// client or when _Devices_Data is null.
        /// </summary>
        private void _Devices_Player_Action(Action<UnityEngine.AudioSource> action)
        {
            if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Client) return;

            if (_Devices_Data != null)
            {
                foreach (var deviceData in _Devices_Data)
                {
                    action(deviceData.AudioSource);
                }
            }
        }

        /// <summary>
        /// Play is issued before the flag is cleared, and _PauseOn sets the flag before pausing, so
        /// the flag is true whenever the sources may be paused.
        /// </summary>
        private void _PauseOff()
        {
            _Devices_Player_Action(_Player_Action_Play);
            _Pause = false;
        }
        private void _PauseOn()
        {
            _Pause = true;
            _Devices_Player_Action(_Player_Action_Pause);
        }
        /// <summary>
        /// Starts a mute of the given length, passing null through unchanged. It does not change
        /// volume itself; it records when the mute began and how long it lasts. Calls while a mute
        /// is already started do not restart it.
        /// </summary>
        private void _Device_Music_Audio_Mute(float? muteTimeLength)
        {
            if (_Scene_DeviceData == null) return;

            if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Client)
            {
                // Only the change from unmuted to muted resets the send counter. The packet is
                // then sent on at most three calls, and only while play is in progress.
                if (_Scene_DeviceData.Mute_Started_Is == false) 
                {
                    _Scene_DeviceData.Mute_Started_Is = true;
                    _Scene_DeviceData.PacketSend_Counter = 1;
                }
                if (_Net_Client_State == Net_Client_States.Play_InProgress && _Scene_DeviceData.PacketSend_Counter <= 3)
                {
                    _Net_Client_PlayerData.TCP_Packet_Send(PacketCommands.ByClient_Device_Audio_Mute, new Pair<int, float?>(Setting_DeviceId, muteTimeLength));
                    _Scene_DeviceData.PacketSend_Counter++;
                }
            }
            else if (GamePlayMode == GamePlayModes.Single)
            {
                // Starts the mute on every device that is not already muting, with Mute_Muted_Is
                // reset to false.
                foreach (var deviceData in _Devices_Data)
                {
                    if (deviceData.Mute_Started_Is == false)
                    {
                        deviceData.Mute_Started_Is = true;
                        deviceData.Mute_Muted_Is = false;
                        deviceData.Mute_TimeStarted = _TimePassed_FromZero;
                        deviceData.Mute_TimeLength = muteTimeLength;
                    }
                }
            }
            else
            {
                if (_Scene_DeviceData.Mute_Started_Is == false)
                {
                    _Scene_DeviceData.Mute_Started_Is = true;
                    _Scene_DeviceData.Mute_Muted_Is = false;
                    _Scene_DeviceData.Mute_TimeStarted = _TimePassed_FromZero;
                    _Scene_DeviceData.Mute_TimeLength = muteTimeLength;
                }
            }
        }
        /// <summary>
        /// Ends a mute and restores volume. It shares PacketSend_Counter with
        /// _Device_Music_Audio_Mute; each transition resets it to 1, so every mute and every unmute
        /// gets up to three sends.
        /// </summary>
        private void _Device_Music_Audio_UnMute()
        {
            if (_Scene_DeviceData == null) return;

            if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Client)
            {
                if (_Scene_DeviceData.Mute_Started_Is == true)
                {
                    _Scene_DeviceData.Mute_Started_Is = false;
                    _Scene_DeviceData.PacketSend_Counter = 1;
                }
                if (_Net_Client_State == Net_Client_States.Play_InProgress && _Scene_DeviceData.PacketSend_Counter <= 3)
                {
                    _Net_Client_PlayerData.TCP_Packet_Send(PacketCommands.ByClient_Device_Audio_UnMute, Setting_DeviceId);
                    _Scene_DeviceData.PacketSend_Counter++;
                }
            }
            else if (GamePlayMode == GamePlayModes.Single)
            {
                foreach (var deviceData in _Devices_Data)
                {
                    if (deviceData.Mute_Started_Is == true)
                    {
                        deviceData.Mute_Started_Is = false;
                        // Volume goes back to Volume_Initial, whatever it was during the mute.
                        deviceData.AudioSource.volume = deviceData.Volume_Initial;
                    }
                }
            }
            else
            {
                if (_Scene_DeviceData.Mute_Started_Is == true)
                {
                    _Scene_DeviceData.Mute_Started_Is = false;
                    _Scene_DeviceData.AudioSource.volume = _Scene_DeviceData.Volume_Initial;
                }
            }

            // Unmuting also resumes paused audio, except in the tutorial, where resuming depends
            // on the phase checks in _Device_Key_Hited.
            if (_Pause == true && HowToPlay == false) _PauseOff();
        }
        private void _Guide_Descriptors_Add(BLL.GuideDescriptor noteGuide)
        {
            _Guide_Descriptors.Add(noteGuide);
        }
        /// <summary>
        /// Handles a key release. Guides holding this key lose it and the key's script is notified.
        /// The open HittedObject gets the release position and time and leaves the cache, so the
        /// next press creates a new one; it stays in any pitch hit lists it was added to.
        /// </summary>
        private void _Device_Key_HitRemoved(UnityEngine.GameObject gameObject, UnityEngine.Vector2 vector2)
        {
            // Device objects are matched by the name from Device_DeviceObject_Name_ByHit, so an
            // unknown game object makes this do nothing.
            var gameObject_DO = _Device_DeviceObjects.FirstOrDefault(a1 => a1.Name == Device_DeviceObject_Name_ByHit(gameObject));

            if (gameObject_DO != null)
            {
                foreach (var a in _Guide_Descriptors.Where(a1 => a1.HittedDeviceObject == gameObject_DO))
                {
                    // The release time is passed along with null, so the guide receives when the
                    // key was let go.
                    a.HittedDeviceObject_Set(null, _TimePassed_FromZero);
                    BLL.LogManager.Log("HittedDeviceObject_Set, NULL, " + a.Note_Index + ", " + _TimePassed_FromZero + ", " + gameObject_DO.Name);
                }

                gameObject_DO.Script.HitRemoved();

                var _hittedObject = _HittedObjects_Cache_FindByDeviceObject(gameObject_DO);
                if (_hittedObject != null)
                {
                    _hittedObject.IsHitRemoved = true;
                    _hittedObject.Position_HitRemoved = vector2;
                    _hittedObject.TimePassed_FromZero_HitRemoved = _TimePassed_FromZero;
                    _HittedObjects_Cache.Remove(_hittedObject);
                }
            }
        }

        /// <summary>
        /// Returns only open entries, and a new entry is added only when none is found, so each
        /// device object has at most one open HittedObject in the cache.
        /// </summary>
        private HittedObject _HittedObjects_Cache_FindByDeviceObject(BaseDeviceObject obj)
        {
            return _HittedObjects_Cache.FirstOrDefault(a1 => a1.IsHitRemoved == false && a1.DeviceObject == obj);
        }
        /// <summary>
        /// Handles a key press and returns whether the game object maps to a device object. It
        /// attaches the key to a due guide, unmutes, and scores the press through a HittedObject
        /// matched against note pitches.
        /// </summary>
        private bool _Device_Key_Hited(UnityEngine.GameObject gameObject, UnityEngine.Vector2 point_Screen, UnityEngine.Vector3 point_Hit)
        {
            // While the tutorial is paused, only certain presses resume it. Each step means phase
            // i is false and phase i+1 is true: any key resumes at step 2/3, K3 at steps 5/6 or
            // 6/7, and K5 at steps 3/4 or 4/5.
            if (HowToPlay && _Pause)
            {
                bool resuming = false;
                if ((_HowToPlay_Phase[2] == false && _HowToPlay_Phase[3] == true)
                    || ((_HowToPlay_Phase[5] == false && _HowToPlay_Phase[6] == true
                       || _HowToPlay_Phase[6] == false && _HowToPlay_Phase[7] == true)
                       && Device_DeviceObject_Name_ByHit(gameObject) == "K3")
                    || ((_HowToPlay_Phase[3] == false && _HowToPlay_Phase[4] == true
                       || _HowToPlay_Phase[4] == false && _HowToPlay_Phase[5] == true)
                       && Device_DeviceObject_Name_ByHit(gameObject) == "K5"))
                {
                    resuming = true;
                }

                if (resuming == true)
                {
                    _Pause = false;
                    // Resuming plays the sources directly rather than through
                    // _Devices_Player_Action, so no game-mode check applies here.
                    foreach (var deviceData in _Devices_Data)
                    {
                        deviceData.AudioSource.Play();
                    }
                }
            }

            var gameObject_DO = _Device_DeviceObjects.FirstOrDefault(a1 => a1.Name == Device_DeviceObject_Name_ByHit(gameObject));

            var result = gameObject_DO != null;

            if (result == true)
            {

                // A key that already holds a guide gets no second one. Otherwise the key goes to
                // the earliest-starting guide that is not silence, has started and not yet ended,
                // and has no key.
                if (_Guide_Descriptors.Exists(a1 => a1.HittedDeviceObject == gameObject_DO) == false)
                {
                    var guideDescriptorOrderByTime = _Guide_Descriptors.
                        Select(a1 => new { a1, a1_Start = a1.Increasing_Time_StartFromZero() }).
                        Where(a =>
                            !a.a1.IsSilence() &&
                            _TimePassed_FromZero >= a.a1_Start &&
                            _TimePassed_FromZero <= a.a1.Note.Auto_Time_EndFromZero &&
                            a.a1.HittedDeviceObject == null
                        ).OrderBy(a => a.a1_Start).Select(a => a.a1).FirstOrDefault();

                    if (guideDescriptorOrderByTime != null)
                    {
                        guideDescriptorOrderByTime.HittedDeviceObject_Set(gameObject_DO, _TimePassed_FromZero);
                        BLL.LogManager.Log("HittedDeviceObject_Set, TRUE, " + guideDescriptorOrderByTime.Note_Index + ", " + _TimePassed_FromZero + ", " + gameObject_DO.Name);
                    }
                }

                // Every press on a known key ends any mute, whether or not it matches a note.
                _Device_Music_Audio_UnMute();

                // An open cache entry means the key is still held from an earlier press, so that
                // HittedObject is rechecked instead of a new one being made.
                var hittedObject = _HittedObjects_Cache_FindByDeviceObject(gameObject_DO);
                if (hittedObject == null)
                {
                    // Looks for notes whose tolerance window contains the current time. The window
                    // runs from the start minus _Guide_StartEarlier_Duration_NotValid to the end
                    // plus _Guide_EndDelay_Duration_NotValid. The earliest note with a pitch on
                    // this key is taken; if there is none, the press is Incorrect outright.
                    var guideDescriptorOrderByTime = _Guide_Descriptors.Where(a1 => a1.Note != null).Where(a1 => a1.Note.Pitches != null).Where(b1 => _TimePassed_FromZero >= b1.Note.Manual_Time_StartFromZero - _Guide_StartEarlier_Duration_NotValid && _TimePassed_FromZero <= b1.Note.Auto_Time_EndFromZero + _Guide_EndDelay_Duration_NotValid).
                        SelectMany(b1 => b1.Note.Pitches, (b1, b1_Pitch) => new { b1, b1_Pitch }).
                        Where(a => a.b1_Pitch._DeviceObject_Name == gameObject_DO.Name).
                        OrderBy(a => a.b1.Note.Manual_Time_StartFromZero).
                        Select(a => new Pair<BLL.GuideDescriptor, BLL.PitchDescriptor> { Data1 = a.b1, Data2 = a.b1_Pitch }).
                        FirstOrDefault();

                    hittedObject = new HittedObject()
                    {
                        DeviceObject = gameObject_DO,
                        HitPoint_Hitted = point_Hit,
                        Position_Hitted = point_Screen,
                        TimePassed_FromZero_Hitted = _TimePassed_FromZero,

                        DescriptorsChecked = new List<GuideDescriptor>(),
                        IsHitRemoved = false,
                        ScoreState = guideDescriptorOrderByTime == null ? HittedObjectScoreStates.Incorrect : HittedObjectScoreStates.Unknown,

                    };

                    if (hittedObject.ScoreState == HittedObjectScoreStates.Unknown)
                    {
                        hittedObject.DescriptorsChecked.Add(guideDescriptorOrderByTime.Data1);

                        if (guideDescriptorOrderByTime.Data2._HittedObjects == null)
                        {
                            guideDescriptorOrderByTime.Data2._HittedObjects = new System.Collections.Generic.List<HittedObject>();
                        }

                        // A pitch that already holds a hit which is not Incorrect is taken. This
                        // press then becomes Incorrect_Maybe, and the loop below looks for another
                        // note for it.
                        if (guideDescriptorOrderByTime.Data2._HittedObjects.Exists(a1 => a1.ScoreState != HittedObjectScoreStates.Incorrect))
                        {
                            hittedObject.ScoreState = HittedObjectScoreStates.Incorrect_Maybe;
                        }

                        if (hittedObject.ScoreState != HittedObjectScoreStates.Incorrect_Maybe)
                        {
                            guideDescriptorOrderByTime.Data2._HittedObjects.Add(hittedObject);
                        }
                    }

                    _HittedObjects_Cache.Add(hittedObject);
                }
                else
                {
                    // A held key still Unknown that is now outside the window of the last checked
                    // note goes back to the search below.
                    if (hittedObject.ScoreState == HittedObjectScoreStates.Unknown)
                    {
                        var lastDescriptorChecked = hittedObject.DescriptorsChecked.Last();
                        if (hittedObject.IsHitRemoved == false)
                        {
                            if (_TimePassed_FromZero >= lastDescriptorChecked.Note.Manual_Time_StartFromZero - _Guide_StartEarlier_Duration_NotValid && _TimePassed_FromZero <= lastDescriptorChecked.Note.Auto_Time_EndFromZero + _Guide_EndDelay_Duration_NotValid)
                            {
                            }
                            else
                            {
                                hittedObject.ScoreState = HittedObjectScoreStates.Incorrect_Maybe;
                            }
                        }
                    }
                }

                // Tries further candidate notes until the hit settles. Each pass adds one guide to
                // DescriptorsChecked and searches only unchecked ones, using the press time rather
                // than the current time. So the loop runs at most once per guide and ends as
                // Incorrect when none is left.
                while (hittedObject.ScoreState == HittedObjectScoreStates.Incorrect_Maybe)
                {
                    var guideDescriptorNext = _Guide_Descriptors.Where(a1 => a1.Note != null).Where(b1 => b1.Note != null && b1.Note.Pitches != null).Where(b1 => hittedObject.TimePassed_FromZero_Hitted >= b1.Note.Manual_Time_StartFromZero - _Guide_StartEarlier_Duration_NotValid && hittedObject.TimePassed_FromZero_Hitted <= b1.Note.Auto_Time_EndFromZero + _Guide_EndDelay_Duration_NotValid && hittedObject.DescriptorsChecked.Contains(b1) == false).
                        SelectMany(b1 => b1.Note.Pitches, (b1, b1_Pitch) => new { b1, b1_Pitch }).
                        Where(a => a.b1_Pitch._DeviceObject_Name == hittedObject.DeviceObject.Name).
                        OrderBy(a => a.b1.Note.Manual_Time_StartFromZero).
                        Select(a => new Pair<BLL.GuideDescriptor, BLL.PitchDescriptor> { Data1 = a.b1, Data2 = a.b1_Pitch }).
                        FirstOrDefault();

                    if (guideDescriptorNext != null)
                    {
                        // Before moving on, the hit is taken off every pitch of the notes checked
                        // so far, so it stays listed only on the pitch it matches next.
                        foreach (var guideDescriptoX in hittedObject.DescriptorsChecked)
                        {
                            foreach (var pitchX in guideDescriptoX.Note.Pitches)
                            {
                                if (pitchX._HittedObjects != null && pitchX._HittedObjects.Contains(hittedObject)) pitchX._HittedObjects.Remove(hittedObject);
                            }
                        }

                        hittedObject.DescriptorsChecked.Add(guideDescriptorNext.Data1);
                        hittedObject.ScoreState = HittedObjectScoreStates.Unknown;

                        if (guideDescriptorNext.Data2._HittedObjects == null)
                        {
                            guideDescriptorNext.Data2._HittedObjects = new System.Collections.Generic.List<HittedObject>();
                        }

                        if (guideDescriptorNext.Data2._HittedObjects.Exists(a1 => a1.ScoreState != HittedObjectScoreStates.Incorrect))
                        {
                            hittedObject.ScoreState = HittedObjectScoreStates.Incorrect_Maybe;
                        }

                        if (hittedObject.ScoreState != HittedObjectScoreStates.Incorrect_Maybe)
                        {
                            guideDescriptorNext.Data2._HittedObjects.Add(hittedObject);
                            hittedObject.ScoreState = HittedObjectScoreStates.Unknown;
                        }
                    }
                    else
                    {
                        hittedObject.ScoreState = HittedObjectScoreStates.Incorrect;
                    }
                }


                // In the tutorial, incorrect presses are ignored entirely: the key script is not
                // told and no penalty applies.
                if (!HowToPlay || (HowToPlay && hittedObject.ScoreState != HittedObjectScoreStates.Incorrect))
                {
                    var removed =
                        gameObject_DO.Script.Hitted(hittedObject.ScoreState != HittedObjectScoreStates.Incorrect);

                    // The penalty applies only when the press is Incorrect and Hitted returns
                    // true.
                    if (hittedObject.ScoreState == HittedObjectScoreStates.Incorrect && removed == true)
                    {
                        // Takes the notes that are not yet scored, not empty, and either still
                        // running or already checked for this press. Each of their pitches that
                        // has no hit gets this wrong press as its hit; the Where runs lazily
                        // inside the loop.
                        var guideDescriptor_Incoorect = _Guide_Descriptors.Where(a1 => a1.IsScoreCalculated == false && a1.Note.IsEmptyNote() == false && (_TimePassed_FromZero < a1.Note.Auto_Time_EndFromZero || hittedObject.DescriptorsChecked.Contains(a1)))
                                 ;
                        foreach (var a in guideDescriptor_Incoorect)
                        {
                            foreach (var pitch in a.Note.Pitches)
                            {
                                if (pitch._HittedObjects == null) pitch._HittedObjects = new System.Collections.Generic.List<HittedObject>();
                                if (pitch._HittedObjects.Count == 0)
                                    pitch._HittedObjects.Add(hittedObject);
                            }
                        }

                        if (!HowToPlay)
                            animatorW.Play("TextCurve", -1, 0);

                        // The score is reduced by 10 times _Score_Ratio only while it is above
                        // zero. The correct streak resets on every penalty, and the score display
                        // is refreshed.
                        if (final_score > 0)
                            final_score -= 10 * _Score_Ratio;
                        correct_counter = 0;
                        _Score_Updated();
                    }
                }

            }

            // The result is false when the game object names no known device object. In that case
            // none of the matching or scoring ran, though a tutorial resume may have.
            return result;
        }
        #endregion


    }
}
