// Stand-in for Steamworks.SteamUser (Steamworks.NET): one fixed local user.
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(76561197960265729UL);
    }
}
