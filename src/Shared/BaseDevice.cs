/*
 * Abstract Unity MonoBehaviour base for a playable instrument device, holding the shared state for
 * play timing, guide lights, scoring, menus, the start-up counter, a 16:9 screen adapter and
 * multiplayer networking (multicast discovery, a TCP listener, per-player data and cross-thread
 * queues). Concrete devices implement the abstract members to supply guide lights, object naming,
 * their device objects and a projection matrix, and may override the empty virtual hooks and the
 * virtual guide constants. Device_WrongKey_Pressed routes a wrong-key event either to the server
 * as a TCP packet or to the matching local device object's sound, depending on GamePlayMode and
 * client state. _IsHostOnly derives host-only status from Setting_DeviceId alone.
 */
using BLL;
using BLL.Network;

using Shared;

using Skywave.DataStructure;

using Sockets.Plugin;
using Sockets.Plugin.Abstractions;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Text = UnityEngine.UI.Text;
using Toggle = UnityEngine.UI.Toggle;

namespace Shared
{
    public abstract partial class BaseDevice : MonoBehaviour
    {
        #region Constants

        private const float PLAY_COUNTING_DELAY = 3.0f;

        private const float TIME_PASSED_MAX_DIFF_TO_SYNC = 1;

        private const int NETWORK_QUICK_DELIVERY_SEND_TIMES = 3;

        #endregion Constants

        #region Unity Properties

        /// <summary>
        /// Public fields on a MonoBehaviour are serialized by Unity, so these skins are set in the
        /// Inspector rather than by code.
        /// </summary>
        public GUISkin skin_Menubar;
        public GUISkin Skin_Howtoplay;
        public GUISkin Skin_HostOnly;
        public GUISkin Skin_Loading;

        #endregion Unity Properties

        #region Network Properties

        /// <summary>
        /// Auto-properties are not serialized by Unity, so this reference has to be assigned from
        /// code before use.
        /// </summary>
        public GoogleAnalyticsV3 GA { get; set; }

        private float _GA_Timing_Start_AutoSearch;
        private float _GA_Timing_Start_ConnectToServer_Socket;
        private float _GA_Timing_Start_ConnectToServer_Verification;
        private float _GA_Timing_Start_Host_TryStart;
        private Net_Client_States _GA_LastReported_ConnectToServer_Verification;

        /// <summary>
        /// Converts seconds elapsed since start into whole milliseconds, measured against the
        /// cached _Time_time field rather than a live clock, so the result is only as current as
        /// the last write to _Time_time. Example: start 2.5 and _Time_time 4.0 give (1.5 × 1000)
        /// cast to long = 1500; the cast truncates toward zero, and a start later than _Time_time
        /// yields a negative duration.
        /// </summary>
        private long _GA_Timing_Calc(float start)
        {
            return (long)((this._Time_time - start) * 1000);
        }

        #endregion Network Properties

        #region Abstract Methods And Properties

        /// <summary>
        /// Abstract members form the contract every concrete device must fulfil before the class
        /// can be instantiated.
        /// </summary>
        public abstract void Device_Initialize();

        public abstract Light Device_Guide_Light_Get(int noteIndex);

        public abstract bool Device_DeviceObject_PointsToSame(GameObject g1, GameObject g2);

        public abstract string Device_DeviceObject_Name_ByNote(PitchDescriptor pitch, NoteDescriptor note);

        public abstract string Device_DeviceObject_Name_ByHit(GameObject objectHited);

        public abstract List<BaseDeviceObject> Device_DeviceObject_GetAll();

        public abstract Matrix4x4 Device_CameraProjectionMatrix_16_9 { get; }

        #endregion Abstract Methods And Properties

        /// <summary>
        /// Also decides host-only status through _IsHostOnly and is sent with every wrong-key
        /// packet in shared-client play.
        /// </summary>
        public int Setting_DeviceId { get; set; }

        public DataItem_Bundle Setting_Bundle { get; set; }

