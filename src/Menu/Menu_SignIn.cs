/*
 * Draws a two-page login and sign-up screen with Unity's immediate-mode GUI. Start fills the
 * editable fields from values set by whoever created the menu and from the logged-in user, then
 * OnGUI redraws the page that PageNumber selects on every GUI event. Login and a sign-up that
 * passes validation both pass the typed values, plus the menu to return to, to
 * Menu_SignIn_LocalProvider through Main.Instance.Load. A failed sign-up check loads a Menu_Wait
 * page, and its OK button reloads a new sign-up page with the typed email and gamertag filled in.
 */
using BLL;
using Shared;
using UnityEngine;

namespace Menu
{
    class Menu_SignIn : MenuDescriptor
    {
        #region Class : sub classes
        /// <summary>
        /// Numbering starts at 2, so Skywave_SignUp is 3. Back_Action relies on the two values
        /// being next to each other, because it steps back from 3 to 2 by decrementing.
        /// </summary>
        public enum PageNo
        {
            Skywave_Login = 2,
            Skywave_SignUp
        }
        #endregion

        #region Constructor
        public Menu_SignIn() { }
        #endregion

        #region Field : Dependency injection properties
        /// <summary>
        /// Set through an object initializer before Start runs. Back_Action loads it from the login
        /// page, and both provider calls and the retry delegates pass it on so the chain can return
        /// here.
        /// </summary>
        public MenuDescriptor _Menu_Came_From { get; set; }
        /// <summary>
        /// Start copies a non-empty value into _Email. The sign-up button also writes it, so the
        /// retry delegates, which read it when they run, can restore the typed email.
        /// </summary>
        public string _Last_Email { get; set; }
        public string _Last_GamerTag { get; set; }
        #endregion

        #region Field : Private data members
        private Texture _BG_Facebook, _BG_Google, _BG_Microsoft, _BG_Skywave;
        /// <summary>
        /// These start empty rather than null, so the IsNullOrEmpty checks and the text fields have
        /// a defined value on the first pass. They are shared by both pages, so text typed on one
        /// page is still there after switching.
        /// </summary>
        private string _Gamertag = string.Empty, _Password = string.Empty, _Confirm_Password = string.Empty, _Email = string.Empty;
        /// <summary>
        /// Public so a caller can open the sign-up page directly. Start turns any value other than
        /// 3 into 2, so 0 or 5 both become the login page.
        /// </summary>
        public int PageNumber;
        #endregion

        #region Field : overrides
        /// <summary>
        /// Always false for this screen, whatever the base class does with it.
        /// </summary>
        public override bool SignIn_Visible
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Method : Methodology
        public override void Start()
        {
            // base.Start runs before anything here. The next line needs a scene object named
            // "Background" with a SpriteRenderer, and it swaps that object's sprite.
            base.Start();
            GameObject.Find("Background").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/Menu_BG_Result");
            _BG_Facebook = Resources.Load<Texture>("Textures/Facebook-signin");
            _BG_Google = Resources.Load<Texture>("Textures/Google-signin");
            _BG_Microsoft = Resources.Load<Texture>("Textures/Microsoft-signin");
            _BG_Skywave = Resources.Load<Texture>("Textures/Common_Logo_SkywaveStudios");
            // Only non-empty handed-in values replace the defaults, so a caller that sets nothing
            // leaves both fields empty.
            if (!string.IsNullOrEmpty(_Last_GamerTag))
            {
                _Gamertag = _Last_GamerTag;
            }
            if (!string.IsNullOrEmpty(_Last_Email))
            {
                _Email = _Last_Email;
            }
            if (PageNumber != (int)PageNo.Skywave_SignUp)
            {
                PageNumber = (int)PageNo.Skywave_Login;
            }
            // A logged-in user's Text takes priority over any handed-in gamertag. It is the name
            // the "already logged in" label shows.
            if (DataManager.LoggedIn_User != null)
            {
                _Gamertag = DataManager.LoggedIn_User.Text;
            }
        }

        public override void Update()
        {

        }

