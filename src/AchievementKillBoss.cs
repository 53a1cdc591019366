/*
 * Unlocks when a human player kills the configured boss in a match with three Hard bots, matching
 * the active encounter's boss by display name rather than by object.
 */
using UnityEngine;
using System;

public class AchievementDataKillBoss : AchievementData
{
    [Header("Achievement Specific Data")]
    public Boss m_bossToKill;
}

[Serializable]
public class AchievementKillBoss : AchievementGenericBase<AchievementDataKillBoss>
{
    public override void OnPlayersConfirmed()
    {
        foreach (var p in SystemPlayers.GetPlayers())
        {
            p.CallbackOnKillBoss += this.OnWin;
        }
    }

    private void OnWin(PlayerData playerData)
    {
        if( GetMatchAchivementsDisabled(true))
        {
            return;
        }

        if( GetPlayerAchievementsDisabled(playerData))
        {
            return;
        }

        // An inactive encounter counts as no match, whatever boss is assigned.
        if(!SystemLevel.GetBossEncounter().GetActive() || SystemLevel.GetBossEncounter().GetBoss().GetDisplayName() != m_data.m_bossToKill.GetDisplayName())
        {
            return;
        }

        Unlock();
    }
}
