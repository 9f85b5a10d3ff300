/*
 * Menu with no content: OnGUI only sets the shared skin's button font size, 45 scaled by the
 * smaller screen axis, and back returns to the play-mode menu.
 */
using System;
using System.Linq;
using UnityEngine;
using BLL;
using Shared;

namespace Menu
{
	public class Menu_MultiplayerModes : MenuDescriptor
	{
		
		public override void Start ()
		{
			base.Start ();
		}
		
		public override void Update ()
		{
		}
		
		public override void OnGUI ()
		{
			GUISkin My_skin = Main.Instance.Skin_Menu_1;
			My_skin.button.fontSize = Mathf.CeilToInt(45 * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
		}
		
		#region Back Action
		/// <summary>
		/// Go to PlayMode
		/// </summary>
		public override void Back_Action ()
		{
			Main.Instance.Load (new Menu_PlayMode ());
		}
		#endregion
	}
}
