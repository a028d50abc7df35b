// Stand-in for Steamworks.NET: SteamUserStats (stats and achievements kept in a JSON file in the stand-in's folder).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private class Data
        {
            public Dictionary<string, int> stats = new Dictionary<string, int>();
            public Dictionary<string, bool> achievements = new Dictionary<string, bool>();
        }

        private static Data s_data;

        private static string FilePath => Path.Combine(SteamStandIn.Root, "stats.json");

        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.IsInitialized)
            {
                return false;
            }

            s_data = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(FilePath)) : new Data();
            SteamAPI.QueueCallback(new UserStatsReceived_t
            {
                m_nGameID = (ulong)new CGameID(SteamUtils.GetAppID()),
                m_eResult = EResult.k_EResultOK
            });
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            // Once stats are loaded, any name gives true, with 0 when it is unset, unlike Steam,
            // which returns false for a stat the app does not define.
            return s_data != null && (s_data.stats.TryGetValue(pchName, out pData) || true);
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (s_data == null)
            {
                return false;
            }

            s_data.stats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return s_data != null && (s_data.achievements.TryGetValue(pchName, out pbAchieved) || true);
        }

        public static bool SetAchievement(string pchName)
        {
            if (s_data == null)
            {
                return false;
            }

            s_data.achievements[pchName] = true;
            Debug.Log("[steam] achievement " + pchName);
            return true;
        }

        public static bool StoreStats()
        {
            if (s_data == null)
            {
                return false;
            }

            Directory.CreateDirectory(SteamStandIn.Root);
            // Only writes the local file and queues no UserStatsStored_t callback, unlike Steam,
            // which uploads the stats and then reports back through that callback.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_data, Formatting.Indented));
            return true;
        }

        internal static void Forget()
        {
            s_data = null;
        }
    }
}