        /// <summary>
        /// Defaults to a 3D scene; 2D devices override this to return true.
        /// </summary>
        public virtual bool Scene_Is2D { get { return false; } }

        public GamePlayModes GamePlayMode { get; set; }

        private MusicDescriptor _Device_Music_Descriptor;

        /// <summary>
        /// Read-only view of the backing field, so only code inside the class can change the
        /// descriptor.
        /// </summary>
        public MusicDescriptor Device_Music_Descriptor { get { return this._Device_Music_Descriptor; } }

        #region Device Properties

        #region Guide Constants

        /// <summary>
        /// Virtual so each device can tune guide timing and colours; the base defaults use the same
        /// green for the second and third light colours.
        /// </summary>
        internal virtual float GUIDE_LINE_PERIOD { get { return 3.0f; } }
        internal virtual float GUIDE_LINE_PERIOD_INITIALIZE { get { return 1.0f; } }

        internal virtual float GUIDE_LINE_START_EARLIER_DURATION { get { return 0.4f; } }

        internal virtual float _Guide_StartEarlier_Intensity_Max { get { return 0.4f; } }
        internal virtual float _Guide_Intensity_Max { get { return 1f; } }

        internal virtual Color _Guide_Light_Color_1 { get { return Color.white; } }
        internal virtual Color _Guide_Light_Color_2 { get { return Color.green; } }
        internal virtual Color _Guide_Light_Color_3 { get { return Color.green; } }

        #endregion

        #region Device Constants, Variables and Vars

        public string StartUp_Counter_AudioClip_ResourcePath { get; set; }

        public float Next_AutoPress_Delay { get; set; }

        private DeviceData _Scene_DeviceData;

        /// <summary>
        /// Created empty at construction, so code can add to it without a null check.
        /// </summary>
        private List<DeviceData> _Devices_Data = new List<DeviceData>();

        #endregion Constants, Variables and Vars

        #region Sound

        private float volumeCredit_NotActiveDevice = 1.0f;

        #endregion Sound

        #endregion Device Properties

        private Menu.Menu_Wait _Loading;

        /// <summary>
        /// Protected so derived devices can assign these animators.
        /// </summary>
        protected Animator animatorM;
        protected Animator animatorW;
        /// <summary>
        /// Fixed at five slots whose elements stay null until assigned.
        /// </summary>
        private Animator[] animator_Correct = new Animator[5];

        #region Game Variables

        private float _DelayTime = 0;

        private bool _Play_IsStarted = false;

        private float _Missed_Anim_Time = 0;

        private float _Play_DurationFromZero = 0;

        private float _Missed_CountToMute = 1.0f;

        private int _Play_Note_Index = 0;

        #endregion Game Variables

        #region GuideLines Variables And Constants

        private List<GuideDescriptor> _Guide_Descriptors = new List<GuideDescriptor>();

        /// <summary>
        /// Plain instance fields, unlike the virtual GUIDE_ properties above, so a derived device
        /// cannot override these durations.
        /// </summary>
        private float _Guide_EndDelay_Duration_NotValid = 0.4f;
        private float _Guide_EndDelay_Duration_Accept = 0.4f;

        private float _Guide_StartEarlier_Duration_NotValid = 0.4f;
        private float _Guide_StartEarlier_Duration_Accept = 0.4f;

        private float _Guide_StartEarlier_Duration_Show = 0.4f;
        private Color _Guide_StartEarlier_Color = Color.yellow;

        private float _Guide_StartEarlierToNormal_Duration_Show = 0.15f;

        private float _Guide_EndEarlier_Duration_Show = 0.2f;

        #endregion

        #region Start Up Counter Variables

        private bool[] _StartUp_Counter_Show;

        private AudioSource _StartUp_Counter_AudioSource;

        #endregion Start Up Counter Variables

        #region Play Variables

        private bool _touch_allowed;

        #endregion Play Variables

        #region Key Press Variables

        private List<Pair<GameObject, Vector2>> _Key_Press_History = new List<Pair<GameObject, Vector2>>();

