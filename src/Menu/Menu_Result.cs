/*
 * Shows the result of a finished song: the local player's medal counts and stars, plus a board
 * with each player's score and, when others added to it, the band total. Start builds the board
 * text once, then caches the scene's medal and star objects and turns them on. Update types the
 * board one character at a time and reveals one star slot per second, and OnLeave turns these
 * objects off again. For the owner, OnGUI collects a band name, and confirming it opens a wait
 * screen. That screen's update handler sends the result to the online leaderboard, retrying and
 * finally queuing it, then merges it into the local leaderboard and opens the leaderboard menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLL;
using Skywave.Linq;
using Skywave.Threading.Tasks;
using UnityEngine;

namespace Menu
{
	public class Menu_Result : BLL.MenuDescriptor
	{
		public bool IsOwner { set; get; }
		public BandResult BandResult { set; get; }

		private int myGold = 0;
		private int mySilver = 0;
		private int myBronze = 0;
		private int myScore = 0;
		private int myStar = 0;
		private int BandScore = 0;

		/// <summary>
		/// Back is hidden only for the owner of a result with more than one player; a missing
		/// result or a single player keeps it visible.
		/// </summary>
		public override bool Back_Visible
		{
			get
			{
				bool result = true;
				if (BandResult != null && IsOwner && BandResult.PlayerResults.Count > 1)
				{
					result = false;
				}
				return result;
			}
		}

		public override bool SignIn_ViewOnly { get { return true; } }
		public override bool SignIn_Visible { get { return true; } }

		/// <summary>
		/// Full board text, built once in Start; board holds the part Update has typed so far.
		/// </summary>
		string board_text = string.Empty;
		string board = string.Empty;
		/// <summary>
		/// Not reset in Start, so re-entering this menu continues typing instead of starting over.
		/// </summary>
		int index_board = 0;
		bool start_board = false;
		List<Renderer> star_Renderers = new List<Renderer>();
		/// <summary>
		/// 1-based counter for the five star reveals; Start resets it to 1.
		/// </summary>
		int index_star = 1;
		private float type_time;
		private float star_time;
		private string band_name;
		private BLL.ServiceAPI.RegisterOrUpdate_Arg _LoggedInUser;
		private GameObject _Sols;

		public override void Start()
		{
			base.Start();
			// reset star state
			index_star = 1;
			star_time = 0;
			// change background
			GameObject.Find("Background").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/Menu_BG_Result");

			band_name = PlayerPrefs.GetString(PlayerPrefs_Keys.Band.ToString());

			// if we have no result, then prepare result
			if (string.IsNullOrEmpty(board_text))
			{
				// The empty-board guard above stops a second Start from adding the scores to
				// BandScore and to the board again, since neither is reset.
				foreach (PlayerResult pr in this.BandResult.PlayerResults)
				{
					// First needs a device in the current bundle for every result's DeviceId and
					// throws if one is missing.
					DataItem_BundleDevice bd = Main.Bundle.Devices.First(b1 => b1.Id == pr.BundleResult.DeviceId);
					if (pr.IsLocal)
					{
						// Only local results feed the medal boxes and stars; if several results
						// are local, the last one's figures stay.
						this.myGold = (int)pr.BundleResult.Actions_Gold;
						this.mySilver = (int)pr.BundleResult.Actions_Silver;
						this.myBronze = (int)pr.BundleResult.Actions_Bronze;
						this.myScore = (int)pr.BundleResult.Score;
						this.myStar = (int)pr.BundleResult.Stars;
						this.BandScore += myScore;

						board_text += LanguageManager.Get_String(Language_Strings.Menu_Result_YourScore, true, new object[] { pr.BundleResult.Score.ToString() }) + "\n\n";
					}
					else
					{
						board_text += string.Format("{0}:{1}", bd.Text, pr.BundleResult.Score.ToString() + "\n\n");
						this.BandScore += (int)pr.BundleResult.Score;
					}
				}
				// The band total is shown only when it differs from the local score: 1200 local
				// plus 800 from another player gives 2000 and adds the line, while a solo play or
				// others scoring 0 leaves it out.
				if (BandScore != myScore)
				{
					board_text += "...............\n\n" + LanguageManager.Get_String(Language_Strings.Menu_Result_BandScore, true, new object[] { BandScore.ToString() });
				}
			}

			// show sols
			if (_Sols == null)
			{
				// Looked up once and kept, so later Starts reuse the same object.
				_Sols = GameObject.Find("Sols");
			}
			_Sols.gameObject.SetActiveRecursively(true);
			start_board = true;

			star_Renderers.Clear();
			// Objects star1 to star10: list indexes 0 to 4 are used for earned stars and 5 to 9
			// for the remaining slots (see Update).
			for (int i = 1; i <= 10; i++)
			{
				star_Renderers.Add(GameObject.Find("star" + i).GetComponent<Renderer>());
			}
			this._LoggedInUser = DataManager.LoggedIn_User;
		}


		public override void OnGUI()
		{
			GUISkin skin = Main.Instance.Skin_Menu_1;

			// resize elements
			skin.button.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(35) * Mathf.Min(YourBand.Shared.Constants.Scale.x, YourBand.Shared.Constants.Scale.y));
			skin.label.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(30) * Mathf.Min(YourBand.Shared.Constants.Scale.x, YourBand.Shared.Constants.Scale.y));

			#region Sols
			GUI.Box(new Rect(300 * YourBand.Shared.Constants.Scale.x, 50 * YourBand.Shared.Constants.Scale.y, 150 * YourBand.Shared.Constants.Scale.x, 100 * YourBand.Shared.Constants.Scale.y), "x" + this.myGold, skin.box);
			GUI.Box(new Rect(550 * YourBand.Shared.Constants.Scale.x, 50 * YourBand.Shared.Constants.Scale.y, 150 * YourBand.Shared.Constants.Scale.x, 100 * YourBand.Shared.Constants.Scale.y), "x" + this.mySilver, skin.box);
			GUI.Box(new Rect(800 * YourBand.Shared.Constants.Scale.x, 50 * YourBand.Shared.Constants.Scale.y, 150 * YourBand.Shared.Constants.Scale.x, 100 * YourBand.Shared.Constants.Scale.y), "x" + this.myBronze, skin.box);
			#endregion

			skin.box.fontSize = Mathf.CeilToInt(30 * Mathf.Min(YourBand.Shared.Constants.Scale.x, YourBand.Shared.Constants.Scale.y));
			GUI.Label(new Rect(100 * YourBand.Shared.Constants.Scale.x, 480 * YourBand.Shared.Constants.Scale.y, 1000 * YourBand.Shared.Constants.Scale.x, 400 * YourBand.Shared.Constants.Scale.y), board, skin.label);

			if (IsOwner)
			{
				// Name entry appears when nobody is logged in or several players took part;
				// otherwise the logged-in user's name is used as it is.
				if (_LoggedInUser == null || BandResult.PlayerResults.Count > 1)
				{
					GUI.Label(new Rect(100 * YourBand.Shared.Constants.Scale.x, 330 * YourBand.Shared.Constants.Scale.y, 700 * YourBand.Shared.Constants.Scale.x, 100 * YourBand.Shared.Constants.Scale.y), LanguageManager.Get_String(Language_Strings.Menu_Result_EnterName), skin.label);
					// String_Fix is applied to the field's value on every frame.
					band_name = YourBand.Shared.Constants.String_Fix(GUI.TextField(new Rect(1000 * YourBand.Shared.Constants.Scale.x, 300 * YourBand.Shared.Constants.Scale.y, 700 * YourBand.Shared.Constants.Scale.x, 100 * YourBand.Shared.Constants.Scale.y), band_name, skin.textField));
				}
				else
				{
					band_name = _LoggedInUser.Text;
				}

				if (GUI.Button(new Rect(1700 * YourBand.Shared.Constants.Scale.x, 300 * YourBand.Shared.Constants.Scale.y, 150 * YourBand.Shared.Constants.Scale.x, 100 * YourBand.Shared.Constants.Scale.y), LanguageManager.Get_String(Language_Strings.Menu_Result_Ok), skin.button))
				{
					if (!string.IsNullOrEmpty(band_name))
					{
						// All results are taken to share the first one's bundle.
						int bundleId = this.BandResult.PlayerResults.First().BundleResult.BundleId;

						List<TaskRunResult<Service_API_Leaderboard_Save_Return>> ARR = new List<TaskRunResult<Service_API_Leaderboard_Save_Return>>();

						#region Wait
						Menu_Wait menu_W = new Menu_Wait
						{
							Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Send),
							Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_SendBandResult)
						};
						#region Vars
						var LastTry = 0f;
						var CountTry = 0;
						Service_API_Leaderboard_Save_Return OnlineR = null;
						// The new GUID identifies this entry both in the request and in the local
						// leaderboard item, and it becomes JustPlayedUniqueId for the leaderboard
						// menu.
						var OnlineArg1 = new Service_API_Leaderboard_Save_Arg
						{
							_Key = DataManager._Create(),
							UniqueId = Guid.NewGuid().ToString(),
							BundleId = bundleId,
							BandResult = new BandResult()
							{
								Text = band_name,
								PlayerResults = this.BandResult.PlayerResults
							},
							Requester_DeviceUniqueId = YourBand.Shared.Constants.DeviceUniqueId_Get(),
							Requester_UserId = _LoggedInUser == null ? string.Empty : _LoggedInUser.id
						};

						#endregion
						#region Function_OnUpdate
						// Runs repeatedly while the wait screen is shown; each call either
						// finishes with the reply in OnlineR or advances the send and retry state
						// held in the captured locals above.
						menu_W.Wait_Action_Update += (sw1, ew1) =>
							{
								if (OnlineR != null)
								{
									var LD = new LeaderboardData
									{
										JustPlayedUniqueId = OnlineArg1.UniqueId,
										Online = OnlineR.Leaderboard,
										BackScene = Scene_From.Menu_Result
									};

									// The new play joins the stored items for this bundle, with
									// its value being the sum of all players' scores.
									var localItems = DataManager.Leaderboard_Local.Where(a1 => a1.BundleId == bundleId).ToList();
									localItems.Add(new Service_Data_LeaderboardItem
									{
										UniqueId = OnlineArg1.UniqueId,
										Text = band_name,
										Value = this.BandResult.PlayerResults.Select(a1 => a1.BundleResult.Score).Sum(),
										BundleId = bundleId,
										PlayedDevices = this.BandResult.PlayerResults.Select(a1 => new BLL.ServiceData.LeaderboardItem_PlayedDevice
										{
											DeviceId = a1.BundleResult.DeviceId,
											User_Text = a1.UserText
										}).Distinct().ToList()
									});

									// Keeps the top 50 by value; these then replace what is stored
									// for this bundle, so lower entries are dropped from storage.
									var best_items = localItems.OrderByDescending(a1 => a1.Value).Take(50).ToList();

									// Equal values share a rank and the next rank skips past them:
									// values 900, 800, 800, 700 get rows 1 to 4 and ranks 1, 2, 2,
									// 4.
									Int32 RowN = 0;
									Int32 RankN = 0;
									Double SV = 0;
									foreach (var best_item in best_items)
									{
										RowN++;
										// The first item always gets rank 1; SV then holds the
										// previous value for comparison.
										if (RankN == 0)
										{
											RankN++;
										}
										else
										{
											if (best_item.Value != SV)
											{
												RankN = RowN;
											}
										}
										best_item.RowN = RowN;
										best_item.RankN = RankN;
										SV = best_item.Value;
									}
									LD.Local = best_items;

									DataManager.Leaderboard_Local.RemoveAll(a1 => a1.BundleId == bundleId);
									DataManager.Leaderboard_Local.AddRange(best_items);
									DataManager.Leaderboard_Local_Save();

									Main.Instance.Load(new Menu_Leaderboard
									{
										Data = LD
									});

								}
								else
								{
									// After three attempts, once no reply is awaited or the last
									// has had its 7 seconds, the entry is queued for later sending,
									// and a result with a null Leaderboard is made so the screen
									// still ends.
									if (CountTry > 2 && (ARR.Count == 0 || Time.time - LastTry > 7f))
									{
										// store
										DataManager.Data_Game_Actions(data =>
										{
											data.Leaderboard_Online_ToSend.Add(OnlineArg1);
											return true;
										});
										// make well
										OnlineR = new Service_API_Leaderboard_Save_Return
										{
											Leaderboard = null
										};
									}
									else if (LastTry <= 0f || (Time.time - LastTry > 7f))
									{
										// The first attempt goes out at once because LastTry
										// starts at 0, and later ones need 7 seconds since the
										// last; with the queue test above, no more than three are
										// made.
										try
										{
											LastTry = Time.time;
											// Counted before the call, so an attempt that throws
											// still counts toward the three.
											CountTry++;
											ARR.Add(Main.Instance.ServiceClient.InvokeApi<Service_API_Leaderboard_Save_Return, Service_API_Leaderboard_Save_Arg>("Leaderboard_Save_2", OnlineArg1));
										}
										catch (Exception ex)
										{
											LogManager.Log(ex.ToString(), false);
										}
									}
									// Earlier requests stay in ARR, so whichever completes first
									// is used; failed or empty replies are just dropped, and the
									// next retry waits its 7 seconds.
									var TaskR = ARR.FirstOrDefault(a1 => a1.IsCompleted);
									if (TaskR != null)
									{
										ARR.Remove(TaskR);
										if (TaskR.IsSuccess)
										{
											if (TaskR.Result != null)
											{
												if (TaskR.Result.Leaderboard != null)
												{
													LogManager.Log(TaskR.Result.Leaderboard.Select(a1 => string.Format("{0}, {1}, {2}, {3}, {4}", a1.RowN, a1.Text, a1.Value, a1.RankN, a1.PlayedDevices.ToSeperated(",", false))).ToSeperated("\n", false), false);
												}
												DataManager.Bundles_UpdateBestRecords(TaskR.Result.BestRecords);
												menu_W.Wait_Description = LanguageManager.Get_String(Language_Strings.Load_Describe_Success);
												// Setting OnlineR ends the wait on the next call of
												// this handler, which then builds the leaderboard.
												OnlineR = TaskR.Result;
											}
										}
									}
								}
							};
						#endregion
						#region show dialog
						Main.Instance.Load(menu_W);
						#endregion
						#endregion
					}

					// For multi-player results, whatever is in band_name is stored, empty
					// included, and Start reads it back to prefill the field.
					if (BandResult.PlayerResults.Count > 1)
					{
						PlayerPrefs.SetString(PlayerPrefs_Keys.Band.ToString(), band_name);
						PlayerPrefs.Save();
					}
				}
			}
			return;
		}

		public override void OnLeave()
		{
			base.OnLeave();
			#region _Sols
			if (_Sols != null && _Sols.gameObject != null)
			{
				_Sols.gameObject.SetActiveRecursively(false);
			}
			#endregion

			#region star
			if (star_Renderers != null)
			{
				// Turning every star off lets the next Start, which resets index_star, reveal them
				// again.
				for (int i = 1; i <= star_Renderers.Count; i++)
				{
					if (star_Renderers[i - 1] != null)
						star_Renderers[i - 1].enabled = false;
				}
			}
			#endregion
		}

		public override void Update()
		{
			// board
			if (start_board && Time.time > type_time + 0.25f && index_board < board_text.Length)
			{
				// One character every 0.25 s, so a 40-character board takes about 10 s to type
				// out.
				board += board_text[index_board];
				index_board++;
				type_time = Time.time;
			}

			// star
			if (index_star <= 5 && Time.time > star_time + 1.0f)
			{
				// Five slots, one per second: with myStar = 3, slots 1 to 3 enable star1 to star3,
				// and slots 4 and 5 enable star9 and star10 from the second half of the list.
				if (index_star <= this.myStar)
				{
					star_Renderers[index_star - 1].enabled = true;
				}
				else
				{
					star_Renderers[index_star - 1 + 5].enabled = true;
				}
				index_star++;
				star_time = Time.time;
			}
		}

		public override void Back_Action()
		{
			DataManager.Bundles_Actions(data =>
			{
				// Sets Main.Bundle to the last played song's bundle, or to null if none matches,
				// before returning to the devices menu.
				Main.Bundle = data.FirstOrDefault(a1 => a1.Id == PlayerPrefs.GetInt(PlayerPrefs_Keys.lastSongId.ToString()));
				return false;
			});
			Main.Instance.Load(new Menu_Devices());
		}
	}
}
