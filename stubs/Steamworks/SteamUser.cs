// Stand-in for Steamworks.NET: SteamUser and SteamUtils (the signed-in player and the app id).
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(0x0110000100000000UL | SteamStandIn.AccountId);
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return new AppId_t(SteamStandIn.AppId);
        }
    }
}
