// Stand-in for Steamworks.SteamAPI (Steamworks.NET): no Steam client runs here, so the API never starts.
namespace Steamworks
{
    public static class SteamAPI
    {
        // Steam relaunches a game only through a running client
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => false;

        // no Steam client is running, so the API fails to start, as Steam does then
        public static bool Init() => false;

        // nothing was started, so nothing is shut down
        public static void Shutdown()
        {
        }

        // no client, so no callbacks ever arrive
        public static void RunCallbacks()
        {
        }
    }
}
