// Stand-in for GCM (Google Cloud Messaging Unity plugin): no push service here. Register answers at once,
// through the registered callback, with a registration id made from the sender ids; no message ever arrives.
using System;
using System.Collections.Generic;

public static class GCM
{
    private static Action<string> _Registered;
    private static string _RegistrationId = string.Empty;

    public static void Initialize() { }

    /// <summary>Kept; never called, as no message arrives.</summary>
    public static void SetMessageCallback(Action<Dictionary<string, object>> callback) { }

    public static void SetRegisteredCallback(Action<string> callback) { _Registered = callback; }

    /// <summary>Kept; never called.</summary>
    public static void SetDeleteMessagesCallback(Action<int> callback) { }

    /// <summary>Empty until Register has run in this process.</summary>
    public static string GetRegistrationId() { return _RegistrationId; }

    /// <summary>Sets the registration id "gcm-reg-{sender ids}" and hands it to the registered callback.</summary>
    public static void Register(string[] senderIds)
    {
        _RegistrationId = "gcm-reg-" + string.Join(",", senderIds);
        _Registered?.Invoke(_RegistrationId);
    }
}
