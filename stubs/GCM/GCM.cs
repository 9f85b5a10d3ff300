// Stand-in for GCM (Google Cloud Messaging Unity plugin): no push service here. Register answers half a second later,
// as the service answers over the network, through the registered callback, with this install's own registration id
// (made once and kept in the persistent data path); no message ever arrives.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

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

    /// <summary>Empty until Register has been answered in this process.</summary>
    public static string GetRegistrationId() { return _RegistrationId; }

    /// <summary>Half a second later, sets the registration id "gcm-reg-{sender ids}-{install id}" and hands it to the registered callback.</summary>
    public static void Register(string[] senderIds)
    {
        var install = Path.Combine(Application.persistentDataPath, "GCM_InstallId.txt");
        if (!File.Exists(install)) File.WriteAllText(install, Guid.NewGuid().ToString("N"));
        new GameObject("GCM").AddComponent<Answer>().RegistrationId = "gcm-reg-" + string.Join(",", senderIds) + "-" + File.ReadAllText(install);
    }

    /// <summary>The service's answer, half a second after the request.</summary>
    private class Answer : MonoBehaviour
    {
        public string RegistrationId;
        private readonly float _At = Time.time + 0.5f;

        void Update()
        {
            if (Time.time < _At) return;
            _RegistrationId = RegistrationId;
            _Registered?.Invoke(RegistrationId);
            Destroy(gameObject);
        }
    }
}
