// Stand-in for the Steamworks.NET plug-in: UserStatsReceived_t, Steam's reply to a stats request (never arrives here).
namespace Steamworks
{
    public struct UserStatsReceived_t
    {
    }
}
