/*
 * A menu screen that offers two languages, each as a labelled box above a thumbnail button.
 * Clicking a button stores language id 1 or 2 in LanguageManager and calls OnLeave, which loads
 * the play-mode menu. The drawing code is handed to the Menu_Wait base as the Wait_Windows_Do
 * delegate set in the constructor.
 */
using BLL;
using Shared;
using UnityEngine;

namespace Menu
{
	class Menu_SelectLanguage : Menu_Wait
	{
		public Menu_SelectLanguage()
		{
			var skinDefault = Main.Instance.Skin_SelectLanguage;
			Wait_Windows_Do = () =>
			{
				// Scales by the smaller axis, e.g. Scale (0.5, 0.8) gives ceil(45 × 0.5) = 23.
				skinDefault.box.fontSize = Mathf.CeilToInt(45 * Mathf.Min(Constants.Scale.x, Constants.Scale.y));

				// Width and height both use Scale.x, so each box stays square whatever the
				// vertical scale.
				GUI.Box(new Rect(Constants.Scale.x * 300, Constants.Scale.y * 100, Constants.Scale.x * 300, Constants.Scale.x * 300), "English", skinDefault.box);
				if (GUI.Button(new Rect(Constants.Scale.x * 300, Constants.Scale.y * 400, Constants.Scale.x * 300, Constants.Scale.x * 150), Resources.Load<Texture>("LanguagePacks/1/Thumb"), skinDefault.button))
				{
					LanguageManager.LanguageId_SelectedByUser = 1;
					OnLeave();
				}
				GUI.Box(new Rect(Constants.Scale.x * 1000, Constants.Scale.y * 100, Constants.Scale.x * 300, Constants.Scale.x * 300), LanguageManager.Convert("فارسی"), skinDefault.box);
				if (GUI.Button(new Rect(Constants.Scale.x * 1000, Constants.Scale.y * 400, Constants.Scale.x * 300, Constants.Scale.x * 150), Resources.Load<Texture>("LanguagePacks/2/Thumb"), skinDefault.button))
				{
					LanguageManager.LanguageId_SelectedByUser = 2;
					OnLeave();
				}
			};
		}

		public override void Start()
		{
			base.Start();
			Wait_Window_Title = "Select Language";
		}

		public override void Update()
		{
			base.Update();
		}

		public override bool Back_Visible
		{
			get { return false; }
		}

		public override bool SignIn_Visible
		{
			get
			{
				return false;
			}
		}

		public override void OnGUI()
		{
			base.OnGUI();
		}

		public override void OnLeave()
		{
			// Replaces this screen without calling base.OnLeave.
			Main.Instance.Load(new Menu_PlayMode());
		}
	}
}
