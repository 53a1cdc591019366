/*
 * Contract for an achievement backend that reports readiness and unlocks, queries or sets progress
 * on achievements per profile.
 */
using UnityEngine;

public interface IAchievementStrategy
{
	void OnProfileInitialised();
	bool GetReady();
	void Unlock( AchievementProfile profile, AchievementData achievement );
	bool GetUnlocked( AchievementProfile profile, AchievementData achievement );
	void SetProgress( AchievementProfile profile, AchievementData achievement, float progress );

	void DebugClear( AchievementProfile profile );
}
