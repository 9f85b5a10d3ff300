/*
 * Builds the song selection screen with Unity's immediate-mode GUI. Start loads icons and saved
 * preferences and calls _Refresh. _Refresh turns the bundle data, filtered by the chosen
 * nationality tab, into GridRowItem rows in Buy, Download or Perform state, then starts a
 * coroutine that caches thumbnails by bundle id. Update scrolls on touch drag, runs the
 * pull-to-refresh handshake with the refresh icon's Animator, and fades in the tutorial arrow.
 * OnGUI draws the tabs and the sorted rows with their actions: delete, leaderboard, buy, download,
 * intro preview and continue-last-song. The HowToPlay flag, set once in Start, turns most of these
 * features off.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using BLL;
using Shared;
using Skywave.Net;
using Skywave.Threading;
using Skywave.Threading.Tasks;
using Skywave.Linq;
using Skywave.DataStructure;

namespace Menu
{
    /// <summary>
    /// A menu screen driven through the MenuDescriptor overrides Start, Update, OnGUI, Back_Action
    /// and OnLeave; Main.Instance.Load switches between such screens.
    /// </summary>
    public class Menu_SelectSong : BLL.MenuDescriptor
    {
        #region Var(s)

        #region Private
        /// <summary>
        /// Holds the wait screen of the most recent download, so the progress handler can rewrite
        /// its description while bytes arrive.
        /// </summary>
        private Menu_Wait _Menu_Downloading = null;
        /// <summary>
        /// Animator on the refresh icon; Update reads its state names "Base Layer.Refreshing" and
        /// "Base Layer.New State" to drive the server refresh cycle.
        /// </summary>
        private Animator refreshing;
        private Image arrow_image;//initial arrow on menu_ SelectSong

        /// <summary>
        /// True when the First_Time preference key is missing. In that mode only bundle id 1 is
        /// listed, and tabs, refresh, previews, leaderboard, back and continue are all disabled.
        /// </summary>
        private bool HowToPlay;
        private DataItem_Bundle lastSong_Bundle;


        private Texture _T_Loading = null;
        private Texture _T_Demo = null;
        private Texture _T_Delete = null;
        private Texture _T_Pause = null;
        private Texture _T_LeaderBoard = null;
        private Texture _T_TabOn = null;
        private Texture _T_TabOff = null;
        /// <summary>
        /// Selected tab: 0 is the tab labelled international and 2 the Persian one. Refresh_Data
        /// keeps only bundles whose Nationality list contains this number.
        /// </summary>
        private int _Nationality_Number = 0;
        private string _LoggedIn_UserId = null;
        private Texture _Default_Pic = null;
        private Touch touch;
        /// <summary>
        /// Fade progress of the tutorial arrow: elapsed seconds divided by _fadeIn_duration. For
        /// example, 1 second in gives 0.5, so alpha 0.5, and Color.Lerp clamps values above 1 to
        /// full white.
        /// </summary>
        private float _t_change_color = -1;
        private float _fadeIn_duration = 2.0f;
        private float _start_time = Time.time;
        private string _State_Text = null;
        /// <summary>
        /// Set on the first Update. It restarts the fade clock in tutorial mode and otherwise
        /// triggers one extra _Refresh. Because the tutorial branch sets it first, the extra
        /// refresh never runs in tutorial mode.
        /// </summary>
        private bool _firstTime_startTime_changed = false;
        /// <summary>
        /// True while a new server refresh may start. It stays false from the moment a refresh
        /// begins until the animator returns to "New State" and the rows are rebuilt.
        /// </summary>
        bool _Next_Refresh_Allowance = true;
        /// <summary>
        /// Matrix restored after the loading spinner is drawn rotated, so later GUI calls in the
        /// frame are not rotated.
        /// </summary>
        private Matrix4x4 _TimeClock_GUI_DefaultMatrix = GUI.matrix;
        #endregion

        #region Public
        /// <summary>
        /// Unfiltered copy of every bundle, replaced on each Refresh_Data. _Load_Images reads it,
        /// so thumbnails are cached for all nationalities, not just the visible tab.
        /// </summary>
        public List<DataItem_Bundle> _Data_Bundles_All = new List<DataItem_Bundle>();
        public List<GridRowItem> gridRowItems = new List<GridRowItem>();
        /// <summary>
        /// Bundle ids that skip the store balance check and go straight to Download or Perform.
        /// </summary>
        private List<int> bundleIds_Free = new List<int>() { 1, 2, 5, 6 };
        public Vector2 scrollPosition;
        public int selGridInt = -1;
        public GUIContent[] gridItems;
        public Dictionary<int, int> gridItems_BundleId = new Dictionary<int, int>();
        /// <summary>
        /// Thumbnail cache keyed by bundle id. _Load_Images clears and refills it;
        /// Bundle_GetTexture falls back to the default cover for missing ids.
        /// </summary>
        private List<Pair<int, Texture>> image_Loaded = new List<Pair<int, Texture>>();
        /// <summary>
        /// Intro AudioSources keyed by bundle id. _Load_Intro adds to it and reuses an existing
        /// entry instead of fetching again.
        /// </summary>
        private List<Pair<int, AudioSource>> intro_Loaded = new List<Pair<int, AudioSource>>();
        #endregion

        #endregion

        #region MB

        public override void Start()
        {
            base.Start();
            // With no logged-in user the id becomes an empty string; it is later sent as
            // Requester_UserId in the leaderboard request.
            if (DataManager.LoggedIn_User != null)
            {
                _LoggedIn_UserId = DataManager.LoggedIn_User.id;
            }
            else
            {
                _LoggedIn_UserId = string.Empty;
            }
            #region HowToPlay
            // A missing First_Time key switches the screen into tutorial mode and shows the
            // pointing arrow.
            if (!PlayerPrefs.HasKey(PlayerPrefs_Keys.First_Time.ToString()))
            {
                Main.Instance.HowTo_Elements_Arraow.SetActive(true);

                arrow_image = Main.Instance.HowTo_Elements_Arraow.GetComponent<Image>();
                // Position is given in design units (350, 800) multiplied by Constants.Scale, like
                // every other rect in this menu.
                arrow_image.rectTransform.position = new Vector3(350 * Constants.Scale.x, 800 * Constants.Scale.y, 0);
                // Starts fully transparent; Update fades it to white over _fadeIn_duration
                // seconds.
                arrow_image.color = new Color(1f, 1f, 1f, 0f);

                HowToPlay = true;
            }
            else
            {
                HowToPlay = false;
            }
            #endregion

            GameObject.Find("Background").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/Menu_BG_Result");
            _T_Delete = Resources.Load<Texture>("Textures/Delete-icon");
            _T_Demo = Resources.Load<Texture>("Textures/Ear-icon");
            _T_Loading = Resources.Load<Texture>("Textures/loading-icon");
            _T_Pause = Resources.Load<Texture>("Textures/Pause-icon");
            _T_LeaderBoard = Resources.Load<Texture>("Textures/leader-board-icon");

            _T_TabOn = Resources.Load<Texture>("Textures/tab-on");
            _T_TabOff = Resources.Load<Texture>("Textures/tab-off");
            // The refresh icon image is shown only outside the tutorial; OnLeave hides it again.
            if (HowToPlay == false)
            {
                GameObject.Find("refresh-icon").GetComponent<Image>().enabled = true;
            }
            refreshing = GameObject.Find("refresh-icon").GetComponent<Animator>();
            var lastSongBundleId = PlayerPrefs.GetInt(PlayerPrefs_Keys.lastSongId.ToString());

            // This first build runs before _Nationality_Number is read from PlayerPrefs below, so
            // it filters with the default 0. Outside the tutorial, the first Update calls _Refresh
            // again with the saved tab.
            _Refresh();

            _Default_Pic = Resources.Load<Texture>("Textures/Default Cover");
            lastSong_Bundle = null;
            // The last played bundle is looked up once here. The Continue button shows only if
            // that id still exists in the bundle data and the song is downloaded.
            if (PlayerPrefs.GetInt(PlayerPrefs_Keys.lastSongId.ToString()) > 0)
            {
                DataManager.Bundles_Actions((data) =>
                {
                    lastSong_Bundle = data.FirstOrDefault(a1 => a1.Id == PlayerPrefs.GetInt(PlayerPrefs_Keys.lastSongId.ToString()));

                    return false;
                });
            }
            // Without a saved preference the tab stays at 0.
            if (PlayerPrefs.HasKey(PlayerPrefs_Keys.Nationality.ToString()))
            {
                _Nationality_Number = PlayerPrefs.GetInt(PlayerPrefs_Keys.Nationality.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the rows synchronously, then starts the thumbnail loader through Main.Instance,
        /// which clears and refills the image cache over later frames.
        /// </summary>
        private void _Refresh()
        {
            Refresh_Data();
            Main.Instance.Start_Coroutine(_Load_Images());
        }
        /// <summary>
        /// Recomputes every row's state. Examples: a non-free bundle whose store balance is 0, or
        /// whose store is not initialised, gets Buy; with balance 1 and the file downloaded it gets
        /// Perform; free id 2, not downloaded, gets Download. Store exceptions are logged and
        /// treated as not bought.
        /// </summary>
        public void Refresh_Data()
        {
            gridRowItems.Clear();

            List<BLL.DataItem_Bundle> data_Copy = null;
            // data_Copy is assigned inside this callback, and the loop below reads it. That loop
            // depends on Bundles_Actions having run the callback before it returns.
            BLL.DataManager.Bundles_Actions((data) =>
            {
                _Data_Bundles_All = data.ToList();
                data_Copy = data.Where(a1 => a1.Nationality.Contains(_Nationality_Number)).ToList();

                return false;
            });

            if (!HowToPlay)
            {
                foreach (var g in data_Copy)
                {
                    var rowState = GridRowItemStates.Perform;
                    if (!bundleIds_Free.Contains(g.Id))
                    {
                        //Buy Check
                        var isBuyed = false;
                        try
                        {
                            if (DataManager.StoreManager_IsInitialized)
                            {
                                isBuyed = BLL.StoreManager.GetItemBalance(g.Auto_Store_ProductId) > 0;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            isBuyed = false;
                            Constants.LogManager.Exceptions_Add(ex);
                        }

                        if (!isBuyed)
                        {
                            rowState = GridRowItemStates.Buy;
                        }
                        else
                        {
                            if (g.IsDownloaded())
                            {
                                rowState = GridRowItemStates.Perform;
                            }
                            else
                            {
                                rowState = GridRowItemStates.Download;
                            }
                        }
                    }
                    else
                    {
                        if (g.IsDownloaded())
                        {
                            rowState = GridRowItemStates.Perform;
                        }
                        else
                        {
                            rowState = GridRowItemStates.Download;
                        }
                    }

                    gridRowItems.Add(new GridRowItem()
                    {
                        Bundle = g,
                        State = rowState
                    });
                }
            }
            else
            {
                // Tutorial mode lists a single Perform row for bundle id 1, whatever its download
                // state. First throws if no bundle with id 1 passes the nationality filter.
                gridRowItems.Add(new GridRowItem()
                {
                    Bundle = data_Copy.First(a1 => a1.Id == 1),
                    State = GridRowItemStates.Perform
                });
            }
        }

        public override void Update()
        {
            #region Touch
            if (Input.touchCount > 0)
            {
                touch = Input.touches[0];
                if (touch.phase == TouchPhase.Moved)
                {
                    // A finger drag moves the list by three times the touch delta. Unity's touch y
                    // grows upward, so dragging up raises scrollPosition.y.
                    scrollPosition.y += 3 * touch.deltaPosition.y;
                }
            }
            #endregion

            #region Refresh
            if (!HowToPlay)
            {
                // Once the animator has entered Refreshing, a server update starts only once.
                // Clearing "Back Default" keeps the animation spinning, and the allowance flag
                // blocks a second start.
                if (refreshing.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.Refreshing") && _Next_Refresh_Allowance)
                {
                    refreshing.SetBool("Back Default", false);

                    BLL.DataManager.Bundles_UpdateFromServer(false);

                    _Next_Refresh_Allowance = false;
                }

                // When the DataManager reports no refresh in progress, "Back Default" is set so
                // the animator can leave Refreshing.
                if (!BLL.DataManager.Bundles_IsRefreshing)
                {
                    if (refreshing.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.Refreshing") && !refreshing.GetBool("Back Default"))
                    {
                        refreshing.SetBool("Back Default", true);
                    }
                }

                // Back in "New State" after a refresh was started, the rows are rebuilt from the
                // updated data and the next refresh is allowed.
                if (refreshing.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.New State") && !_Next_Refresh_Allowance)
                {
                    _Refresh();
                    _Next_Refresh_Allowance = true;
                }
            }
            #endregion

            #region HowToPlay
            if (HowToPlay)
            {
                // Example: 0.6 s after the clock restart the ratio is 0.3, so the arrow has alpha
                // 0.3.
                _t_change_color = (Time.time - _start_time) / _fadeIn_duration;
                arrow_image.color = Color.Lerp(new Color(1, 1, 1, 0), Color.white, _t_change_color);

                // On the first tutorial frame the clock restarts at the current time, so the fade
                // counts from the first Update.
                if (!_firstTime_startTime_changed)
                {
                    _firstTime_startTime_changed = true;
                    _start_time = Time.time;
                }
        }
            #endregion

            #region First time Refresh
            // Outside the tutorial this runs on the first Update only, rebuilding rows with the
            // nationality loaded at the end of Start.
            if (!_firstTime_startTime_changed)
            {
                _firstTime_startTime_changed = true;
                _Refresh();
            }
            #endregion
        }

        public override void OnGUI()
        {
            var skin_List = Main.Instance.Skin_Menu_SelectSong_List;
            var skin_Tab = Main.Instance.Skin_Menu_SelectSong_Tab;

            #region Skin
            // Font size scales with the smaller scale axis. For example, scale (0.5, 0.75) gives
            // ceil(25 × 0.5) = 13.
            skin_List.button.fontSize = Mathf.CeilToInt(25f * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
            #endregion

            #region Tab(s)
            if (!HowToPlay)
            {
                // The tab background uses the "on" texture only for the active nationality.
                GUI.DrawTexture(new Rect(200 * Constants.Scale.x, 125 * Constants.Scale.y, 340 * Constants.Scale.x, 170 * Constants.Scale.y), _Nationality_Number == 0 ? _T_TabOn : _T_TabOff);
                if (_Nationality_Number == 0)
                {
                    // skin_Tab is shared by both tabs, so its text colour must be set again right
                    // before each button is drawn.
                    skin_Tab.button.normal.textColor = Color.red;
                }
                else
                {
                    skin_Tab.button.normal.textColor = Color.gray;
                }
                if (GUI.Button(new Rect(200 * Constants.Scale.x, 125 * Constants.Scale.y, 340 * Constants.Scale.x, 170 * Constants.Scale.y), BLL.LanguageManager.Get_String(Language_Strings.Menu_SelectSong_Intenational), skin_Tab.button))
                {
                    // Clicking the already active tab does nothing. Otherwise the choice is saved
                    // to PlayerPrefs and the rows are rebuilt.
                    if (_Nationality_Number != 0)
                    {
                        _Nationality_Number = 0;

                        PlayerPrefs.SetInt(PlayerPrefs_Keys.Nationality.ToString(), 0);
                        PlayerPrefs.Save();

                        _Refresh();
                    }
                }

                GUI.DrawTexture(new Rect(540 * Constants.Scale.x, 125 * Constants.Scale.y, 340 * Constants.Scale.x, 170 * Constants.Scale.y), _Nationality_Number == 2 ? _T_TabOn : _T_TabOff);
                if (_Nationality_Number == 2)
                {
                    skin_Tab.button.normal.textColor = Color.red;
                }
                else
                {
                    skin_Tab.button.normal.textColor = Color.gray;
                }
                if (GUI.Button(new Rect(540 * Constants.Scale.x, 125 * Constants.Scale.y, 340 * Constants.Scale.x, 170 * Constants.Scale.y), BLL.LanguageManager.Get_String(Language_Strings.Menu_SelectSong_Persian), skin_Tab.button))
                {
                    if (_Nationality_Number != 2)
                    {
                        _Nationality_Number = 2;
                        PlayerPrefs.SetInt(PlayerPrefs_Keys.Nationality.ToString(), 2);
                        PlayerPrefs.Save();

                        _Refresh();
                    }
                }
            }
            #endregion

            #region  Slider(s)
            if (HowToPlay)
            {
                var skin_Label = Main.Instance.Skin_HowToPlay.label;
                skin_Label.fontSize = Mathf.CeilToInt(BLL.LanguageManager.Get_FontSize(40) * Mathf.Min(Constants.Scale.x, Constants.Scale.y));

                // The tutorial label takes the arrow's current colour, so the text fades in
                // together with the arrow.
                Main.Instance.Skin_HowToPlay.label.normal.textColor = arrow_image.color;
                GUI.Label(new Rect(0, Screen.height / 6, Screen.width, Screen.height), BLL.LanguageManager.Get_String(Language_Strings.HowToPlay_7), Main.Instance.Skin_HowToPlay.label);
            }
            #endregion

            #region Row(s)
            // Content height is rows × 160 scaled units. For example, 5 rows at scale 1 give 800,
            // which is more than the 700-unit view, so the list scrolls.
            scrollPosition = GUI.BeginScrollView(new Rect(50 * Constants.Scale.x, 300 * Constants.Scale.y, 1850 * Constants.Scale.x, 700 * Constants.Scale.y), scrollPosition, new Rect(0f, 0f, 0f, gridRowItems.Count * 160 * Constants.Scale.y), skin_List.horizontalScrollbar, skin_List.verticalScrollbar);
            var iRow = 0;
            // Rows are sorted by the enum's numeric value (Perform 1, Downloading 2, Download 3,
            // Buy 4), then by title. iRow is the sorted position, so a row moves when its state
            // changes, e.g. Download to Downloading moves it up.
            foreach (var gridRowItem in gridRowItems.OrderBy(a1 => (int)a1.State).ThenBy(a1 => a1.Bundle.Text))
            {
                // The enum name is the fallback text; Downloading has no case of its own and shows
                // it unchanged.
                _State_Text = gridRowItem.State.ToString();
                switch (gridRowItem.State)
                {
                    case GridRowItemStates.Perform:
                        _State_Text = string.Empty;
                        break;
                    case GridRowItemStates.Download:
                        _State_Text = BLL.LanguageManager.Get_String(Language_Strings.SelectSong_Download);
                        break;
                    case GridRowItemStates.Downloading:
                        break;
                    case GridRowItemStates.Buy:
                        _State_Text = BLL.LanguageManager.Get_String(Language_Strings.SelectSong_Buy);
                        break;
                    default:
                        break;
                }

                skin_List.label.fontSize = Mathf.CeilToInt(25f * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
                #region Image
                // The thumbnail comes from the cache, or the default cover until _Load_Images has
                // loaded it.
                GUI.DrawTexture(new Rect(0 * Constants.Scale.x, iRow * 160 * Constants.Scale.y, 150 * Constants.Scale.x, 150 * Constants.Scale.y), Bundle_GetTexture(gridRowItem.Bundle.Id));
                #endregion
                if (gridRowItem.State == GridRowItemStates.Perform)
                {
                    skin_List.label.normal.textColor = Color.green;
                    // Bundle id 1 gets no delete button.
                    if (gridRowItem.Bundle.Id != 1)
                    {
                        if (GUI.Button(new Rect(1720 * Constants.Scale.x, (iRow * 160 + 50) * Constants.Scale.y, 60 * Constants.Scale.x, 60 * Constants.Scale.y), _T_Delete, skin_List.button))
                        {
                            // After deleting the high-resolution bundle file, the rows are rebuilt
                            // so the row's state is recomputed.
                            BLL.PathManager.File_Bundle_Delete(gridRowItem.Bundle, BLL.Api.Sound_Resolution.High);
                            _Refresh();
                        }
                    }
                    #region Rank
                    // Rank stays null without a best record, and RankToString then shows "-".
                    long? gridRowItem_Bundle_BestRecord_Rank = null;
                    if (gridRowItem.Bundle.BestRecord != null)
                    {
                        gridRowItem_Bundle_BestRecord_Rank = gridRowItem.Bundle.BestRecord.RankN;
                    }
                    GUI.Label(new Rect(1200 * Constants.Scale.x, iRow * 160 * Constants.Scale.y, 200 * Constants.Scale.x, 150 * Constants.Scale.y), RankToString(gridRowItem_Bundle_BestRecord_Rank), skin_List.label);
                    #endregion
                    #region LeaderBoard
                    // Opens a wait screen whose per-frame update callback saves and fetches the
                    // leaderboard, retrying on a timer before showing it.
                    if (GUI.Button(new Rect(1560 * Constants.Scale.x, (iRow * 160 + 50) * Constants.Scale.y, 100 * Constants.Scale.x, 60 * Constants.Scale.y), _T_LeaderBoard, skin_List.button))
                    {
                        if (!HowToPlay)
                        {
                            Main.Bundle = gridRowItem.Bundle;
                            var bundleId = Main.Bundle.Id;

                            #region Update Result Arrange
                            // Every API attempt adds its pending result here, so several attempts
                            // can be in flight at once.
                            List<TaskRunResult<BLL.Service_API_Leaderboard_Save_Return>> menu_W1_ARR_1 = new List<TaskRunResult<BLL.Service_API_Leaderboard_Save_Return>>();
                            Menu_Wait menu_W1 = new Menu_Wait();
                            menu_W1.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Update);
                            menu_W1.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_UpdateLeaderBoard);
                            var menu_W1_LastTry = 0f;
                            var menu_W1_CountTry = 0;
                            Service_API_Leaderboard_Save_Return menu_W1_OnlineR = null;
                            // The request argument is built once, with a fresh UniqueId and no
                            // BandResult, and reused for every retry.
                            var menuW1_OnlineArg1 = new Service_API_Leaderboard_Save_Arg() { _Key = DataManager._Create(), UniqueId = System.Guid.NewGuid().ToString(), BundleId = bundleId, BandResult = null, Requester_DeviceUniqueId = Constants.DeviceUniqueId_Get(), Requester_UserId = _LoggedIn_UserId };
                            // The update callback has three branches. Once a result exists, it
                            // ranks the local scores and opens the leaderboard. After enough
                            // failed tries, it substitutes an empty online result. Otherwise it
                            // sends a request when due and collects finished ones.
                            menu_W1.Wait_Action_Update += (sw1, ew1) =>
                            {
                                if (menu_W1_OnlineR != null)
                                {
                                    var leaderboardData = new LeaderboardData() { Online = menu_W1_OnlineR.Leaderboard, BackScene = Scene_From.Menu_Select_Song };
                                    var data_Local_All_Items = BLL.DataManager.Leaderboard_Local.Where(a1 => a1.BundleId == bundleId).ToList();
                                    // Takes the best 50 local scores for this bundle, highest
                                    // first.
                                    var data_Local_Take = data_Local_All_Items.OrderByDescending(a1 => a1.Value).Take(50).ToList();
                                    var rowN_v1 = 0;
                                    var rankN_v1 = 0;
                                    var value_v1 = 0d;
                                    // Rows are numbered 1..n and equal values share a rank. For
                                    // values 90, 90, 80 this gives RowN 1, 2, 3 and RankN 1, 1, 3:
                                    // the second 90 keeps rank 1, and 80 jumps to its row number
                                    // 3.
                                    foreach (var loop_Item in data_Local_Take)
                                    {
                                        rowN_v1++;
                                        if (rankN_v1 == 0)
                                        {
                                            rankN_v1++;
                                        }
                                        else
                                        {
                                            if (loop_Item.Value != value_v1)
                                            {
                                                rankN_v1 = rowN_v1;
                                            }
                                        }

                                        loop_Item.RowN = rowN_v1;
                                        loop_Item.RankN = rankN_v1;
                                        value_v1 = loop_Item.Value;
                                    }
                                    leaderboardData.Local = data_Local_Take;
                                    Main.Instance.Load(new Menu_Leaderboard() { Data = leaderboardData });
                                }
                                else if (menu_W1_CountTry > 2 && (menu_W1_ARR_1.Count == 0 || Time.time - menu_W1_LastTry > 7f))
                                {
                                    menu_W1_OnlineR = new Service_API_Leaderboard_Save_Return() { Leaderboard = null };
                                }
                                else
                                {
                                    #region  Invoke
                                    // A try is due on the first frame, when menu_W1_LastTry is
                                    // still 0, and then every 7 seconds.
                                    if (menu_W1_LastTry <= 0 || Time.time - menu_W1_LastTry > 7f)
                                    {
                                        LogManager.Log("Try " + menu_W1_CountTry);
                                        try
                                        {
                                            menu_W1_LastTry = Time.time;
                                            menu_W1_CountTry++;
                                            menu_W1_ARR_1.Add(Main.Instance.ServiceClient.InvokeApi<Service_API_Leaderboard_Save_Return, Service_API_Leaderboard_Save_Arg>("Leaderboard_Save_2", menuW1_OnlineArg1));
                                        }
                                        catch (System.Exception ex)
                                        {
                                            LogManager.Log(ex.ToString());
                                        }
                                    }
                                    #endregion

                                    #region Get Completed
                                    // At most one finished attempt is taken per frame. Failed or
                                    // empty results are dropped, and the next try is left to the
                                    // timer.
                                    var menu_W1_ARR_1_Completed = menu_W1_ARR_1.FirstOrDefault(a1 => a1.IsCompleted);
                                    if (menu_W1_ARR_1_Completed != null)
                                    {
                                        menu_W1_ARR_1.Remove(menu_W1_ARR_1_Completed);
                                        if (menu_W1_ARR_1_Completed.IsSuccess && menu_W1_ARR_1_Completed.Result != null)
                                        {
                                            #region Log
                                            if (menu_W1_ARR_1_Completed.Result.Leaderboard != null)
                                            {
                                                LogManager.Log(menu_W1_ARR_1_Completed.Result.Leaderboard.Select(a1 => string.Format("{0}, {1}, {2}, {3}, {4}", a1.RowN, a1.Text, a1.Value, a1.RankN, a1.PlayedDevices.Select(a2 => a2.DeviceId).ToSeperated(","))).ToSeperated("\n"));
                                            }
                                            #endregion

                                            // Best records from the server are merged into the
                                            // bundle data before the leaderboard opens.
                                            DataManager.Bundles_UpdateBestRecords(menu_W1_ARR_1_Completed.Result.BestRecords);
                                            menu_W1.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_Success);
                                            menu_W1_OnlineR = menu_W1_ARR_1_Completed.Result;
                                        }
                                    }
                                    #endregion
                                }
                            };
                            #endregion
                            Main.Instance.Load(menu_W1);
                        }
                    }
                    #endregion
                }
                else
                {
                    // Rows that cannot be played yet get a grey label.
                    skin_List.label.normal.textColor = Color.gray;
                }
                #region Select Row
                // An invisible button covers the thumbnail and title area of the row, 1400 units
                // wide; its action depends on the row state.
                if (GUI.Button(new Rect(0 * Constants.Scale.x, iRow * 160 * Constants.Scale.y, 1400 * Constants.Scale.x, 150 * Constants.Scale.y), string.Empty, skin_List.button))
                {
                    if (gridRowItem.State == GridRowItemStates.Perform)
                    {
                        // Saves the chosen song so the Continue button can offer it next time.
                        PlayerPrefs.SetInt(PlayerPrefs_Keys.lastSongId.ToString(), gridRowItem.Bundle.Id);
                        PlayerPrefs.Save();

                        Main.Bundle = gridRowItem.Bundle;
                        Main.Instance.Load(new Menu_Devices());

                        Constants.PlayIsPerfom = true;
                    }
                    else if (gridRowItem.State == GridRowItemStates.Buy)
                    {
                        try
                        {
                            // Only the store purchase starts here; the row stays in Buy until a
                            // later Refresh_Data sees a positive balance.
                            BLL.StoreManager.BuyItem(gridRowItem.Bundle.Auto_Store_ProductId);
                        }
                        catch (System.Exception ex)
                        {
                            Constants.LogManager.Exceptions_Add(ex);
                        }
                    }
                    else if (gridRowItem.State == GridRowItemStates.Download)
                    {
                        // Switching to Downloading at once means a second click matches no branch,
                        // and the row moves up in the sort.
                        gridRowItem.State = GridRowItemStates.Downloading;
                        #region Download
                        // The token is shared with the back handler, so leaving the wait screen
                        // marks the download as cancelled.
                        var download_CT = new CancellationToken();
                        _Menu_Downloading = new Menu_Wait();
                        _Menu_Downloading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Download);

                        // Captures this row for the callbacks, which run after the GUI loop has
                        // moved on.
                        var row_item_My = gridRowItem;
                        _Menu_Downloading.Wait_Back_Action += (s1, e1) =>
                        {
                            download_CT.IsCanceled = true;
                        };
                        // The download begins only when the wait screen starts.
                        _Menu_Downloading.Wait_Action_Start += (z1, t1) =>
                        {
                            HttpWebRequestHelper webReq = new HttpWebRequestHelper();
                            // On success the bytes are written to the bundle's local file stream
                            // and the row becomes Perform. On failure the error is logged and the
                            // row goes back to Download. Either way this menu is loaded again.
                            webReq.Download_Completed += (s1, e1) =>
                            {
                                if (e1.IsSuccess)
                                {
                                    byte[] bytes = e1.DownloadedData as byte[];
                                    using (BinaryWriter writer = new BinaryWriter(row_item_My.Bundle.Path_BundleFile_Local_GetStream(false)))
                                    {
                                        writer.Write(bytes);
                                    }

                                    row_item_My.State = GridRowItemStates.Perform;
                                }
                                else
                                {
                                    LogManager.Log(e1.Exception.ToString());
                                    row_item_My.State = GridRowItemStates.Download;
                                }
                                Main.Instance.Load(this);
                            };
                            webReq.Download_ProgressChanged += (s1, e1) =>
                            {
                                // The description shows the percentage with no decimals, e.g. 42.7
                                // becomes "43 %", and is cleared while the percentage is unknown.
                                row_item_My.Download_Progress = webReq.Download_ProgressInPercent;
                                if (!row_item_My.Download_Progress.HasValue)
                                {
                                    _Menu_Downloading.Wait_Description = string.Empty;
                                }
                                else
                                {
                                    _Menu_Downloading.Wait_Description = row_item_My.Download_Progress.Value.ToString("#0") + " %";
                                }
                            };
                            webReq.Download<byte[]>(row_item_My.Bundle.Path_BundleFile_Server_Get(), 2, download_CT);
                        };
                        Main.Instance.Load(_Menu_Downloading);
                        #endregion
                    }
                }
                #endregion

                // The title is drawn after the row button so it appears on top of it.
                GUI.Label(new Rect(200 * Constants.Scale.x, iRow * 160 * Constants.Scale.y, 1200 * Constants.Scale.x, 150 * Constants.Scale.y), gridRowItem.Bundle.Text, skin_List.label);

                #region intro
                if (!HowToPlay)
                {
                    // Preview cycle: ToPlay shows the ear button. A click moves the row to
                    // Download_InProgress and starts the intro loader, which sets Download_Ready.
                    // Ready plays the audio and moves to Playing, and Playing returns to ToPlay
                    // when the clip ends or pause is pressed.
                    if (gridRowItem.PreviewState_IsEqual(PreviewStates.ToPlay))
                    {
                        if (GUI.Button(new Rect(1400 * Constants.Scale.x, (iRow * 160 + 50) * Constants.Scale.y, 70 * Constants.Scale.x, 60 * Constants.Scale.y), _T_Demo, skin_List.button))
                        {
                            _Intro_StopAll();
                            // Called as compare-and-set: the state changes only while it still
                            // equals ToPlay.
                            gridRowItem.PreviewState_IsEqual(PreviewStates.ToPlay, PreviewStates.Download_InProgress);

                            Main.Instance.Start_Coroutine(_Load_Intro(gridRowItem));
                        }
                    }
                    else if (gridRowItem.PreviewState_IsEqual(PreviewStates.Download_InProgress))
                    {
                        var iSize = Mathf.FloorToInt(80 * Constants.Scale.x);
                        var iStartX = Mathf.FloorToInt(1400 * Constants.Scale.x);
                        var iStartY = Mathf.FloorToInt((iRow * 160 + 40) * Constants.Scale.y);
                        var halfSize = Mathf.FloorToInt(iSize / 2);
                        // The spinner turns 100 degrees per second around its centre. At scale 1
                        // it is 80 units wide with pivot offset 40; the matrix is restored right
                        // after drawing.
                        GUIUtility.RotateAroundPivot(Mathf.CeilToInt(100f * Time.time), new Vector2(iStartX + halfSize, iStartY + halfSize));
                        GUI.DrawTexture(new Rect(iStartX, iStartY, iSize, iSize), _T_Loading);
                        GUI.matrix = _TimeClock_GUI_DefaultMatrix;
                    }
                    else if (gridRowItem.PreviewState_IsEqual(PreviewStates.Download_Ready))
                    {
                        // If no AudioSource is cached, the row falls back to ToPlay instead of
                        // Playing.
                        var audio = Bundle_GetIntro(gridRowItem.Bundle.Id);
                        if (audio != null)
                        {
                            _Intro_Play(gridRowItem, true);
                            gridRowItem.PreviewState_IsEqual(PreviewStates.Download_Ready, PreviewStates.Playing);
                        }
                        else
                        {
                            gridRowItem.PreviewState_IsEqual(PreviewStates.Download_Ready, PreviewStates.ToPlay);
                        }
                    }
                    else if (gridRowItem.PreviewState_IsEqual(PreviewStates.Playing))
                    {
                        var audio = Bundle_GetIntro(gridRowItem.Bundle.Id);
                        if (!audio.isPlaying)
                        {
                            // When the clip has finished, background music resumes and the ear
                            // button shows again.
                            Main.Instance.Audio_Play();
                            gridRowItem.PreviewState_IsEqual(PreviewStates.Playing, PreviewStates.ToPlay);
                        }
                        else
                        {
                            if (GUI.Button(new Rect(1400 * Constants.Scale.x, (iRow * 160 + 40) * Constants.Scale.y, 80 * Constants.Scale.x, 80 * Constants.Scale.y), _T_Pause, skin_List.button))
                            {
                                gridRowItem.PreviewState_IsEqual(PreviewStates.Playing, PreviewStates.ToPlay);

                                _Intro_Stop(gridRowItem, true);
                            }
                        }
                    }
                }
                #endregion

                // This label size also passes through the language's font size, unlike the size
                // set above.
                skin_List.label.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(25) * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
                // The state text shares the rect used for rank. Perform rows get empty text, so
                // only their rank is visible.
                GUI.Label(new Rect(1200 * Constants.Scale.x, iRow * 160 * Constants.Scale.y, 200 * Constants.Scale.x, 150 * Constants.Scale.y), _State_Text, skin_List.label);

                iRow++;
            }
            GUI.EndScrollView();
            #endregion

            #region Continue last song button
            // Continue appears only when the bundle found in Start exists, is still downloaded,
            // and the tutorial is off.
            if (lastSong_Bundle != null && lastSong_Bundle.IsDownloaded() && !HowToPlay)
            {
                GUI.DrawTexture(new Rect(400 * Constants.Scale.x, 5 * Constants.Scale.y, 150 * Constants.Scale.x, 150 * Constants.Scale.y), Bundle_GetTexture(PlayerPrefs.GetInt(PlayerPrefs_Keys.lastSongId.ToString())));
                if (GUI.Button(new Rect(400 * Constants.Scale.x, 5 * Constants.Scale.y, 1100 * Constants.Scale.x, 150 * Constants.Scale.y), string.Empty, skin_List.button))
                {
                    Main.Bundle = lastSong_Bundle;
                    Main.Instance.Load(new Menu_Devices());

                    Constants.PlayIsPerfom = true;
                }
                skin_List.label.normal.textColor = Color.green;
                GUI.Label(new Rect(600 * Constants.Scale.x, 5 * Constants.Scale.y, 1500 * Constants.Scale.x, 150 * Constants.Scale.y), lastSong_Bundle.Text, skin_List.label);
            }
            #endregion
        }

        /// <summary>
        /// Ordinal suffix for a rank. Examples: 1 gives "1st", 11 gives "11th", 22 gives "22nd",
        /// 101 gives "101st", 113 gives "113th"; null gives "-".
        /// </summary>
        private string RankToString(long? rank)
        {
            var result = string.Empty;
            if (!rank.HasValue)
            {
                result = "-";
            }
            else
            {
                // 11th, 12th and 13th take "th"; other ranks follow their last digit.
                switch (rank.Value % 100 / 10 == 1 ? 0 : rank.Value % 10)
                {
                    case 1:
                        result = rank + "st";
                        break;
                    case 2:
                        result = rank + "nd";
                        break;
                    case 3:
                        result = rank + "rd";
                        break;
                    default:
                        result = rank + "th";
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// In the tutorial, back does nothing; otherwise it returns to the play mode menu.
        /// </summary>
        public override void Back_Action()
        {
            if (!HowToPlay)
            {
                Main.Instance.Load(new Menu_PlayMode());
            }
        }

        /// <summary>
        /// Hides the tutorial arrow and the refresh icon, stops every intro preview and resumes
        /// background music.
        /// </summary>
        public override void OnLeave()
        {
            base.OnLeave();

            #region HowToPlay
            if (HowToPlay)
            {
                arrow_image.color = new Color(1f, 1f, 1f, 0f);
                Main.Instance.HowTo_Elements_Arraow.SetActive(false);
            }
            #endregion

            GameObject.Find("refresh-icon").GetComponent<Image>().enabled = false;
            _Intro_StopAll();
        }
        #endregion

        #region Loader(s)
        private IEnumerator _Load_Images()
        {
            image_Loaded.Clear();
            var data_All_Copy = _Data_Bundles_All.ToList();
            foreach (var feBundle in data_All_Copy.OrderBy(a1 => a1.Text))
            {
                if (BLL.PathManager.File_Bundle_Exists(feBundle, (int)BLL.PathManagerUrls.Bundles_Thumb))
                {
                    var path = string.Format("file://{0}", BLL.PathManager.File_Bundle_Path(feBundle, (int)BLL.PathManagerUrls.Bundles_Thumb));
                    WWW www1 = null;
                    try
                    {

                        www1 = new WWW(path);
                    }
                    catch (System.Exception ex)
                    {
                        www1 = null;
                        Constants.LogManager.Exceptions_Add(ex);
                        Constants.LogManager.Messages_Add(path);
                    }
                    if (www1 != null)
                    {
                        yield return www1;
                        // Failed loads are skipped, and that bundle keeps the default cover.
                        if (www1.error == null)
                        {
                            image_Loaded.Add(new Pair<int, Texture>(feBundle.Id, www1.texture));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A cached intro goes straight to Download_Ready. Otherwise it fetches the audio into a
        /// new GameObject's AudioSource and caches it. Each transition applies only if the row is
        /// still Download_InProgress, so if _Intro_StopAll reset it meanwhile the state stays
        /// ToPlay, though the audio is still cached.
        /// </summary>
        private IEnumerator _Load_Intro(GridRowItem rowItem)
        {
            BLL.LogManager.Log("Load_Intro 1");
            var itemF1 = intro_Loaded.FirstOrDefault(a1 => a1.Data1 == rowItem.Bundle.Id);
            if (itemF1 == null)
            {
                BLL.LogManager.Log("Load_Intro 2");
                var pathIntro = BLL.PathManager.GetUrl_Bundle(rowItem.Bundle, 3);
                BLL.LogManager.Log("Load_Intro 3: " + pathIntro);

                WWW w2 = new WWW(pathIntro);
                yield return w2;

                if (w2.error == null)
                {
                    BLL.LogManager.Log("Load_Intro 4");
                    AudioSource audio_Source = null;
                    GameObject audio_Object = new GameObject();
                    audio_Source = audio_Object.AddComponent<AudioSource>();
                    audio_Source.clip = w2.audioClip;

                    intro_Loaded.Add(new Pair<int, AudioSource>(rowItem.Bundle.Id, audio_Source));

                    rowItem.PreviewState_IsEqual(PreviewStates.Download_InProgress, PreviewStates.Download_Ready);
                }
                else
                {
                    BLL.LogManager.Log("Load_Intro 8");
                    rowItem.PreviewState_IsEqual(PreviewStates.Download_InProgress, PreviewStates.ToPlay);
                }
            }
            else
            {
                rowItem.PreviewState_IsEqual(PreviewStates.Download_InProgress, PreviewStates.Download_Ready);
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Returns the cached thumbnail for the id, or the default cover.
        /// </summary>
        private Texture Bundle_GetTexture(int bundleId)
        {
            Texture result;
            var exists = image_Loaded.FirstOrDefault(a1 => a1.Data1 == bundleId);
            if (exists == null)
            {
                result = _Default_Pic;
            }
            else
            {
                result = exists.Data2;
            }

            return result;
        }

        /// <summary>
        /// Returns null until _Load_Intro has cached audio for the id.
        /// </summary>
        private AudioSource Bundle_GetIntro(int bundleId)
        {
            AudioSource result = null;
            var exists = intro_Loaded.FirstOrDefault(a1 => a1.Data1 == bundleId);
            if (exists != null)
            {
                result = exists.Data2;
            }

            return result;
        }

        /// <summary>
        /// Resets every row to ToPlay and stops its audio, then resumes background music once for
        /// all rows.
        /// </summary>
        private void _Intro_StopAll()
        {
            foreach (var item in gridRowItems)
            {
                item.PreviewState_Set(PreviewStates.ToPlay);
                _Intro_Stop(item, false);
            }
            Main.Instance.Audio_Play();
        }

        /// <summary>
        /// Stops the row's intro if one is cached, resuming background music first when asked.
        /// </summary>
        private void _Intro_Stop(GridRowItem g, bool changeBackgroundMusic)
        {
            if (changeBackgroundMusic)
            {
                Main.Instance.Audio_Play();
            }
            var audio = Bundle_GetIntro(g.Bundle.Id);
            if (audio != null)
            {
                audio.Stop();
            }
        }

        /// <summary>
        /// Pauses background music when asked, then plays the row's cached intro, if any.
        /// </summary>
        private void _Intro_Play(GridRowItem g, bool changeBackgroundMusic)
        {
            if (changeBackgroundMusic)
            {
                Main.Instance.Audio_Pause();
            }
            var audio = Bundle_GetIntro(g.Bundle.Id);
            if (audio != null)
            {
                audio.Play();
            }
        }
        #endregion

        #region Type(s)
        /// <summary>
        /// One list row: the bundle, its purchase or download state, its download progress and its
        /// preview state.
        /// </summary>
        public class GridRowItem
        {
            /// <summary>
            /// Static, so a single lock guards the preview state of every row.
            /// </summary>
            private static object PreviewState_Lock = new object();

            public GridRowItem()
            {
                PreviewState = PreviewStates.ToPlay;
            }

            public GridRowItemStates State { get; set; }
            public DataItem_Bundle Bundle { get; set; }
            public double? Download_Progress { get; set; }
            private PreviewStates PreviewState { get; set; }

            /// <summary>
            /// Returns true when the preview state equals stateToCheck, and then also sets
            /// stateToSet if given. For example, with state ToPlay, IsEqual(ToPlay,
            /// Download_InProgress) returns true and switches the state; IsEqual(Playing, ToPlay)
            /// returns false and changes nothing.
            /// </summary>
            public bool PreviewState_IsEqual(PreviewStates stateToCheck, PreviewStates? stateToSet = null)
            {
                var result = false;
                lock (PreviewState_Lock)
                {
                    if (PreviewState == stateToCheck)
                    {
                        result = true;
                        if (stateToSet.HasValue)
                        {
                            PreviewState = stateToSet.Value;
                        }
                    }
                }
                return result;
            }

            public void PreviewState_Set(PreviewStates stateToSet)
            {
                lock (PreviewState_Lock)
                {
                    PreviewState = stateToSet;
                }
            }
        }

        /// <summary>
        /// OnGUI sorts rows by these numbers, so Downloading (2) lists between Perform (1) and
        /// Download (3).
        /// </summary>
        public enum GridRowItemStates
        {
            Perform = 1,
            Download = 3,
            Downloading = 2,
            Buy = 4,
        }

        public enum PreviewStates
        {
            ToPlay = 1,
            Download_InProgress = 2,
            Playing = 3,
            Download_Ready = 4,
        }
        #endregion
    }
}
