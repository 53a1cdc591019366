/*
 * On the first level, counts consecutive hero-battle kills by one player. Unlocks when a human
 * kills every other active player in a row, in a match with three Hard bots.
 */
using System;

public class AchievementDataIntroPerfect : AchievementData { }

[Serializable]
public class AchievementIntroPerfect : AchievementGenericBase<AchievementDataIntroPerfect>
{
    private PlayerData m_killer;
    private int m_plrKills;

    public override void OnSystemLevelStart()
    {
        if( SystemGame.GetLevel() <= 1)
        {
            m_killer = null;
            SystemLevel.GetHeroBattleManager().CallbackOnPlayerKilled += CallbackOnPlayerKilled;
        }
    }

    private void CallbackOnPlayerKilled(PlayerData killedPlayerData, DamageInfo damageInfo)
    {
        if (damageInfo == null || damageInfo.m_source == null || damageInfo.m_source.m_sourcePlayer == null)
        {
            return;
        }

        if (GetMatchAchivementsDisabled(true))
        {
            return;
        }

        var sourcePlayerData = damageInfo.m_source.m_sourcePlayer;
        if (m_killer != sourcePlayerData)
        {
            m_plrKills = 0;
            m_killer = sourcePlayerData;
        }

        ++m_plrKills;

        // With 4 active players, the same killer needs 3 kills with no one else killing in
        // between; a different killer restarts the count at 1.
        if (m_plrKills == SystemPlayers.GetNumActivePlayers() - 1 && GetPlayerAchievementsEnabled(sourcePlayerData))
        {
            Unlock();
        }
    }
}
