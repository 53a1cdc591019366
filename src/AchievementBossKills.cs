/*
 * Unlocks when a human player with a profile kills a boss while their stats since the last loss
 * show one fewer boss kill than required, e.g. a required 5 with a recorded 4.
 */
using UnityEngine;
using System;

public class AchievementDataBossKills : AchievementData
{
    [Header("Achievement Specific Data")]
    public int m_requiredBossKills = 5;
}

[Serializable]
public class AchievementBossKills : AchievementGenericBase<AchievementDataBossKills>
{
    public override void OnPlayersConfirmed()
    {
        foreach (var p in SystemPlayers.GetPlayers())
        {
            p.CallbackOnKillBoss += this.OnKillBoss;
        }
    }

    private void OnKillBoss(PlayerData playerData)
    {
        if( GetMatchAchivementsDisabled(false ) )
        {
            return;
        }

        if( GetPlayerAchievementsDisabled(playerData))
        {
            return;
        }

        // Players without a profile have no stat history and are skipped.
        if(playerData.Profile == null) { return; }
        if(playerData.Profile.m_statsSinceLoss.GetStat(PlayerStats.eStat.KillsBoss) + 1 == m_data.m_requiredBossKills)
        {
            Unlock();
        }
    }
}
