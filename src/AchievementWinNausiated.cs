/*
 * Unlocks when a player kills the boss while either having a status of the configured class or
 * owning the configured powerup. Each player's boss-kill callback runs the check.
 */
using UnityEngine;

[System.Serializable]
public class AchievementWinNausiated : AchievementGenericBase<AchievementDataWinNausiated>
{
    public override void OnPlayersConfirmed()
    {
        foreach (PlayerData playerData in SystemPlayers.GetPlayers())
        {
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

        // The status check runs first; the powerup check only runs when no such status is present.
        if (playerComponent.GetStatusManager().GetHasStatusWithClass(m_data.m_requiredStatusClass))
            Unlock();
        else if (playerData.GameData.HasPowerup(m_data.m_requiredPowerupPrefab))
            Unlock();
    }
}
