using BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Net.Sockets;
using YourBand.Shared;
using Sockets.Plugin;
using Sockets.Plugin.Abstractions;
using Skywave.DataStructure;

#if UNITY_ANDROID
#else
using Sockets.Plugin;
#endif

namespace Shared
{
    public abstract partial class BaseDevice : MonoBehaviour
    {
        private void Start()
        {
            _Time_time = UnityEngine.Time.time;
            try
            {
                if (GameObject.Find("GAv3") != null)
                {
                    GA = GameObject.Find("GAv3").GetComponent<GoogleAnalyticsV3>();
                }
                else
                {
                    GA = null;
                }

                if (GA != null)
                {
                    GA.LogScreen(this.GetType().Name);
                }

                _T_Pause = Resources.Load<UnityEngine.Texture>("Textures/pause-icon");
                _T_Menu = Resources.Load<UnityEngine.Texture>("Textures/Menu-icon");
                GamePlayMode = Menu.Main.GamePlayMode;
                _Net_Discover_Multicast_Port = _Net_Discover_Multicast_PortStart;
                _Net_Server_Listener_Port = _Net_Server_Listener_PortStart;
                _Net_Server_TimeSync_Previous = 0;
                _Net_Server_ResultSentToAll_Time = 0;
                Scale_Update();

                Start_Device();
                _Loading = new Menu.Menu_Wait();
                _Loading.Wait_Visible = false;
                _Loading.Start();
                Device_CorrectAnimation_Initialize();

                UnityEngine.UI.Text[] texts = FindObjectsOfType<UnityEngine.UI.Text>();
                foreach (UnityEngine.UI.Text txt in texts)
                {
                    txt.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(15) * Mathf.Min(scale.x, scale.y));
                    GameObject goTextParent = GameObject.Find(txt.name + "_Parent");
                    if (goTextParent != null)
                    {
                        goTextParent.transform.position = new Vector3(1000f * scale.x, 500f * scale.y, 0);
                    }                   

                    switch (txt.name)
                    {
                        case "Text_Wrong":
                            txt.text = LanguageManager.Get_String(Language_Strings.Text_Wrong);
                            break;
                        case "Text_Miss":
                            txt.text = LanguageManager.Get_String(Language_Strings.Text_Miss);
                            break;
                        default:
                            break;
                    }
                }

                if (GamePlayMode == GamePlayModes.Single)
                {
                    volumeCredit_NotActiveDevice = 0.2f;
                }

                DataItem_BundlePlaySetting item_activeDevice = Setting_Bundle.PlaySettings == null ? null : Setting_Bundle.PlaySettings.FirstOrDefault(a1 => a1.ActiveDeviceId == Setting_DeviceId);

                _Devices_Data.Clear();

                if (Setting_Bundle.Path_AlwaysPlay_MusicClips != null)
                {
                    foreach (string path_MusicClip in Setting_Bundle.Path_AlwaysPlay_MusicClips)
                    {
                        AudioSource audio = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
                        audio.clip = Setting_Bundle.LoadAsset<AudioClip>(path_MusicClip);
                        audio.loop = false;
                        audio.playOnAwake = false;
                        audio.volume = item_activeDevice == null || item_activeDevice.AlwaysPlay == null ? 1.0f : item_activeDevice.AlwaysPlay.Volume;
                        audio.volume *= volumeCredit_NotActiveDevice;

                        DeviceData devicedata = new DeviceData() { Device_Id = -1, Device = null, AudioSource = audio, Volume_Initial = audio.volume };
                        _Devices_Data.Add(devicedata);
                    }
                }

                foreach (DataItem_BundleDevice device in Setting_Bundle.Devices)
                {
                    AudioSource audio = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
                    audio.clip = Setting_Bundle.LoadAsset<AudioClip>(device.Path_MusicClip);
                    audio.loop = false;
                    audio.playOnAwake = false;

                    DataItem_BundlePlaySetting_Device item_device = item_activeDevice == null || item_activeDevice.Devices == null ? null : item_activeDevice.Devices.FirstOrDefault(a1 => a1.DeviceId == device.Id);
                    audio.volume = item_device == null ? 1.0f : item_device.Volume;

                    if (device.Id == Setting_DeviceId)
                    {
                        TextAsset ta = Setting_Bundle.LoadAsset<TextAsset>(device.Path_MusicDescriptor);
                        _Device_Music_Descriptor = YourBand.Shared.Constants.Json_DeserializeObject<MusicDescriptor>(ta.text);
                    }
                    else
                    {
                        audio.volume *= volumeCredit_NotActiveDevice;
                    }

                    DeviceData devicedata = new DeviceData() { Device = device, Device_Id = device.Id, AudioSource = audio, Volume_Initial = audio.volume };
                    _Devices_Data.Add(devicedata);
                }

                _Scene_DeviceData = _Devices_Data.FirstOrDefault(a1 => a1.Device_Id == Setting_DeviceId);

                if (!_IsHostOnly() && (_Scene_DeviceData.Device.DeviceDevId == (int)DeviceDevIds.Guitar_Acoustic || _Scene_DeviceData.Device.DeviceDevId == (int)DeviceDevIds.Guitar_Electric))
                {
                    foreach (NoteDescriptor n in _Device_Music_Descriptor.Notes.Where(a1 => a1.Chord == null).ToList())
                    {
                        n.Chord = new ChordDescriptor() { Name = "Notes" };
                    }
                }

                _Playgame_Option = null;
                if (PlayerPrefs.HasKey(PlayerPrefs_Keys.GamePlayOption.ToString()))
                {
                    try
                    {
                        _Playgame_Option = YourBand.Shared.Constants.Json_DeserializeObject<PlayGame_Option>(PlayerPrefs.GetString(PlayerPrefs_Keys.GamePlayOption.ToString()));
                    }
                    catch (Exception)
                    {
                        _Playgame_Option = null;
                    }
                }

                if (_Playgame_Option == null)
                {
                    _Playgame_Option = new PlayGame_Option();
                    _Playgame_Option.TempoCredit = 1f;
                    _Playgame_Option.IsGuideEnabled = true;
                }

                if (_Playgame_Option.TempoCredit <= 0 || !_IsHostOnly() && !PlayerPrefs.HasKey(PlayerPrefs_Keys.First_Time.ToString()))
                {
                    _Playgame_Option.TempoCredit = 1f;
                }

                if (!string.IsNullOrEmpty(StartUp_Counter_AudioClip_ResourcePath))
                {
                    _StartUp_Counter_AudioSource = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
                    _StartUp_Counter_AudioSource.clip = Resources.Load<AudioClip>(StartUp_Counter_AudioClip_ResourcePath);
                    _StartUp_Counter_AudioSource.loop = false;
                    _StartUp_Counter_AudioSource.playOnAwake = false;
                    _StartUp_Counter_AudioSource.volume = 1.0f;
                }

                Device_Initialize();

                _Tempo_CheckAndChangeCredit(_Playgame_Option.TempoCredit);
                _Device_DeviceObjects = Device_DeviceObject_GetAll();
                _Guide_Descriptors.Clear();

                _DelayTime = PlayerPrefs.GetFloat(UserSettings_Keys.Delay.ToString());

                _MusicAudios_Play_Started = false;

                _Play_Note_Index = 0;
                _StartUp_Counter_Show = new bool[3];

                _Play_Ended = false;
                _Net_Result_State = Net_Result_States.NotSend;
                _Play_IsStarted = false;

                _TimePassed_FromZero = 0.0f;
                _Time_Prevoius = Time.time;
                switch (GamePlayMode)
                {
                    case GamePlayModes.Single:
                        _Play_IsStarted = true;
                        break;
                    case GamePlayModes.Multiplayer:
                        break;
                    case GamePlayModes.Multiplayer_Shared_Server:
                        _Net_Server_State = Net_Server_States.HostNotStarted;

                        _Net_Server_PlayerDatas_Actions(data =>
                        {
                            data.Clear();
                        });
                        break;
                    case GamePlayModes.Multiplayer_Shared_Client:
                        _Net_Client_State = Net_Client_States.NotConnected_AutoDiscover_WaitForDiscovery;
                        break;
                    default:
                        break;
                }

                skin_Game = Resources.Load<GUISkin>("Skin_Game");
                _Loading.Wait_Input_Result = PlayerPrefs.GetString(PlayerPrefs_Keys.Manual_IP.ToString());

                for (int i = 1; i <= 2; i++)
                {
                    Light l = Device_Guide_Light_Get(i);
                    if (l != null)
                    {
                        l.intensity = 0f;
                    }
                }

                _TimeClock_GUI_DefaultMatrix = GUI.matrix;

                left_black = Resources.Load<Texture>("Textures/left-black");
                left_white = Resources.Load<Texture>("Textures/left-white");
                right_black = Resources.Load<Texture>("Textures/right-black");
                right_white = Resources.Load<Texture>("Textures/right-white");
                circle_shadow = Resources.Load<Texture>("Textures/circle-shadow");

                HowToPlay = true;
                _HowToPlay_Color_StartTime = _Time_time + 3;

                _HowToPlay_Board = LanguageManager.Get_String(Language_Strings.HowToPlay_1);

                if (!_IsHostOnly() && !PlayerPrefs.HasKey(PlayerPrefs_Keys.First_Time.ToString()))
                {
                    HowToPlay = true;
                    _Playgame_Option.TempoCredit = 1f;
                }
                else
                {
                    HowToPlay = false;
                }

                if (!_IsHostOnly())
                {
                    GameObject goM = GameObject.Find("Text_Miss");
                    animatorM = goM.GetComponent<Animator>();
                    GameObject goW = GameObject.Find("Text_Wrong");
                    animatorW = goW.GetComponent<Animator>();
                    coefficent = GameObject.Find("coefficent").GetComponent<TextMesh>();
                    anim_coefficent = GameObject.Find("coefficent").GetComponent<Animator>();
                    Gold_colour = new Color(255f / 255f, 215f / 255f, 0f);
                    Silver_colour = Color.grey;
                    Bronz_colour = new Color(205f / 255f, 127f / 255f, 50f / 255f);
                }

                if (!_IsHostOnly())
                {
                    int totalCount = 0;
                    foreach (NoteDescriptor n in _Device_Music_Descriptor.Notes_Fixed)
                    {
                        if (!n.IsEmptyNote())
                        {
                            foreach (PitchDescriptor p in n.Pitches)
                            {
                                if (!n.IsEmptyPitch(p))
                                {
                                    totalCount++;
                                }
                            }
                        }
                    }

                    _Score_Highest = (totalCount - 16) * 100 * 3 + 1600 + 800;
                    _Score_Highest *= 10;

                    _Score_Ratio = (float)HighScore_Union / _Score_Highest;
                    _Score_CoefficientUpdate();
                }

                _GuideLines_IsEnabled_Prev = _Playgame_Option.IsGuideEnabled;

                if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Server)
                {
                    Guitar_A_Image = (Texture)Resources.Load("Textures/Guitar_Light");
                    Guitar_E_Image = (Texture)Resources.Load("Textures/GuitarE_Light");
                    Drum_Image = (Texture)Resources.Load("Textures/Drum_Light");
                    Piano_Image = (Texture)Resources.Load("Textures/Keyboard_Light");
                    Drum_Width = -50.0f * Constants.Scale.x;
                    Piano_Width = 260.0f * Constants.Scale.x;
                    Guitar_A_Width = 140.0f * Constants.Scale.x;
                    Guitar_E_Width = -160.0f * Constants.Scale.x;
                }

