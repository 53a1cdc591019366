/// <summary>
/// Mirrors achievement unlocks to Steam through the Steamworks user-stats API. OnProfileInitialised
/// requests the current stats and registers a callback, and GetReady only returns true after Steam
/// delivers them. Until then, or while SystemSteam is not initialised, Unlock and DebugClear do
/// nothing and GetUnlocked returns false. Unlock sets the achievement by its configured name and
/// stores stats immediately. DebugClear clears every achievement in the profile, and progress
/// reporting is not supported.
/// </summary>
public class AchievementStrategySteam : IAchievementStrategy
{
    private bool m_initialised;
    private Steamworks.Callback<Steamworks.UserStatsReceived_t> m_statsCallback;

    public void OnProfileInitialised()
    {
        m_initialised = false;

        //http://steamworks.github.io/gettingstarted/
        Steamworks.SteamUserStats.RequestCurrentStats();

        m_statsCallback = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(CallbackUserStatsReceived);
    }

    public bool GetReady()
    {
        return m_initialised;
    }

    public void Unlock(AchievementProfile profile, AchievementData achievement)
    {
        if (!m_initialised || !SystemSteam.Initialized)
            return;

        Steamworks.SteamUserStats.SetAchievement(achievement.m_name);
        Steamworks.SteamUserStats.StoreStats();
    }

    public bool GetUnlocked(AchievementProfile profile, AchievementData achievement)
    {
        if (!m_initialised || !SystemSteam.Initialized)
            return false;

        bool achievementAchieved = false;
        Steamworks.SteamUserStats.GetAchievement(achievement.name, out achievementAchieved);
        return achievementAchieved;
    }

    public void SetProgress(AchievementProfile profile, AchievementData achievement, float progress) { /* not supported */ }

    public void DebugClear(AchievementProfile profile)
    {
        if (!m_initialised || !SystemSteam.Initialized)
            return;

        foreach (AchievementBase achievement in profile.GetAchievements())
            Steamworks.SteamUserStats.ClearAchievement(achievement.GetData().m_name);
    }

    private void CallbackUserStatsReceived(Steamworks.UserStatsReceived_t callback)
    {
        m_initialised = true;
    }
}
