// Stand-in for the Steamworks.NET value types, enums and delegates the game uses.
using System;
using System.Text;

namespace Steamworks
{
    public struct AppId_t : IEquatable<AppId_t>
    {
        public uint m_AppId;

        public AppId_t(uint value) { m_AppId = value; }

        public static bool operator ==(AppId_t x, AppId_t y) => x.m_AppId == y.m_AppId;
        public static bool operator !=(AppId_t x, AppId_t y) => x.m_AppId != y.m_AppId;
        public bool Equals(AppId_t other) => m_AppId == other.m_AppId;
        public override bool Equals(object other) => other is AppId_t id && Equals(id);
        public override int GetHashCode() => m_AppId.GetHashCode();
        public override string ToString() => m_AppId.ToString();
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }

        public static bool operator ==(CSteamID x, CSteamID y) => x.m_SteamID == y.m_SteamID;
        public static bool operator !=(CSteamID x, CSteamID y) => x.m_SteamID != y.m_SteamID;
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object other) => other is CSteamID id && Equals(id);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public enum EResult
    {
        /// <summary>
        /// Steamworks.NET names many more results, such as k_EResultFail. Here OK is the only name,
        /// so any other code prints as a bare number.
        /// </summary>
        k_EResultOK = 1,
    }

    public enum EOverlayToStoreFlag
    {
        k_EOverlayToStoreFlag_None = 0,
    }

    public struct UserStatsReceived_t
    {
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);
}
