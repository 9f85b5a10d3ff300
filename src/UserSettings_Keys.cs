/// <summary>
/// PlayerPrefs keys of the user's play settings: the member names are the keys (used through ToString()).
/// </summary>
public enum UserSettings_Keys
{
    Delay,
}
