/*
 * Menu scene controller reached through the static Instance. Awake sets up analytics and the data
 * layer, and Start builds the web client, begins the music fade-in and queues the first menu. Each
 * Update waits for data and language setup, consumes one-shot request flags, activates at most one
 * queued menu, steps the music fade, and starts a pending scene load once the fade-out hits
 * silence. OnGUI draws the active menu and back button and clears the load flag, which lets the
 * next queued menu be taken. The static Bundle and Instance.Scene_Loaded are read by device code
 * such as Piano.
 */
using Skywave.Linq;
using Skywave.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Shared;

namespace Menu
{
    public class Main : MonoBehaviour
    {
        #region Variables

        /// <summary>
        /// Static, so it keeps its value across scene loads.
        /// </summary>
        public static GamePlayModes GamePlayMode = GamePlayModes.Single;

        public GameObject HowTo_Elements_Arraow;

        public GoogleAnalyticsV3 GA { get; private set; }
        /// <summary>
        /// Static data shared with device code, which calls _InitializeBundle when this is null.
        /// </summary>
        public static BLL.DataItem_Bundle Bundle { get; set; }
        public static int Bundle_DeviceId { get; private set; }

        #endregion
        #region MonoBehaviour

        /// <summary>
        /// Errors are caught so setup failures are logged rather than thrown. They go to the
        /// exception log only once the data layer is initialized, and to the plain logger
        /// otherwise.
        /// </summary>
        private void Awake()
        {
            try
            {
                GA = GameObject.Find("GAv3").GetComponent<GoogleAnalyticsV3>();

                Constants.DeviceUniqueId_RetreiveOrCreate();
                BLL.DataManager.Initialize();

                _Background_Audio = GetComponent<AudioSource>();

                AudioListener.volume = 1;
                // Music starts silent so the fade-in from Audio_Play ramps up from 0.
                _Background_Audio.volume = 0;

                // StoreManager's event is static, so OnDestroy must unsubscribe; otherwise the
                // event would keep calling this destroyed component.
                BLL.StoreManager.OnGoodBalanceChanged += new EventHandler(_OnGoodBalanceChanged);
            }
            catch (Exception ex)
            {
                if (BLL.DataManager.IsInitialized)
                {
                    Constants.LogManager.Exceptions_Add(ex);
                }
                else
                {
                    BLL.LogManager.Log(ex.ToString(), false);
                }
            }
        }
        /// <summary>
        /// Refreshes the song selection menu only while it is the active menu.
        /// </summary>
        void _OnGoodBalanceChanged(object sender, EventArgs e)
        {
            if (_ActiveMenu != null && _ActiveMenu is Menu_SelectSong)
            {
                (_ActiveMenu as Menu_SelectSong).Refresh_Data();
            }
        }
        private void OnDestroy()
        {
            BLL.StoreManager.OnGoodBalanceChanged -= _OnGoodBalanceChanged;
        }
        void Start()
        {
            try
            {
                // Clears the leaving flag so Update and OnGUI run again for this instance.
                _IsLeaving = false;

                Constants.Scale_Update(Camera.main, true);

                this._Texture_Back = Resources.Load<Texture>(@"Textures/back-icon");

                // The web API address comes from an environment variable, with a built-in
                // fallback. JSON conversion is delegated to the shared serializer.
                this.ServiceClient = new WebApiClient(Environment.GetEnvironmentVariable("GAME_WEBAPI_URL") ?? @"http://webapi.example/",
                    obj => YourBand.Shared.Constants.Json_SerializeObject(obj, false),
                    (json, dataType) => YourBand.Shared.Constants.Json_DeserializeObject(json, dataType));

                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                // Instance is assigned here in Start, not in Awake, so other scripts can use
                // Main.Instance only after this point.
                Instance = this;

                BLL.DataManager.Start();
                BLL.LanguageManager.Initialize_Start();

                Audio_Play();

                // The menu is only queued here; it becomes active when Update dequeues it.
                this.Load(new Menu_PlayMode());

                // One-shot hook: it runs once when this component starts and is then cleared so it
                // cannot run again.
                if (Main.Start_After != null)
                {
                    Main.Start_After();
                    Main.Start_After = null;
                }
                // The First_Time key hides the how-to arrow, and Update also checks it before
                // showing the sign-in icon.
                if (PlayerPrefs.HasKey(PlayerPrefs_Keys.First_Time.ToString()))
                {
                    HowTo_Elements_Arraow.SetActive(false);
                }

                // Re-enables the stored-report check on each start.
                isAskedForFeedback = false;

                // First needs a child Image named photo. Without one, the exception is logged and
                // the next line does not run.
                SignIn_Icon.GetComponentsInChildren<UnityEngine.UI.Image>().First(a1 => a1.name == "photo").sprite = null;
                Signin_Text = SignIn_Icon.GetComponentInChildren<UnityEngine.UI.Text>();
            }
            catch (Exception ex)
            {
                Constants.LogManager.Exceptions_Add(ex);
            }
        }
        /// <summary>
        /// Steps run in a fixed order. The method returns early until the data layer is initialized
        /// and language setup has finished, with one Initialize_UpdateCall per frame.
        /// </summary>
        void Update()
        {
            // Set once a scene load begins; after that this component does nothing.
            if (_IsLeaving) return;

            try
            {
                Constants.LogManager.Update();

                Constants.Scale_Update(Camera.main, false);
                BLL.DataManager.Update();

                if (!BLL.DataManager.IsInitialized) return;

                if (!BLL.LanguageManager.Initialize_IsDone)
                {
                    BLL.LanguageManager.Initialize_UpdateCall();
                    return;
                }

                // Each request flag is consumed once. Both start true, so the first ready frame
                // updates bundles and the user, and Refresh_Online_User sets the user flag again.
                if (this._Request_Bundles_UpdateFromServer)
                {
                    this._Request_Bundles_UpdateFromServer = false;
                    BLL.DataManager.Bundles_UpdateFromServer(false);
                }
                if (this._Request_Refresh_Online_User)
                {
                    this._Request_Refresh_Online_User = false;
                    BLL.DataManager.Data_Game_Actions(data =>
                        {
                            if (data != null)
                            {
                                BLL.DataManager.LoggedIn_User = data.LoggedIn_User;
                            }
                            else
                            {
                                BLL.DataManager.LoggedIn_User = null;
                            }
                            return false;
                        });

                    // The label and analytics event use LoggedIn_User as it stands right after the
                    // Data_Game_Actions call.
                    if (BLL.DataManager.LoggedIn_User == null)
                    {
                        this.GA.LogEvent("HasProfile", "False", string.Empty, 0);
                        Signin_Text.text = BLL.LanguageManager.Get_String(BLL.Language_Strings.SignIn_Icon_Text, true, null);
                    }
                    else
                    {
                        this.GA.LogEvent("HasProfile", "True", BLL.DataManager.LoggedIn_User.Text, 0);
                        Signin_Text.text = BLL.DataManager.LoggedIn_User.Text;
                    }
                }

                // Unity also reports the Android back button as Escape.
                if (Input.GetKeyUp(KeyCode.Escape))
                {
                    if (_ActiveMenu != null)
                    {
                        _ActiveMenu.Back_Action();
                    }
                }

                // Takes at most one queued menu per frame, and only after OnGUI has cleared
                // _Load_IsInProgress. So after two Load calls in a row, the first menu is drawn at
                // least once before the second replaces it.
                if (_ActiveMenu_ToSet.Count > 0 && !_Load_IsInProgress)
                {
                    _Load_IsInProgress = true;

                    if (_ActiveMenu != null) _ActiveMenu.OnLeave();

                    _ActiveMenu = _ActiveMenu_ToSet.Dequeue();
                    _ActiveMenu.Start();
                    GA.LogScreen(_ActiveMenu.GetType().Name);

                    // The icon shows only for menus that allow it, only once the first-time key
                    // exists, and for view-only menus only when a user is logged in.
                    if (_ActiveMenu.SignIn_Visible && PlayerPrefs.HasKey(PlayerPrefs_Keys.First_Time.ToString()))
                    {
                        if (_ActiveMenu.SignIn_ViewOnly == false || BLL.DataManager.LoggedIn_User != null)
                        {
                            SignIn_Icon.SetActive(true);
                        }
                        else
                        {
                            SignIn_Icon.SetActive(false);
                        }
                    }
                    else
                    {
                        SignIn_Icon.SetActive(false);
                    }
                }

                if (_ActiveMenu != null) _ActiveMenu.Update();

                // A null time, set by Audio_Play and Audio_Pause, restarts the step timer from
                // now.
                if (_Audio_Volume_TransitionMode_CheckTime_Prev == null)
                    _Audio_Volume_TransitionMode_CheckTime_Prev = Time.time;

                // Volume moves 0.05 per 0.05 s step. A fade-in from 0 reaches the 0.2 cap after
                // four steps (about 0.2 s), and a fade-out from 0.2 takes the same.
                if (Time.time - _Audio_Volume_TransitionMode_CheckTime_Prev.Value >= 0.05f)
                {
                    _Audio_Volume_TransitionMode_CheckTime_Prev = Time.time;

                    switch (_Audio_Volume_TransitionMode)
                    {
                        case VolumeTransitionModes.NoChange:
                            break;
                        case VolumeTransitionModes.Increasing:
                            _Background_Audio.volume += 0.05f;
                            if (_Background_Audio.volume >= 0.2f)
                            {
                                _Background_Audio.volume = 0.2f;
                                _Audio_Volume_TransitionMode = VolumeTransitionModes.NoChange;
                            }
                            break;
                        case VolumeTransitionModes.Decreasing:
                            _Background_Audio.volume -= 0.05f;
                            if (_Background_Audio.volume <= 0)
                            {
                                _Background_Audio.Pause();
                                _Background_Audio.volume = 0;
                                _Audio_Volume_TransitionMode = VolumeTransitionModes.NoChange;

                                // A pending Scene_Load starts only here, after the fade-out.
                                // _IsLeaving then stops all later Update and OnGUI work.
                                if (_Scene_ToLoad != null)
                                {
                                    _IsLeaving = true;

                                    // Loads by the name of the Scene_To_Load value and keeps the
                                    // settings as Scene_Loaded for device code.
                                    UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_Scene_ToLoad.Scene_To_Load.ToString());
                                    _Scene_Loaded = _Scene_ToLoad;

                                    GA.LogScreen(_Scene_ToLoad.GetType().Name);

                                    _Scene_ToLoad = null;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }


                // Runs only while no menu switch is pending. isAskedForFeedback is set only when a
                // report list exists, so a missing list repeats the check next frame.
                if (!this.isAskedForFeedback && !this._Load_IsInProgress && this._ActiveMenu_ToSet.Count == 0)
                {
                    BLL.DataManager.Data_Game_Actions(data =>
                        {
                            if (data != null && data.Feedback_Exceptions != null)
                            {
                                // Prompts only if some report has not been asked about yet. The
                                // body then includes every stored report, and all of them are
                                // marked as asked.
                                if (data.Feedback_Exceptions.Exists(a1 => a1.IsAskedToSend == false))
                                {
                                    string feedback_Subject = string.Format("YourBand Feedback - Platform: {0}, Store: {1}, Version: {2}",
                                        Constants.AppInfo_GetPlatform(),
                                        Constants.AppInfo_GetStore(),
                                        Constants.AppInfo_Version);
                                    List<String> feedback_System = new List<String>();
                                    foreach (var feedback in data.Feedback_Exceptions)
                                    {
                                        feedback_System.Add(string.Format("\r\n*********** EXCEPTION ************\r\nINSERT DATE: {0}\r\nDESCRIPTION:\r\n{1}\r\n**********************************\r\n",
                                            feedback.Insert_Date,
                                            feedback.Description));

                                        feedback.IsAskedToSend = true;
                                    }
                                    String feedback_Body = feedback_System.ToSeperated("\n", false);

                                    // The current menu is captured so both the send button and the
                                    // back action can return to it.
                                    var activeMenu = _ActiveMenu;
                                    var waitMenu = new Menu_Wait
                                    {
                                        Wait_Window_Title = BLL.LanguageManager.Get_String(BLL.Language_Strings.Load_Title_SendError, true, null),
                                        Wait_Visible = true,
                                        Wait_Description = BLL.LanguageManager.Get_String(BLL.Language_Strings.Load_Describe_SendError, true, null),
                                        Wait_Button_Text = BLL.LanguageManager.Get_String(BLL.Language_Strings.Load_Button_Send, true, null),
                                        Wait_Button_Visible = true,
                                        Wait_Button_Action = () =>
                                        {
                                            BLL.DataManager.Data_Game_Actions(data2 =>
                                                    {
                                                        // On send, the reported entries are removed from
                                                        // stored data, the mail is sent, and the captured
                                                        // menu is queued again.
                                                        data2.Feedback_Exceptions.RemoveAll(a1 => data.Feedback_Exceptions.Contains(a1));
                                                        return true;
                                                    });

                                            YourBand.Shared.Mail.Send("feedback@support.example", feedback_Subject, feedback_Body);

                                            if (activeMenu != null)
                                            {
                                                this.Load(activeMenu);
                                            }
                                        }
                                    };
                                    waitMenu.Wait_Back_Action += (s1, e1) =>
                                    {
                                        if (activeMenu != null)
                                        {
                                            this.Load(activeMenu);
                                        }
                                    };
                                    Load(waitMenu);
                                }
                                this.isAskedForFeedback = true;
                            }
                            return true;
                        });
                }
            }
            catch (Exception ex)
            {
                Constants.LogManager.Exceptions_Add(ex);
            }
        }
        void OnGUI()
        {
            GUISkin skin = Instance.Skin_Menu_1;

            if (_IsLeaving) return;

            try
            {
                // Drawing the active menu clears _Load_IsInProgress, which lets Update take the
                // next queued menu.
                if (_ActiveMenu != null)
                {
                    _ActiveMenu.OnGUI();
                    if (_ActiveMenu.Back_Visible)
                    {
                        // A 160 by 160 scaled button in the top-left corner that does the same as
                        // Escape.
                        if (GUI.Button(new Rect(0, 0, 160 * Constants.Scale.x, 160 * Constants.Scale.y),
                                _Texture_Back, skin.button))
                        {
                            _ActiveMenu.Back_Action();
                        }
                    }
                    if (_Load_IsInProgress) _Load_IsInProgress = false;
                }

                Constants.LogManager.OnGUI();
            }
            catch (Exception ex)
            {
                Constants.LogManager.Exceptions_Add(ex);
            }
        }
        #endregion
        #region Methods
        
        /// <summary>
        /// Opens sign-in only from menus that are not view-only, recording the menu to return to.
        /// </summary>
        public void SignIn_Menu()
        {
            if (_ActiveMenu.SignIn_ViewOnly == false)
            {
                Instance.Load(new Menu_SignIn
                {
                    _Menu_Came_From = _ActiveMenu
                });
            }
        }

        private VolumeTransitionModes _Audio_Volume_TransitionMode = VolumeTransitionModes.NoChange;

        /// <summary>
        /// Menus waiting to become active, taken one per frame in Update.
        /// </summary>
        private Queue<BLL.MenuDescriptor> _ActiveMenu_ToSet = new Queue<BLL.MenuDescriptor>();

        private bool _Request_Bundles_UpdateFromServer = true;
        private bool _Request_Refresh_Online_User = true;

        #endregion
        #region Methods - Files

        /// <summary>
        /// Sets only the fade direction and restarts the step timer; Update applies the change and
        /// pauses the source at volume 0.
        /// </summary>
        public void Audio_Pause()
        {
            _Audio_Volume_TransitionMode = VolumeTransitionModes.Decreasing;
            _Audio_Volume_TransitionMode_CheckTime_Prev = null;
        }
        public void Audio_Play()
        {
            // Play is skipped while the source is still playing, so reversing an unfinished
            // fade-out keeps the clip going.
            if (!_Background_Audio.isPlaying) _Background_Audio.Play();

            _Audio_Volume_TransitionMode = VolumeTransitionModes.Increasing;
            _Audio_Volume_TransitionMode_CheckTime_Prev = null;
        }

        #endregion
        #region Methods - Scene

        public BLL.PlaySettings Scene_Loaded { get { return _Scene_Loaded; } }

        private bool _IsLeaving;
        private BLL.PlaySettings _Scene_Loaded, _Scene_ToLoad;

        /// <summary>
        /// The load waits until the fade-out finishes in Update. A second call before then replaces
        /// the pending scene.
        /// </summary>
        public void Scene_Load(BLL.PlaySettings scene)
        {
            _Scene_ToLoad = scene;
            Audio_Pause();
        }

        #endregion
        #region Methods - Menus

        private BLL.MenuDescriptor _ActiveMenu { get; set; }
        private bool _Load_IsInProgress;

        /// <summary>
        /// Queued rather than switched immediately; Update applies queued menus in order.
        /// </summary>
        public void Load(BLL.MenuDescriptor menu)
        {
            _ActiveMenu_ToSet.Enqueue(menu);
        }
        public void Refresh_Online_User()
        {
            this._Request_Refresh_Online_User = true;
        }

        #endregion
        #region Methods - Coroutine

        /// <summary>
        /// Lets code outside this component run a coroutine on it.
        /// </summary>
        public void Start_Coroutine(IEnumerator functionLoad)
        {
            StartCoroutine(functionLoad);
        }

        #endregion
        #region Static Methods & Variables

        public static Main Instance { get; private set; }
        public static Action Start_After { get; set; }
        public static void _InitializeBundle(int deviceId)
        {
            BLL.DataManager.Initialize();
            Bundle_DeviceId = deviceId;
        }

        #endregion
        #region Variables - Files

        /// <summary>
        /// False again at each Start, and set once stored reports have been checked.
        /// </summary>
        private bool isAskedForFeedback = false;
        private AudioSource _Background_Audio;

        /// <summary>
        /// Time of the last fade step; null restarts the timer on the next Update.
        /// </summary>
        private float? _Audio_Volume_TransitionMode_CheckTime_Prev;
        public GameObject SignIn_Icon;
        UnityEngine.UI.Text Signin_Text;

        public WebApiClient ServiceClient { get; set; }

        #endregion
        #region Variables - Skin

        public GUISkin Skin_Menu_1,
            Skin_Menu_2,
            Skin_Menu_SelectSong_List,
            Skin_Menu_SelectSong_Tab,
            Skin_Loading,
            Skin_UnityDefault,
            Skin_HowToPlay,
            Skin_SelectLanguage;

        Texture _Texture_Back;

        #endregion
    }
}