        /// <summary>
        /// Unity can call this several times per frame. The changes to font size and colour below
        /// are made on the shared Skin_Menu_1 object and stay in effect after this method. Each
        /// size is Get_FontSize(n) times Scale.x, cut to an int; for example, a result of 30 at
        /// Scale.x 0.5 gives 15.
        /// </summary>
        public override void OnGUI()
        {
            GUISkin skin = Main.Instance.Skin_Menu_1;
            skin.label.fontSize = (int) (LanguageManager.Get_FontSize(30) * Constants.Scale.x);
            skin.label.normal.textColor = Color.green;

            #region Login_Page
            // The two page blocks are separate ifs, not else-if. When the sign-up button at the
            // end of this block sets PageNumber to 3, the sign-up block below is drawn in the same
            // pass.
            if (PageNumber == (int)PageNo.Skywave_Login)
            {
                // Common
                GUI.Label(new Rect(250 * Constants.Scale.x, 10 * Constants.Scale.y, 300 * Constants.Scale.x, 300 * Constants.Scale.y), _BG_Skywave, skin.label);

                // Logined
                if (DataManager.LoggedIn_User != null)
                {
                    skin.label.fontSize = (int)(LanguageManager.Get_FontSize(35) * Constants.Scale.x);
                    skin.button.fontSize = (int)(LanguageManager.Get_FontSize(40) * Constants.Scale.x);
                    skin.label.normal.textColor = Color.green;
                    GUI.Label(new Rect(100 * Constants.Scale.x, 300 * Constants.Scale.y, 1500 * Constants.Scale.x, 75 * Constants.Scale.y), string.Format(LanguageManager.Get_String(Language_Strings.LoginSystem_alreadyLoggedin), _Gamertag), skin.label);
                    if (GUI.Button(new Rect(100 * Constants.Scale.x, 500 * Constants.Scale.y, 300 * Constants.Scale.x, 100 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_Logout), skin.button))
                    {
                        // The delegate clears LoggedIn_User on the Data_Game object it receives,
                        // then Refresh_Online_User is asked to update the online state.
                        DataManager.Data_Game_Actions(delegate (Data_Game data)
                        {
                            data.LoggedIn_User = null;
                            return true;
                        });
                        Main.Instance.Refresh_Online_User();
                    }
                }
                // non Logined
                else
                {
                    // Common
                    skin.label.fontSize = (int)(LanguageManager.Get_FontSize(50) * Constants.Scale.x);
                    skin.label.normal.textColor = Color.red;
                    GUI.Label(new Rect(750 * Constants.Scale.x, 50 * Constants.Scale.y, 700 * Constants.Scale.x, 100 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.Menu_Login_SkywaveStudios_Title), skin.label);
                    skin.label.fontSize = (int)(LanguageManager.Get_FontSize(35) * Constants.Scale.x);
                    skin.button.fontSize = (int)(LanguageManager.Get_FontSize(40) * Constants.Scale.x);

                    // written
                    skin.label.normal.textColor = Color.green;

                    skin.textField.fontSize = (int)(30 * Constants.Scale.x);
                    GUI.Label(new Rect(100 * Constants.Scale.x, 300 * Constants.Scale.y, 500 * Constants.Scale.x, 75 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_Gamertag), skin.label);
                    // GUI.TextField returns the edited text on each pass, and String_Fix is
                    // applied to it every time. The email field on the sign-up page is stored
                    // without this step.
                    _Gamertag = YourBand.Shared.Constants.String_Fix(GUI.TextField(new Rect(800 * Constants.Scale.x, 300 * Constants.Scale.y, 700 * Constants.Scale.x, 75 * Constants.Scale.y), _Gamertag, skin.textField));

                    GUI.Label(new Rect(100 * Constants.Scale.x, 400 * Constants.Scale.y, 500 * Constants.Scale.x, 75 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_Password), skin.label);
                    // "*"[0] is the mask character '*'. The typed text stays in _Password and is
                    // sent unchanged to the provider.
                    _Password = GUI.PasswordField(new Rect(800 * Constants.Scale.x, 400 * Constants.Scale.y, 700 * Constants.Scale.x, 75 * Constants.Scale.y), _Password, "*"[0], skin.textField);

                    if (GUI.Button(new Rect(100 * Constants.Scale.x, 500 * Constants.Scale.y, 300 * Constants.Scale.x, 100 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_Login), skin.button))
                    {
                        // Login sends no Email. PageNoCameFrom is 2 here, which tells the provider
                        // which page made the request.
                        Main.Instance.Load(new Menu_SignIn_LocalProvider
                        {
                            Wait_Title = (LanguageManager.Get_String(Language_Strings.Load_Title_Load)),
                            GamerTag = _Gamertag,
                            Password = _Password,
                            PageNoCameFrom = PageNumber,
                            Menu_CameFrom = _Menu_Came_From,
                        });
                    }
                    GUI.Label(new Rect(100 * Constants.Scale.x, 650 * Constants.Scale.y, 1500 * Constants.Scale.x, 75 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_SignupIfNoLogin), skin.label);

                    // Action
                    if (GUI.Button(new Rect(100 * Constants.Scale.x, 750 * Constants.Scale.y, 300 * Constants.Scale.x, 100 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_Signup), skin.button))
                    {
                        // Only the page number changes. This instance and its typed gamertag and
                        // password stay as they are.
                        PageNumber = (int)PageNo.Skywave_SignUp;
                    }
                }
            }
            #endregion
            #region Signup_Page
            if (PageNumber == (int)PageNo.Skywave_SignUp)
            {
                // Common
                GUI.Label(new Rect(250 * Constants.Scale.x, 10 * Constants.Scale.y, 300 * Constants.Scale.x, 300 * Constants.Scale.y), _BG_Skywave, skin.label);
                skin.label.fontSize = (int)(LanguageManager.Get_FontSize(50) * Constants.Scale.x);
                skin.label.normal.textColor = Color.red;
                GUI.Label(new Rect(750 * Constants.Scale.x, 50 * Constants.Scale.y, 700 * Constants.Scale.x, 100 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.Menu_Login_SkywaveStudios_Title), skin.label);
                skin.label.fontSize = (int)(LanguageManager.Get_FontSize(35) * Constants.Scale.x);
                skin.button.fontSize = (int)(LanguageManager.Get_FontSize(40) * Constants.Scale.x);

                skin.label.normal.textColor = Color.green;
                // On this page the text field size goes through Get_FontSize, while the login page
                // scales a fixed 30.
                skin.textField.fontSize = (int)(LanguageManager.Get_FontSize(30) * Constants.Scale.x);

                // Written
                GUI.Label(new Rect(100 * Constants.Scale.x, 300 * Constants.Scale.y, 500 * Constants.Scale.x, 75 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_Gamertag), skin.label);
                _Gamertag = YourBand.Shared.Constants.String_Fix(GUI.TextField(new Rect(800 * Constants.Scale.x, 300 * Constants.Scale.y, 700 * Constants.Scale.x, 75 * Constants.Scale.y), _Gamertag, skin.textField));

                GUI.Label(new Rect(100 * Constants.Scale.x, 400 * Constants.Scale.y, 500 * Constants.Scale.x, 75 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_Password), skin.label);
                _Password = GUI.PasswordField(new Rect(800 * Constants.Scale.x, 400 * Constants.Scale.y, 700 * Constants.Scale.x, 75 * Constants.Scale.y), _Password, "*"[0], skin.textField);

                GUI.Label(new Rect(100 * Constants.Scale.x, 500 * Constants.Scale.y, 500 * Constants.Scale.x, 75 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_PasswordConfirm), skin.label);
                _Confirm_Password = GUI.PasswordField(new Rect(800 * Constants.Scale.x, 500 * Constants.Scale.y, 700 * Constants.Scale.x, 75 * Constants.Scale.y), _Confirm_Password, "*"[0], skin.textField);

                GUI.Label(new Rect(100 * Constants.Scale.x, 600 * Constants.Scale.y, 500 * Constants.Scale.x, 75 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_Email), skin.label);
                _Email = GUI.TextField(new Rect(800 * Constants.Scale.x, 600 * Constants.Scale.y, 700 * Constants.Scale.x, 75 * Constants.Scale.y), _Email, skin.textField);
                skin.label.fontSize = (int)(LanguageManager.Get_FontSize(25) * Constants.Scale.x);
                GUI.Label(new Rect(100 * Constants.Scale.x, 700 * Constants.Scale.y, 1700 * Constants.Scale.x, 75 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_Email_Desc), skin.label);

                // Action
                if (GUI.Button(new Rect(100 * Constants.Scale.x, 750 * Constants.Scale.y, 300 * Constants.Scale.x, 100 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_Signup), skin.button))
                {
                    // The retry delegates below capture this instance, not copies, so they read
                    // these two properties when OK is pressed.
                    _Last_Email = _Email;
                    _Last_GamerTag = _Gamertag;
                    // The checks run in order, and only the first one that fails shows a message.
                    // For example, an empty email together with mismatched passwords shows only
                    // the empty-fields message.
                    if (string.IsNullOrEmpty(_Password) || string.IsNullOrEmpty(_Confirm_Password) || string.IsNullOrEmpty(_Email) || string.IsNullOrEmpty(_Gamertag))
                    {
                        Menu_Wait NewWaitPage = new Menu_Wait();
                        NewWaitPage.Wait_Window_Title = (LanguageManager.Get_String(Language_Strings.Load_Window_Title));
                        NewWaitPage.Wait_Description = (LanguageManager.Get_String(Language_Strings.LoginSystem_Signup_EmptyGaps));
                        NewWaitPage.Wait_Button_Visible = true;
                        NewWaitPage.Wait_Button_Text = (LanguageManager.Get_String(Language_Strings.Menu_Result_Ok));
                        // Loads a new Menu_SignIn on the sign-up page. Email and gamertag go
                        // straight into its private fields, and the password fields start empty
                        // again. The new instance's _Last_ properties are unset, so Start keeps
                        // those values unless a user is logged in.
                        NewWaitPage.Wait_Button_Action = delegate ()
                            {
                                Main.Instance.Load(new Menu_SignIn
                                {
                                    PageNumber = (int)PageNo.Skywave_SignUp,
                                    _Email = _Last_Email,
                                    _Gamertag = _Last_GamerTag,
                                    _Menu_Came_From = _Menu_Came_From,
                                });
                            };
                        Main.Instance.Load(NewWaitPage);
                    }
                    else if (_Password != _Confirm_Password)
                    {
                        Menu_Wait NewWaitPage = new Menu_Wait();
                        NewWaitPage.Wait_Window_Title = (LanguageManager.Get_String(Language_Strings.Load_Window_Title));
                        NewWaitPage.Wait_Description = (LanguageManager.Get_String(Language_Strings.LoginSystem_Signup_Response_FalsePassword));
                        NewWaitPage.Wait_Button_Visible = true;
                        NewWaitPage.Wait_Button_Text = (LanguageManager.Get_String(Language_Strings.Menu_Result_Ok));
                        NewWaitPage.Wait_Button_Action = delegate ()
                            {
                            Main.Instance.Load(new Menu_SignIn
                            {
                                PageNumber = (int)PageNo.Skywave_SignUp,
                                _Email = _Last_Email,
                                _Gamertag = _Last_GamerTag,
                                _Menu_Came_From = _Menu_Came_From,
                            });
                        };
                        Main.Instance.Load(NewWaitPage);
                    }
                    else if (!YourBand.Shared.Constants.IsEmail(_Email))
                    {
                        Menu_Wait NewWaitPage = new Menu_Wait();
                        NewWaitPage.Wait_Window_Title = (LanguageManager.Get_String(Language_Strings.Load_Window_Title));
                        NewWaitPage.Wait_Description = (LanguageManager.Get_String(Language_Strings.LoginSystem_Signup_Response_FalseEmail));
                        NewWaitPage.Wait_Button_Visible = true;
                        NewWaitPage.Wait_Button_Text = (LanguageManager.Get_String(Language_Strings.Menu_Result_Ok));
                        NewWaitPage.Wait_Button_Action = delegate ()
                            {
                            Main.Instance.Load(new Menu_SignIn
                            {
                                PageNumber = (int)PageNo.Skywave_SignUp,
                                _Email = _Last_Email,
                                _Gamertag = _Last_GamerTag,
                                _Menu_Came_From = _Menu_Came_From,
                            });
                        };
                        Main.Instance.Load(NewWaitPage);
                    }
                    else
                    {
                        // Unlike the login call, this one includes Email, and PageNoCameFrom is 3.
                        Main.Instance.Load(new Menu_SignIn_LocalProvider
                        {
                            Wait_Title = (LanguageManager.Get_String(Language_Strings.Load_Title_Load)),
                            Email = _Email,
                            GamerTag = _Gamertag,
                            Password = _Password,
                            PageNoCameFrom = PageNumber,
                            Menu_CameFrom = _Menu_Came_From,
                        });
                    }
                }
                // The label size is set back to 35 here because the description label above
                // dropped it to 25.
                skin.label.fontSize = (int)(LanguageManager.Get_FontSize(35) * Constants.Scale.x);
                GUI.Label(new Rect(100 * Constants.Scale.x, 850 * Constants.Scale.y, 1700 * Constants.Scale.x, 75 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_LoginIfYouHave), skin.label);
                if (GUI.Button(new Rect(100 * Constants.Scale.x, 920 * Constants.Scale.y, 300 * Constants.Scale.x, 100 * Constants.Scale.y), LanguageManager.Get_String(Language_Strings.LoginSystem_Login), skin.button))
                {
                    // On this page Back_Action decrements PageNumber from 3 to 2, so the same
                    // instance shows the login page and keeps the typed values.
                    Back_Action();
                }
            }
            #endregion
        }

        /// <summary>
        /// Handles going back from both pages. From login it leaves the screen. From sign-up it
        /// stays on this screen.
        /// </summary>
        public override void Back_Action()
        {
            if (PageNumber == (int)PageNo.Skywave_Login)
            {
                // Loads whatever the creator stored in _Menu_Came_From.
                Main.Instance.Load(_Menu_Came_From);
            }
            else
            {
                // Works only because Skywave_SignUp follows Skywave_Login directly, taking the
                // page from 3 to 2.
                PageNumber--;
            }
        }
        #endregion
    }
}
