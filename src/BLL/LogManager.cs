/*
 * Collects diagnostic text and shows it on screen in debug builds. Messages stay in memory and are
 * capped at 25. Exception descriptions are stored in game data through
 * DataManager.Data_Game_Actions, with duplicates skipped and a cap of 100. Update must run first:
 * it sets the static isDebug from Debug.isDebugBuild, and until then OnGUI draws nothing, Log
 * prints nothing and Exceptions_Add does not rethrow. Touch drags read in Update move the scroll
 * position OnGUI draws with, and the Clear button empties both lists.
 */
using Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using YourBand.Shared;
using UnityEngine;
using Skywave.Linq;

namespace BLL
{
	public class LogManager
	{
		public LogManager()
		{
			Skin = Resources.Load<GUISkin>("General/Skin_Log");
		}
		/// <summary>
		/// Guards _Messages across Messages_Add, the read in OnGUI and the Clear button.
		/// </summary>
		private static readonly object _Lock = new object();
		/// <summary>
		/// Static, so one Update call enables debug output for every instance and for the static
		/// Log.
		/// </summary>
		private static bool? isDebug = null;
		public GUISkin Skin { get; set; }

		public void Exceptions_Add(Exception ex1)
		{
			DataManager.Data_Game_Actions(data =>
				{
					if (data.Feedback_Exceptions == null)
					{
						data.Feedback_Exceptions = new List<Feedback_Exception>();
					}
					// Duplicates are matched on the full ToString text, which holds the message
					// and the stack trace.
					if (!data.Feedback_Exceptions.Exists(a1 => a1.Description == ex1.ToString()))
					{
						data.Feedback_Exceptions.Add(new Feedback_Exception { Description = ex1.ToString(), Insert_Date = DateTime.UtcNow, IsAskedToSend = false, IsSent = false });
					}
					// Drops the oldest entries from the front, so 101 entries become the newest
					// 100.
					while (data.Feedback_Exceptions.Count > 100)
					{
						data.Feedback_Exceptions.RemoveAt(0);
					}
					return true;
				});

			if (isDebug == true)
			{
				throw ex1;
			}
		}
		public void Messages_Add(string message)
		{
			lock (_Lock)
			{
				_Messages.Add(message);
				while (_Messages.Count > 25)
				{
					_Messages.RemoveAt(0);
				}
			}
		}
		private Vector2 _ScrollPosition;
		private List<string> _Messages = new List<string>();
		public void Update()
		{
			if (!isDebug.HasValue)
			{
				isDebug = Debug.isDebugBuild;
			}
			if (isDebug != true)
			{
				return;
			}
			if (Input.touchCount > 0)
			{
				var touch = Input.touches[0];
				if (touch.phase == TouchPhase.Moved)
				{
					_ScrollPosition.y += touch.deltaPosition.y;
				}
			}
		}
		public void OnGUI()
		{
			if (isDebug != true)
			{
				return;
			}
			string strLog = string.Empty;
			lock (_Lock)
			{
				// The joined text is copied under the lock, so drawing does not hold it.
				strLog = _Messages.ToSeperated("\n");
			}

			DataManager.Data_Game_Actions(data =>
				{
					if (data != null && data.Feedback_Exceptions != null && data.Feedback_Exceptions.Count > 0)
					{
						strLog += "\n" + data.Feedback_Exceptions.Select(a1 => a1.Description).ToSeperated("\n");
					}
					// Returns false because this lambda only reads the data; the lambdas that
					// change it return true.
					return false;
				});
			if (!string.IsNullOrEmpty(strLog))
			{
				const int PadSizeAll = 30;
				// A 30-pixel margin on every side, so a 1080-wide screen gives a 1020-wide view
				// and 990-wide content.
				var rectPosition = new Rect(PadSizeAll, PadSizeAll, Screen.width - (2 * PadSizeAll), Screen.height - (2 * PadSizeAll));
				// The font is 30 scaled by the smaller axis of Constants.Scale.
				Skin.box.fontSize = ((int)(30.0f * Mathf.Min(Shared.Constants.Scale.x, Shared.Constants.Scale.y)));
				var strHeight = Skin.box.CalcHeight(new GUIContent(strLog), rectPosition.width - PadSizeAll);
				_ScrollPosition = GUI.BeginScrollView(rectPosition, _ScrollPosition, new Rect(0, 0, Screen.width - (3 * PadSizeAll), strHeight), Skin.horizontalScrollbar, Skin.verticalScrollbar);
				GUI.Box(new Rect(0, 0, rectPosition.width - PadSizeAll, strHeight), strLog, Skin.box);
				GUI.EndScrollView();
				// The Clear button is a fixed 150 by 40 pixel rectangle near the bottom-right
				// corner.
				if (GUI.Button(new Rect(Screen.width - 200, Screen.height - 60, 150, 40), "Clear", Skin.button))
				{
					lock (_Lock)
					{
						_Messages.Clear();
					}
					DataManager.Data_Game_Actions(data =>
						{
							if (data.Feedback_Exceptions != null)
							{
								data.Feedback_Exceptions.Clear();
							}
							return true;
						});
				}
			}
		}
		public static void Log(object message, bool isDisplayRuntime = false)
		{
			if (isDebug != true)
			{
				return;
			}
			Debug.Log(message);
		}
	}
}
