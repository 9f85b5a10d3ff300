/*
 * Drives a sign-up or login request against the RegisterOrUpdate service as a frame-by-frame state
 * machine shown inside the wait window it inherits. Start picks the sign-up or login branch from
 * PageNoCameFrom, creates one request id and the list of pending calls, so Update must only run
 * after it. Each Update moves one step: a NotCalled state sends the call and moves to Waiting, and
 * Waiting polls the pending calls or retries after a timeout. The Error or Success state then
 * shows its message once and drops to None. Errors reuse the OK button to reopen Menu_SignIn with
 * the typed email and gamertag.
 */
namespace Menu
{
    using BLL;
    using BLL.ServiceAPI;
    using Shared;
    using Skywave.Threading.Tasks;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Unity = UnityEngine;

    internal class Menu_SignIn_LocalProvider : Menu_Wait
    {
        /// <summary>
        /// Current State . it changes in Update
        /// </summary>
        private _State _Current_State;

        /// <summary>
        /// the last returned values from RegisterOrUpdate API
        /// </summary>
        private global::BLL.ServiceAPI.RegisterOrUpdate_Return _Current_Return;

        /// <summary>
        /// the Time that last API call is called. if the api is called couple ,lastTry must to have been change
        /// </summary>
        private float _LastTry;

        /// <summary>
        /// is used to help server to detect each request .  it deosn't allow the server to duplicate the data
        /// </summary>
        private string _RequestId;

        /// <summary>
        /// Callback List of current API requests.
        /// </summary>
        private List<TaskRunResult<RegisterOrUpdate_Return>> _Callback_List;

        /// <summary>
        /// GA param Time for start each try
        /// </summary>
        private float _GA_TimeStart_Try;

        /// <summary>
        /// a help variable to show a description of error!
        /// it have diffrent values through the mehod
        /// </summary>
        private string _error_description;

        /// <summary>
        /// The data sent with the last login request
        /// </summary>
        private global::BLL.ServiceAPI.RegisterOrUpdate_Arg Gamer_SavePack;

        /// <summary>
        /// The data returned for the logged in user
        /// </summary>
        private global::BLL.ServiceAPI.RegisterOrUpdate_Arg _Loggedinuser_savepack;

        /// <summary>
        /// the menu that we are invoked the sign in menu for !
        /// </summary>
        public global::BLL.MenuDescriptor Menu_CameFrom { get; set; }

        /// <summary>
        /// Constructor of the local providermenu
        /// </summary>
        public Menu_SignIn_LocalProvider()
            : base()
        {
        }

        /// <summary>
        /// Inputs read by Start and Update. Email and GamerTag are also handed back to Menu_SignIn
        /// so its form can be refilled, while Password is only sent with the request.
        /// </summary>
        public string Email;
        public string GamerTag;
        public string Password;
        /// <summary>
        /// Compared with Menu_SignIn.PageNo.Skywave_Login in Start, and any other value takes the
        /// sign-up branch. The value is passed back as PageNumber when an error sends the user
        /// back.
        /// </summary>
        public int PageNoCameFrom;
        /// <summary>
        /// starting values in priming the variables.
        /// </summary>
        public override void Start()
        {
            if (this.PageNoCameFrom == (int)Menu_SignIn.PageNo.Skywave_Login)
            {
                Main.Instance.GA.LogEvent("Login", "Screen", string.Empty, 0);
                _Current_State = _State.Login_Api_NotCalled;
            }
            else
            {
                Main.Instance.GA.LogEvent("SignUp", "Screen", string.Empty, 0);
                _Current_State = _State.SignUp_Api_NotCalled;
            }
            // One id per menu instance, so a retry sends the same Request_UniqueId as the first
            // call and both requests carry the same id.
            this._RequestId = Guid.NewGuid().ToString();
            // Update adds to this list without a null check, so Start has to run first. The list
            // is never cleared, so an earlier call stays pollable after a retry.
            _Callback_List = new List<TaskRunResult<RegisterOrUpdate_Return>>();
            // Zero means no call has been sent yet, and the Waiting states treat a value of zero
            // or less as an expired wait.
            _LastTry = 0;
            base.Start();
        }

