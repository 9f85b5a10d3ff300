/*
 * Describes a song bundle with its devices, play settings, duration and best record, and manages
 * loading its Unity AssetBundle. Only one loaded bundle is held at a time, in a static slot shared
 * by every instance and tagged with the bundle id. Bundles whose id is in the built-in list are
 * read from Resources and skip file loading. The expected order is IsDownloaded, then
 * Loading_Start, then polling Loading_IsFinished until it returns true, then
 * Loading_CheckHealthyLoad. After that LoadAsset can read assets, and Unload releases the shared
 * slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Skywave.DataStructure;
using UnityEngine;

namespace BLL
{
    [DataContract]
    public class DataItem_Bundle
    {
        [DataMember]
        public Int32 Id { get; set; }

        [DataMember]
        public String Text { get; set; }

        [DataMember]
        public List<DataItem_BundleDevice> Devices { get; set; }

        [DataMember]
        public List<String> Path_AlwaysPlay_MusicClips { get; set; }

        [DataMember]
        public List<DataItem_BundlePlaySetting> PlaySettings { get; set; }
        /// <summary>
        /// Продолжительность трека в милисекундах
        /// </summary>
        [DataMember]
        public Int32 Duration { get; set; }

        [DataMember]
        public List<Int32> Nationality { get; set; }

        [DataMember]
        public BLL.ServiceAPI.Leaderboard_Record BestRecord { get; set; }

        /// <summary>
        /// Formats the id into a store product id; for example, Id 12 gives "song_12".
        /// </summary>
        public String Auto_Store_ProductId
        {
            get
            {
                var result = String.Empty;
                result += "song_{0}";
                return String.Format(result, this.Id);
            }
        }

        #region AssetBundle
        /// <summary>
        /// Pairs a bundle id with its loaded AssetBundle; because it is static, loading any bundle
        /// replaces the one held for another.
        /// </summary>
        private static Skywave.DataStructure.Pair<Int32, AssetBundle> _AssetBundle = null;
        private static List<Int32> _IsInResources_List = null;
        /// <summary>
        /// The list is created lazily on the first call and holds only id 1, so only that bundle is
        /// treated as built in.
        /// </summary>
        private Boolean _IsInResources()
        {
            if (_IsInResources_List == null)
            {
                _IsInResources_List = new List<Int32>() { 1 };
            }

            return
                _IsInResources_List.Contains(this.Id);
        }

        /// <summary>
        /// Built-in bundles count as downloaded without a disk check; all others depend on the
        /// high-resolution local file existing.
        /// </summary>
        public Boolean IsDownloaded()
        {
            if (this._IsInResources())
            {
                return
                    true;
            }

            return
                this.Path_BundleFile_Local_Exists();
        }

        public Boolean Path_BundleFile_Local_Exists()
        {
            return
                BLL.PathManager.File_Bundle_Exists(this, Api.Sound_Resolution.High);
        }

        public System.IO.Stream Path_BundleFile_Local_GetStream(Boolean isForRead)
        {
            return
                BLL.PathManager.File_Bundle_GetStream(this, Api.Sound_Resolution.High, isForRead: isForRead);
        }

        public String Path_BundleFile_Server_Get()
        {
            return
                BLL.PathManager.GetUrl_Bundle(this, Api.Sound_Resolution.High);
        }

        /// <summary>
        /// Per-instance load state; the request field keeps the pending LoadFromMemoryAsync call
        /// between polls.
        /// </summary>
        private Boolean _Loading_IsFinished = false;
        private AssetBundleCreateRequest _Loading_CreateBundleR = null;
        /// <summary>
        /// Проверяет, загружен ли этот трек.
        /// Вызывает AssetBundle.Unload();
        /// Вызывать после IsDownloaded();
        /// </summary>
        public void Loading_Start()
        {
            // Resetting the flag makes a restarted load go through polling again.
            this._Loading_IsFinished = false;

            if (this._IsInResources())
            {// Данные и так находятся в памяти
                this._Loading_IsFinished = true;
            }
            else if (this.IsDownloaded())
            {
                if (_AssetBundle != null)
                {// В памяти находится другой трек
                    if (_AssetBundle.Data1 != this.Id)
                    {// Удаляем ассет
                        try
                        {
                            _AssetBundle.Data2.Unload(true);
                        }
                        catch (Exception e)
                        {
                        }
                    }

                    // The slot is cleared whether or not the ids match, so the next
                    // Loading_IsFinished call reads the file afresh.
                    _AssetBundle = null;
                }


                if (_AssetBundle == null)
                {// Данных о ассете нет в памяти (они были удалены при необходимости)
                    this._Loading_IsFinished = false;
                    this._Loading_CreateBundleR = null;
                }
            }
            else
            {
                // Throws for a bundle that is neither built in nor on disk, so callers must check
                // IsDownloaded first.
                throw new ArgumentException("Not downloaded");
            }
        }

        /// <summary>
        /// Проверяет, загружен ли этот трек.
        /// Вызывает AssetBundle.LoadFromMemoryAsync(bundleBytes);
        /// Вызывать после Loading_Start();
        /// </summary>
        /// <returns>Завершена ли загрузка ассета?</returns>
        public Boolean Loading_IsFinished()
        {
            if (this._Loading_IsFinished == false)
            {
                // On the first poll the whole local file is read into a byte array and an async
                // load is started; this call still returns false.
                if (this._Loading_CreateBundleR == null)
                {// Запускаем заргузку ассета
                    using (var reader = new System.IO.BinaryReader(this.Path_BundleFile_Local_GetStream(true)))
                    {// Load the AssetBundle into memory
                        Byte[] bundleBytes = new Byte[reader.BaseStream.Length];
                        reader.Read(bundleBytes, 0, (Int32)reader.BaseStream.Length);

                        this._Loading_CreateBundleR = AssetBundle.LoadFromMemoryAsync(bundleBytes);
                    }
                }
                else
                {// Заргузка ассета запущена
                    // Later polls publish the bundle into the shared slot once the request
                    // completes. Its assetBundle can be null, which Loading_CheckHealthyLoad
                    // detects.
                    if (this._Loading_CreateBundleR.isDone)
                    {// Конец загрузки ассета
                        _AssetBundle = new Pair<Int32, AssetBundle>(this.Id, this._Loading_CreateBundleR.assetBundle);

                        // Помечаем загрузку завершенной
                        this._Loading_IsFinished = true;
                    }
                }
            }

            return
                this._Loading_IsFinished;
        }

        /// <summary>
        /// Проверяет, загружен ли этот трек.
        /// Вызывать после Loading_IsFinished();
        /// </summary>
        /// <returns>Был ли ассет загружен или нет?</returns>
        public Boolean Loading_CheckHealthyLoad()
        {
            Boolean result = false;

            try
            {
                // Counts as healthy if the bundle is built in, or if the shared slot holds a
                // non-null bundle.
                if (_IsInResources() == true || (_AssetBundle != null && _AssetBundle.Data2 != null))
                {// В памяти уже находится или успешно загружен ассет
                    result =
                        true;
                }

                // On a failed load the local file is deleted, so IsDownloaded turns false and the
                // bundle has to be fetched again.
                if (result == false && this._IsInResources() == false)
                {// Нет данных о ассете или ассет не загрузился
                    this.Unload();
                    BLL.PathManager.File_Bundle_Delete(this, Api.Sound_Resolution.High);
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and the method returns false.
                Shared.Constants.LogManager.Exceptions_Add(e);
            }

            return
                result;
        }

        public T LoadAsset<T>(String path_Asset) where T : UnityEngine.Object
        {
            try
            {
                // Built-in assets come from Resources; for example, Id 1 with "clip" loads
                // "Bundle/1/clip".
                if (this._IsInResources())
                {
                    return
                        Resources.Load<T>(String.Format("Bundle/{0}/{1}", this.Id, path_Asset));
                }

                // Other bundles read from the shared slot by asset name; any exception, including
                // an empty slot, yields null.
                return
                    _AssetBundle.Data2.LoadAsset<T>(String.Format("{0}", path_Asset));
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public void Unload()
        {
            // Built-in bundles are never unloaded. Otherwise whatever bundle fills the shared slot
            // is unloaded together with its loaded objects, and the slot is cleared. An empty slot
            // throws inside the try and is ignored.
            if (this._IsInResources() == false)
            {
                try
                {
                    _AssetBundle.Data2.Unload(true);
                    _AssetBundle = null;
                }
                catch (Exception e)
                {
                    //Інформації більше немає в оперативній памяті
                }
            }
        }
        #endregion

        public void CopyDataFrom(DataItem_Bundle copyFrom)
        {
            // Only the best record is copied; every other field keeps this instance's values.
            this.BestRecord = copyFrom.BestRecord;
        }
    }
}
