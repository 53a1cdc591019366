/*
 * Adds up the gold human heroes spend while the level is in the power-up room, keeps the running
 * total in saves, and unlocks at the configured amount. Gold spent elsewhere, or by players who
 * are not heroes, adds nothing.
 */
using UnityEngine;
using System;
using System.Diagnostics;

public class AchievementDataGoldSpent : AchievementData
{
    [Header("Achievement Specific Data")] public int m_totalGoldSpentRequired = 1000;
}

[Serializable]
public class AchievementGoldSpent : AchievementGenericBase<AchievementDataGoldSpent>
{
    private float m_goldSpent = 0.0f;

    protected override bool ShouldUnlock()
    {
        return m_goldSpent >= m_data.m_totalGoldSpentRequired;
    }

    public override float GetProgress()
    {
        return m_goldSpent/m_data.m_totalGoldSpentRequired;
    }

    protected override void Sync(SaveHelper save, string prefix)
    {
        // Adding a char to the string key gives the prefix plus "G".
        save.Sync(prefix + 'G', ref m_goldSpent);
    }

    public override void OnPlayersConfirmed()
    {
        foreach (var player in SystemPlayers.GetPlayers())
        {
            player.CallbackOnSpendGold += CallbackOnSpendGold;
        }
    }

    /// <summary>
    /// Because of the Conditional attribute, calls compile away unless UNITY_XBOXONE is defined. It
    /// logs the user's platform id, or "Primary" when that is empty, together with the gold total
    /// as a whole number.
    /// </summary>
    [Conditional("UNITY_XBOXONE")]
    void SendGoldSpentEvent(int playerId)
    {
        UserData userData = Singleton<SystemUsers>.Get.GetUserByPlayerId(playerId);
        if (userData)
        {
            UnityEngine.Debug.LogFormat("[User {0}] GoldSpent: {1}", string.IsNullOrEmpty(userData.GetPlatformUid()) ? "Primary" : userData.GetPlatformUid(), (int)m_goldSpent);
        }
    }

    private void CallbackOnSpendGold( PlayerData data, float gold)
    {
        if( GetMatchAchivementsDisabled(false) || GetPlayerAchievementsDisabled(data) )
        {
            return;
        }

        if(data.IsHero && Singleton<SystemLevel>.HasInstance() && Singleton<SystemLevel>.Get.GetInPowerUpRoom())
        {
            m_goldSpent += gold;
            SetDirty();
            Check();
        }
    }
}
