/*
 * Keeps a catalogue of monsters, weapons, items and props and tracks, for each user, which entries
 * are found, which are still flagged new, and each monster's last and high challenge score. Awake
 * merges the four serialized lists into one list and a dictionary keyed by derived name, where
 * extra prefab/type aliases point at the same entry. User added/removed callbacks create or drop
 * per-user records in every entry and a per-user stats object. Finding an entry or setting a
 * challenge score updates those records and then recomputes the completion stats, ending with an
 * achievements check. Save data stores each entry's name with its index and is matched back by
 * name on load.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SystemLibrary : Singleton<SystemLibrary>, ISaveable
{
	/// <summary>
	/// An alias for an entry: Awake registers its derived name in the dictionary pointing at the
	/// owning entry, so finding this prefab/type marks that entry found.
	/// </summary>
	[System.Serializable]
	public class LibraryEntryAdditional
	{
		public GameObject m_prefab = null;
		public string m_type = null;
		
		public override string ToString()
		{
			if(!string.IsNullOrEmpty(m_type))
			{
				return m_type;
			}
			
			if(m_prefab != null)
			{
				return m_prefab.name;
			}
			
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Per-user flags for one entry; IsNew reports true only while both are set.
	/// </summary>
	public class LibraryEntrySyncData
	{
		public bool m_found = false;
		public bool m_new = false;
	}
	
	[System.Serializable]
	public class LibraryEntry
	{
		public GameObject m_prefab = null;
		public string m_type = null;
		[Tooltip("Other prefab/types that unlock this one")]
		public LibraryEntryAdditional[] m_otherPrefabs = null;
		
		public string m_name = null;
		[Multiline]
		public string m_description = null;
		public exSpriteAnimClip m_portrait = null;
		public Vector2 m_portraitOffset = Vector2.zero;
		
		public bool m_startFound = false;
		
		/// <summary>
		/// Keyed by user uid and filled by CreateSyncData when SystemLibrary hears that a user was
		/// added.
		/// </summary>
		[HideInInspector] public Dictionary<string, LibraryEntrySyncData> m_usersSyncData = new Dictionary<string, LibraryEntrySyncData>();
		
		/// <summary>
		/// Replaces any existing record for the uid; found starts from m_startFound and new starts
		/// true.
		/// </summary>
		public virtual void CreateSyncData(string userId)
		{
			m_usersSyncData[userId] = new LibraryEntrySyncData();
			m_usersSyncData[userId].m_found = m_startFound;
			m_usersSyncData[userId].m_new = true;
		}
		
		public virtual void RemoveSyncData(string userId)
		{
			m_usersSyncData.Remove(userId);
		}
		
		/// <summary>
		/// Uses the save file's user uid; if that uid has no record, an existing "User0" record is
		/// used instead, and only when loading with neither is a fresh record created.
		/// </summary>
		public virtual void Sync(SaveHelper file, string prefix)
		{
			string userId = file.GetUserData().GetUid();
			if(!m_usersSyncData.ContainsKey(userId))
			{
				if(m_usersSyncData.ContainsKey("User0"))
				{
					userId = "User0";
				}
				else if(file.GetLoading())
				{
					CreateSyncData(userId);
				}
			}
			
			// Keys are the caller's prefix plus a suffix, e.g. prefix "lib.3" gives "lib.3.f" and
			// "lib.3.n".
			file.Sync(prefix + ".f", ref m_usersSyncData[userId].m_found);
			file.Sync(prefix + ".n", ref m_usersSyncData[userId].m_new);
		}
		
		/// <summary>
		/// Falls back from display name to type to prefab name, and returns an empty string when
		/// none is set.
		/// </summary>
		public override string ToString()
		{
			if(string.IsNullOrEmpty(m_name))
			{
				if(string.IsNullOrEmpty(m_type))
				{
					if(m_prefab != null)
					{
						return m_prefab.name;
					}
					
					return string.Empty;
				}
				else
				{
					return m_type;
				}
			}
			else
			{
				return m_name;
			}
		}
		
		/// <summary>
		/// An empty uid means the primary user; a missing user or missing record logs an error and
		/// returns false rather than throwing.
		/// </summary>
		public bool IsNew(string userUid = "")
		{
			UserData userData = null;
			
			if(string.IsNullOrEmpty(userUid))
			{
				userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
			}
			else
			{
				userData = Singleton<SystemUsers>.Get.GetUserByUid(userUid);
			}
			
			if(userData == null)
			{
				Debug.LogError("No user found for " + (string.IsNullOrEmpty(userUid) ? "PRIMARY" : userUid));
				return false;
			}
			
			if(!m_usersSyncData.ContainsKey(userData.GetUid()))
			{
				Debug.LogError("No user data for primary user");
				return false;
			}
			
			LibraryEntrySyncData syncData = m_usersSyncData[userData.GetUid()];
			
			return (syncData.m_found && syncData.m_new);
		}
		
		/// <summary>
		/// Resolves the user the same way as IsNew and returns false when the user or record is
		/// missing.
		/// </summary>
		public bool IsFound(string userUid = "")
		{
			UserData userData = null;
			
			if(string.IsNullOrEmpty(userUid))
			{
				userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
			}
			else
			{
				userData = Singleton<SystemUsers>.Get.GetUserByUid(userUid);
			}
			
			if(userData == null)
			{
				Debug.LogError("No user found for " + (string.IsNullOrEmpty(userUid) ? "PRIMARY" : userUid));
				return false;
			}
			
			if(!m_usersSyncData.ContainsKey(userData.GetUid()))
			{
				Debug.LogError("No user data for primary user");
				return false;
			}
			
			return m_usersSyncData[userData.GetUid()].m_found;
		}
	}
	
	public class LibraryEntryMonsterSyncData
	{
		[HideInInspector] public int m_lastScore = 0;
		[HideInInspector] public int m_highScore = 0;
	}
	
	/// <summary>
	/// A second per-user dictionary holds scores; the overrides keep it in step with the base
	/// records on create and remove.
	/// </summary>
	[System.Serializable]
	public class LibraryEntryMonster : LibraryEntry
	{
		public int m_targetScore = 0;
		
		[HideInInspector] public Dictionary<string, LibraryEntryMonsterSyncData> m_usersMonsterSyncData = new Dictionary<string, LibraryEntryMonsterSyncData>();
		
		public override void CreateSyncData(string userId)
		{
			base.CreateSyncData(userId);
			
			m_usersMonsterSyncData[userId] = new LibraryEntryMonsterSyncData();
		}
		
		public override void RemoveSyncData(string userId)
		{
			base.RemoveSyncData(userId);
			
			m_usersMonsterSyncData.Remove(userId);
		}
		
		public override void Sync(SaveHelper file, string prefix)
		{
			base.Sync(file, prefix);
			
			string userId = file.GetUserData().GetUid();
			if(!m_usersMonsterSyncData.ContainsKey(userId) && m_usersMonsterSyncData.ContainsKey("User0"))
			{
				userId = "User0";
			}
			
			// Relies on base.Sync having created a monster record on load. If this user has no
			// record but "User0" does, "User0" is used, as in base.Sync.
			file.Sync(prefix + ".hs", ref m_usersMonsterSyncData[userId].m_highScore);
			file.Sync(prefix + ".ls", ref m_usersMonsterSyncData[userId].m_lastScore);
		}
		
		/// <summary>
		/// Returns 0 when no user or record is found, so with a target score of 0 such a monster
		/// still counts as won (0 &gt;= 0).
		/// </summary>
		public int GetHighScore(string userUid = "")
		{
			if(string.IsNullOrEmpty(userUid))
			{
				UserData userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
				if(userData == null)
				{
					Debug.LogWarning("No primary user for default monser high score.");
					return 0;
				}
				
				userUid = userData.GetUid();
			}
			
			if(!m_usersMonsterSyncData.ContainsKey(userUid))
			{
				Debug.LogError("No user data for primary user");
				return 0;
			}
			
			return m_usersMonsterSyncData[userUid].m_highScore;
		}
		
		/// <summary>
		/// Writes unconditionally; the only-if-higher comparison lives in SetChallengeScoreImpl.
		/// </summary>
		public void SetHighScore(int score)
		{
			UserData userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
			if(userData == null)
			{
				Debug.LogError("No primary user");
				return;
			}
			
			if(!m_usersMonsterSyncData.ContainsKey(userData.GetUid()))
			{
				Debug.LogError("No user data for primary user");
				return;
			}
			
			m_usersMonsterSyncData[userData.GetUid()].m_highScore = score;
		}
		
		public int GetLastScore()
		{
			UserData userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
			if(userData == null)
			{
				Debug.LogError("No primary user");
				return 0;
			}
			
			if(!m_usersMonsterSyncData.ContainsKey(userData.GetUid()))
			{
				Debug.LogError("No user data for primary user");
				return 0;
			}
			
			return m_usersMonsterSyncData[userData.GetUid()].m_lastScore;
		}
		
		public void SetLastScore(int score)
		{
			UserData userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
			if(userData == null)
			{
				Debug.LogError("No primary user");
				return;
			}
			
			if(!m_usersMonsterSyncData.ContainsKey(userData.GetUid()))
			{
				Debug.LogError("No user data for primary user");
				return;
			}
			
			m_usersMonsterSyncData[userData.GetUid()].m_lastScore = score;
		}
	}
	
	/// <summary>
	/// One per user, created in OnUserAdded and refreshed by UpdateCompletionRatio; ratios are
	/// found counts divided by list sizes.
	/// </summary>
	private class CompletionStats
	{
		public bool m_hasNewEntries = false;
		
		public float m_completionRatio = 0.0f;
		public float m_completionRatioWeapons = 0.0f;
		public float m_completionRatioChallenges = 0.0f;
		public int m_completionCountChallenges = 0;
	}
	
	/// <summary>
	/// Save keys are "lib.ver", "lib.count", then per entry "lib.&lt;index&gt;.nm" plus the entry's
	/// own suffixes.
	/// </summary>
	static readonly string SYNC_LIB_PREFIX = "lib.";
	static readonly string SYNC_NAME = ".nm";
	
	[SerializeField] private int m_libraryVersion = 0;
	/// <summary>
	/// Keyed by GetEntryName; aliases let several keys map to one entry, and the first registration
	/// of a name wins.
	/// </summary>
	private Dictionary<string, LibraryEntry> m_entries = new Dictionary<string, LibraryEntry>();
	
	[SerializeField] public List<LibraryEntryMonster> m_monsters = null;
	[SerializeField] public List<LibraryEntry> m_weapons = null;
	[SerializeField] public List<LibraryEntry> m_items = null;
	[SerializeField] public List<LibraryEntry> m_props = null;
	/// <summary>
	/// Monsters, then weapons, items and props; this order gives the save indices and the overall
	/// completion denominator.
	/// </summary>
	private List<LibraryEntry> m_entryList = null;
	private Dictionary<string, CompletionStats> m_usersCompletionStats = new Dictionary<string, CompletionStats>();
	
	/// <summary>
	/// Object names ending with this are trimmed by a fixed length before lookup, so an
	/// instantiated copy resolves to its prefab's entry.
	/// </summary>
	static readonly string STR_CLONE_END = ")";
	
	/// <summary>
	/// Invoked after each challenge score update, once completion stats have been recomputed.
	/// </summary>
	public Action CallbackOnChallengeScoreSet = null;
	
	public static List<LibraryEntryMonster> GetMonsters()
	{
		return Instance.m_monsters;
	}
	
	public static List<LibraryEntry> GetWeapons()
	{
		return Instance.m_weapons;
	}
	
	public static List<LibraryEntry> GetItems()
	{
		return Instance.m_items;
	}
	
	public static List<LibraryEntry> GetProps()
	{
		return Instance.m_props;
	}
	
	/// <summary>
	/// Matches by equality with the stored prefab reference and returns null when none matches.
	/// </summary>
	public static LibraryEntryMonster GetMonsterEntry(GameObject monster)
	{
		return Instance.m_monsters.Find((LibraryEntryMonster item) => { return item.m_prefab == monster; } );
	}
	
	/// <summary>
	/// Ignores null, inactive and bot players, and credits the find to the primary user rather than
	/// to a specific player; an unknown object yields a null entry, which the instance overload
	/// ignores.
	/// </summary>
	public static void OnEntryFound(PlayerData player, GameObject obj, string type = null)
	{
		if(!HasInstance())
		{
			return;
		}
		
		if(player != null && player.IsActive && !player.IsBot)
		{
			UserData userData = null;
			userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
			if(!userData)
			{
				Debug.LogWarning("Unable to find user associated with finding this entry.");
				return;
			}
			
			Instance.OnEntryFound(userData.GetUid(), GetLibraryEntry(obj, type));
		}
	}
	
	public static void SetChallengeScore(GameObject monsterObj, int score)
	{
		Instance.SetChallengeScoreImpl(monsterObj, score);
	}
	
	/// <summary>
	/// Won when the high score meets or beats the target, e.g. target 500 with high score 500
	/// returns true.
	/// </summary>
	public static bool GetChallengeWon(GameObject monsterObj, string userUid = "")
	{
		if(Instance.m_monsters == null)
		{
			return false;
		}
		
		LibraryEntryMonster monster = Instance.m_monsters.Find((LibraryEntryMonster item) => { return item.m_prefab == monsterObj; } );
		if(monster != null)
		{
			return monster.GetHighScore(userUid) >= monster.m_targetScore;
		}
		
		return false;
	}
	
	public static LibraryEntry GetLibraryEntry(GameObject obj, string type = null)
	{
		if(!HasInstance())
		{
			return null;
		}
		
		return Instance.GetEntry(obj, type);
	}
	
	/// <summary>
	/// The serialized lists must all be assigned, since they are merged here without null checks.
	/// </summary>
	private void Awake()
	{
		SetSingleton();
		DontDestroyOnLoad(this);
		
		Singleton<SystemUsers>.Get.RegisterUserAddedCallback(OnUserAdded);
		Singleton<SystemUsers>.Get.RegisterUserRemovedCallback(OnUserRemoved);
		
		m_entryList = new List<LibraryEntry>();
		m_entryList.AddRange(m_monsters.ConvertAll<LibraryEntry>((LibraryEntryMonster item) => { return item; } ));
		m_entryList.AddRange(m_weapons);
		m_entryList.AddRange(m_items);
		m_entryList.AddRange(m_props);
		
		for(int iEntry = 0; iEntry < m_entryList.Count; ++iEntry)
		{
			LibraryEntry entry = m_entryList[iEntry];
			
			// An entry's own name is registered before its aliases, but an alias of an earlier
			// entry can already hold that name.
			AddDictionaryEntry(entry.m_prefab, entry.m_type, entry);
			
			if(entry.m_otherPrefabs != null)
			{
				for(int iAdditional = 0; iAdditional < entry.m_otherPrefabs.Length; ++iAdditional)
				{
					LibraryEntryAdditional additional = entry.m_otherPrefabs[iAdditional];
					
					AddDictionaryEntry(additional.m_prefab, additional.m_type, entry);
				}
			}
		}
	}
	
	/// <summary>
	/// Names that derive to empty, such as a null prefab with no type, are skipped.
	/// </summary>
	private void AddDictionaryEntry(GameObject prefab, string type, LibraryEntry entry)
	{
		string entryName = GetEntryName(prefab, type);
		if(!string.IsNullOrEmpty(entryName))
		{
			if(m_entries.ContainsKey(entryName))
			{
				if(Debug.isDebugBuild)
				{
					Debug.LogWarning("Duplicate Library Entry: " + entryName);
				}
			}
			else
			{
				m_entries.Add(entryName, entry);
			}
		}
	}
	
	/// <summary>
	/// Registers for save sync and adds the library commands to the debug menu.
	/// </summary>
	private void Start()
	{
		SystemSave.RegisterSaveable(this);
		
		SystemDebug.AddDebugItem("Library", "Library 1. Find All", new System.Action(DebugFindAll));
		SystemDebug.AddDebugItem("Library", "Library 2. Find Random 20", new System.Action(() => { DebugFindRandom(20); } ));
		SystemDebug.AddDebugItem("Library", "Library 3. Find Weapons", new System.Action(() => { DebugFindAllWeapons(); } ));
		SystemDebug.AddDebugItem("Library", "Library 4. Clear Found Entries", new System.Action(DebugClearFoundEntries));
	}
	
	/// <summary>
	/// During shutdown nothing is unregistered; otherwise each system is checked for an instance
	/// before use.
	/// </summary>
	private void OnDestroy()
	{
		if(SystemMain.GetShutdownInProgress())
		{
			return;
		}
		
		if(Singleton<SystemSave>.HasInstance())
		{
			SystemSave.UnregisterSaveable(this);
		}
		
		if(Singleton<SystemDebug>.HasInstance())
		{
			SystemDebug.RemoveDebugItem("Library 1. Find All");
			SystemDebug.RemoveDebugItem("Library 2. Clear Found Entries");
		}
	}
	
	/// <summary>
	/// Loading reads an index-ordered sequence of names and looks each up; unknown names are
	/// skipped along with their per-entry values.
	/// </summary>
	public void Sync(SaveHelper file)
	{
		int libraryVersion = m_libraryVersion;
		file.Sync("lib.ver", ref libraryVersion);
		
		int numEntries = m_entries.Count;
		file.Sync("lib.count", ref numEntries);
		
		if(file.GetLoading())
		{
			for(int iEntry = 0; iEntry < numEntries; ++iEntry)
			{
				string prefix = SYNC_LIB_PREFIX + iEntry;
				string entryName = null;
				
				file.Sync(prefix + SYNC_NAME, ref entryName);
				
				LibraryEntry entry = GetEntry(entryName);
				if(entry != null)
				{
					entry.Sync(file, prefix);
					
					// After loading, entries marked m_startFound are forced found and not new
					// whatever the save held, using "User0" when this user has no record.
					if(file.GetUserData() != null)
					{
						string userId = file.GetUserData().GetUid();
						if(!entry.m_usersSyncData.ContainsKey(userId))
						{
							userId = "User0";
						}
						
						if(entry.m_startFound)
						{
							entry.m_usersSyncData[userId].m_found = true;
							entry.m_usersSyncData[userId].m_new = false;
						}
					}
				}
			}
			
			// Recomputes the loaded user's stats so ratios reflect the restored flags.
			UpdateCompletionRatio(file.GetUserData().GetUid());
		}
		else
		{
			// Saving walks m_entryList in order, so index i here is the same entry each time the
			// list is unchanged.
			int iEntry = 0;
			foreach(SystemLibrary.LibraryEntry entry in m_entryList)
			{
				string prefix = SYNC_LIB_PREFIX + iEntry;
				string entryName = GetEntryName(entry.m_prefab, entry.m_type);
				
				file.Sync(prefix + SYNC_NAME, ref entryName);
				
				entry.Sync(file, prefix);
				
				++iEntry;
			}
		}
	}
	
	public void PostSync(bool saved)
	{
	}
	
	/// <summary>
	/// Builds lookup keys by concatenation, e.g. prefab "Slime" with type "Fire" gives "SlimeFire";
	/// type alone gives the type, prefab alone its name, neither an empty string.
	/// </summary>
	private static string GetEntryName(GameObject obj, string type)
	{
		if(!string.IsNullOrEmpty(type))
		{
			if(obj != null)
			{
				if(obj.name.EndsWith(STR_CLONE_END))
				{
					return obj.name.Substring(0, obj.name.Length - STR_CLONE_END.Length - 6) + type;
				}
				
				return obj.name + type;
			}
			
			return type;
		}
		else
		{
			if(obj != null)
			{
				if(obj.name.EndsWith(STR_CLONE_END))
				{
					return obj.name.Substring(0, obj.name.Length - STR_CLONE_END.Length - 6);
				}
				
				return obj.name;
			}
			
			return string.Empty;
		}
	}
	
	/// <summary>
	/// An already found entry returns early, so repeat finds neither touch the new flag nor
	/// recompute stats.
	/// </summary>
	private void OnEntryFound(string userId, LibraryEntry entry)
	{
		if(entry == null)
		{
			return;
		}
		
		LibraryEntrySyncData syncData = null;
		
		if(!entry.m_usersSyncData.TryGetValue(userId, out syncData))
		{
			Debug.LogError("Unable to set entry as found, didn't find LibraryEntryUserData for user " + userId);
			return;
		}
		
		if(syncData.m_found)
		{
			return;
		}
		
		syncData.m_found = true;
		
		// The user's new-entries flag is raised only when the entry is still marked new.
		if(syncData.m_new)
		{
			CompletionStats completionStats = Instance.GetCompletionStats(userId);
			if(completionStats != null)
			{
				completionStats.m_hasNewEntries = true;
			}
		}
		
		UpdateCompletionRatio(userId);
		
		if(Debug.isDebugBuild)
		{
			Debug.Log("Found Entry " + GetEntryName(entry.m_prefab, entry.m_type));
		}
	}
	
	/// <summary>
	/// Returns null when the derived name is empty or not registered.
	/// </summary>
	private LibraryEntry GetEntry(GameObject obj, string type = null)
	{
		LibraryEntry entry = null;
		string entryName = GetEntryName(obj, type);
		
		if(!string.IsNullOrEmpty(entryName))
		{
			m_entries.TryGetValue(entryName, out entry);
		}
		
		return entry;
	}
	
	private LibraryEntry GetEntry(string name)
	{
		LibraryEntry entry = null;
		
		if(!string.IsNullOrEmpty(name))
		{
			m_entries.TryGetValue(name, out entry);
		}
		
		return entry;
	}
	
	public static bool HasNewEntries(string userUid = "")
	{
		CompletionStats completionStats = Instance.GetCompletionStats(userUid);
		if(completionStats == null)
		{
			return false;
		}
		
		return completionStats.m_hasNewEntries;
	}
	
	/// <summary>
	/// Rebuilds every user's new-entries flag from scratch: true if any entry is both found and new
	/// for that user.
	/// </summary>
	public static void UpdateHasNewEntries()
	{
		foreach(KeyValuePair<string, CompletionStats> eachKvp in Instance.m_usersCompletionStats)
		{
			Instance.m_usersCompletionStats[eachKvp.Key].m_hasNewEntries = Singleton<SystemLibrary>.Instance.m_entryList.Exists((LibraryEntry entry) => { return entry.IsNew(eachKvp.Key); });
		}
	}
	
	public static float GetCompletionRatio(string userUid = "")
	{
		CompletionStats completionStats = Instance.GetCompletionStats(userUid);
		
		if(completionStats == null)
		{
			return 0.0f;
		}
		
		return completionStats.m_completionRatio;
	}
	
	public static float GetCompletionRatioWeapons(string userUid = "")
	{
		CompletionStats completionStats = Instance.GetCompletionStats(userUid);
		
		if(completionStats == null)
		{
			return 0.0f;
		}
		
		return completionStats.m_completionRatioWeapons;
	}
	
	public static float GetCompletionRatioChallenges(string userUid = "")
	{
		CompletionStats completionStats = Instance.GetCompletionStats(userUid);
		
		if(completionStats == null)
		{
			return 0.0f;
		}
		
		return completionStats.m_completionRatioChallenges;
	}
	
	/// <summary>
	/// Returns the integer challenge count as a float, 0 when no stats exist.
	/// </summary>
	public static float GetCompletionCountChallenges(string userUid = "")
	{
		CompletionStats completionStats = Instance.GetCompletionStats(userUid);
		
		if(completionStats == null)
		{
			return 0.0f;
		}
		
		return completionStats.m_completionCountChallenges;
	}
	
	/// <summary>
	/// An empty uid resolves to the primary user; returns null with a warning when there is no user
	/// or no stats for it.
	/// </summary>
	private CompletionStats GetCompletionStats(string userUid = "")
	{
		if(string.IsNullOrEmpty(userUid))
		{
			UserData userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
			if(userData == null)
			{
				Debug.LogWarning("No primary user for default completion stats.");
				return null;
			}
			userUid = userData.GetUid();
		}
		
		if(!Instance.m_usersCompletionStats.ContainsKey(userUid))
		{
			Debug.LogWarning("No user completion stats for user " + userUid);
			return null;
		}
		
		return Instance.m_usersCompletionStats[userUid];
	}
	
	/// <summary>
	/// Each ratio is found over total, e.g. 12 of 40 entries found gives 0.3.
	/// </summary>
	private void UpdateCompletionRatio(string userUid)
	{
		CompletionStats completionStats = GetCompletionStats(userUid);
		if(completionStats == null)
		{
			Debug.LogError("Unable to update completion stats for user " + userUid);
			return;
		}
		
		int numFound = 0;
		
		m_entryList.ForEach((LibraryEntry item) => { if(item.IsFound(userUid)) { ++numFound; } });
		completionStats.m_completionRatio = numFound / (float)m_entryList.Count;
		
		numFound = 0;
		
		// Weapons and challenges below are counted for userUid as well.
		m_weapons.ForEach((LibraryEntry item) => { if(item.IsFound(userUid)) { ++numFound; } });
		completionStats.m_completionRatioWeapons = numFound / (float)m_weapons.Count;
		
		completionStats.m_completionCountChallenges = 0;
		// A challenge counts when its high score reaches the target, e.g. 3 of 10 monsters gives a
		// challenge ratio of 0.3.
		foreach(LibraryEntryMonster entry in Instance.m_monsters)
		{
			if(entry.GetHighScore(userUid) >= entry.m_targetScore)
			{
				++completionStats.m_completionCountChallenges;
			}
		}
		completionStats.m_completionRatioChallenges = completionStats.m_completionCountChallenges / (float)m_monsters.Count;
		
		// Achievements are rechecked after every recompute, so any stat change can unlock one.
		SystemAchievements.Check();
	}
	
	/// <summary>
	/// Always stores the last score and raises the high score only on a strict improvement; stats
	/// are recomputed for the primary user even when the object matches no monster.
	/// </summary>
	private void SetChallengeScoreImpl(GameObject monsterObj, int score)
	{
		if(m_monsters == null)
		{
			return;
		}
		
		LibraryEntryMonster monster = m_monsters.Find((LibraryEntryMonster item) => { return item.m_prefab == monsterObj; } );
		if(monster != null)
		{
			monster.SetLastScore(score);
			if(score > monster.GetHighScore())
			{
				monster.SetHighScore(score);
			}
		}
		
		UserData userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
		UpdateCompletionRatio(userData.GetUid());
		
		if(CallbackOnChallengeScoreSet != null)
		{
			CallbackOnChallengeScoreSet();
		}
	}
	
	/// <summary>
	/// Resets this uid's record in every entry and gives it fresh zeroed stats.
	/// </summary>
	private void OnUserAdded(string userUid)
	{
		foreach(LibraryEntry entry in m_entryList)
		{
			entry.CreateSyncData(userUid);
		}
		
		m_usersCompletionStats[userUid] = new CompletionStats();
	}
	
	/// <summary>
	/// Drops the uid's record from every entry and its stats.
	/// </summary>
	private void OnUserRemoved(string userUid)
	{
		foreach(LibraryEntry entry in m_entryList)
		{
			entry.RemoveSyncData(userUid);
		}
		
		m_usersCompletionStats.Remove(userUid);
	}
	
	/// <summary>
	/// Marks every entry found for the primary user but leaves the new flags unchanged.
	/// </summary>
	public void DebugFindAll()
	{
		UserData userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
		if(userData)
		{
			foreach(LibraryEntry entry in m_entryList)
			{
				entry.m_usersSyncData[userData.GetUid()].m_found = true;
			}
			
			UpdateCompletionRatio(userData.GetUid());
			
			Debug.Log(string.Format("Library Completion: {0}%", Mathf.FloorToInt(100.0f * GetCompletionRatio())));
		}
	}
	
	/// <summary>
	/// Marks only weapons found for the primary user, then logs the overall ratio.
	/// </summary>
	public void DebugFindAllWeapons()
	{
		UserData userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
		if(userData)
		{
			foreach(LibraryEntry entry in m_weapons)
			{
				entry.m_usersSyncData[userData.GetUid()].m_found = true;
			}
			
			UpdateCompletionRatio(userData.GetUid());
			
			Debug.Log(string.Format("Library Completion: {0}%", Mathf.FloorToInt(100.0f * GetCompletionRatio())));
		}
	}
	
	/// <summary>
	/// Picks from entries the primary user has not found, shuffled; e.g. 5 unfound with count 20
	/// marks all 5.
	/// </summary>
	public void DebugFindRandom(int count)
	{
		UserData userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
		if(userData)
		{
			List<LibraryEntry> entries = m_entryList.FindAll(x => !x.IsFound());
			entries.Shuffle();
			List<LibraryEntry> found = entries.GetRange(0, Mathf.Min(count, entries.Count));
			
			if(found.Count > 0)
			{
				foreach(LibraryEntry entry in found)
				{
					entry.m_usersSyncData[userData.GetUid()].m_found = true;
					Debug.Log(string.Format("Found random entry: {0}", entry.ToString()));
				}
			}
			
			UpdateCompletionRatio(userData.GetUid());
			
			Debug.Log(string.Format("Library Completion: {0}%", Mathf.FloorToInt(100.0f * GetCompletionRatio())));
		}
	}
	
	/// <summary>
	/// Resets found and new for the primary user; completion stats are not recomputed here and
	/// change on the next UpdateCompletionRatio call.
	/// </summary>
	public void DebugClearFoundEntries()
	{
		UserData userData = Singleton<SystemUsers>.Get.GetPrimaryUser();
		if(userData)
		{
			foreach(LibraryEntry entry in m_entryList)
			{
				entry.m_usersSyncData[userData.GetUid()].m_found = false;
				entry.m_usersSyncData[userData.GetUid()].m_new = true;
			}
		}
	}
}
