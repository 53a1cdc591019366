/*
 * Unlocks when the user's weapon library completion ratio reaches 1, and reports that ratio
 * directly as progress.
 */
using UnityEngine;

[System.Serializable]
public class AchievementVaultWeapons : AchievementGenericBase<AchievementDataVaultWeapons>
{
    protected override bool ShouldUnlock()
    {
        return SystemLibrary.GetCompletionRatioWeapons(GetUserId()) >= 1f;
    }

    public override float GetProgress()
    {
        return SystemLibrary.GetCompletionRatioWeapons(GetUserId());
    }
}
