/*
 * Unlocks from the current user's challenge library totals: the completion ratio and the completed
 * count must both reach their thresholds. Check is registered on the library's challenge-score
 * callback at the first level start, so every new score re-evaluates the achievement and reports
 * progress.
 */
using UnityEngine;
using System;

public class AchievementDataChallenge : AchievementData
{
    [Header("Achievement Specific Data"), Range(0.0f, 1.0f)]
    public float m_challengeCompletionRatioRequired;
    public int m_challengeCompletionCountRequired;
}

[Serializable]
public class AchievementChallenge : AchievementGenericBase<AchievementDataChallenge>
{
    private bool m_registered = false;

    protected override bool ShouldUnlock()
    {
        return SystemLibrary.GetCompletionRatioChallenges(GetUserId()) >= m_data.m_challengeCompletionRatioRequired && SystemLibrary.GetCompletionCountChallenges(GetUserId()) >= m_data.m_challengeCompletionCountRequired;
    }

    public override float GetProgress()
    {
        // When both thresholds are set, progress is the lower of the two ratios, e.g. a ratio of
        // 0.3 against 0.6 and a count of 4 against 5 give min(0.5, 0.8) = 0.5. A zero threshold
        // drops out, and with neither set progress is 0.
        if(m_data.m_challengeCompletionRatioRequired > 0.0f && m_data.m_challengeCompletionCountRequired > 0)
        {
            return Mathf.Min(SystemLibrary.GetCompletionRatioChallenges(GetUserId()) / m_data.m_challengeCompletionRatioRequired, SystemLibrary.GetCompletionCountChallenges(GetUserId()) / m_data.m_challengeCompletionCountRequired);
        }
        else if (m_data.m_challengeCompletionCountRequired > 0)
        {
            return SystemLibrary.GetCompletionCountChallenges(GetUserId()) / m_data.m_challengeCompletionCountRequired;
        }
        else if (m_data.m_challengeCompletionRatioRequired > 0.0f)
        {
            return SystemLibrary.GetCompletionRatioChallenges(GetUserId()) / m_data.m_challengeCompletionRatioRequired;
        }
        return 0.0f;
    }

    public override void OnSystemLevelStart()
    {
        // The flag stops repeated level starts from stacking the same handler.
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
