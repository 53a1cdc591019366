/*
 * Counts how many times human players regain humanity, keeps the count in saves, and unlocks once
 * it reaches the requirement. The level's regain callback is hooked at each level start.
 */
using UnityEngine;
using System;
using System.Diagnostics;

public class AchievementDataHumanity : AchievementData
{
    [Header("Achievement Specific Data")] public int m_humanityRegainsRequired = 5;
}

[Serializable]
public class AchievementHumanity : AchievementGenericBase<AchievementDataHumanity>
{
    private int m_timesHumanityRegained = 0;

    protected override bool ShouldUnlock()
    {
        return m_timesHumanityRegained >= m_data.m_humanityRegainsRequired;
    }

    public override float GetProgress()
    {
        // The cast forces float division, e.g. 2 of 5 gives 0.4 rather than 0.
        return (float)m_timesHumanityRegained / m_data.m_humanityRegainsRequired;
    }

    protected override void Sync(SaveHelper save, string prefix)
    {
        // Stored under the key prefix plus "HG".
        save.Sync(prefix + "HG", ref m_timesHumanityRegained);
    }

    public override void OnSystemLevelStart()
    {
        SystemLevel.Get.CallbackOnHeroRegainHumanity += CallbackOnHeroRegainHumanity;
    }

    /// <summary>
    /// Compiled away unless UNITY_XBOXONE is defined; logs the regain count with the user's
    /// platform id, or "Primary" when that is empty.
    /// </summary>
    [Conditional("UNITY_XBOXONE")]
    private void SendHumanityRegainedEvent(int playerId)
    {
        UserData userData = Singleton<SystemUsers>.Get.GetUserByPlayerId(playerId);
        if (userData)
        {
            UnityEngine.Debug.LogFormat("[User {0}] HumanityRegainedCount: {1}", string.IsNullOrEmpty(userData.GetPlatformUid()) ? "Primary" : userData.GetPlatformUid(), m_timesHumanityRegained);
        }
    }

    private void CallbackOnHeroRegainHumanity(PlayerData data)
    {
        if( GetMatchAchivementsDisabled(false) || GetPlayerAchievementsDisabled(data))
        {
            return;
        }
        m_timesHumanityRegained++;
        SetDirty();
        Check();
    }
}