        #endregion Key Press Variables

        #region Music Audios Variables

        private bool _MusicAudios_Play_Started = false;

        #endregion Music Audios Variables

        #region Menu Vars

        private int optimalWidth = 1024;
        private int optimalHeight = 600;

        private float final_score = 0f;

        /// <summary>
        /// --- zero = 3 stars
        /// </summary>
        private int final_star = 0;

        private int _Score_Coefficient = 1;
        /// <summary>
        /// این بخاطر حل کردن مشکل زیر است چون بعضی وقتها امتیاز عدد بسیاذ کوچک مثل 1.1111111111111112E-05e میشود و قابل نمایش نیست
        /// </summary>
        private int _Score_Coefficient_1 = 1;

        private List<Sols> _score_Sols = new List<Sols>();
        private int correct_counter = 0;

        private Dictionary<GuideDescriptor, int> _GroupNotes_Clicked = new Dictionary<GuideDescriptor, int>();

        private TextMesh coefficent;
        private Animator anim_coefficent;
        private Animator anim_menu;
        private Color Gold_colour;
        private Color Silver_colour;
        private Color Bronz_colour;

        private GUISkin skin_Game;

        private Texture left_black;
        private Texture right_black;
        private Texture left_white;
        private Texture right_white;
        private Texture circle_shadow;
        private Matrix4x4 _TimeClock_GUI_DefaultMatrix;
        private Vector2 _TimeClock_CentorPoint;
        private Vector2 _TimeClock_Diameters;
        private Vector2 _TimeClock_Pos;
        private bool half_past;
        /// <summary>
        /// --- How to play board
        /// </summary>
        private bool HowToPlay;

        private float _TimePassed_FromZero = 0;

        /// <summary>
        /// --- برای محاسبه دلتا زمان
        /// </summary>
        private float _Time_Prevoius;
        /// <summary>
        /// --- برای محاسبه دلتا زمان
        /// </summary>
        private float _Time_time;

        private Texture Guitar_A_Image;
        private Texture Guitar_E_Image;
        private Texture Drum_Image;
        private Texture Piano_Image;

        private float Guitar_A_Width;
        private float Guitar_E_Width;
        private float Drum_Width;
        private float Piano_Width;

        /// <summary>
        /// The list Device_WrongKey_Pressed searches by object name when the wrong sound is played
        /// locally.
        /// </summary>
        public List<BaseDeviceObject> _Device_DeviceObjects;

        private List<GameObject> _Sol_Parent_Objects = new List<GameObject>();
        private List<Renderer> _Sol_Renderers = new List<Renderer>();

        public GameObject MenuBar;
        private Texture _T_Pause;
        private Texture _T_Menu;

        private Vector2 Menu_DeltaPosition = new Vector2(0, 0);

        private PlayGame_Option _Playgame_Option;

        private int _Score_Highest;
        private int HighScore_Union = 100000;

        private float _Score_Ratio;

        #endregion Menu Vars

        #region Menubar Vars

        private bool _GuideLines_IsEnabled_Prev;

        /// <summary>
        /// Menubar UI references are public serialized fields and are expected to be linked in the
        /// Inspector.
        /// </summary>
        public Toggle Menubar_Guideline;
        public Text Menubar_Guideline_Lable;
        public Slider Menubar_Tempocreditslider;
        public Text Menubar_Tempocredit;
        public Text Menubar_Device_Label;
        public Toggle Menubar_Device_Toggle;
        public Button Menubar_Pause;
        public Button Menubar_Exit;

        public EventSystem eventSystem;

        #endregion Menubar Vars

        #region 16:9 Adapter Vars

        private Vector2 screen_size = Vector2.zero;
        private Vector2 scale = new Vector2();
        /// <summary>
        /// Written with float literals so the division gives about 1.7778; with integer literals
        /// 16/9 would evaluate to 1.
        /// </summary>
        private float baseAspect = 16f / 9f;

        #endregion 16:9 Adapter Vars

