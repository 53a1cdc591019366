/*
 * Unlocks once the library records a challenge win against the configured monster for the current
 * user, re-checking on every challenge score through the callback registered at the first level
 * start.
 */
using UnityEngine;
using System;

public class AchievementDataChallengeMonster : AchievementData
{
    [Header("Achievement Specific Data")]
    public GameObject m_monsterToBeat;
}

[Serializable]
public class AchievementChallengeMonster : AchievementGenericBase<AchievementDataChallengeMonster>
{
    private bool m_registered = false;

    protected override bool ShouldUnlock()
    {
        return SystemLibrary.GetChallengeWon(m_data.m_monsterToBeat, GetUserId());
    }

    public override void OnSystemLevelStart()
    {
        if(!m_registered)
        {
            Singleton<SystemLibrary>.Get.CallbackOnChallengeScoreSet += Check;
            m_registered = true;
        }
    }

    public override void Cleanup()
    {
        if(m_registered)
        {
            Singleton<SystemLibrary>.Get.CallbackOnChallengeScoreSet -= Check;
        }
    }
}
