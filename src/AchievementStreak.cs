/// <summary>
/// Unlocks when a hero's kill count in the current life stats reaches the required streak, checked
/// on each monster kill. GetMatchAchivementsDisabled is called with true here, unlike in the other
/// achievements.
/// </summary>
[System.Serializable]
public class AchievementStreak : AchievementGenericBase<AchievementDataStreak>
{
    public override void OnPlayersConfirmed()
    {
        foreach (PlayerData playerData in SystemPlayers.GetPlayers())
        {
            playerData.CallbackOnKilledMonster += new System.Action<PlayerData, PlayerData, bool>(OnKilledMonster);
        }
    }

    private void OnKilledMonster(PlayerData playerData, PlayerData killedPlayeData, bool isFodder)
    {
        if (GetMatchAchivementsDisabled(true))
            return;

        if (GetPlayerAchievementsDisabled(playerData))
            return;

        if (!playerData.IsHero)
            return;

        if (playerData.GameData.StatsLife.GetStat(PlayerStats.eStat.KillsMonster) >= m_data.m_requiredStreak)
            Unlock();
    }
}
