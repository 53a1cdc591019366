/*
 * Unlocks when the hero kills the Hydra boss with more health than they had on entering the boss
 * room. Entering records that health and arms a one-shot kill handler, which compares the current
 * health against the record.
 */
using System;
using UnityEngine;

public class AchievementDataHydraHeal : AchievementData {}

[Serializable]
public class AchievementHydraHeal : AchievementGenericBase<AchievementDataHydraHeal>
{
    /// <summary>
    /// MaxValue means no kill can beat it until an entry has recorded real health.
    /// </summary>
    private float m_healthAtStart = float.MaxValue;

    public override void OnSystemLevelStart()
    {
        SystemLevel.GetBossEncounter().CallbackOnBossRoomEntered += CallbackOnBossRoomEntered;
    }

    private void CallbackOnBossRoomEntered()
    {
        if (GetMatchAchivementsDisabled(false) || GetPlayerAchievementsDisabled(SystemLevel.GetHeroPlayerData()))
        {
            return;
        }

        var boss = SystemLevel.GetBossEncounter().GetBoss();
        if (!(boss is BossHydra))
        {
            return;
        }

        // Removing before adding keeps a single subscription if the room is entered again.
        SystemLevel.GetHeroPlayerData().CallbackOnKillBoss -= CallbackOnKillBoss;
        SystemLevel.GetHeroPlayerData().CallbackOnKillBoss += CallbackOnKillBoss;
        m_healthAtStart = SystemLevel.GetHeroPlayerData().GameObject.GetComponent<Health>().GetHealthCurrent();
    }

    private void CallbackOnKillBoss(PlayerData playerData)
    {
        // Unsubscribing first allows at most one comparison per room entry, even when a check
        // below returns early.
        playerData.CallbackOnKillBoss -= CallbackOnKillBoss;

        if (!(SystemLevel.GetBossEncounter().GetBoss() is BossHydra))
        {
            return;
        }

        if (GetMatchAchivementsDisabled(false) || GetPlayerAchievementsDisabled(playerData))
        {
            return;
        }

        if (playerData.GameObject == null)
        {
            return;
        }

        if( playerData.GameObject.GetComponent<Health>().GetHealthCurrent() > m_healthAtStart )
        {
            Unlock();
        }
    }
}
