/*
 * Unlocks when a human player kills the boss in a match with three Hard bots, while their deity
 * has the configured name and its trial flag equals m_taunt.
 */
using UnityEngine;
using System;

public class AchievementDataDeityWin : AchievementData
{
    [Header("Achievement Specific Data")]
    public string m_deityName = "Teok";
    public bool m_taunt = true;
}

[Serializable]
public class AchievementDeityWin : AchievementGenericBase<AchievementDataDeityWin>
{
    public override void OnPlayersConfirmed()
    {
        foreach (var p in SystemPlayers.GetPlayers())
        {
            p.CallbackOnKillBoss += OnWin;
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

        // Both must match, so with m_taunt false only a non-trial deity of that name counts.
        if(playerData.GameData.GetDeity().GetIsTrial() != m_data.m_taunt ||
           playerData.GameData.GetDeity().GetName() != m_data.m_deityName)
        {
            return;
        }

        Unlock();
    }
}
