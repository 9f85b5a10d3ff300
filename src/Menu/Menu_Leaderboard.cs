/*
 * Shows a leaderboard screen with a local tab and, when online data exists, a global tab. Start
 * builds the local list from Data.Local plus, for a logged-in user, the online entries that user
 * played on; it sorts them by Value, copies them and numbers them. The global list is the online
 * entries ordered by RowN. Update scrolls on a touch drag, and OnGUI switches tabs by setting
 * Online_Board_Visible and no_of_rows, which sizes the scroll area. Back_Action returns to the
 * device menu or to song selection, depending on Data.BackScene.
 */
using System;
using System.Linq;
using BLL;
using Shared;
using Skywave.Linq;
using UnityEngine;

namespace Menu
{
	public class Menu_Leaderboard : MenuDescriptor
	{
		/// <summary>
		/// Must be assigned before Start runs; Start, OnGUI and Back_Action all read it without a
		/// null check.
		/// </summary>
		public LeaderboardData Data { get; set; }
		int no_of_rows; 
		/// <summary>
		/// Works out to 0 at any scale, so the music-line textures are drawn at the top edge of
		/// each row.
		/// </summary>
		int dpi_balance_note_line = Mathf.FloorToInt(0 * Constants.Scale.y); 
		Vector2 scrollPosition;
		/// <summary>
		/// Sorted and renumbered copies, rebuilt in Start; OnGUI also uses it to find which global
		/// rows to highlight.
		/// </summary>
		Service_Data_LeaderboardItem[] Items_local;
    	/// <summary>
    	/// Stays null when Data.Online is null; OnGUI only lets the global tab open in that case,
    	/// so it is never drawn while null.
    	/// </summary>
    	Service_Data_LeaderboardItem[] Items_global;

		public override bool SignIn_Visible
		{
			get{ return false; }
		}
		public override bool SignIn_ViewOnly
		{
			get{ return true; }
		}

		bool Online_Board_Visible;
		Texture tab_On;
        Texture tab_Off;
        Texture _Texture_MusicLine;
		BLL.ServiceAPI.RegisterOrUpdate_Arg _LoggedIn_User; 
		public override void Start ()
		{
			base.Start ();

			LogManager.Log (YourBand.Shared.Constants.Json_SerializeObject (Data, true));
			GameObject.Find ("Background").GetComponent<SpriteRenderer> ().sprite = Resources.Load<Sprite> ("Textures/Menu_BG_LeaderBoard");

			_LoggedIn_User = DataManager.LoggedIn_User;

			if (_LoggedIn_User != null && Data.Online != null)
			{
				// Union drops entries that are equal under the item type's equality, so an entry
				// in both sources is listed once. Online entries count only if one of their played
				// devices has the logged-in user's Text.
				Items_local = Data.Local.Union (Data.Online.Where(a1 => a1.PlayedDevices.Exists(a2 => a2.User_Text == _LoggedIn_User.Text))).OrderByDescending (l1 => l1.Value).ToArray();
			}
			else
			{
				Items_local = Data.Local.OrderByDescending (l1 => l1.Value).ToArray();
			}

			// The JSON round trip makes new objects. Renumbering them below then leaves the
			// originals in Data untouched, including the online items that Items_global shares.
			Items_local = YourBand.Shared.Constants.Json_DeserializeObject<Service_Data_LeaderboardItem[]>(YourBand.Shared.Constants.Json_SerializeObject(Items_local, true));
			for(int i = 0; i < Items_local.Length; i++)
			{
				// Rank is the position after the descending sort, so Values 900, 900, 500 get
				// ranks 1, 2, 3; ties are not shared.
				Items_local [i].RowN = i + 1;
				Items_local [i].RankN = i + 1;
			}

			Main.Instance.GA.LogEvent("Leaderboard", "Local", "Count", Items_local.Length);

			if(Data.Online != null)
			{
				Main.Instance.GA.LogEvent("Leaderboard", "Online", "Count", Data.Online.Count);
				// Uses the RowN that the online data already carries instead of re-sorting by
				// Value.
				Items_global = Data.Online.OrderBy (l2 => l2.RowN).ToArray ();
			}
				
			no_of_rows = Items_local.Length;
			tab_On = Resources.Load<Texture> ("Textures/tab-icontrue");
			tab_Off = Resources.Load<Texture> ("Textures/tab-iconfalse");
			_Texture_MusicLine = Resources.Load<Texture> ("Textures/Music_Line");
		}

