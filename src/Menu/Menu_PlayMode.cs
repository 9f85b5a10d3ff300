/*
 * Shows the play-mode screen, with a single-play button and a multiplayer button that reveals host
 * and client choices. It also has shortcuts to options, a web page and language selection, and a
 * text board whose contents follow the current choice. Start loads textures and checks a
 * PlayerPrefs key to decide whether a first-run hint is shown. Update fades that hint's arrow in,
 * and OnGUI copies the arrow's colour onto the hint text so both fade together.
 * _show_multi_options and board are shared between OnGUI and Back_Action, and OnLeave hides the
 * hint arrow again.
 */
using System;
using System.Linq;
using BLL;
using UnityEngine;

namespace Menu
{
    public class Menu_PlayMode : BLL.MenuDescriptor
    {
        public override bool Back_Visible { get { return true; } }
        /// <summary>
        /// Set by the multiplayer button; while true, OnGUI also draws the host and client buttons,
        /// and Back_Action collapses them instead of quitting.
        /// </summary>
        private bool _show_multi_options;
        /// <summary>
        /// Text of the central box; it switches to the multiplayer description when that button is
        /// pressed, and Back_Action restores the plain one.
        /// </summary>
        string board;
        /// <summary>
        /// True when PlayerPrefs has no First_Time key; OnGUI then skips every button of this menu
        /// except single play and draws the hint label instead.
        /// </summary>
        private bool HowToPlay;
        private UnityEngine.UI.Image arrow_image;
        /// <summary>
        /// Taken by the field initializer when the menu object is constructed, not in Start, so the
        /// fade is timed from construction.
        /// </summary>
        private float _start_time = Time.time;
        private float _t_change_color = -1;
        /// <summary>
        /// Fade length in seconds: Update uses t = elapsed / 2, so one second in gives alpha 0.5,
        /// and Color.Lerp clamps anything past two seconds to full white.
        /// </summary>
        private int _fadeIn_duration = 2;
        private Texture _T_About;
        private Texture _T_Facebook;
        private Texture _T_Flag;
        public override void Start()
        {
            // check language is selected
            if (LanguageManager.LanguageId_SelectedByUser == null) // if not select by user -> language manager normalize to base language, so select by user is empty
            {
                // Loading the language menu does not end this method; the rest of Start still runs
                // for this menu, and with no language id the switch below takes the default case.
                Main.Instance.Load(new Menu_SelectLanguage());
            }
            base.Start();
            //
            board = LanguageManager.Get_String(Language_Strings.Menu_PlayMode_Board);
            // change background
            GameObject.Find("Background").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/Menu_BG_Entrance");
            // load textures
            _T_About = Resources.Load<Texture>("Textures/about-icon");
            _T_Facebook = Resources.Load<Texture>("Textures/facebook-icon");
            // Language 2 gets its own flag thumbnail; every other id uses pack 1's.
            switch (LanguageManager.LanguageId_SelectedByUser)
            {
                #region 2
                case 2:
                    _T_Flag = Resources.Load<Texture>("LanguagePacks/2/Thumb");
                    break;
                #endregion
                #region 1
                default:
                    _T_Flag = Resources.Load<Texture>("LanguagePacks/1/Thumb");
                    break;
                #endregion
            }
            // how to play logic
            if (!PlayerPrefs.HasKey(PlayerPrefs_Keys.First_Time.ToString()))
            {
                Main.Instance.HowTo_Elements_Arraow.SetActive(true);
                arrow_image = Main.Instance.HowTo_Elements_Arraow.GetComponent<UnityEngine.UI.Image>();
                // Positions are in the layout's own units, multiplied by Scale.x horizontally and
                // Scale.y vertically, as are all the rectangles in OnGUI.
                arrow_image.rectTransform.position = new Vector3(1450 * YourBand.Shared.Constants.Scale.x, 450 * YourBand.Shared.Constants.Scale.y, 0);
                // Starts fully transparent so that Update can fade it in.
                arrow_image.color = new Color(1, 1, 1, 0);
                HowToPlay = true;
                // stat 
                Main.Instance.GA.LogEvent("HowTo", "Start", string.Empty, 0);
            }
            else
            {
                HowToPlay = false;
            }
        }

        public override void Update()
        {
            if (HowToPlay)
            {
                _t_change_color = (Time.time - _start_time) / _fadeIn_duration;
                arrow_image.color = Color.Lerp(new Color(1, 1, 1, 0), Color.white, _t_change_color);
            }
        }


