using System;

//The hero wins with >= <NUMBER specified> powerups of the <specified> group (if the hero has died)
[System.Serializable]
public class AchievementTombstone : AchievementGenericBase<AchievementDataTombstone>
{
    public override void OnPlayersConfirmed()
    {
        foreach (PlayerData playerData in SystemPlayers.GetPlayers())
        {
            playerData.CallbackPlayerAssignedToObject += new System.Action<PlayerData, UnityEngine.GameObject>(CallbackPlayerAssignedToObject);
        }
    }

    private void CallbackPlayerAssignedToObject(PlayerData playerData, UnityEngine.GameObject player)
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        if (GetPlayerAchievementsDisabled(playerData))
            return;

        //Can only unlock when the hero has died
        if (playerData.IsAlive)
            return;

        // Only a player assigned to an object while not alive gets the pickup handler.
        player.GetComponent<Player>().CallbackOnCollectPowerup += new System.Action<Player, Powerup>(CallbackOnCollectPowerup);
    }

    private void CallbackOnCollectPowerup(Player player, Powerup powerup)
    {
        if (GetMatchAchivementsDisabled(false))
            return;

        if (GetPlayerAchievementsDisabled(player.GetPlayerData()))
            return;

        //Check the picked up powerup is in the list
        if (Array.Exists(m_data.m_tombstonePowerups, item => item == powerup))
        {
            // Counts every held group powerup, including ones picked up before subscribing. With 2
            // required, holding one and collecting a second unlocks.
            PlayerGameData playerGameData = player.GetPlayerData().GameData;
            int powerupCount = 0;

            //Count the number of powerups the player has from the list
            foreach (Powerup powerupPrefab in m_data.m_tombstonePowerups)
            {
                if (playerGameData.HasPowerup(powerupPrefab))
                {
                    ++powerupCount;

                    if (powerupCount >= m_data.m_numRequiredPowerups)
                    {
                        Unlock();
                        // Stops at the threshold so one pickup calls Unlock only once.
                        break;
                    }
                }
            }
        }
    }
}
