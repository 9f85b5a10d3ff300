/*
 * Keeps the game's persistent state (the bundle catalogue, the local leaderboard and the Data_Game
 * record) in memory, loads it from files in Initialize and writes it back as JSON. Callers change
 * data only through Data_Game_Actions and Bundles_Actions, which run a callback under the matching
 * lock and queue a save when it returns true. Saves, analytics events and callback work go onto a
 * queue that Update drains each frame, so Initialize must run first, then Start, and Update must
 * be called every frame. Update also polls pending service requests and applies their results when
 * they complete: leaderboard sends, best records and notification registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using Skywave.Net;

using YourBand.Shared;
using Skywave.Threading;
using Skywave.Threading.Tasks;
using System.Globalization;
using Skywave.Linq;
using BLL.ServiceAPI;

namespace BLL
{
    using BLL.ServiceData;

    using Shared;

    public static class DataManager
    {
        #region PRIVATE FIELDS

        /// <summary>
        /// Value of _Time_time when a bundle refresh was queued. The success or failure timing
        /// subtracts it from _Time_time and multiplies by 1000, so a start at 12.5 s and an end at
        /// 14.0 s logs 1500 ms.
        /// </summary>
        private static float _GA_TimeStart_Bundles_UpdateFromServer = 0.0f;
        /// <summary>
        /// Copy of Time.time refreshed in Start and at the top of every Update, so queued actions
        /// and download handlers read the last frame time without calling Time.time themselves.
        /// </summary>
        private static float _Time_time = 0.0f;
        /// <summary>
        /// Guards Data_Game; both Data_Game_Actions and the queued save take it, so a write never
        /// serializes a half-applied change.
        /// </summary>
        private static object Data_Game_Lock = new object();
        private static object _Bundles_Lock = new object();
        /// <summary>
        /// Set when a bundle refresh begins and cleared only once the catalogue download fails or
        /// every thumbnail has been counted; while it is set, Bundles_UpdateFromServer returns at
        /// once.
        /// </summary>
        private static bool _Bundles_IsRefreshing = false;
        private static bool _StoreManager_IsInitialized = false;
        private static bool _IsInitialized = false;
        /// <summary>
        /// Makes the GCM setup in Start run only once, even if Start is called again.
        /// </summary>
        private static bool isNotification_Initialized = false;
        private static object _Update_Actions_Lock = new object();
        /// <summary>
        /// Work deferred to the next Update; any caller adds to it under _Update_Actions_Lock.
        /// </summary>
        private static Queue<Action> _Update_Actions = new Queue<Action>();
        /// <summary>
        /// Set by Initialize and consumed by Start, so StoreManager.Initialize is called once and
        /// only after the OnInitialized handler is attached.
        /// </summary>
        private static bool isStoreManagerNeedInitialize = false;
        /// <summary>
        /// Set after new bundles arrive; Update calls StoreManager.Refresh only after StoreManager
        /// has reported that it is initialized, then clears the flag.
        /// </summary>
        private static bool isStoreManagerNeedRefresh = false;
        /// <summary>
        /// Ensures the registration request is sent once per run, on the first Update that sees a
        /// non-empty handle id.
        /// </summary>
        private static bool isNotification_Registered = false;
        /// <summary>
        /// Null until the first background pass, which makes the first initialized Update start the
        /// pass immediately.
        /// </summary>
        private static DateTime? _Data_Game_BackgroundActions_LastRun = null;
        /// <summary>
        /// In-flight leaderboard sends keyed by the pending argument object, so a send that is
        /// still running is not started again on the next five-minute pass.
        /// </summary>
        private static Dictionary<Service_API_Leaderboard_Save_Arg, TaskRunResult<Service_API_Leaderboard_Save_Return>> _BackgroundActions_InvokeApi_LeaderboardItems = new Dictionary<Service_API_Leaderboard_Save_Arg, TaskRunResult<Service_API_Leaderboard_Save_Return>>();
        /// <summary>
        /// Pending best-records request polled by Update; null when none is outstanding.
        /// </summary>
        private static TaskRunResult<Service_API_Leaderboard_Save_Return> _Bundles_UpdateBestRecords_FromServer_AzureRequestReturn = null;
        /// <summary>
        /// Pending notification registration request polled by Update; null when none is
        /// outstanding.
        /// </summary>
        private static TaskRunResult<Notification_Register_Return> _Notification_Register_ARR = null;

        #endregion

        #region DATA SECTION

        private static Data_Game Data_Game { get; set; }
        /// <summary>
        /// Runs actions against Data_Game under Data_Game_Lock and queues a save when the callback
        /// returns true. Data_Game is read without a null check, so Initialize must have loaded it
        /// first.
        /// </summary>
        public static void Data_Game_Actions(Func<Data_Game, bool> actions)
        {
            bool isChanged = false;
            lock (Data_Game_Lock)
            {
                // Callbacks always see a non-null Feedback_Exceptions list, including for records
                // whose JSON lacked that field.
                if (Data_Game.Feedback_Exceptions == null) Data_Game.Feedback_Exceptions = new List<Feedback_Exception>();
                if (actions != null) isChanged = actions(Data_Game);
            }
            // The save call sits outside the lock because Data_Game_Save only queues the write,
            // and the write takes the lock again when Update runs it.
            if (isChanged) Data_Game_Save();
        }
        public static RegisterOrUpdate_Arg LoggedIn_User { get; set; }

        /// <summary>
        /// Initialize sets this to the saved list or to an empty one; callers must call
        /// Leaderboard_Local_Save for changes to reach the file.
        /// </summary>
        public static List<Service_Data_LeaderboardItem> Leaderboard_Local { get; set; }

        #endregion

        #region BUNDLES SECTION

        private static List<DataItem_Bundle> _Bundles { get; set; }
        /// <summary>
        /// Same pattern as Data_Game_Actions for the bundle list: the callback runs under
        /// _Bundles_Lock, and a save is queued only when it returns true.
        /// </summary>
        public static void Bundles_Actions(Func<List<DataItem_Bundle>, bool> actions)
        {
            bool isChanged = false;
            lock (_Bundles_Lock)
            {
                if (actions != null) isChanged = actions(_Bundles);
            }
            if (isChanged) _Bundles_Save();
        }

        public static bool Bundles_IsRefreshing { get { return _Bundles_IsRefreshing; } }

        #endregion

        #region STORE MANAGER SECTION

        public static bool StoreManager_IsInitialized { get { return _StoreManager_IsInitialized; } set { _StoreManager_IsInitialized = value; } }
        
        #endregion

        #region INITIALIZE SECTION 
        
        public static bool IsInitialized { get { return _IsInitialized; } set { _IsInitialized = value; } }

        /// <summary>
        /// Loads bundles, the local leaderboard and Data_Game in turn; each one falls back to a
        /// default when its file is missing or fails to parse, and any default is queued for
        /// saving. Later calls return at once, and the queued saves run only on an Update after
        /// IsInitialized is set at the end.
        /// </summary>
        public static void Initialize()
        {
            if (IsInitialized) return;
            PathManager.Initialize();
            
            bool isChanged;

            // Check for Bundles Version, file exists
            int bundlesVersion = PlayerPrefs.GetInt(PlayerPrefs_Keys.BundlesVersion.ToString(), 0);
            isChanged = false;
            lock (_Bundles_Lock)
            {
                // A cached file counts only when the version stored in PlayerPrefs equals
                // PathManager.BundlesVersion. Because _Bundles_Save writes that version, a changed
                // BundlesVersion discards the cache and falls back to the built-in resource.
                if (bundlesVersion != PathManager.BundlesVersion || !PathManager.File_Exists(PathManagerFiles.Bundles))
                {
                    _Bundles = null;
                }
                else
                {
                    try
                    {
                        using (StreamReader streamReader = new StreamReader(PathManager.File_GetStream(PathManagerFiles.Bundles, true)))
                        {
                            _Bundles = YourBand.Shared.Constants.Json_DeserializeObject<List<DataItem_Bundle>>(streamReader.ReadToEnd());
                        }
                    }
                    catch (Exception)
                    {
                        // A corrupt or unreadable file is treated the same as a missing one.
                        _Bundles = null;
                    }
                    
                }
                if (_Bundles == null)
                {
                    // Default catalogue from the Resources text asset; saving it also records the
                    // current bundles version, so the next start reads the file instead.
                    _Bundles = YourBand.Shared.Constants.Json_DeserializeObject<List<DataItem_Bundle>>(Resources.Load<TextAsset>("Bundle/Bundles").text);
                
                    isChanged = true;
                }
            }
            if (isChanged) _Bundles_Save();

            // Leaderboard_Local

            isChanged = false;
            if (!PathManager.File_Exists(PathManagerFiles.Leaderboard_Local))
            {
                Leaderboard_Local = null;
            }
            else
            {
                try
                {
                    using (StreamReader streamReader = new StreamReader(PathManager.File_GetStream(PathManagerFiles.Leaderboard_Local, true)))
                    {
                        Leaderboard_Local = YourBand.Shared.Constants.Json_DeserializeObject<List<Service_Data_LeaderboardItem>>(streamReader.ReadToEnd());
                    }
                }
                catch (Exception)
                {
                    Leaderboard_Local = null;
                }
            }
            if (Leaderboard_Local == null)
            {
                // A missing or unreadable leaderboard becomes an empty list, which is saved so the
                // file exists at the next start.
                Leaderboard_Local = new List<Service_Data_LeaderboardItem>();

                isChanged = true;
            }
            if (isChanged) Leaderboard_Local_Save();

            

            // Data Game Actions
            
            isChanged = false;
            lock (Data_Game_Lock)
            {
                #region DEC_29_2015
                if (!PathManager.File_Exists(PathManagerFiles.Data_Game))
                {
                    Data_Game = null;
                }
                else
                {
                    try
                    {
                        using (StreamReader streamReader = new StreamReader(PathManager.File_GetStream(PathManagerFiles.Data_Game, true)))
                        {
                            Data_Game = YourBand.Shared.Constants.Json_DeserializeObject<Data_Game>(streamReader.ReadToEnd());
                        }
                    }
                    catch (Exception)
                    {
                        Data_Game = null;
                    }

                }
                #endregion

                if (Data_Game == null)
                {
                    Data_Game = new Data_Game();
                    // A new record starts with an empty send list, so the background pass in
                    // Update can iterate over it.
                    Data_Game.Leaderboard_Online_ToSend = new List<Service_API_Leaderboard_Save_Arg>();
                    isChanged = true;
                }
            }
            if (isChanged) Data_Game_Save();
            
            
            // StoreManager Initialize
            StoreManager.OnInitialized += (s1, e1) =>
            {
                StoreManager_IsInitialized = true;
            };
            isStoreManagerNeedInitialize = true;

            IsInitialized = true;
        }

        /// <summary>
        /// Records the frame time, sets up GCM once and starts StoreManager if Initialize asked for
        /// it; if Start runs before Initialize, the store is left alone because the flag is not set
        /// yet.
        /// </summary>
        public static void Start()
        {
            _Time_time = Time.time;

            // Notification Initialization
            if (!isNotification_Initialized)
            {
                isNotification_Initialized = true;
                GCM.Initialize();
                GCM.SetMessageCallback((table) =>
                {
                    // The message callback only queues the analytics event, so the event is logged
                    // from Update and not inside the GCM callback.
                    Update_Actions_Add(() =>
                    {
                        if (Menu.Main.Instance != null && Menu.Main.Instance.GA != null) Menu.Main.Instance.GA.LogEvent("Notification", "Received", "Android", 0);
                    });
                });
                GCM.SetRegisteredCallback((registrationId) =>
                {
                    // Storing the handle is enough: Update sees the non-empty handle and sends the
                    // registration request.
                    Constants.Notification_HandleId = registrationId;
                });
                GCM.SetDeleteMessagesCallback((total) =>
                {
                    LogManager.Log("DeleteMessages!!! " + total);
                });
                // An existing registration id is reused; Register is called only when none is
                // stored.
                Constants.Notification_HandleId = GCM.GetRegistrationId();
                if (string.IsNullOrEmpty(Constants.Notification_HandleId))
                {
                    GCM.Register(new string[] { "YOUR_GCM_SENDER_ID" });
                }
            }

            // StoreManager
            if (isStoreManagerNeedInitialize)
            {
                isStoreManagerNeedInitialize = false;
                StoreManager.Initialize();
            }
        }

        /// <summary>
        /// Enqueues work for the next Update; the lock serializes access to the queue between
        /// callers.
        /// </summary>
        public static void Update_Actions_Add(Action a)
        {
            lock (_Update_Actions_Lock)
            {
                _Update_Actions.Enqueue(a);
            }
        }

        /// <summary>
        /// Per-frame driver. It drains the queue, triggers a pending store refresh, sends the
        /// notification registration once, runs the leaderboard resend pass every five minutes and
        /// collects finished service requests. Before Initialize completes, only the time copy is
        /// updated.
        /// </summary>
        public static void Update()
        {
            _Time_time = Time.time;

            if (!IsInitialized) return;

            lock (_Update_Actions_Lock)
            {
                // The lock is held while the actions run. C# locks are re-entrant, so an action
                // that calls Update_Actions_Add on the same thread adds to this queue, and the new
                // action runs in the same loop.
                while (_Update_Actions.Count > 0)
                {
                    _Update_Actions.Dequeue().Invoke();
                }
            }

            // Actions
            if (isStoreManagerNeedRefresh && StoreManager_IsInitialized)
            {
                isStoreManagerNeedRefresh = false;
                StoreManager.Refresh();
            }

            // Notification
            if (!isNotification_Registered && !string.IsNullOrEmpty(Constants.Notification_HandleId))
            {
                isNotification_Registered = true;

                LogManager.Log("Notification -> HandleId: " + Constants.Notification_HandleId);

                // Reads the instance id through the Android Java bridge: it gets the current
                // activity from UnityPlayer, then calls InstanceID.getInstance(activity).getId().
                // The id is sent along with the registration.
                AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");

                AndroidJavaClass instanceClass = new AndroidJavaClass("com.google.android.gms.iid.InstanceID");
                AndroidJavaObject instanceKey = instanceClass.CallStatic<AndroidJavaObject>("getInstance", activity);

                Constants.GCM_InstanceId = instanceKey.Call<string>("getId");

                LogManager.Log("GCM -> InstanceId: " + Constants.GCM_InstanceId);

                _Notification_Register();
                
            }



            // BackgroudActions
            if ((!_Data_Game_BackgroundActions_LastRun.HasValue || DateTime.Now - _Data_Game_BackgroundActions_LastRun.Value > TimeSpan.FromMinutes(5)))
            {
                LogManager.Log("DataManager - Data_Game_BackgroundActions - Start");
                
                Data_Game_Actions((data) =>
                {
                    foreach (var a in data.Leaderboard_Online_ToSend)
                    {
                        try
                        {
                            // Each send gets a fresh _Key from _Create, including a retry of an
                            // item left over from an earlier pass.
                            a._Key = DataManager._Create();
                            // Items whose request is still running are skipped; ContainsKey looks
                            // up the argument object itself.
                            if (!_BackgroundActions_InvokeApi_LeaderboardItems.ContainsKey(a)) _BackgroundActions_InvokeApi_LeaderboardItems.Add(a, Menu.Main.Instance.ServiceClient.InvokeApi<Service_API_Leaderboard_Save_Return, Service_API_Leaderboard_Save_Arg>("Leaderboard_Save_2", a));
                        }
                        catch (Exception e1)
                        {
                            Constants.LogManager.Exceptions_Add(e1);
                        }
                    }
                    // Returning false skips a save, since the only change is _Key, which is
                    // regenerated on every pass.
                    return false;
                });

                _Data_Game_BackgroundActions_LastRun = DateTime.Now;

                LogManager.Log("DataManager - Data_Game_BackgroundActions - End");
                

                
                
            }
            if (_BackgroundActions_InvokeApi_LeaderboardItems.Any(a1 => a1.Value.IsCompleted))
            {
                // Finished requests are copied to a list first, so they can be removed from the
                // dictionary while iterating.
                var AreWithResponses = _BackgroundActions_InvokeApi_LeaderboardItems.Where(a1 => a1.Value.IsCompleted).ToList();
                foreach (var feWithResponse in AreWithResponses)
                {
                    // The entry is removed whether or not the request succeeded. A failed item
                    // stays in Leaderboard_Online_ToSend, so the next five-minute pass sends it
                    // again.
                    _BackgroundActions_InvokeApi_LeaderboardItems.Remove(feWithResponse.Key);
                    if (feWithResponse.Value.IsSuccess && feWithResponse.Value.Result != null)
                    {
                        if (feWithResponse.Value.Result.Leaderboard != null) LogManager.Log(feWithResponse.Value.Result.Leaderboard.Select(a1 => string.Format("{0}, {1}, {2}, {3}, {4}", a1.RowN, a1.Text, a1.Value, a1.RankN, a1.PlayedDevices.ToSeperated(","))).ToSeperated("\n"));
                        Data_Game_Actions((data) =>
                        {
                            // On success the item leaves the pending list, and returning true
                            // saves Data_Game.
                            if (data.Leaderboard_Online_ToSend.Contains(feWithResponse.Key)) data.Leaderboard_Online_ToSend.Remove(feWithResponse.Key);
                            return true;
                        });
                        // The response's best records are merged into the bundles;
                        // Bundles_UpdateBestRecords ignores a null list.
                        Bundles_UpdateBestRecords(feWithResponse.Value.Result.BestRecords);
                    }
                }
            }

            // BestRecord_FromServer_AzureRequestReturn
            var bestRecordsRequest = _Bundles_UpdateBestRecords_FromServer_AzureRequestReturn;
            if (bestRecordsRequest != null && bestRecordsRequest.IsCompleted)
            {
                LogManager.Log(string.Format("Best Records Update Result: {0}", bestRecordsRequest.IsSuccess));
                if (bestRecordsRequest.IsSuccess && bestRecordsRequest.Result != null)
                {
                    if (bestRecordsRequest.Result.BestRecords != null) LogManager.Log(bestRecordsRequest.Result.BestRecords.Select(a1 => string.Format("{0}, {1}, {2}", a1.BundleId, a1.Value, a1.RankN)).ToSeperated("\n"));
                    Bundles_UpdateBestRecords(bestRecordsRequest.Result.BestRecords);
                }
                // Cleared after any completion, so a later _Bundles_UpdateBestRecords_FromServer
                // call can start a new request.
                _Bundles_UpdateBestRecords_FromServer_AzureRequestReturn = null;
            }
            // Notification Register
            var registerRequest = _Notification_Register_ARR;
            if (registerRequest != null)
            {
                if (registerRequest.IsCompleted)
                {
                    LogManager.Log(string.Format("Notif_Register status: {0}", registerRequest.IsSuccess));
                    if (registerRequest.IsSuccess)
                    {
                        if (registerRequest.Result != null)
                        {
                            LogManager.Log(string.Format("Notif_Register RegId: {0}", registerRequest.Result.RegistrationId));
                            // _Bundles_UpdateBestRecords_FromServer does not use this;
                            // _Notification_Register sends the stored id back as
                            // SavedRegistrationId on a later run.
                            PlayerPrefs.SetString(PlayerPrefs_Keys.Notification_RegistrationId.ToString(), registerRequest.Result.RegistrationId);
                            PlayerPrefs.Save();
                        }

                    }
                    // Cleared on completion even after a failure; isNotification_Registered stays
                    // set, so registration is not retried during this run.
                    _Notification_Register_ARR = null;
                }
            }
        }

        #endregion

        #region PRIVATE FUNCTIONS

        #region Data_Game

        /// <summary>
        /// Queues a JSON write of the whole Data_Game. The write takes Data_Game_Lock when Update
        /// runs it, and any exception is caught and dropped.
        /// </summary>
        private static void Data_Game_Save()
        {
            Update_Actions_Add(() =>
            {
                lock (Data_Game_Lock)
                {
                    try
                    {
                        using (StreamWriter streamWriter = new StreamWriter(PathManager.File_GetStream(PathManagerFiles.Data_Game, false)))
                        {
                            streamWriter.Write(YourBand.Shared.Constants.Json_SerializeObject(Data_Game, true));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        #endregion

        #region Leaderboard_Local

        /// <summary>
        /// Queues a JSON write of Leaderboard_Local for the next Update; any exception during the
        /// write is caught and dropped.
        /// </summary>
        public static void Leaderboard_Local_Save()
        {
            Update_Actions_Add(() =>
            {
                try
                {
                    using (StreamWriter streamWriter = new StreamWriter(PathManager.File_GetStream(PathManagerFiles.Leaderboard_Local, false)))
                    {
                        streamWriter.Write(YourBand.Shared.Constants.Json_SerializeObject(Leaderboard_Local, true));
                    }
                }
                catch (Exception)
                {
                }
            });
        }
        #endregion

        #region Bundles
        
        /// <summary>
        /// Queues a JSON write of the bundle list under _Bundles_Lock, then stores
        /// PathManager.BundlesVersion in PlayerPrefs. The version is written only after the file
        /// write succeeds, and that is what lets Initialize accept the cached file.
        /// </summary>
        private static void _Bundles_Save()
        {
            Update_Actions_Add(() =>
            {
                lock (_Bundles_Lock)
                {
                    try
                    {
                        using (StreamWriter streamWriter = new StreamWriter(PathManager.File_GetStream(PathManagerFiles.Bundles, false)))
                        {
                            streamWriter.Write(YourBand.Shared.Constants.Json_SerializeObject(_Bundles, true));
                        }
                        PlayerPrefs.SetInt(PlayerPrefs_Keys.BundlesVersion.ToString(), PathManager.BundlesVersion);
                        PlayerPrefs.Save();
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }
        /// <summary>
        /// Requests best records by sending a save argument with no band result and no bundle id,
        /// and stores the request for Update to poll. It does nothing without a Menu.Main instance,
        /// and it sends a user id only when someone is logged in.
        /// </summary>
        private static void _Bundles_UpdateBestRecords_FromServer()
        {
            if (Menu.Main.Instance == null) return;
            try
            {
                string uid = string.Empty;
                if (LoggedIn_User != null) uid = LoggedIn_User.id;
                _Bundles_UpdateBestRecords_FromServer_AzureRequestReturn = null;
                _Bundles_UpdateBestRecords_FromServer_AzureRequestReturn = Menu.Main.Instance.ServiceClient.InvokeApi<Service_API_Leaderboard_Save_Return, Service_API_Leaderboard_Save_Arg>("Leaderboard_Save_2",
                    new Service_API_Leaderboard_Save_Arg()
                    {
                        BandResult = null,
                        Requester_DeviceUniqueId = Shared.Constants.DeviceUniqueId_Get(),
                        BundleId = null,
                        UniqueId = string.Empty,
                        _Key = DataManager._Create(),
                        Requester_UserId = uid
                    });
            }
            catch (Exception e1)
            {
                LogManager.Log(e1.ToString());
            }
        }

        /// <summary>
        /// Copies each server record onto the bundle with the same Id, using the first match if
        /// several share a BundleId. With records for bundles 3 and 7 but only bundle 7 in the
        /// list, bundle 7 gets its record and 3 is ignored. Bundles with no match keep their old
        /// record, and a save is queued only if something changed.
        /// </summary>
        public static void Bundles_UpdateBestRecords(List<Leaderboard_Record> bestRecords)
        {
            if (bestRecords != null)
            {
                Bundles_Actions((data) =>
                {
                    bool isChanged = false;
                    foreach (var feDataItemBundle in data)
                    {
                        var feBestRecord = bestRecords.FirstOrDefault(a1 => a1.BundleId == feDataItemBundle.Id);
                        if (feBestRecord != null)
                        {
                            feDataItemBundle.BestRecord = feBestRecord;
                            isChanged = true;
                        }
                    }
                    return isChanged;
                });
                
            }
        }

        #endregion

        /// <summary>
        /// Downloads the bundle catalogue, merges it into the local list, then fetches thumbnails
        /// and clears _Bundles_IsRefreshing once all are accounted for. With overwrite, every
        /// thumbnail is downloaded again even if it is already on disk.
        /// </summary>
        public static void Bundles_UpdateFromServer(bool overwrite = false)
        {
            if (_Bundles_IsRefreshing) return;
            // The start time and event are recorded on the next Update, so the logged duration is
            // measured from that frame.
            Update_Actions_Add(() =>
            {
                if (Menu.Main.Instance != null && Menu.Main.Instance.GA != null)
                {
                    _GA_TimeStart_Bundles_UpdateFromServer = _Time_time;
                    Menu.Main.Instance.GA.LogEvent("DataManager", "Bundles_UpdateFromServer", "Start", 0L);
                }
            });
            _Bundles_IsRefreshing = true;
            LogManager.Log("BLL.DataManager -> Bundles_UpdateFromServer: Start");

            HttpWebRequestHelper httpRequestHelperBundles = new HttpWebRequestHelper();
            httpRequestHelperBundles.Download_Completed += (s1, e1) =>
                {
                    LogManager.Log("BLL.DataManager -> Bundles_UpdateFromServer: Called Download_Completed");
                    if (e1.IsSuccess)
                    {
                        MemoryStream msBundlesContent = e1.DownloadedData as MemoryStream;
                        StreamReader sr = new StreamReader(msBundlesContent);
                        List<DataItem_Bundle> bundles_New = YourBand.Shared.Constants.Json_DeserializeObject<List<DataItem_Bundle>>(sr.ReadToEnd());
                        Bundles_Actions((data) =>
                        {
                            foreach (var feBundle_New in bundles_New)
                            {
                                var feDataItem = data.FirstOrDefault(a1 => a1.Id == feBundle_New.Id);
                                if (feDataItem != null)
                                {
                                    // Local per-bundle data from the matching old entry is copied
                                    // into the new item with CopyDataFrom before the list is
                                    // replaced. New bundles with no old match start fresh, and old
                                    // bundles missing from the download are dropped.
                                    feBundle_New.CopyDataFrom(feDataItem);
                                }
                            }
                            data.Clear();
                            data.AddRange(bundles_New);
                            LogManager.Log("BLL.DataManager -> Bundles_UpdateFromServer: Bundles count: " + bundles_New.Count);
                            return true;
                        });
                        // Best records are requested after the merge, so the response is applied
                        // to the new items.
                        _Bundles_UpdateBestRecords_FromServer();
                        msBundlesContent.Dispose();
                        // Update refreshes the store once StoreManager is ready.
                        isStoreManagerNeedRefresh = true;

                        Update_Actions_Add(() =>
                        {
                            if (Menu.Main.Instance != null && Menu.Main.Instance.GA != null)
                            {
                                Menu.Main.Instance.GA.LogTiming("DataManager", (long)((_Time_time - _GA_TimeStart_Bundles_UpdateFromServer) * 1000.0f), "Bundles_UpdateFromServer", "Success");
                                Menu.Main.Instance.GA.LogEvent("DataManager", "Bundles_UpdateFromServer", "Success", 0L);
                            }
                        });

                        // Counts finished thumbnails, skipped ones included. With 3 bundles and 2
                        // thumbnails already on disk, the loop counts 2 and starts one download,
                        // whose handler raises the count to 3 and ends the refresh. With an empty
                        // list, or with every thumbnail present, the check after the loop ends the
                        // refresh.
                        int bundles_Thumbs_Completed = 0;
                        foreach (var feBundle in bundles_New)
                        {
                            if (overwrite || !PathManager.File_Bundle_Exists(feBundle, (int)PathManagerUrls.Bundles_Thumb))
                            {
                                LogManager.Log("BLL.DataManager -> Bundles_UpdateFromServer: Thumb Start: " + PathManager.GetUrl_Bundle(feBundle, (int)PathManagerUrls.Bundles_Thumb));
                                HttpWebRequestHelper httpRequestHelperThumb = new HttpWebRequestHelper();
                                httpRequestHelperThumb.Download_Completed += (s2, e2) =>
                                {
                                    // Failed downloads are counted too, so one failed thumbnail
                                    // does not leave the refresh flag set.
                                    bundles_Thumbs_Completed++;
                                    if (e2.IsSuccess)
                                    {
                                        MemoryStream msThumbContent = e2.DownloadedData as MemoryStream;
                                        // The downloaded bytes are written to this bundle's
                                        // thumbnail file, replacing any earlier copy when
                                        // overwrite forced the download.
                                        using (BinaryWriter b = new BinaryWriter(PathManager.File_Bundle_GetStream(feBundle, (int)PathManagerUrls.Bundles_Thumb, false)))
                                        {
                                            byte[] bytes = msThumbContent.ToArray();
                                            b.Write(bytes, 0, bytes.Length);
                                        }
                                        msThumbContent.Dispose();
                                        LogManager.Log("BLL.DataManager -> Bundles_UpdateFromServer: Thumb Success: " + feBundle.Id);
                                    }
                                    else
                                    {
                                        LogManager.Log("BLL.DataManager -> Bundles_UpdateFromServer: Thumb Failed: " + feBundle.Id + "\n" + e2.Exception);
                                    }
                                    if (bundles_Thumbs_Completed >= bundles_New.Count)
                                    {
                                        _Bundles_IsRefreshing = false;
                                        LogManager.Log("BLL.DataManager -> Bundles_UpdateFromServer: Completed " + bundles_Thumbs_Completed);
                                    }
                                };
                                httpRequestHelperThumb.Download<MemoryStream>(PathManager.GetUrl_Bundle(feBundle, (int)PathManagerUrls.Bundles_Thumb), 1, null);
                            }
                            else
                            {
                                bundles_Thumbs_Completed++;
                            }
                        }
                        if (bundles_Thumbs_Completed >= bundles_New.Count)
                        {
                            _Bundles_IsRefreshing = false;
                            LogManager.Log("BLL.DataManager -> Bundles_UpdateFromServer: Completed " + bundles_Thumbs_Completed);
                        }
                    }
                    else
                    {
                        // On failure only analytics and the log are updated; the existing bundle
                        // list is kept as it was.
                        Update_Actions_Add(() =>
                        {
                            if (Menu.Main.Instance != null && Menu.Main.Instance.GA != null)
                            {
                                Menu.Main.Instance.GA.LogTiming("DataManager", (long)((_Time_time - _GA_TimeStart_Bundles_UpdateFromServer) * 1000.0f), "Bundles_UpdateFromServer", "Failure");
                                Menu.Main.Instance.GA.LogEvent("DataManager", "Bundles_UpdateFromServer", "Failure", 0L);
                            }
                        });
                        LogManager.Log("BLL.DataManager -> Bundles_UpdateFromServer: Failed\n" + e1.Exception);
                        _Bundles_IsRefreshing = false;
                    }
                };
            httpRequestHelperBundles.Download<MemoryStream>(PathManager.GetUrl(PathManagerUrls.Bundles), 2, null);
        }

        #endregion

        #region PUBLIC FUNCTIONS

        /// <summary>
        /// Builds the _Key string attached to every service request. It formats UTC now as 18
        /// digits (four fraction digits, year, month, day, hour, minute, second). It then reorders
        /// them into 24 digits: the first 8, the two digits of m, the month, the platform and store
        /// numbers as two digits each, then day through seconds.
        /// </summary>
        internal static string _Create()
        {
            string r = string.Empty;

            string m = ((Constants.AppInfo_IsAdvertised()) ? "13" : "29");
            string f = DateTime.UtcNow.ToString("ffffyyyyMMddHHmmss", CultureInfo.InvariantCulture);
            f = string.Format("{0}{1}{2}{3}{4}{5}", f.Substring(0, 8), m, f.Substring(8, 2), ((int)Constants.AppInfo_GetPlatform()).ToString("00"), ((int)Constants.AppInfo_GetStore()).ToString("00"), f.Substring(10));

            // The digits are reversed and each is XOR-ed with 15, so every byte lies between 6
            // (digit 9) and 15 (digit 0); for example, 3 becomes 12. A platform or store value
            // above 99 adds digits, and a negative one adds a '-' that int.Parse rejects with an
            // exception.
            IEnumerable<char> c = f.ToCharArray().Reverse();
            byte[] v = c.Select(q => (byte)(int.Parse(q.ToString()) ^ 15)).ToArray();

            // The 24 bytes encode to 32 Base64 characters with no padding, and the two
            // 16-character halves are then swapped.
            r = Convert.ToBase64String(v);
            string result = r.Substring(r.Length / 2) + r.Substring(0, r.Length / 2);

            r = result;
            return r;
        }


        /// <summary>
        /// Sends the device id, the GCM handle and instance id, the registration id saved on an
        /// earlier run and the logged-in user id, if any; Update polls the returned request.
        /// Menu.Main.Instance is used without a null check, so it must exist when this runs.
        /// </summary>
        private static void _Notification_Register()
        {
            string uniqueId = Shared.Constants.DeviceUniqueId_Get();
            string saved_RegistrationId = PlayerPrefs.GetString(PlayerPrefs_Keys.Notification_RegistrationId.ToString());
            
            var loggedInUser = DataManager.LoggedIn_User;
            _Notification_Register_ARR = Menu.Main.Instance.ServiceClient.InvokeApi<Notification_Register_Return, Notification_Register_Arg>("Notification_Register", 
                new Notification_Register_Arg()
                {
                    _Key = DataManager._Create(),
                    DeviceId = uniqueId,
                    Handle = Constants.Notification_HandleId,
                    GCM_InstanceID = Constants.GCM_InstanceId,
                    SavedRegistrationId = saved_RegistrationId,
                    UserId = ((loggedInUser == null) ? string.Empty : loggedInUser.id)
                });
        }

        #endregion
    }
}
