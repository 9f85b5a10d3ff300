/// <summary>
/// Numeric ids for device platforms, app stores and instruments; explicit values fix what each
/// member casts to.
/// </summary>
public enum AppInfo_DevicePlatformDevIds
{
    Android = 1,
    WindowsPhone = 2,
    Windows = 3,
    iOS = 4,
}

public enum AppInfo_StoreDevIds
{
    CafeBazar = 1,
    Google = 2,
    Microsoft = 3,
    Apple = 4,
    Sibche = 5,
}

public enum DeviceDevIds
{
    Piano = 1,
    Guitar_Acoustic = 2,
    Drum = 3,
    Guitar_Electric = 4,
}