                    anim_menu = GameObject.Find("MenuBar").GetComponent<Animator>();
                    Menubar_Pause.GetComponentInChildren<Text>().fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(30) * Mathf.Min(scale.x, scale.y));
                    Menubar_Exit.GetComponentInChildren<Text>().fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(30) * Mathf.Min(scale.x, scale.y));
                    Menubar_Tempocredit.GetComponentInChildren<Text>().fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(30) * Mathf.Min(scale.x, scale.y));
                    Menubar_Guideline_Lable.GetComponentInChildren<Text>().fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(30) * Mathf.Min(scale.x, scale.y));

                    Menubar_Pause.GetComponentInChildren<Text>().text = LanguageManager.Get_String(Language_Strings.Game_Menu_Pause, true, Menubar_Pause);
                    Menubar_Exit.GetComponentInChildren<Text>().text = LanguageManager.Get_String(Language_Strings.Game_Menu_Exit);
                    Menubar_Guideline_Lable.GetComponentInChildren<Text>().text = LanguageManager.Get_String(Language_Strings.Game_Menu_ShowGuide);
                    Menubar_Pause.onClick.AddListener(() =>
                    {
                        if (_Pause)
                        {
                            if (GA != null)
                            {
                                GA.LogEvent("Match-Menu", "Close", string.Empty, 0);
                            }

                            _PauseOff();
                            Menubar_Pause.GetComponentInChildren<Text>().text = LanguageManager.Get_String(Language_Strings.Game_Menu_Pause, true, Menubar_Pause);
                        }
                        else
                        {
                            if (GA != null)
                            {
                                GA.LogEvent("Match-Menu", "Open", string.Empty, 0);
                            }

                            _PauseOn();
                            Menubar_Pause.GetComponentInChildren<Text>().text = LanguageManager.Get_String(Language_Strings.Game_Menu_Play, true, Menubar_Pause);
                        }
                    });

                    Menubar_Exit.onClick.AddListener(_Back);
                

                    if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Client)
                    {
                        Menubar_Pause.gameObject.SetActive(false);
                        Menubar_Tempocredit.gameObject.SetActive(false);
                        Menubar_Tempocreditslider.gameObject.SetActive(false);
                    }
                    else
                    {
                        Menubar_Pause.gameObject.SetActive(true);
                        Menubar_Tempocredit.gameObject.SetActive(true);
                        Menubar_Tempocreditslider.gameObject.SetActive(true);

                        int counter = 0;

                        _Playgame_Option.Other_Devices = new List<Pair<int, UnityEngine.UI.Toggle>>();
                        foreach (DataItem_BundleDevice d in Setting_Bundle.Devices)
                        {
                            if (d.Id != Setting_DeviceId)
                            {
                                UnityEngine.UI.Text textOption = Instantiate(Menubar_Device_Label);
                                textOption.transform.parent = MenuBar.transform;
                                textOption.transform.localScale = Vector3.one;
                                ((RectTransform)textOption.transform).anchoredPosition = new Vector3(65f, -340 - counter * 80);
                                textOption.text = d.Text;

                                UnityEngine.UI.Toggle toggleOption = Instantiate(Menubar_Device_Toggle);
                                toggleOption.transform.parent = MenuBar.transform;
                                toggleOption.transform.localScale = Menubar_Guideline.transform.localScale;
                                ((RectTransform)toggleOption.transform).anchoredPosition = new Vector3(-65f, -340 - counter * 80);
                                _Playgame_Option.Other_Devices.Add(new Pair<int, UnityEngine.UI.Toggle>() { Data1 = d.Id, Data2 = toggleOption });
                                counter++;
                            }
                        }

                        Menubar_Tempocreditslider.value = _Playgame_Option.TempoCredit;
                        Menubar_Guideline.isOn = _Playgame_Option.IsGuideEnabled;
                    }

                    if (GamePlayMode == GamePlayModes.Multiplayer_Shared_Server && _IsHostOnly())
                    {
                        Menubar_Guideline.gameObject.SetActive(false);
                        Menubar_Guideline_Lable.gameObject.SetActive(false);
                    }

                    if (GA != null)
                    {
                        DataItem_BundleDevice item = Setting_Bundle.Devices.FirstOrDefault(a1 => a1.Id == Setting_DeviceId);
                        GA.LogEvent("Match", GamePlayMode.ToString(), Setting_Bundle.Text, 0);
                        GA.LogEvent("Match-Song", Setting_Bundle.Text, item == null ? "HostOnly" : item.Text, 0);
                        GA.LogEvent("Match-DeviceType",Setting_Bundle.Text, item == null ? "HostOnly" : ((DeviceDevIds)item.DeviceDevId).ToString(), 0);
                    }
            }
            catch (Exception e)
            {
                Constants.LogManager.Exceptions_Add(e);
            }
        }

        protected virtual void Device_CorrectAnimation_Initialize()
        {
            if (!_IsHostOnly())
            {
                _Sol_Parent_Objects.Clear();
                for (int i = 0; i < 5; i++)
                {
                    _Sol_Parent_Objects.Add(GameObject.Find("sol_green_parent" + (i + 1)));
                    _Sol_Renderers.Add(GameObject.Find("sol_green" + (i + 1)).GetComponent<Renderer>());
                }

                for (int k = 0; k < 5; k++)
                {
                    animator_Correct[k] = GameObject.Find("sol_green" + (k + 1)).GetComponent<Animator>();
                }
            }
        }

        private void _Score_CoefficientUpdate()
        {
            int k_tempo = Mathf.CeilToInt(8 * _Playgame_Option.TempoCredit - 3);
            int k_Game = 2;

            _Score_Coefficient = _Score_Coefficient_1 * k_tempo * k_Game;
           
            if (Device_Score_Coefficient != "x" + _Score_Coefficient.ToString())
            {
                anim_coefficent.Play("Coefficent_anim", -1, 0);
            }

            Device_Score_Coefficient = "x" + _Score_Coefficient.ToString();
        }

        public virtual string Device_Score_Coefficient
        {
            set
            {
                coefficent.text = value;
            }
            get
            {
                return coefficent.text;
            }
        }

        private void Scale_Update()
        {
            Vector2 current = new Vector2(Screen.width, Screen.height);
            if (screen_size != current)
            {
                Constants.Scale_Update();

                screen_size = current;
                scale = new Vector2(screen_size.x / optimalWidth, screen_size.y / optimalHeight);

                Camera.main.projectionMatrix = Device_CameraProjectionMatrix_16_9;

                float minScale = Mathf.Min(Constants.Scale.x, Constants.Scale.y);
                int diameterX = (int)(100 * minScale);
                int diameterY = (int)(100 * minScale);
                if (diameterX % 2 == 1)
                {
                    diameterX += 1;
                }

                if (diameterY % 2 == 1)
                {
                    diameterY += 1;
                }

                _TimeClock_Diameters = new Vector2(diameterX, diameterY);
                _TimeClock_Pos = new Vector2((int)(screen_size.x / 2.0f - _TimeClock_Diameters.x / 2), (int)(screen_size.y / 50.0f));
                _TimeClock_CentorPoint = new Vector2(_TimeClock_Pos.x + _TimeClock_Diameters.x / 2.0f, _TimeClock_Pos.y + _TimeClock_Diameters.y / 2.0f);
            }
        }

        public static void Update_Actions_Add(Action a)
        {
            lock (_Update_Actions_Lock)
            {
                _Update_Actions.Enqueue(a);
            }
        }

        public virtual void Update_Device()
        { }
    }
}
