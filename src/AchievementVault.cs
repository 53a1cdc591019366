/*
 * Unlocks when the user's library completion ratio reaches the configured fraction. Progress is
 * the ratio divided by that fraction, so 0.45 of 0.9 gives 0.5.
 */
using UnityEngine;

[System.Serializable]
public class AchievementVault : AchievementGenericBase<AchievementDataVault>
{
    protected override bool ShouldUnlock()
    {
        return SystemLibrary.GetCompletionRatio(GetUserId()) >= m_data.m_vaultCompletionRequired;
    }

    public override float GetProgress()
    {
        return SystemLibrary.GetCompletionRatio(GetUserId()) / m_data.m_vaultCompletionRequired;
    }
}
