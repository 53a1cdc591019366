// Stand-in for the Steamworks.NET plug-in: SteamUserStats. No Steam client runs here: the calls store nothing and report nothing achieved.
namespace Steamworks
{
    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            return false;
        }

        public static bool SetAchievement(string name)
        {
            return false;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = false;
            return false;
        }

        public static bool ClearAchievement(string name)
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }
    }
}