		Touch touch;
		public override void Update ()
		{
			if (Input.touchCount > 0)
			{
				// Get movement of the finger since last frame
				touch = Input.touches[0];

				if (touch.phase == TouchPhase.Moved)
				{
					// Only the first touch counts, and only while it moves. Its vertical delta is
					// doubled, so a 10-pixel drag shifts the view 20 units; OnGUI clamps the value
					// through BeginScrollView.
					scrollPosition.y += touch.deltaPosition.y * 2;
				}

			}
		}
		
		public override void OnGUI ()
		{
			// The skin is a shared object from Main.Instance, so the font sizes and colours set
			// here stay on it after this menu.
			GUISkin skin = Main.Instance.Skin_Loading;

			// Scales by the smaller axis, e.g. Scale (0.5, 0.6) gives ceil(25 × 0.5) = 13.
			skin.box.fontSize = Mathf.CeilToInt(25 * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
			skin.label.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(25) * Mathf.Min(Constants.Scale.x, Constants.Scale.y));

			if(GUI.Button(new Rect(1800 * Constants.Scale.x, 100 * Constants.Scale.y, 300 * Constants.Scale.x, 300 * Constants.Scale.y), (Online_Board_Visible ? tab_Off : tab_On) ,skin.button))
			{
				// no_of_rows sets the height of the scroll content, so it has to follow the
				// visible list.
				no_of_rows = Items_local.Count();
				Online_Board_Visible = false;
			}

			
			GUI.Label (new Rect (1800 * Constants.Scale.x, 100 * Constants.Scale.y, 150 * Constants.Scale.x, 300 * Constants.Scale.y), LanguageManager.Get_String (Language_Strings.Menu_Leader_Local),skin.label);

			if(Data.Online != null)
			{
				if(GUI.Button(new Rect(1800 * Constants.Scale.x, 400 * Constants.Scale.y, 300 * Constants.Scale.x, 300 * Constants.Scale.y), (Online_Board_Visible ? tab_On : tab_Off) ,skin.button))
				{
					no_of_rows = Items_global.Count();
					Online_Board_Visible = true;
				}
				
				GUI.Label (new Rect (1800 * Constants.Scale.x, 400 * Constants.Scale.y, 150 * Constants.Scale.x, 300 * Constants.Scale.y), LanguageManager.Get_String (Language_Strings.Menu_Leader_Global), skin.label);
			}

			// Content height is no_of_rows × 50 × Scale.y. For example, 20 rows at Scale.y 1 give
			// 1000, which is taller than the 900-high view, so a scroll bar appears.
			scrollPosition = GUI.BeginScrollView (new Rect (15 * Constants.Scale.x, 110 * Constants.Scale.y, 1800 * Constants.Scale.x, 900 * Constants.Scale.y), scrollPosition, new Rect (0, 0, 1700 * Constants.Scale.x, no_of_rows*50 * Constants.Scale.y),skin.horizontalScrollbar,skin.verticalScrollbar);
			int i = 0;

			if(Online_Board_Visible)
			{
				foreach (Service_Data_LeaderboardItem item_band_result in Items_global) 
				{
					string band_text = string.Empty;

					skin.box.normal.textColor = Color.black;
					// Marks an online row green when a local copy has the same non-empty UniqueId.
					// An empty id never matches, even between two empty ids.
					if(Items_local.Count(a1 => !string.IsNullOrEmpty(a1.UniqueId) && a1.UniqueId == item_band_result.UniqueId) > 0)
					{
						skin.box.normal.textColor = Color.green; 
					}



					GUI.Label (new Rect (0,i*50 * Constants.Scale.y + dpi_balance_note_line,900 * Constants.Scale.x,50 * Constants.Scale.y), _Texture_MusicLine,skin.label);
					GUI.Box (new Rect (0*Constants.Scale.x,i*50 * Constants.Scale.y,150 * Constants.Scale.x,50 * Constants.Scale.y),item_band_result.RankN.ToString(),skin.box);
					GUI.Box (new Rect (150*Constants.Scale.x,i*50 * Constants.Scale.y,500 * Constants.Scale.x,50 * Constants.Scale.y),item_band_result.Text,skin.box);
					GUI.Box (new Rect (550*Constants.Scale.x,i*50 * Constants.Scale.y,250 * Constants.Scale.x,50 *Constants.Scale.y),item_band_result.Value.ToString(),skin.box);

					if(item_band_result.PlayedDevices != null)
					{
						// Builds text like "X:Y, Z" from each played device whose DeviceId is
						// found in Main.Bundle.Devices. A user text is added after a colon only
						// when it is non-empty; unknown devices are skipped.
						band_text = item_band_result.PlayedDevices.Select(a1 => new {a1, Device = Main.Bundle.Devices.FirstOrDefault(a2 => a2.Id == a1.DeviceId) }).Where(a => a.Device != null).Select(a => a.Device.Text + (string.IsNullOrEmpty(a.a1.User_Text) ? string.Empty : ":" + a.a1.User_Text)).ToSeperated<string>(", ");
					}

					GUI.Label (new Rect (985 * Constants.Scale.x,i*50*Constants.Scale.y + dpi_balance_note_line,900 * Constants.Scale.x,50 * Constants.Scale.y), _Texture_MusicLine,skin.label);
					GUI.Box (new Rect (1000 * Constants.Scale.x,i*50 * Constants.Scale.y,900 * Constants.Scale.x,50 * Constants.Scale.y),band_text,skin.box);

					i++;
				}
			}
			else
			{
				foreach (Service_Data_LeaderboardItem item_band_result in Items_local) 
				{
					string band_text = string.Empty;

					// Highlights only the entry that was just played; the colour is set on every
					// row, so the highlight does not carry over to the next row.
					if(Data.JustPlayedUniqueId != null && item_band_result.UniqueId == Data.JustPlayedUniqueId)
					{
						skin.box.normal.textColor = Color.green; 
					}
					else
					{
						skin.box.normal.textColor = Color.black;
					}


					GUI.Label (new Rect (0,i*50 * Constants.Scale.y + dpi_balance_note_line,900 * Constants.Scale.x,50 * Constants.Scale.y), _Texture_MusicLine,skin.label);
					GUI.Box (new Rect (0*Constants.Scale.x,i*50 * Constants.Scale.y,150 * Constants.Scale.x,50 * Constants.Scale.y),item_band_result.RankN.ToString(),skin.box);
					GUI.Box (new Rect (150*Constants.Scale.x,i*50 * Constants.Scale.y,500 * Constants.Scale.x,50 * Constants.Scale.y),item_band_result.Text,skin.box);
					GUI.Box (new Rect (550*Constants.Scale.x,i*50 * Constants.Scale.y,250 * Constants.Scale.x,50 *Constants.Scale.y),item_band_result.Value.ToString(),skin.box);
					
					if(item_band_result.PlayedDevices != null)
					{
						band_text = item_band_result.PlayedDevices.Select(a1 => new {a1, Device = Main.Bundle.Devices.FirstOrDefault(a2 => a2.Id == a1.DeviceId) }).Where(a => a.Device != null).Select(a => a.Device.Text + (string.IsNullOrEmpty(a.a1.User_Text) ? string.Empty : ":" + a.a1.User_Text)).ToSeperated<string>(", ");
					}

					GUI.Label (new Rect (985 * Constants.Scale.x,i*50*Constants.Scale.y + dpi_balance_note_line,900 * Constants.Scale.x,50 * Constants.Scale.y), _Texture_MusicLine,skin.label);
					GUI.Box (new Rect (1000 * Constants.Scale.x,i*50 * Constants.Scale.y,900 * Constants.Scale.x,50 * Constants.Scale.y),band_text,skin.box);
					
					i++;
				}
			}
				

			GUI.EndScrollView ();

			// Resets the shared skin's box colour after the row loops have left it black or green.
			skin.box.normal.textColor = Color.white;
		}
		
		public override void Back_Action ()
		{
			// From the result screen, the bundle matching the lastSongId preference becomes
			// Main.Bundle before the device menu loads. If no bundle matches, FirstOrDefault makes
			// it null.
			if(Data.BackScene == Scene_From.Menu_Result)
			{
				DataManager.Bundles_Actions (data => {
					
					Main.Bundle = data.FirstOrDefault (a1 => a1.Id == PlayerPrefs.GetInt(PlayerPrefs_Keys.lastSongId.ToString ()));
					
					return false;
				});
				Main.Instance.Load (new Menu_Devices ());
			}
			else
			{
				Main.Instance.Load (new Menu_SelectSong ());
			}
		}
	}
}