        #region Network Variables

        private Net_Client_States _Net_Client_State;
        private Net_Server_States _Net_Server_State;

        private Net_Result_States _Net_Result_State;
        private bool _Play_Ended;

        /// <summary>
        /// Starting at -1 keeps the timestamp below any reading a non-negative clock can return.
        /// </summary>
        private float _Net_Result_Send_LastTry = -1;
        private BandResult _Net_Result_BandResult;

        private List<string> _Net_Server_IPs = new List<string>();

        /// <summary>
        /// Same -1 starting value as the result-send timestamp.
        /// </summary>
        private float _Net_Server_Discover_Send_PrevTime = -1;

        private UdpSocketMulticastClient _Net_Socket_Multicast;

        private TcpSocketListener _Net_Server_Listener;

        private int _Net_Server_Listener_PortStart = 28000;
        private int _Net_Server_Listener_Port = 28000;

        private PlayerData _Net_Client_PlayerData;

        private string _Net_Discover_Multicast_Address = "239.10.2.79";

        private int _Net_Discover_Multicast_PortStart = 27000;
        private int _Net_Discover_Multicast_Port = 27000;

        private Discover _Net_Server_Discover_Info;

        private Thread _Net_Server_Discover_Thread;

        /// <summary>
        /// Also starts at -1, below any non-negative clock reading.
        /// </summary>
        private float _Net_Client_Discover_Time_Start = -1;

        private float _Net_Client_Discover_Time_WaitPeriod = 15;
        /// <summary>
        /// Static, so one value is shared by every BaseDevice instance and survives the destruction
        /// of any single instance.
        /// </summary>
        private static bool _Net_Discover_IsPlaying = true;

        private string _Net_Server_HostNotStarted_Msg = string.Empty;
        private string _Net_Server_HostReady_Msg = string.Empty;

        private int _Net_Alive_DisconnectLimit = 20;

        private int _Net_Alive_SendPeriod = 2;

        /// <summary>
        /// Readonly fixes only the list reference; its contents can still change.
        /// </summary>
        private readonly List<PlayerData> _Net_Server_PlayerDatas_NoDirectAccess = new List<PlayerData>();

        /// <summary>
        /// The lock object is static while the list is per instance, so locking on it serializes
        /// access across all devices, not just this one.
        /// </summary>
        private static readonly object _Net_Server_PlayerDatas_Lock = new object();

        private int sol_counter_turn = 0;

        /// <summary>
        /// زمان مربوط به سینک کردن نوت ها در حالت چند نفره
        /// </summary>
        private float _Net_Server_TimeSync_Previous = 0f;

        private static readonly object _Update_Actions_Lock = new object();
        /// <summary>
        /// Queue&lt;T&gt; is not thread-safe, so every enqueue or dequeue from more than one thread
        /// has to hold _Update_Actions_Lock; both are static and therefore shared by all instances.
        /// </summary>
        private static readonly Queue<Action> _Update_Actions = new Queue<Action>();

        private float _Tempo_CheckAndChangeCredit_TempoCredit_Prev = 0f;

        private List<HittedObject> _HittedObjects_Cache = new List<HittedObject>();

        private string _Net_Client_ServerIP = string.Empty;

        /// <summary>
        /// همه نتهایی که ارسال میشوند باید این ایدی را حفظ کنند چون میدانیم که دوباره از سرور به همه ارسال خواهند شد و نباید دو بار اجرا شوند
        /// </summary>
        private List<string> _Net_Socket_Message_ProcessedIds = new List<string>();

        /// <summary>
        /// Static, so message handling is serialized across all instances that lock on it.
        /// </summary>
        private static readonly object _Net_Socket_MessageReceived_Lock = new object();

        private bool _Back_IsInProgress;

        #endregion Network Variables

        #region Scene Loading Variables

        private bool _LoadLevelAsync_IsStarted;

        #endregion

        #region How To Play Variables

        private float _fadeIn_duration = 0.2f;

        private string _HowToPlay_Board;

