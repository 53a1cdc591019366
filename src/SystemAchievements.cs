/*
 * Keeps one achievement profile per user, created and removed through the user-added and
 * user-removed callbacks, and forwards unlocks and progress to a platform strategy. Unlock records
 * the achievement in the profile, flags a save, fires the unlock callback and, depending on a
 * debug setting, shows a prompt. Strategy calls are filtered by a platform bit mask. Update ticks
 * every profile and gathers their save needs. Sync hands the saving user's profile to the save
 * helper. After a load, PostSync waits for the strategy to become ready before reconciling unlocks
 * in both directions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SystemAchievements : Singleton<SystemAchievements>, ISaveable {

	static readonly string STR_SAVE_ACH = "Ach.";

	[SerializeField]
	List<AchievementData> m_achievementData;
	bool m_requiresSave = false;
	/// <summary>
	/// Invoked only on first-time unlocks.
	/// </summary>
	Action CallbackOnUnlock;
	/// <summary>
	/// Keyed by user uid; filled by OnUserAdded and emptied by OnUserRemoved.
	/// </summary>
	Dictionary<string, AchievementProfile> m_profiles = new Dictionary<string, AchievementProfile>();
	IAchievementStrategy m_strategy = new AchievementStrategySteam();

	public static bool Enabled {
		// OnSystemLevelStart, OnPlayersConfirmed, Check, Start and Update all return early when
		// this is false.
		get { return Singleton<SystemAchievements>.m_instance != null; }
	}

	public static bool GetUnlocked(string name, string userId = "") {
		// Without a userId the primary user is used; if that user has no profile, the achievement
		// reads as locked.
		if (userId == string.Empty) {
			userId = Singleton<SystemUsers>.Get.GetPrimaryUser().GetUid();
		}

		AchievementProfile profile = Singleton<SystemAchievements>.m_instance.GetProfile(userId);
		if (profile == null) {
			return false;
		}

		return profile.GetAchievementUnlocked(name);
	}

    public static float GetProgress(string name, string userId = "")
    {
        if (userId == string.Empty)
        {
            userId = Singleton<SystemUsers>.Get.GetPrimaryUser().GetUid();
        }

        // An unknown user gives 0 progress, after GetProfile logs an error.
        AchievementProfile profile = Singleton<SystemAchievements>.m_instance.GetProfile(userId);
        if (profile == null)
        {
            return 0f;
        }

        return profile.GetAchievementProgress(name);
    }

	public bool Unlock(AchievementData achievement, string userId) {
		// The return value reports the state before this call, so true means nothing was changed.
		bool wasAlreadyUnlocked = GetUnlocked(achievement.m_name, userId);
		if (!wasAlreadyUnlocked) {
			Debug.Log("Achievement Unlocked " + achievement.m_name);
			AchievementProfile profile = GetProfile(userId);
			if (profile == null) {
				Debug.LogWarning("Achievement profile for " + userId + " doesn't exist. Ignoring unlock.");
				return false;
			}
			// The profile records the unlock even when the platform check inside UnlockInStrategy
			// skips the strategy call.
			profile.Unlock(achievement.m_name);
			UnlockInStrategy(profile, achievement);

			// Save needed
			m_requiresSave = true;

			// Send a callback if required
			if (CallbackOnUnlock != null) {
				CallbackOnUnlock();
			}
		}

		// Display popup if told to
		if (SystemDebug.Enabled && Singleton<SystemDebug>.Get.m_achievementUnlockPopup != SystemDebug.eAchievementPopup.Disabled) {
			// FirstTimeOnly prompts only on a new unlock; any other non-disabled setting prompts
			// on every call and notes whether the unlock is new.
			if (Singleton<SystemDebug>.Get.m_achievementUnlockPopup == SystemDebug.eAchievementPopup.FirstTimeOnly) {
				if (!wasAlreadyUnlocked) {
					Singleton<SystemMenu>.Get.ShowPrompt("Achievement Unlocked", achievement.m_displayName + ": " + achievement.m_description + "\n\n(" + achievement.m_name + ")", "Ok", null, null, null);
				}
			}
			else {	// All time
				Singleton<SystemMenu>.Get.ShowPrompt("Achievement Unlocked", achievement.m_displayName + ": " + achievement.m_description
					                                    + "\n\n(" + achievement.m_name +" - " + (wasAlreadyUnlocked ? "previously unlocked)" : "unlocked first time)")
					                                    , "Ok", null, null, null);
			}
		}

		return wasAlreadyUnlocked;
	}
	
	public void SetProgress(AchievementData achievement, string userId, float progress) {
		// Progress for achievements not flagged for the current platform is dropped before any
		// profile lookup.
		if (!CheckPlatformRequirement(achievement)) {
			return;
		}

		// Call strategy
		AchievementProfile profile = GetProfile(userId);
		if (profile == null) {
			Debug.LogWarning("Achievement profile for " + userId + " doesn't exist. Ignoring progress update.");
			return;
		}
		m_strategy.SetProgress(profile, achievement, progress);
	}


	public static void OnSystemLevelStart() {
		if (!Enabled) {
			return;
		}

		foreach (AchievementProfile eachProfile in Singleton<SystemAchievements>.m_instance.m_profiles.Values) {
			eachProfile.OnSystemLevelStart();
		}
	}

	public static void OnPlayersConfirmed() {
		if (!Enabled) {
			return;
		}

		foreach (AchievementProfile eachProfile in Singleton<SystemAchievements>.m_instance.m_profiles.Values) {
			eachProfile.OnPlayersConfirmed();
		}
	}

	public static void Check() {
		if (!Enabled) {
			return;
		}
		foreach (AchievementProfile eachProfile in Singleton<SystemAchievements>.m_instance.m_profiles.Values) {
			eachProfile.Check();
		}
	}

	public static bool GetRequiresSave() {
		// Set by first-time unlocks and by profiles reporting a save need in Update; cleared when
		// Sync runs during a save.
		return Singleton<SystemAchievements>.m_instance.m_requiresSave;
	}

	public static List<SystemLibrary.LibraryEntry> CreateLibraryEntryList() {
		UserData primaryUser = Singleton<SystemUsers>.Get.GetPrimaryUser();
		if (!primaryUser) {
			return new List<SystemLibrary.LibraryEntry>();
		}
		string userId = primaryUser.GetUid();

		AchievementProfile profile = Singleton<SystemAchievements>.m_instance.GetProfile(userId);
		if (profile == null) {
			return new List<SystemLibrary.LibraryEntry>();
		}

		// Each of the profile's achievements becomes a library entry marked with its unlocked
		// state for the primary user.
		return profile.GetAchievements().ConvertAll(item => { return item.ToLibraryEntry(GetUnlocked(item.GetData().m_name, userId)); });
	}

	void Awake() {
		SetSingleton();
		DontDestroyOnLoad(this);

		// Registration happens before the Enabled check; profiles exist only for users reported
		// through these callbacks.
		Singleton<SystemUsers>.Get.RegisterUserAddedCallback(OnUserAdded);
		Singleton<SystemUsers>.Get.RegisterUserRemovedCallback(OnUserRemoved);

		if (!Enabled) {
			return;
		}

		// Kick off strategy initialise
		m_strategy.OnProfileInitialised();
	}

	void Start() {
		if (!Enabled) {
			return;
		}

		SystemSave.RegisterSaveable(this);
	}

	void OnDestroy() {
		if (SystemMain.GetShutdownInProgress()) {
			return;
		}
		
		if (Singleton<SystemSave>.HasInstance()) {
			SystemSave.UnregisterSaveable(this);
		}
	}

	void Update() {
		if (!Enabled) {
			return;
		}

		foreach (AchievementProfile eachProfile in m_profiles.Values) {
			eachProfile.Update();
			// The flags are OR-combined, so the flag stays set until a saving Sync clears it.
			m_requiresSave |= eachProfile.GetRequiresSave();
		}
	}

	public void Sync(SaveHelper save) {
		if (save.GetSaving()) {
			// The flag is cleared only on the save pass; a load leaves it as it is.
			m_requiresSave = false;
		}

		string userId = save.GetUserData().GetUid();
		AchievementProfile profile = GetProfile(userId);
		if (profile == null) {
			return;
		}

		profile.Sync(save, STR_SAVE_ACH);
	}

	public void PostSync(bool saved) {
		// Strategy states are reconciled only after a load, when saved is false.
		if (!saved) {
			// Update strategy once it is ready
			StartCoroutine(CoroutinePostSyncStrategyUpdate());
		}
	}

	bool CheckPlatformRequirement(AchievementData achievement) {
		// Bitwise test: the achievement applies when its mask shares any bit with the current
		// platform's enum value. A null achievement fails.
		return achievement != null && ( achievement.m_platforms & (int)Constants.Platform ) != 0;
	}

	void UnlockInStrategy(AchievementProfile profile, AchievementData achievement) {
		if (!CheckPlatformRequirement(achievement)) {
			return;
		}

		m_strategy.Unlock(profile, achievement);
	}

	AchievementData InstantiateAchivementData(string achievementType) {
		// Builds an AchievementData by type name through reflection. Type.GetType returns null for
		// an unknown name, and CreateInstance then throws.
		AchievementData newData = (AchievementData) Activator.CreateInstance(Type.GetType(achievementType));
		return newData;
	}

	#region Private Methods
	IEnumerator CoroutinePostSyncStrategyUpdate() {
		// Polls at the end of each frame until the strategy reports ready.
		while (!m_strategy.GetReady()) {
			yield return new WaitForEndOfFrame();
		}

		foreach (AchievementProfile eachProfile in m_profiles.Values) {
			foreach (AchievementData eachAchievement in m_achievementData) {
				// Unlock if already unlocked via save file
				if (eachProfile.GetAchievementUnlocked(eachAchievement.m_name)) {
					// Unlocks from the save file are pushed to the strategy, and strategy unlocks
					// are pulled into the profile through Unlock, which also flags a save.
					UnlockInStrategy(eachProfile, eachAchievement);
				}
				
				// Unlock if already unlocked in strategy
				if (m_strategy.GetUnlocked(eachProfile, eachAchievement)) {
					Unlock(eachAchievement, eachProfile.GetUserId());
				}
			}
			eachProfile.Check();
		}
	}

	AchievementProfile GetProfile(string userId) {
		// An unknown user logs an error and yields null, and every caller in this class handles
		// the null.
		if (!m_profiles.ContainsKey(userId)) {
			Debug.LogError("Unable to find achievement profile data for user " + userId);
			return null;
		}
		return m_profiles[userId];
	}
	#endregion

	#region Profiles
	void OnUserAdded(string userUid) {
		if (m_profiles.ContainsKey(userUid)) {
			Debug.LogWarning("Already has achievement profile for user " + userUid + ". Possible loss of data.");
		}
		// Replaces any existing profile for the uid with a fresh one, which is the data loss the
		// warning above refers to.
		m_profiles[userUid] = new AchievementProfile();
		m_profiles[userUid].Initialise(userUid, m_achievementData);
	}

	void OnUserRemoved(string userUid) {
		if (!m_profiles.ContainsKey(userUid)) {
			Debug.LogWarning("No achievement profile to remove for user " + userUid + ". Yelp?");
			return;
		}
		// Cleanup runs before the profile leaves the map.
		m_profiles[userUid].Cleanup();
		m_profiles.Remove(userUid);
	}
	#endregion

	#region Editor Only
	public List<AchievementData> EditorGetAchievements() {
		return m_achievementData;
	}

	public void EditorSetAchievements(List<AchievementData> achievements) {
		m_achievementData = achievements;
	}
	#endregion

}
