// Stand-in for Steamworks.NET (Steamworks namespace) and its sample SteamManager script: the Steam client is a
// platform service and is not rebuilt. Steam "runs" with a fixed local account; achievements and stats live in memory.
using System.Collections.Generic;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => true;
}

namespace Steamworks
{
    public struct AccountID_t
    {
        public uint m_AccountID;

        public AccountID_t(uint value)
        {
            m_AccountID = value;
        }

        public override string ToString() => m_AccountID.ToString();
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public AccountID_t GetAccountID() => new AccountID_t((uint)(m_SteamID & 0xFFFFFFFFul));
    }

    public static class SteamAPI
    {
        public static bool IsSteamRunning() => true;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(76561197960265728ul + 1000ul);
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() => "english";
    }

    public static class SteamUserStats
    {
        static readonly HashSet<string> achievements = new HashSet<string>();
        static readonly Dictionary<string, int> stats = new Dictionary<string, int>();

        /// <summary>
        /// Any name is accepted and true returned, while Steam returns false for a name the app
        /// does not define; nothing is uploaded, so StoreStats has nothing to send.
        /// </summary>
        public static bool SetAchievement(string pchName)
        {
            achievements.Add(pchName);
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = achievements.Contains(pchName);
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            achievements.Remove(pchName);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            stats[pchName] = nData;
            return true;
        }

        public static bool GetStat(string pchName, out int pData) => stats.TryGetValue(pchName, out pData);

        public static bool StoreStats() => true;
    }
}
