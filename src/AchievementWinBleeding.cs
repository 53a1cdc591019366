/*
 * Unlocks when the hero is bleeding at the start of a boss encounter and is still bleeding when
 * the boss is killed. The encounter-start handler sets the flag and hooks the boss-kill callback.
 * While the encounter is active, Update copies the hero's bleeding state into the flag, so a
 * single frame without bleeding clears it for the rest of that encounter.
 */
using UnityEngine;

[System.Serializable]
public class AchievementWinBleeding : AchievementGenericBase<AchievementDataWinBleeding>
{
    private bool m_bleedingEntireEncounter;

    public override void Update()
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        // Once the flag is false it is no longer refreshed, so bleeding again later cannot restore
        // it; only a new encounter start can.
        if (SystemLevel.GetBossEncounterActive() && SystemLevel.GetHeroObject() != null && m_bleedingEntireEncounter)
        {
            Player playerComponent = SystemLevel.GetHeroObject().GetComponent<Player>();
            m_bleedingEntireEncounter = playerComponent.GetBleeding();
        }

    }

    public override void OnPlayersConfirmed()
    {
        foreach (PlayerData playerData in SystemPlayers.GetPlayers())
        {
            playerData.CallbackOnBossEncounterStarted += new System.Action<PlayerData>(OnBossEncounterStarted);
        }
    }

    private void OnBossEncounterStarted(PlayerData playerData)
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        if (GetPlayerAchievementsDisabled(playerData))
            return;

        if (playerData.GameObject == null)
            return;

        Player playerComponent = playerData.GameObject.GetComponent<Player>();

        if (playerComponent == null || !playerData.IsHero)
            return;

        if (playerComponent.GetBleeding())
        {
            m_bleedingEntireEncounter = true;
            playerData.CallbackOnKillBoss += new System.Action<PlayerData>(CallbackOnKillBoss);
        }
    }

    private void CallbackOnKillBoss(PlayerData playerData)
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        if (GetPlayerAchievementsDisabled(playerData))
            return;

        if (playerData.GameObject == null)
            return;

        Player playerComponent = playerData.GameObject.GetComponent<Player>();

        if (playerComponent == null)
            return;

        if (m_bleedingEntireEncounter)
            Unlock();
    }
}
