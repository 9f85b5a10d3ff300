using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace YourBand.Shared
{
	/// <summary>
	/// App-wide helpers: JSON, the device id, app info, the layout scale, web URLs and the shared
	/// log. All members are static.
	/// </summary>
	public class Constants
	{
		#region JSON

		/// <summary>
		/// Newtonsoft JSON text of the value; indented for the data files, compact for the web API.
		/// </summary>
		public static string Json_SerializeObject(object value, bool indented = false)
		{
			return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None);
		}
		public static object Json_DeserializeObject(string json, Type type)
		{
			return JsonConvert.DeserializeObject(json, type);
		}
		public static T Json_DeserializeObject<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		#endregion
		#region Device

		private static string _DeviceUniqueId;

		/// <summary>
		/// Reads the device id from PlayerPrefs, creating and saving a new one on the first run.
		/// </summary>
		public static void DeviceUniqueId_RetreiveOrCreate()
		{
			string key = PlayerPrefs_Keys.DeviceUniqueId.ToString();
			if (!PlayerPrefs.HasKey(key))
			{
				PlayerPrefs.SetString(key, Guid.NewGuid().ToString());
				PlayerPrefs.Save();
			}
			_DeviceUniqueId = PlayerPrefs.GetString(key);
		}
		public static string DeviceUniqueId_Get()
		{
			if (_DeviceUniqueId == null) DeviceUniqueId_RetreiveOrCreate();
			return _DeviceUniqueId;
		}

		/// <summary>
		/// Push registration id given by GCM.
		/// </summary>
		public static string Notification_HandleId { get; set; }
		public static string GCM_InstanceId { get; set; }

		#endregion
		#region AppInfo

		public static string AppInfo_Version { get { return "1.0.0"; } }
		public static bool AppInfo_IsAdvertised()
		{
			return false;
		}
		public static AppInfo_DevicePlatformDevIds AppInfo_GetPlatform()
		{
			return AppInfo_DevicePlatformDevIds.Android;
		}
		public static AppInfo_StoreDevIds AppInfo_GetStore()
		{
			return AppInfo_StoreDevIds.Google;
		}

		#endregion
		#region Layout

		/// <summary>
		/// Screen size over the 1920x1080 layout the menus are drawn in.
		/// </summary>
		public static Vector2 Scale { get; private set; }

		/// <summary>
		/// Recomputes Scale when forced or when the screen size has changed; the scale depends on
		/// the screen only, not on the camera.
		/// </summary>
		public static void Scale_Update(Camera camera = null, bool isForced = true)
		{
			if (isForced || _Scale_ScreenWidth != Screen.width || _Scale_ScreenHeight != Screen.height)
			{
				_Scale_ScreenWidth = Screen.width;
				_Scale_ScreenHeight = Screen.height;
				Scale = new Vector2(Screen.width / 1920f, Screen.height / 1080f);
			}
		}
		private static int _Scale_ScreenWidth, _Scale_ScreenHeight;

		#endregion
		#region Game

		/// <summary>
		/// True when a song is played for its result (started from the song list).
		/// </summary>
		public static bool PlayIsPerfom { get; set; }

		private static BLL.LogManager _LogManager;
		/// <summary>
		/// The shared log, created on first use (its constructor loads a skin, so on the main thread).
		/// </summary>
		public static BLL.LogManager LogManager
		{
			get
			{
				if (_LogManager == null) _LogManager = new BLL.LogManager();
				return _LogManager;
			}
		}

		#endregion
		#region Text & URLs

		public static string Url_Get(WebUrls url)
		{
			switch (url)
			{
				case WebUrls.Facebook:
					return "https://facebook.example/yourband";
				case WebUrls.VideoChannel:
					return "https://video.example/yourband";
				case WebUrls.Email:
					return "mailto:feedback@support.example";
				case WebUrls.Store:
					return "https://store.example/yourband";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Typed text without leading and trailing white space.
		/// </summary>
		public static string String_Fix(string value)
		{
			return value == null ? null : value.Trim();
		}
		public static bool IsEmail(string value)
		{
			return value != null && Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		#endregion
	}
}

namespace Shared
{
	/// <summary>The same Constants under the name the Shared callers use.</summary>
	public class Constants : YourBand.Shared.Constants { }
}
