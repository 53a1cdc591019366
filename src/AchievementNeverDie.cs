/*
 * Unlocks when a player kills the boss and the current game's stats record no hero deaths. The
 * check runs from every player's boss-kill callback.
 */
using UnityEngine;

[System.Serializable]
public class AchievementNeverDie : AchievementGenericBase<AchievementDataNeverDie>
{
    public override void OnPlayersConfirmed()
    {
        foreach (PlayerData playerData in SystemPlayers.GetPlayers())
        {
            playerData.CallbackOnKillBoss += new System.Action<PlayerData>(OnWin);
        }
    }

    private void OnWin(PlayerData playerData)
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        if (GetPlayerAchievementsDisabled(playerData))
            return;

        if (playerData.GameData.StatsGame.GetStat(PlayerStats.eStat.DeathsHero) > 0f)
            return;

        Unlock();
    }
}
