// Stand-in for Bitrave.Azure (Azure Mobile Services plugin for Unity): the sign-in providers the game names.
namespace Bitrave.Azure
{
    public enum AuthenticationProvider
    {
        MicrosoftAccount,
        Google,
        Facebook
    }
}
