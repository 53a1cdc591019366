/// <summary>
/// A strategy that is ready at once, ignores unlocks, progress and clearing, and always reports
/// achievements as locked, so no platform is contacted.
/// </summary>
public class AchievementStrategyNone : IAchievementStrategy
{
    public void OnProfileInitialised() { }
    public bool GetReady() { return true; }

    public void Unlock(AchievementProfile profile, AchievementData achievement) { }
    public bool GetUnlocked(AchievementProfile profile, AchievementData achievement) { return false; }

    public void SetProgress(AchievementProfile profile, AchievementData achievement, float progress) { }

    public void DebugClear(AchievementProfile profile) { }
}
