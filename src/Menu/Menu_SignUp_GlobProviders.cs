namespace Menu
{
    using BLL;
    using System;
    using Bitrave.Azure;
    using Shared;
    using Unity = UnityEngine;
    using BLL.ServiceAPI;

    /// <summary>
    /// Wait menu for sign-up through an external provider, mapping the chosen provider to the cloud
    /// service's authentication provider.
    /// </summary>
    public class Menu_SignUp_GlobProviders : Menu_Wait
    {

        /// <summary>
        /// A variable is used for telling us that the current button pressed is which one ?
        /// Currently we have just got microsoft , google and facebook .
        /// </summary>
        public LoginProviders _Provider;

        /// <summary>
        /// Current State . it changes in Update
        /// </summary>
        private _State _Current_State;

        /// <summary>
        /// the last returned values from RegisterOrUpdate API
        /// </summary>
        private global::BLL.ServiceAPI.RegisterOrUpdate_Return _Current_Return;

        /// <summary>
        /// helps the azure to detect the current login provider is which one ?
        /// </summary>
        private Bitrave.Azure.AuthenticationProvider _Azure_Provider;

        /// <summary>
        /// the Time that last API call is called. if the api is called couple ,lastTry must to have been change
        /// </summary>
        private float _LastTry;

        /// <summary>
        /// Start Method
        /// _Provider variable chooses the Azure_Provider
        /// </summary>
        public override void Start()
        {
            switch (this._Provider)
            {
                case LoginProviders.Facebook:
                    this._Azure_Provider = Bitrave.Azure.AuthenticationProvider.Facebook;
                    break;
                case LoginProviders.Microsoft:
                    this._Azure_Provider = Bitrave.Azure.AuthenticationProvider.MicrosoftAccount;
                    break;
                case LoginProviders.Google:
                    this._Azure_Provider = Bitrave.Azure.AuthenticationProvider.Google;
                    break;
                // The corporate login has no cloud provider, so _Azure_Provider keeps its default
                // value.
                case LoginProviders.CorporateLogin:
                    // do Nothing special
                    break;
                default:
                    break;
            }

            base.Start();
        }

        int _CountTry;

        /// <summary>
        /// Update method is executed at every time a frame is displayed!
        /// After too many tries it shows the failure message and returns to the sign in menu
        /// </summary>
        public override void Update()
        {

            // This block runs once the count reaches 2: the shown button marks it done, so the back
            // handler is added only once.
            if (_CountTry >= 2 && !Wait_Button_Visible)
            {
                Wait_Description = LanguageManager.Get_String(BLL.Language_Strings.LoginSystem_Signup_Response_Failed);
                Wait_Button_Visible = true;
                Wait_Button_Text = LanguageManager.Get_String(BLL.Language_Strings.Menu_Result_Ok);
                Wait_Button_Action = new Action(() =>
                {
                    // A new sign-in menu is loaded without the previous email, gamer tag or page.
                    Main.Instance.Load(new Menu_SignIn());
                });
                Wait_Back_Action += (s1, e1) =>
                {
                    Main.Instance.Load(new Menu_SignIn());
                };
            }

            base.Update();



        }


        /// <summary>
        /// List of all States.
        /// These are print of states
        /// </summary>
        private enum _State
        {
            Provider_Fail,
            Set_GamerTag,
            Success

        }
    }

}
