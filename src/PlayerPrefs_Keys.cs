/// <summary>
/// PlayerPrefs keys: the member names are the keys (used through ToString()).
/// </summary>
public enum PlayerPrefs_Keys
{
    First_Time,
    lastSongId,
    Nationality,
    Band,
    BundlesVersion,
    Notification_RegistrationId,
    Manual_IP,
    GamePlayOption,
    DeviceUniqueId,
    LanguageId,
}
