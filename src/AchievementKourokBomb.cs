/*
 * Unlocks when the brain of a BossTentacleBlob boss is hit with a bomb while the hero is human.
 * Each level start hooks the encounter start, and that handler hooks the boss's bomb-hit callback
 * only when the boss is of that type.
 */
using UnityEngine;
using System;

public class AchievementDataKourokBomb : AchievementData {}

[Serializable]
public class AchievementKourokBomb : AchievementGenericBase<AchievementDataKourokBomb>
{
    public override void OnSystemLevelStart()
    {
        SystemLevel.GetBossEncounter().CallbackOnBossEncounterStart += CallbackOnBossEncounterStarted;
    }

    private void CallbackOnBossEncounterStarted()
    {
        if (GetMatchAchivementsDisabled(false) || GetPlayerAchievementsDisabled(SystemLevel.GetHeroPlayerData()))
        {
            return;
        }

        var boss = SystemLevel.GetBossEncounter().GetBoss();
        if (!(boss is BossTentacleBlob))
        {
            return;
        }

        var brain = SystemLevel.GetBossEncounter().GetBoss() as BossTentacleBlob;
        if (brain == null)
        {
            return;
        }

        brain.CallbackOnHitBrainWithBomb += CallbackOnHitBrainWithBomb;
    }

    private void CallbackOnHitBrainWithBomb()
    {
        // The conditions are tested again when the hit happens, rather than relied on from the
        // encounter start.
        if (GetMatchAchivementsDisabled(false) || GetPlayerAchievementsDisabled(SystemLevel.GetHeroPlayerData()))
        {
            return;
        }

        Unlock();
    }
}
