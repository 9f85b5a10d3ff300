/*
 * Options screen with two views switched by _show_credit. The credits view scrolls on its own in
 * Update and has buttons below it for feedback, how-to-play and the store. The how-to-play view
 * shows the help text, a tutorial restart and a link to a video channel. Back_Action returns from
 * how-to-play to the credits and leaves from the credits to the play-mode menu. Both switches
 * reset scrollPosition, so each view starts at the top.
 */
using System;
using System.Linq;
using UnityEngine;
using BLL;
using Shared;
using WebUrls = YourBand.Shared.WebUrls;

namespace Menu
{
	public class Menu_Options : MenuDescriptor
	{
		bool _show_credit = true;
		Vector2 scrollPosition;
		Texture _T_Logo_MelreVex;

		/// <summary>
		/// Field initializers fetch both localized texts once, when the menu object is built, so
		/// they keep the language that was active then.
		/// </summary>
		string _board = LanguageManager.Get_String (Language_Strings.Menu_Option_BoardCredit);
		string _board_HowToPlay = LanguageManager.Get_String (Language_Strings.Menu_Option_BoardHowToPlay);

		public override void Start ()
		{
			base.Start ();

			GameObject.Find ("Background").GetComponent<SpriteRenderer> ().sprite = Resources.Load <Sprite> ("Textures/Menu_BG_Result");
			_T_Logo_MelreVex = Resources.Load <Texture> ("Textures/Common_Logo_MelreVex");
		}
		
		public override void Update ()
		{
			if(_show_credit)
			{
				// The credits move 40 units a second, whatever the frame rate. With Scale.y 0.5
				// they wrap back to 0 past 1000, after about 25 seconds.
				scrollPosition.y += 40 * Time.deltaTime;
				if(scrollPosition.y > 2000 * Constants.Scale.y)
				{
					scrollPosition.y = 0;
				}
			}
		}
		
		public override void OnGUI ()
		{
			GUISkin My_skin = Main.Instance.Skin_Menu_1;
	
			My_skin.button.fontSize = Mathf.CeilToInt(35 * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
			My_skin.label.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(25) * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
			My_skin.box.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(25) * Mathf.Min(Constants.Scale.x, Constants.Scale.y));

			// GUIStyle.none hides both scroll bars, so the view moves only through the code. The
			// content is 2700 × Scale.y tall, which leaves room for the credits that start at 600.
			scrollPosition = GUI.BeginScrollView(new Rect(100 * Constants.Scale.x, 300 * Constants.Scale.y, 1600 * Constants.Scale.x, 620 * Constants.Scale.y), scrollPosition, new Rect(0, 0, 1550 * Constants.Scale.x, 2700 * Constants.Scale.y), GUIStyle.none, GUIStyle.none);
			if(_show_credit)
			{
				GUI.Box(new Rect(0 * Constants.Scale.x, 600 * Constants.Scale.y, 1600 * Constants.Scale.x, 900 * Constants.Scale.y), _board, My_skin.box);
				GUI.Label (new Rect(500 * Constants.Scale.x, 1500 * Constants.Scale.y, 600 * Constants.Scale.x, 600 * Constants.Scale.y), _T_Logo_MelreVex, My_skin.label);
				GUI.Box(new Rect(0 * Constants.Scale.x, 1850 * Constants.Scale.y, 1600 * Constants.Scale.x, 100 * Constants.Scale.y), "http://www.studio.example/YourBand", My_skin.box);
				GUI.Box(new Rect(0 * Constants.Scale.x, 1950 * Constants.Scale.y, 1600 * Constants.Scale.x, 100 * Constants.Scale.y), "Version:" + Constants.AppInfo_Version, My_skin.box);
			}
			else
			{
				GUI.Box(new Rect(0 * Constants.Scale.x, 0 * Constants.Scale.y, 1600 * Constants.Scale.x, 800 * Constants.Scale.y), _board_HowToPlay, My_skin.box);
				
				if(GUI.Button(new Rect(0 * Constants.Scale.x, 450 * Constants.Scale.y, 1600 * Constants.Scale.x, 100 * Constants.Scale.y),LanguageManager.Get_String(Language_Strings.Menu_Option_Tutorial), My_skin.button))
				{
					// The tutorial starts by deleting the First_Time preference and then loading
					// play mode, not by opening a tutorial screen directly.
					PlayerPrefs.DeleteKey(PlayerPrefs_Keys.First_Time.ToString());
					Main.Instance.Load (new Menu_PlayMode ());
				}
				if(GUI.Button(new Rect(0 * Constants.Scale.x, 550 * Constants.Scale.y, 1600 * Constants.Scale.x, 100 * Constants.Scale.y),LanguageManager.Get_String(Language_Strings.Menu_Option_MultiplayerTutorial), My_skin.button))
				{
					Application.OpenURL(Constants.Url_Get(WebUrls.VideoChannel));
				}

			}
			GUI.EndScrollView();
			
			// These buttons are drawn outside the scroll view, so they stay in place while the
			// credits move.
			if(_show_credit)
			{
				if(GUI.Button(new Rect(100 * Constants.Scale.x, 900 * Constants.Scale.y, 400 * Constants.Scale.x, 100 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.Menu_Option_Feedback), My_skin.button))
				{
					Application.OpenURL(Constants.Url_Get(WebUrls.Email));
				}
				if(GUI.Button(new Rect(600 * Constants.Scale.x, 900 * Constants.Scale.y, 600 * Constants.Scale.x, 100 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.Menu_Option_HowToPlay), My_skin.button))
				{
					_show_credit = false;
					// Starts the how-to-play text at the top, because Update has been moving
					// scrollPosition during the credits.
					scrollPosition.y = 0;
				}
				if(GUI.Button(new Rect(1300 * Constants.Scale.x, 900 * Constants.Scale.y, 600 * Constants.Scale.x, 100 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.Menu_Option_Review), My_skin.button))
				{
					Application.OpenURL(Constants.Url_Get(WebUrls.Store));
				}
			}
		}

		#region Back Action
		/// <summary>
		/// Select Mode
		/// </summary>
		public override void Back_Action ()
		{
			if(_show_credit)
			{
				Main.Instance.Load (new Menu_PlayMode());
			}
			else
			{
				_show_credit = true;
				// Restarts the credits scroll from the top. The auto-scroll starts again on the
				// next Update because _show_credit is now true.
				scrollPosition.y = 0;
			}
		}
		#endregion
	}
}
