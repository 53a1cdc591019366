/*
 * Unlocks when the hero kills the tentacle-blob boss in an encounter where the boss was never hit
 * by a bomb. OnSystemLevelStart subscribes to the boss-encounter start. That handler resets the
 * bomb flag and hooks both the boss's bomb-hit event and the hero's boss-kill event, so the flag
 * only covers the current encounter.
 */
using UnityEngine;

[System.Serializable]
public class AchievementKourokNoBomb : AchievementGenericBase<AchievementDataKourokNoBomb>
{
    private bool m_bombUsed;

    public override void OnSystemLevelStart()
    {
        SystemLevel.GetBossEncounter().CallbackOnBossEncounterStart += new System.Action(CallbackOnBossEncounterStarted);
    }

    private void CallbackOnBossEncounterStarted()
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        if (GetPlayerAchievementsDisabled(SystemLevel.GetHeroPlayerData()))
            return;

        Boss boss = SystemLevel.GetBossEncounter().GetBoss();

        if (!(boss is BossTentacleBlob))
            return;

        BossTentacleBlob blob = SystemLevel.GetBossEncounter().GetBoss() as BossTentacleBlob;

        if (blob == null)
            return;

        // Resetting here stops a bomb from an earlier encounter from blocking this one.
        m_bombUsed = false;

        blob.CallbackOnHitWithBomb += new System.Action(CallbackOnHitWithBomb);

        SystemLevel.GetHeroPlayerData().CallbackOnKillBoss += new System.Action<PlayerData>(CallbackOnKillBoss);
    }

    private void CallbackOnHitWithBomb()
    {
        m_bombUsed = true;
    }

    private void CallbackOnKillBoss(PlayerData playerData)
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        if (GetPlayerAchievementsDisabled(playerData))
            return;

        if (playerData.GameObject == null)
            return;

        // The kill callback belongs to the hero and fires for any boss, so the boss type is
        // checked again at kill time.
        if (!(SystemLevel.GetBossEncounter().GetBoss() is BossTentacleBlob))
            return;

        if (!m_bombUsed)
            Unlock();
    }
}
