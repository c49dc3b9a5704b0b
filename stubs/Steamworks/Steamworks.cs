// Stand-in for the Steamworks API (Steamworks.NET) as the game uses it: the local user's name and
// Steam id come from the environment (STEAM_PERSONA_NAME, STEAM_ID); there is no friends service.
// Written for this project.
using System;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) => m_SteamID = id;
        public override string ToString() => m_SteamID.ToString();
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() =>
            Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME") is { Length: > 0 } name ? name : Environment.UserName;

        public static string GetFriendPersonaName(CSteamID friend) => "[unknown]";
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() =>
            new(ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_ID"), out var id) ? id : 0);
    }
}
