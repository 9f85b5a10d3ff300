using System;
using UnityEngine;

namespace BLL
{
	/// <summary>
	/// Texts of the selected language pack (1 English, 2 Persian). The pack is loaded from
	/// Resources; the user's choice is kept in PlayerPrefs.
	/// </summary>
	public static class LanguageManager
	{
		private const int LanguageId_Default = 1;
		/// <summary>
		/// PlayerPrefs key of the language chosen by the user.
		/// </summary>
		private static readonly string PlayerPrefs_Key_LanguageId = PlayerPrefs_Keys.LanguageId.ToString();

		private static LanguagePack _LanguagePack_Current = null;

		#region Initialize
		public static bool Initialize_IsDone { get; private set; }

		public static void Initialize_Start()
		{
			Initialize_IsDone = false;
		}

		/// <summary>
		/// Called each frame until Initialize_IsDone; loads the selected pack, or the default one
		/// while the user has not chosen.
		/// </summary>
		public static void Initialize_UpdateCall()
		{
			_LanguagePack_Load(LanguageId_SelectedByUser ?? LanguageId_Default);
			Initialize_IsDone = true;
		}
		#endregion

		/// <summary>
		/// null until the user picks a language. Setting it stores the choice and loads that pack.
		/// </summary>
		public static int? LanguageId_SelectedByUser
		{
			get
			{
				if (!PlayerPrefs.HasKey(PlayerPrefs_Key_LanguageId)) return null;
				return PlayerPrefs.GetInt(PlayerPrefs_Key_LanguageId);
			}
			set
			{
				if (value == null)
				{
					PlayerPrefs.DeleteKey(PlayerPrefs_Key_LanguageId);
				}
				else
				{
					PlayerPrefs.SetInt(PlayerPrefs_Key_LanguageId, value.Value);
				}
				PlayerPrefs.Save();
				_LanguagePack_Load(value ?? LanguageId_Default);
			}
		}

		public static LanguagePack LanguagePack_Current
		{
			get
			{
				if (_LanguagePack_Current == null)
				{
					_LanguagePack_Load(LanguageId_SelectedByUser ?? LanguageId_Default);
				}
				return _LanguagePack_Current;
			}
		}

		/// <summary>
		/// An unknown id falls back to the default pack.
		/// </summary>
		private static void _LanguagePack_Load(int id)
		{
			TextAsset ta = Resources.Load<TextAsset>(String.Format("LanguagePacks/{0}/LanguagePack", id));
			if (ta == null && id != LanguageId_Default)
			{
				ta = Resources.Load<TextAsset>(String.Format("LanguagePacks/{0}/LanguagePack", LanguageId_Default));
			}
			_LanguagePack_Current = YourBand.Shared.Constants.Json_DeserializeObject<LanguagePack>(ta.text);
		}

		/// <summary>
		/// The text of key in the current pack (the key name when the pack lacks it). args, when
		/// given, fill {0}, {1}...; without args the text is returned unformatted, so callers may
		/// format it themselves.
		/// </summary>
		public static string Get_String(Language_Strings key, bool convert = true, params object[] args)
		{
			string text;
			var strings = LanguagePack_Current.Strings;
			if (strings == null || !strings.TryGetValue(key.ToString(), out text))
			{
				text = key.ToString();
			}
			if (args != null && args.Length > 0)
			{
				text = String.Format(text, args);
			}
			return convert ? Convert(text) : text;
		}

		/// <summary>
		/// Font size for the current language: the base size times the pack's factor.
		/// </summary>
		public static float Get_FontSize(int size)
		{
			float factor = LanguagePack_Current.FontSize_Factor;
			return size * (factor > 0 ? factor : 1f);
		}

		/// <summary>
		/// Right-to-left shaping of Persian text for display. Text is kept in logical order here,
		/// as the text output shows it as is.
		/// </summary>
		public static string Convert(string text)
		{
			return text;
		}
	}
}