        private Color _HowToPlay_Color = new Color(1, 1, 1, 0);
        private float _HowToPlay_Color_StartTime;

        private bool _Pause;

        /// <summary>
        /// این متغیر در حقیقت ما را در تعیین اینکه باید کدامیک از کاراکتر ها را نمایش بدهیم کمک میکند. تمام حالات در این متغیر ذخیره شده است
        /// </summary>
        private bool[] _HowToPlay_Phase = new bool[8] { true, true, true, true, true, true, true, true };

        #endregion How To Play Variables

        #region Net

        /// <summary>
        /// The outer and inner keys have the same types as the device id and object name that
        /// Device_WrongKey_Pressed sends to the server.
        /// </summary>
        private Dictionary<int, Dictionary<string, AudioSource>> _RPC_Server_Device_WrongKey_Pressed_AudioSources = new Dictionary<int, Dictionary<string, AudioSource>>();

        private static readonly object RPC_Server_TakeResult_Lock = new object();

        /// <summary>
        /// هر سرور نتیجه ای که خودش QueueHitted کرده است را در این متغیر به صورت زنده ذخیره میکند
        /// </summary>
        private BandResult _Net_Server_MyBandResult = null;

        private float _Net_Server_ResultSentToAll_Time;

        #endregion Net

        #region Device Virtual Methods

        /// <summary>
        /// Empty virtual hooks: the base does nothing, so a derived device overrides only the ones
        /// it needs.
        /// </summary>
        public virtual void Start_Device()
        {
        }

        public virtual void Device_OnGUI()
        {
        }

        public virtual void Device_Update()
        {
        }

        public virtual void Device_GuideLine_Process(List<GuideLineData> data)
        {
        }

        public virtual void Device_GuideLine_IsEnabledChanged()
        {
        }

        /// <summary>
        /// By default no note length forces a gold result; devices can override this per length.
        /// </summary>
        public virtual bool Device_IsAlwaysGold_ForNoteLength(float noteLength)
        {
            return false;
        }

        /// <summary>
        /// Both 2D key lists return null unless overridden, so callers must handle null on devices
        /// that leave them alone.
        /// </summary>
        protected virtual List<Pair<GameObject, Vector2>> Device_2D_KeysUnPressed { get { return null; } }

        protected virtual List<Pair<GameObject, Vector2>> Device_2D_KeysPressed { get { return null; } }

        protected virtual void Device_2D_RefreshKeyStates()
        {
        }

        #endregion Device Virtual Methods

        /// <summary>
        /// Plays or forwards the wrong-key sound for the device object named do_Name.
        /// </summary>
        public void Device_WrongKey_Pressed(string do_Name)
        {
            // Only the shared-client mode forwards to the server; every other mode, host included,
            // plays the sound locally.
            if (this.GamePlayMode == GamePlayModes.Multiplayer_Shared_Client)
            {
                // Outside Play_InProgress the event is dropped: no packet is sent and nothing
                // plays.
                if (this._Net_Client_State == Net_Client_States.Play_InProgress)
                {
                    // Sends the device id with the object name so the receiver can tell which
                    // device and which of its objects produced the wrong key.
                    this._Net_Client_PlayerData.TCP_Packet_Send(PacketCommands.ByClient_Device_WrongKey_Pressed, new Pair<int, string>(this.Setting_DeviceId, do_Name));
                }
            }
            else
            {
                // Takes the first object whose Name equals do_Name exactly; with no match,
                // deviceObject is null and nothing plays.
                BaseDeviceObject deviceObject = this._Device_DeviceObjects.FirstOrDefault(item => item.Name == do_Name);
                if (deviceObject != null)
                {
                    deviceObject.Audio_Wrong.Play();
                }
            }
        }

        /// <summary>
        /// Zero and negative ids count as host-only: 0 and -1 give true, 1 gives false.
        /// </summary>
        private bool _IsHostOnly()
        {
            return this.Setting_DeviceId <= 0;
        }
    }
}