        public override void OnGUI()
        {
            var gui_skin = Main.Instance.Skin_Menu_1;
            // Font sizes use the smaller scale factor so text fits both ways; for example, scale
            // (0.5, 0.75) multiplies the language-adjusted size by 0.5 before rounding up.
            gui_skin.button.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(55) * Mathf.Min(YourBand.Shared.Constants.Scale.x, YourBand.Shared.Constants.Scale.y));
            gui_skin.box.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(30) * Mathf.Min(YourBand.Shared.Constants.Scale.x, YourBand.Shared.Constants.Scale.y));
            // single
            if (GUI.Button(new Rect(1250 * YourBand.Shared.Constants.Scale.x, 620 * YourBand.Shared.Constants.Scale.y, 150 * YourBand.Shared.Constants.Scale.x, 425 * YourBand.Shared.Constants.Scale.y), string.Empty, gui_skin.button))
            {
                // This button sits outside the HowToPlay check, so single play can be chosen even
                // while the first-run hint is showing.
                Main.GamePlayMode = GamePlayModes.Single;
                Main.Instance.Load(new Menu_SelectSong());
            }
            // multi title
            if (!HowToPlay)
            {
                if (GUI.Button(new Rect(400 * YourBand.Shared.Constants.Scale.x, 630 * YourBand.Shared.Constants.Scale.y, 270 * YourBand.Shared.Constants.Scale.x, 410 * YourBand.Shared.Constants.Scale.y), string.Empty, gui_skin.button))
                {
                    // Swaps the board text; Back_Action restores the plain version.
                    board = LanguageManager.Get_String(Language_Strings.Menu_PlayMode_BoardMultiplayer);
                    _show_multi_options = true;
                }
                // multi options
                if (_show_multi_options)
                {
                    // multi server
                    if (GUI.Button(new Rect(510 * YourBand.Shared.Constants.Scale.x, 480 * YourBand.Shared.Constants.Scale.y, 340 * YourBand.Shared.Constants.Scale.x, 100 * YourBand.Shared.Constants.Scale.y), LanguageManager.Get_String(Language_Strings.Menu_PlayMode_Host), gui_skin.button))
                    {
                        Main.GamePlayMode = GamePlayModes.Multiplayer_Shared_Server;
                        Main.Instance.Load(new Menu_SelectSong());
                    }
                    // multi client
                    if (GUI.Button(new Rect(1020 * YourBand.Shared.Constants.Scale.x, 480 * YourBand.Shared.Constants.Scale.y, 340 * YourBand.Shared.Constants.Scale.x, 100 * YourBand.Shared.Constants.Scale.y), LanguageManager.Get_String(Language_Strings.Menu_PlayMode_Client), gui_skin.button))
                    {
                        Main.GamePlayMode = GamePlayModes.Multiplayer_Shared_Client;
                        Main.Instance.Load(new Menu_SelectSong());
                    }
                }
                // credit
                if (GUI.Button(new Rect(0, Screen.height - (160 * YourBand.Shared.Constants.Scale.y), 160 * YourBand.Shared.Constants.Scale.x, 160 * YourBand.Shared.Constants.Scale.y), this._T_About, gui_skin.button))
                {
                    Main.Instance.Load(new Menu_Options());
                }
                // facebook
                if (GUI.Button(new Rect(160 * YourBand.Shared.Constants.Scale.x, Screen.height - (160 * YourBand.Shared.Constants.Scale.y), 160 * YourBand.Shared.Constants.Scale.x, 160 * YourBand.Shared.Constants.Scale.y), this._T_Facebook, gui_skin.button))
                {
                    // Like the about icon, this one is placed at Screen.height minus its scaled
                    // height so it stays on the bottom edge, 160 scaled units to the right of it.
                    Application.OpenURL(YourBand.Shared.Constants.Url_Get(YourBand.Shared.WebUrls.Facebook));
                }
                //Language
                if (GUI.Button(new Rect(Screen.width - 150 * YourBand.Shared.Constants.Scale.x, Screen.height - (150 * YourBand.Shared.Constants.Scale.y), 100 * YourBand.Shared.Constants.Scale.x, 100 * YourBand.Shared.Constants.Scale.y), _T_Flag, gui_skin.button))
                {
                    Main.Instance.Load(new Menu_SelectLanguage());
                }
            }
            else
            {
                Main.Instance.Skin_HowToPlay.label.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(40) * Mathf.Min(YourBand.Shared.Constants.Scale.x, YourBand.Shared.Constants.Scale.y));
                // Copies the arrow's fading colour so that the hint text fades in with it.
                Main.Instance.Skin_HowToPlay.label.normal.textColor = arrow_image.color;
                GUI.Label(new Rect(Screen.width / 6, (Screen.height * 0.40f), Screen.width * 0.7f, Screen.height / 2), LanguageManager.Get_String(Language_Strings.HowToPlay_6), Main.Instance.Skin_HowToPlay.label);
            }
            // Drawn after the buttons on every frame, whether or not the hint is showing.
            GUI.Box(new Rect(460 * YourBand.Shared.Constants.Scale.x, 300 * YourBand.Shared.Constants.Scale.y, 950 * YourBand.Shared.Constants.Scale.x, 260 * YourBand.Shared.Constants.Scale.y), this.board, gui_skin.box);
        }

        public override void Back_Action()
        {
            if (_show_multi_options)
            {
                _show_multi_options = false;
                board = LanguageManager.Get_String(Language_Strings.Menu_PlayMode_Board);
            }
            else
            {
                // With no multiplayer choice open, Back on this screen ends the application.
                Application.Quit();
            }
        }

        public override void OnLeave()
        {
            base.OnLeave();
            // Only the first-run path activated the arrow, so only then is it reset to transparent
            // and hidden.
            if (HowToPlay)
            {
                arrow_image.color = new Color(1, 1, 1, 0);
                Main.Instance.HowTo_Elements_Arraow.SetActive(false);
            }
        }
    }
}
