// Stand-in for the Steamworks.NET interface classes the game calls: with no Steam client running
// (SteamAPI.Init fails) every query fails and every request is refused, as Steam answers then.
using System;

namespace Steamworks
{
    public static class Packsize
    {
        // this build lays out the Steam structs as the platform expects
        public static bool Test() => true;
    }

    public static class DllCheck
    {
        // no native Steam library is loaded, so none can be the wrong version
        public static bool Test() => true;
    }

    public static class SteamClient
    {
        private static SteamAPIWarningMessageHook_t s_WarningMessageHook;

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { s_WarningMessageHook = pFunction; }
    }

    public static class SteamUtils
    {
        // the invalid id 0 until a client reports the running game's id
        public static AppId_t GetAppID() => new AppId_t(0u);
    }

    public static class SteamApps
    {
        public static bool BIsSubscribed() => false;

        public static string GetCurrentGameLanguage() => string.Empty;
    }

    public static class SteamFriends
    {
        // the overlay needs a running client; nothing opens without one
        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
        {
        }
    }

    public static class SteamUser
    {
        // the nil id when no user is logged on
        public static CSteamID GetSteamID() => new CSteamID(0ul);
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() => false;
        public static bool StoreStats() => false;
        public static bool ResetAllStats(bool bAchievementsToo) => false;

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0f;
            return false;
        }

        public static bool SetStat(string pchName, int nData) => false;
        public static bool SetStat(string pchName, float fData) => false;
        public static bool UpdateAvgRateStat(string pchName, float flCountThisSession, double dSessionLength) => false;

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static bool SetAchievement(string pchName) => false;
    }
}
