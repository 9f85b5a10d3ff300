// Stand-in for the game's server: the web API (POST api/NAME), in memory; JSON field names mirror the game's DTOs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace YourBand.Server
{
    /// <summary>Answers api/Leaderboard_Save_2, api/RegisterOrUpdate and api/Notification_Register from what the game sent.</summary>
    internal sealed class ServerApi
    {
        /// <summary>Same names and numbers as the game's Service_ResponseCodes_RegisterOrUpdate.</summary>
        private enum ResponseCodes
        {
            Success = 1,
            GamerTagExists = 2,
            CorporateLogin_RegisterSuccess_NeedsToConfirm = 3,
            CorporateLogin_EmailExists = 4,
            CorporateLogin_IncorrectUserPass = 5,
            CorporateLogin_NotConfirmed = 6,
        }
        /// <summary>The game's LoginProviders.CorporateLogin.</summary>
        private const int Provider_CorporateLogin = 4;

        private readonly object _Lock = new object();
        private readonly List<Entry> _Entries = new List<Entry>();
        private readonly Dictionary<string, User> _Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Notification_Register_Arg> _Registrations = new Dictionary<string, Notification_Register_Arg>();

        /// <summary>The JSON answer, or null for an unknown API name.</summary>
        public string Invoke(string name, string json)
        {
            object result;
            lock (_Lock)
            {
                switch (name)
                {
                    case "Leaderboard_Save_2": result = _Leaderboard_Save(JsonConvert.DeserializeObject<Leaderboard_Save_Arg>(json)); break;
                    case "RegisterOrUpdate": result = _RegisterOrUpdate(JsonConvert.DeserializeObject<RegisterOrUpdate_Arg>(json)); break;
                    case "Notification_Register": result = _Notification_Register(JsonConvert.DeserializeObject<Notification_Register_Arg>(json)); break;
                    default: return null;
                }
                return JsonConvert.SerializeObject(result);
            }
        }

        #region Leaderboard_Save_2
        /// <summary>
        /// Stores a band result (replacing an earlier send with the same UniqueId), gives the song's
        /// leaderboard when BundleId is set, and always the requester's best record of each song.
        /// </summary>
        private Leaderboard_Save_Return _Leaderboard_Save(Leaderboard_Save_Arg arg)
        {
            var players = arg.BandResult?.PlayerResults ?? new List<PlayerResult>();
            var bundleId = arg.BundleId ?? players.Select(a1 => a1.BundleResult?.BundleId).FirstOrDefault(a1 => a1 != null);
            if (arg.BandResult != null && bundleId != null)
            {
                var entry = new Entry
                {
                    UniqueId = string.IsNullOrEmpty(arg.UniqueId) ? Guid.NewGuid().ToString() : arg.UniqueId,
                    BundleId = bundleId.Value,
                    Text = arg.BandResult.Text,
                    Value = players.Sum(a1 => (double)(a1.BundleResult?.Score ?? 0)),
                    PlayedDevices = players.Select(a1 => new LeaderboardItem_PlayedDevice { DeviceId = a1.BundleResult?.DeviceId ?? 0, User_Text = a1.UserText }).ToList(),
                };
                entry.Requesters.UnionWith(players.SelectMany(a1 => new[] { a1.DeviceUniqueId, a1.UserId }).Concat(new[] { arg.Requester_DeviceUniqueId, arg.Requester_UserId }).Where(a1 => !string.IsNullOrEmpty(a1)));
                _Entries.RemoveAll(a1 => a1.UniqueId == entry.UniqueId);
                _Entries.Add(entry);
            }

            var requester = new[] { arg.Requester_DeviceUniqueId, arg.Requester_UserId }.Where(a1 => !string.IsNullOrEmpty(a1)).ToList();
            return new Leaderboard_Save_Return
            {
                Leaderboard = arg.BundleId == null ? null : _Ranked(arg.BundleId.Value),
                BestRecords = _Entries.Select(a1 => a1.BundleId).Distinct()
                    .Select(id => _Ranked(id).Cast<Entry>().FirstOrDefault(a1 => a1.Requesters.Overlaps(requester)))
                    .Where(a1 => a1 != null)
                    .Select(a1 => new Leaderboard_Record { BundleId = a1.BundleId, RankN = a1.RankN, Value = a1.Value }).ToList(),
            };
        }

        /// <summary>The song's entries, best first; equal values share a rank (90, 80, 80, 70 give 1, 2, 2, 4).</summary>
        private List<Service_Data_LeaderboardItem> _Ranked(int bundleId)
        {
            var list = _Entries.Where(a1 => a1.BundleId == bundleId).OrderByDescending(a1 => a1.Value).ToList<Service_Data_LeaderboardItem>();
            for (int i = 0; i < list.Count; i++)
            {
                list[i].RowN = i + 1;
                list[i].RankN = i > 0 && list[i].Value == list[i - 1].Value ? list[i - 1].RankN : i + 1;
            }
            return list;
        }
        #endregion

        #region RegisterOrUpdate
        /// <summary>With an e-mail it signs up (the account counts as confirmed); without one it logs in with gamertag and password.</summary>
        private RegisterOrUpdate_Return _RegisterOrUpdate(RegisterOrUpdate_Arg arg)
        {
            var login = arg.CorporateLoginData ?? new CorporateLoginData();
            User user;
            if (!string.IsNullOrEmpty(login.Email))
            {
                if (string.IsNullOrEmpty(login.Gamertag) || string.IsNullOrEmpty(login.Password))
                    return new RegisterOrUpdate_Return { ResponseCode = 0 }; // no code of the enum: the game shows its general failure
                if (_Users.ContainsKey(login.Gamertag))
                    return new RegisterOrUpdate_Return { ResponseCode = (int)ResponseCodes.GamerTagExists };
                if (_Users.Values.Any(a1 => string.Equals(a1.Email, login.Email, StringComparison.OrdinalIgnoreCase)))
                    return new RegisterOrUpdate_Return { ResponseCode = (int)ResponseCodes.CorporateLogin_EmailExists };
                user = new User { Id = Guid.NewGuid().ToString("N"), Gamertag = login.Gamertag, Email = login.Email, LanguageId = login.LanguageId, Salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16)) };
                user.Hash = _Hash(user.Salt, login.Password);
                _Users.Add(user.Gamertag, user);
                return new RegisterOrUpdate_Return { ResponseCode = (int)ResponseCodes.CorporateLogin_RegisterSuccess_NeedsToConfirm, Data = _Data(user, arg) };
            }
            if (login.Gamertag == null || !_Users.TryGetValue(login.Gamertag, out user) || user.Hash != _Hash(user.Salt, login.Password ?? ""))
                return new RegisterOrUpdate_Return { ResponseCode = (int)ResponseCodes.CorporateLogin_IncorrectUserPass };
            user.LanguageId = login.LanguageId;
            return new RegisterOrUpdate_Return { ResponseCode = (int)ResponseCodes.Success, Data = _Data(user, arg) };
        }

        private static string _Hash(string salt, string password) { return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password))); }

        /// <summary>The user's data as the game keeps it (no password).</summary>
        private static RegisterOrUpdate_Arg _Data(User user, RegisterOrUpdate_Arg arg)
        {
            return new RegisterOrUpdate_Arg
            {
                id = user.Id,
                Text = user.Gamertag,
                Email = user.Email,
                Provider = Provider_CorporateLogin,
                CorporateLoginData = new CorporateLoginData { Gamertag = user.Gamertag, Email = user.Email, LanguageId = user.LanguageId },
                Request_UniqueId = arg.Request_UniqueId,
            };
        }
        #endregion

        /// <summary>The registration id is made from the handle; the device and user are kept with it.</summary>
        private Notification_Register_Return _Notification_Register(Notification_Register_Arg arg)
        {
            var id = "reg_" + arg.Handle;
            _Registrations[id] = arg;
            Console.WriteLine("Notification_Register: " + id + ", device " + arg.DeviceId + ", user " + arg.UserId);
            return new Notification_Register_Return { RegistrationId = id };
        }

        #region Data (the game's field names)
        private sealed class Entry : Service_Data_LeaderboardItem
        {
            [JsonIgnore] public HashSet<string> Requesters = new HashSet<string>();
        }
        private sealed class User { public string Id, Gamertag, Email, Salt, Hash; public int LanguageId; }

        private class Cloud_DataItem { public string UserId; }
        private sealed class Leaderboard_Save_Arg : Cloud_DataItem
        {
            public BandResult BandResult; public string UniqueId; public int? BundleId; public string Requester_DeviceUniqueId, Requester_UserId;
        }
        private sealed class BandResult { public string Text; public List<PlayerResult> PlayerResults; }
        private sealed class PlayerResult { public string UserId, UserText, DeviceUniqueId; public BundleResult BundleResult; }
        private sealed class BundleResult { public int BundleId, DeviceId; public float Score; }
        private sealed class Leaderboard_Save_Return { public List<Service_Data_LeaderboardItem> Leaderboard; public List<Leaderboard_Record> BestRecords; }
        private class Service_Data_LeaderboardItem
        {
            public string UniqueId; public int BundleId; public string Text; public long RowN; public double Value; public long RankN;
            public List<LeaderboardItem_PlayedDevice> PlayedDevices;
        }
        private sealed class LeaderboardItem_PlayedDevice { public int DeviceId; public string User_Text; }
        private sealed class Leaderboard_Record { public int BundleId; public long RankN; public double Value; }

        private sealed class RegisterOrUpdate_Arg : Cloud_DataItem
        {
            public string id, Text, Email, Request_UniqueId; public int Provider; public CorporateLoginData CorporateLoginData;
        }
        private sealed class CorporateLoginData { public string Gamertag, Password, Email; public int LanguageId; }
        private sealed class RegisterOrUpdate_Return { public RegisterOrUpdate_Arg Data; public int ResponseCode; }
        private sealed class Notification_Register_Arg : Cloud_DataItem { public string Handle, DeviceId; }
        private sealed class Notification_Register_Return { public string RegistrationId; }
        #endregion
    }
}