        /// <summary>
        /// Number of calls sent by this instance, shared by whichever branch runs. It is
        /// incremented after the Start event is logged, so the first try logs 0 and the retry logs
        /// 1, and reaching 2 stops further retries.
        /// </summary>
        int _CountTry;
        /// <summary>
        /// Change then current state .
        /// This method is made in many condintions to change between states
        /// </summary>
        public override void Update()
        {
            switch (this._Current_State)
            {
                case _State.SignUp_Api_NotCalled:
                    // The timing start is reset on every try, so the duration logged in the Error
                    // or Success state covers only the last try, not the retries before it.
                    this._GA_TimeStart_Try = Unity.Time.time;
                    Main.Instance.GA.LogEvent("SignUp", "Try", "Start", _CountTry);
                    _CountTry++;
                    this._Current_State = _State.SignUp_Api_Waiting;
                    // Sign-up sends the email and sends the password twice, as Password and
                    // PasswordConfirm. The returned task is kept in the list and polled in the
                    // Waiting state.
                    _Callback_List.Add(Main.Instance.ServiceClient.InvokeApi<RegisterOrUpdate_Return, RegisterOrUpdate_Arg>("RegisterOrUpdate", new RegisterOrUpdate_Arg()
                    {
                        CorporateLoginData = new global::BLL.ServiceData.CorporateLoginData()
                        {
                            Email = this.Email,
                            Gamertag = this.GamerTag,
                            Password = this.Password,
                            PasswordConfirm = this.Password,
                            LanguageId = global::BLL.LanguageManager.LanguagePack_Current.Id,
                        },
                        _Key = DataManager._Create(),
                        Request_UniqueId = this._RequestId
                    }));

                    // Stamps the send time after the call, so the 7-second timeout in the Waiting
                    // state counts from here.
                    _LastTry = Unity.Time.time;
                    break;
                case _State.SignUp_Api_Waiting:
                    // Takes the first finished call in the list, which after a retry may be the
                    // earlier one. If none has finished, the timeout branch below runs instead.
                    var returned = _Callback_List.FirstOrDefault(a1 => a1.IsCompleted);
                    if (returned != null)
                    {
                        // A call that finished without success, or with no result, is shown as a
                        // generic sign-up failure.
                        if (returned.IsSuccess != true || returned.Result == null)
                        {
                            _error_description = LanguageManager.Get_String(BLL.Language_Strings.LoginSystem_Signup_Response_Failed);
                            this._Current_State = _State.SignUp_Error;
                        }
                        else
                        {
                            // Only CorporateLogin_RegisterSuccess_NeedsToConfirm counts as a
                            // successful sign-up. Every other code, including any not listed here,
                            // ends in SignUp_Error with a matching message.
                            switch ((Service_ResponseCodes_RegisterOrUpdate)returned.Result.ResponseCode)
                            {
                                case Service_ResponseCodes_RegisterOrUpdate.GamerTagExists:
                                    this._Current_State = _State.SignUp_Error;
                                    _error_description = LanguageManager.Get_String(BLL.Language_Strings.LoginSystem_Signup_Response_GamerTagExists);
                                    break;
                                case Service_ResponseCodes_RegisterOrUpdate.CorporateLogin_RegisterSuccess_NeedsToConfirm:
                                    this._Current_State = _State.SignUp_Success;
                                    break;
                                case Service_ResponseCodes_RegisterOrUpdate.CorporateLogin_EmailExists:
                                    this._Current_State = _State.SignUp_Error;
                                    _error_description = LanguageManager.Get_String(BLL.Language_Strings.LoginSystem_Signup_Response_EmailExists);
                                    break;
                                default:
                                    this._Current_State = _State.SignUp_Error;
                                    _error_description = LanguageManager.Get_String(BLL.Language_Strings.LoginSystem_Signup_Response_Failed);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Example: a call sent at 10.0 s is still unfinished at 17.5 s. Since 7.5
                        // > 7, with _CountTry at 1 the state returns to SignUp_Api_NotCalled and a
                        // second call is sent; at 2 the error is shown instead.
                        if (
                            (Unity.Time.time - _LastTry > 7)
                            ||
                            (_LastTry <= 0)
                           )
                        {
                            if (_CountTry < 2)
                            {
                                // it'll redo the call the api
                                this._Current_State = _State.SignUp_Api_NotCalled;
                            }
                            else
                            {
                                // it'll show the error window
                                this._Current_State = _State.SignUp_Error;
                                _error_description = LanguageManager.Get_String(BLL.Language_Strings.LoginSystem_Signup_Response_Failed);
                            }
                        }
                    }
                    break;
                case _State.SignUp_Error:
                    // Duration in milliseconds, truncated by the cast: a try started at 12.0 s
                    // that fails at 15.25 s logs 3250.
                    Main.Instance.GA.LogTiming("SignUp", (long)((Unity.Time.time - _GA_TimeStart_Try) * 1000), "Try", "Failure");
                    Main.Instance.GA.LogEvent("SignUp", "Try", "Failure", 0);
                    _Error_Window(_error_description);
                    // Dropping to None at once makes the error window and the GA events happen a
                    // single time rather than on every frame.
                    this._Current_State = _State.None;
                    break;
                case _State.SignUp_Success:
                    Main.Instance.GA.LogTiming("SignUp", (long)((Unity.Time.time - _GA_TimeStart_Try) * 1000), "Try", "Success");
                    Main.Instance.GA.LogEvent("SignUp", "Try", "Success", 0);
                    this._Current_State = _State.None;
                    // Reuses the wait window as a message box. Clearing the title also stops the
                    // dot animation in Menu_Wait.Update.
                    this.Wait_Title = string.Empty;
                    this.Wait_Description = LanguageManager.Get_String(BLL.Language_Strings.LoginSystem_Signup_Response_RegisterSuccess_NeedsToConfirm);
                    this.Wait_Button_Visible = true;
                    this.Wait_Button_Text = LanguageManager.Get_String(BLL.Language_Strings.Menu_Result_Ok);
                    // The OK button reopens Menu_SignIn with the gamertag and email just
                    // registered and the originating menu carried over.
                    Wait_Button_Action = new Action(() =>
                    {
                        Main.Instance.Load(new Menu_SignIn()
                        {
                            _Last_GamerTag = this.GamerTag,
                            _Last_Email = this.Email,
                            _Menu_Came_From = this.Menu_CameFrom
                        });
                    });
                    break;
                case _State.Login_Api_NotCalled:

                    this._GA_TimeStart_Try = Unity.Time.time;
                    Main.Instance.GA.LogEvent("Login", "Try", "Start", _CountTry);
                    this._Current_State = _State.Login_Api_Waiting;
                    _CountTry++;
                    // Login sends only the gamertag and password, with no email. The argument is
                    // also kept in Gamer_SavePack through the assignment inside the call.
                    _Callback_List.Add(Main.Instance.ServiceClient.InvokeApi<RegisterOrUpdate_Return, RegisterOrUpdate_Arg>("RegisterOrUpdate",
                        Gamer_SavePack = new RegisterOrUpdate_Arg()
                        {
                            CorporateLoginData = new global::BLL.ServiceData.CorporateLoginData()
                            {
                                Gamertag = this.GamerTag,
                                Password = this.Password,
                                LanguageId = global::BLL.LanguageManager.LanguagePack_Current.Id,
                            },
                            _Key = DataManager._Create(),
                            Request_UniqueId = this._RequestId,
                        }));
                    _LastTry = Unity.Time.time;
                    break;
                case _State.Login_Api_Waiting:
                    // Unlike the sign-up branch, this picks the first call that reports success,
                    // so a failed call does not end the wait; only the timeout below moves on from
                    // it.
                    var returned1 = _Callback_List.FirstOrDefault(a1 => a1.IsSuccess);
                    if (returned1 != null)
                    {

                        // A successful call that carries no result still ends as an unknown error.
                        if (returned1.IsSuccess != true || returned1.Result == null)
                        {
                            this._Current_State = _State.LogIn_Error;
                            _error_description = LanguageManager.Get_String(BLL.Language_Strings.Login_UnknownError);
                        }
                        else
                        {
                            // Only Success logs the user in. Incorrect credentials and an
                            // unconfirmed account each get their own message, and any other code
                            // gets the generic failure text.
                            switch ((Service_ResponseCodes_RegisterOrUpdate)returned1.Result.ResponseCode)
                            {
                                case Service_ResponseCodes_RegisterOrUpdate.Success:
                                    this._Current_State = _State.LogIn_Success;
                                    // The returned Data is held here until LogIn_Success writes it
                                    // into the game data.
                                    this._Loggedinuser_savepack = returned1.Result.Data;
                                    break;
                                case Service_ResponseCodes_RegisterOrUpdate.CorporateLogin_IncorrectUserPass:
                                    this._Current_State = _State.LogIn_Error;
                                    _error_description = LanguageManager.Get_String(BLL.Language_Strings.LoginSystem_Login_Response_Failed);
                                    break;
                                case Service_ResponseCodes_RegisterOrUpdate.CorporateLogin_NotConfirmed:
                                    this._Current_State = _State.LogIn_Error;
                                    _error_description = LanguageManager.Get_String(BLL.Language_Strings.LoginSystem_Login_Response_NotConfirmed);
                                    break;
                                default:
                                    this._Current_State = _State.LogIn_Error;
                                    _error_description = LanguageManager.Get_String(BLL.Language_Strings.LoginSystem_Signup_Response_Failed);
                                    break;
                            }
                        }

                    }
                    else
                    {
                        // Same rule as sign-up: after 7 seconds without a successful call one
                        // retry is sent, and after that the error is shown.
                        if (
                            (Unity.Time.time - _LastTry > 7)
                            ||
                            (_LastTry <= 0)
                           )
                        {
                            if (_CountTry < 2)
                            {
                                this._Current_State = _State.Login_Api_NotCalled;
                            }
                            else
                            {
                                // it'll show the error window
                                this._Current_State = _State.LogIn_Error;
                                _error_description = LanguageManager.Get_String(BLL.Language_Strings.LoginSystem_Signup_Response_Failed);
                            }
                        }
                    }
                    break;
                case _State.LogIn_Error:


                    Main.Instance.GA.LogTiming("Login", (long)((Unity.Time.time - _GA_TimeStart_Try) * 1000), "Try", "Failure");
                    Main.Instance.GA.LogEvent("Login", "Try", "Failure", 0);

                    _Error_Window(_error_description);
                    this._Current_State = _State.None;
                    break;
                case _State.LogIn_Success:
                    Main.Instance.GA.LogTiming("Login", (long)((Unity.Time.time - _GA_TimeStart_Try) * 1000), "Try", "Success");
                    Main.Instance.GA.LogEvent("Login", "Try", "Success", 0);
                    this._Current_State = _State.None;
                    // Writes the data returned by the server as the logged-in user, then refreshes
                    // the online user and returns to the menu that opened sign-in. The state was
                    // set to None first, so this runs a single time.
                    DataManager.Data_Game_Actions(data =>
                    {
                        data.LoggedIn_User = this._Loggedinuser_savepack;
                        return true;
                    });

                    Main.Instance.Refresh_Online_User();
                    this.Back_Action();
                    break;
                case _State.None:
                default:
                    break;
            }
            base.Update();
        }

        /// <summary>
        /// A helper function to show an error window with some unavoidable duplicated code . 
        /// </summary>
        /// <param name="error_describe"></param>
        private void _Error_Window(string error_describe)
        {
            // Turns the wait window into an error message with an OK button. The button reopens
            // Menu_SignIn on the same page with the email and gamertag kept; the password is not
            // passed back.
            this.Wait_Title = string.Empty;
            this.Wait_Description = error_describe;
            this.Wait_Button_Visible = true;
            this.Wait_Button_Text = LanguageManager.Get_String(BLL.Language_Strings.Menu_Result_Ok);
            Wait_Button_Action = new Action(() =>
            {
                Main.Instance.Load(new Menu_SignIn()
                {
                    _Last_Email = this.Email,
                    _Last_GamerTag = GamerTag,
                    PageNumber = this.PageNoCameFrom,
                    _Menu_Came_From = this.Menu_CameFrom
                });
            });
        }

        /// <summary>
        /// the Place where the phone's back button is clicked
        /// Returns to the menu that opened this one
        /// </summary>
        public override void Back_Action()
        {
            // Menu_CameFrom is loaded as given, and a successful login also leaves through here.
            Main.Instance.Load(this.Menu_CameFrom);
        }

        /// <summary>
        /// a private enum that is printed state of Login window
        /// </summary>
        private enum _State
        {
            /// <summary>
            /// Each flow runs from NotCalled to Waiting, then to Error or Success, and ends in
            /// None, where Update only runs the base update.
            /// </summary>
            SignUp_Api_NotCalled,
            SignUp_Api_Waiting,
            SignUp_Error,
            SignUp_Success,
            Login_Api_NotCalled,
            Login_Api_Waiting,
            LogIn_Error,
            LogIn_Success,
            None,
        }
    }

}
