/*
 * Unlocks when a human player's hero stat of the configured type changes to exactly that stat's
 * minimum or maximum, as set in Constants.
 */
using UnityEngine;
using System;

public class AchievementDataHeroStat : AchievementData
{
    [Header("Achievement Specific Data")]
    public eHeroStatTypes m_requiredStatType = eHeroStatTypes.Strength;
    public enum eMinOrMax
    {
        Min = 0,
        Max
    }
    public eMinOrMax m_requiredStatValue = eMinOrMax.Max;
}

[Serializable]
public class AchievementHeroStat : AchievementGenericBase<AchievementDataHeroStat>
{
    public override void OnPlayersConfirmed()
    {
        foreach (var p in SystemPlayers.GetPlayers())
        {
            p.GameData.CallbackOnHeroStatChange += this.OnHeroStatChange;
        }
    }

    private void OnHeroStatChange(PlayerData playerData, eHeroStatTypes statType, int value)
    {
        if( GetMatchAchivementsDisabled(false) )
        {
            return;
        }

        if( GetPlayerAchievementsDisabled(playerData))
        {
            return;
        }

        if(statType != m_data.m_requiredStatType)
        {
            return;
        }

        // The stat table is indexed by the enum's integer value.
        var stat = Singleton<Constants>.Get.m_heroStats[(int)m_data.m_requiredStatType];
        
        // Only the chosen bound is compared, e.g. with Max set and a maximum of 10, a change to 10
        // unlocks, while a change to 9 or to the minimum does not.
        if(m_data.m_requiredStatValue == AchievementDataHeroStat.eMinOrMax.Min && value != stat.m_min) { return; }
        
        if (m_data.m_requiredStatValue == AchievementDataHeroStat.eMinOrMax.Max && value != stat.m_max) { return; }
        
        
        Unlock();
    }
}
