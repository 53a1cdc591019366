/*
 * Tracks which prefabs and prefab variants are locked, per user profile, and hands out new unlocks
 * as games are completed. Each unlockable is reduced to a name string by GetUnlockName. GetLocked
 * resolves a name in a fixed order: forced locks, attract mode, every user's unlocked set, then
 * the set of names registered as lockable. OnGameComplete counts games for a single tracked user
 * and, when its countdown hits zero, unlocks random eligible entries for all users; CalcNextUnlock
 * then sets the next countdown from two curves. Sync saves and loads one user's counters and
 * unlocked names, and the user with the most games played becomes the tracked user.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemUnlocks : Singleton<SystemUnlocks>, ISaveable
{
    [System.Serializable]
    public class UnlockAdditional
    {
        public GameObject m_prefab;
        public string m_type;
    }

    [System.Serializable]
    public class Unlock
    {
		public GameObject       m_prefab;
        public string           m_type;
        /// <summary>
        /// Extra prefab or type names granted together with this entry; Start registers them as
        /// lockable and DoUnlock unlocks them.
        /// </summary>
        public UnlockAdditional[] m_additionalUnlocks = null;
        /// <summary>
        /// OnGameComplete only considers this entry once the tracked user's total games played is
        /// at least this value.
        /// </summary>
        public int              m_minProgress = 0;
        /// <summary>
        /// Eligible entries with this set are all unlocked in the same pass, and they do not count
        /// toward the random pick.
        /// </summary>
        public bool             m_forceUnlock = false;
        /// <summary>
        /// A non-empty name keeps the entry out of the random game-completion unlocks entirely.
        /// </summary>
        public string           m_achievementName;
        public exSpriteAnimClip m_iconAnimation = null;
        public string           m_description;
        /// <summary>
        /// When a save from an older unlocks version loads, this entry is unlocked silently if this
        /// value lies above the saved version and at or below the current m_unlocksVersion.
        /// </summary>
        public int              m_unlockOnUpdateToVersion;

        [HideInInspector]
        public bool m_baseOnly;
    }

    [System.Serializable]
    public class UnlockedByDate
    {
        /// <summary>
        /// Each date window is inclusive at both ends. Start checks it once against the local clock
        /// and adds or removes forced locks for every listed unlock.
        /// </summary>
        public string       m_name = string.Empty;
        public int          m_fromDay;
        public int          m_fromMonth;
        public int          m_toDay;
        public int          m_toMonth;
        public UnlockAdditional[] m_unlocks;
    }

    private const string c_defaultHackUserId = "HACK";
    public class UserUnlockData
    {
        public int          m_gamesPlayed;
        public int          m_gamesPlayedSinceUpdate;       // num of games played since last update. Used to build the upgrade sequence again without bumping up how many unlockables they have
        public int          m_nextUnlockGamesRemaining;     // During setup when computing the next unlock this is the number of games until the next unlock
        /// <summary>
        /// The default of 2, together with a remaining count of 0, means a new user's first
        /// completed non-tutorial game drops the countdown to -1 and grants up to two unlocks.
        /// </summary>
        public int          m_nextUnlockNum = 2;            // During setup when computing the next unlock this is the number unlocked at the next unlock
        public HashSet<string> m_unlocks = new HashSet<string>();
        public bool         m_startTutorial = true;
        public bool m_tutorialCompleted = false;
    }

    /// <summary>
    /// Current unlocks version. Sync writes it and compares the stored value against it to detect
    /// saves from an earlier version.
    /// </summary>
    [SerializeField]
    private int         m_unlocksVersion;
    /// <summary>
    /// Both curves are sampled at gamesPlayedSinceUpdate + 1 and give unlocks per game;
    /// CalcNextUnlock picks a random point between them.
    /// </summary>
    [SerializeField]
    private AnimationCurve  m_unlocksPerGameMin = new AnimationCurve();
    [SerializeField]
    private AnimationCurve  m_unlocksPerGameMax = new AnimationCurve();

    [SerializeField]
    private List<UnlockedByDate>   m_unlockedByDate;

	[SerializeField]
	public List<Unlock> m_unlockables = new List<Unlock>();
	[SerializeField]
	public List<GameObject> m_partiallyLockedPrefabs = new List<GameObject>();

	/// <summary>
	/// Names that count as locked unless some user has unlocked them. Any name not in this set
	/// reads as unlocked.
	/// </summary>
	HashSet<string>         m_unlockableObjects = new HashSet<string>();
    /// <summary>
    /// Unlocks granted by the most recent OnGameComplete. The list is cleared at the start of every
    /// completed game, and hidden unlocks never enter it.
    /// </summary>
    List<Unlock>			m_lastUnlocks   = new List<Unlock>();

    bool                    m_attractModeActive = false;

    /// <summary>
    /// Names that read as locked regardless of attract mode or any user's unlocks. They are filled
    /// in Start from the platform lists and the date windows.
    /// </summary>
    HashSet<string>         m_forcedLocks   = new HashSet<string>();
    
    /// <summary>
    /// Highest games-played count seen among loaded users. It decides which user becomes tracked
    /// during a load.
    /// </summary>
    int                     m_highestGamesPlayed = 0;
    string                  m_userIdTracking = string.Empty;
    /// <summary>
    /// Per-user unlock state keyed by user id. A placeholder entry may also be created under
    /// c_defaultHackUserId.
    /// </summary>
    Dictionary<string, UserUnlockData> m_usersData = new Dictionary<string, UserUnlockData>();

    public static void SetAttractMode( bool attractModeActive )
    {
        // While this is active, GetLocked reports every name as unlocked except forced locks.
        m_instance.m_attractModeActive = attractModeActive;
    }

    public static int GetNumGamesPlayed()
    {
        // GetTrackingUserData creates a placeholder entry when no valid user is tracked, so this
        // call can add to m_usersData.
        var userUnlockData = Instance.GetTrackingUserData();
        return userUnlockData != null ? userUnlockData.m_gamesPlayed : 0;
    }

    public static bool GetUnlocked( GameObject obj )
    {
        return !GetLocked( obj );
    }

    public static bool GetUnlocked( GameObject obj, string type )
    {
        return !GetLocked( obj, type );
    }

    public static bool GetUnlocksPending()
    {
        return Instance.m_lastUnlocks.Count > 0;
    }

	public static bool GetLocked( GameObject obj )
	{
        if( obj == null )
        {
            return false;
        }

        // An untyped lookup uses the bare prefab name, which matches the name GetUnlockName builds
        // with a null or empty type.
        return GetLocked( obj.name );
    }

    public static bool GetLocked( GameObject obj, string type )
    {
        if( obj == null )
        {
            return false;
        }

        string unlockName = GetUnlockName( obj, type );
        return GetLocked( unlockName );
    }

    public static bool GetLocked( string unlockName )
    {
        // The checks run in a fixed priority order. Example: "KnightGold" is forced-locked, so it
        // stays locked even in attract mode or when a user owns it. Otherwise, if any one user has
        // it, it is unlocked for everyone. Otherwise it is locked only if Start or LockCustom
        // registered it.
        if( m_instance.m_forcedLocks.Contains( unlockName ) )
        {
            return true;
        }

        if( m_instance.m_attractModeActive )
        {
            return false;
        }
        
        // This looks at every loaded user, not only the tracked one, so one profile's unlock
        // counts for all local profiles.
        foreach (var u in m_instance.m_usersData)
        {
            if (u.Value.m_unlocks.Contains(unlockName))
            {
                return false;
            }
        }

        if( !m_instance.m_unlockableObjects.Contains( unlockName ) )
        {
            return false;
        }

        return true;
    }

    public List<Unlock> GetLastUnlocks()
    {
        return m_lastUnlocks;
    }

    public List<Unlock> GetLastUnlocksDebug()
    {
        // Returns the full configured unlock list, not the recent unlocks.
        return m_unlockables;
    }

    public void LockCustom( GameObject prefab )
    {
        // This registers only the bare prefab name as lockable. Names built with a type are not
        // affected.
        m_unlockableObjects.Add( GetUnlockName( prefab, null ) );
    }

    public void UnlockCustom( GameObject prefab )
    {
        // Taking the name out of the lockable set makes GetLocked report it unlocked, unless it is
        // forced-locked.
        m_unlockableObjects.Remove( GetUnlockName( prefab, null ) );
    }

    public void OnGameComplete()
    {
        if(SystemGame.GetIsTutorialMatch())
        {
            return;
        }

        var userUnlockData = GetTrackingUserData();
        // Only the tracked user's counters advance. The unlocks granted below still go to every
        // user, because DoUnlock is called with a null user id.
        userUnlockData.m_gamesPlayed++;
        userUnlockData.m_gamesPlayedSinceUpdate++;
        userUnlockData.m_nextUnlockGamesRemaining--;
        m_lastUnlocks.Clear();

        // If nothing was eligible, CalcNextUnlock is not called. The countdown keeps going
        // negative, so the check repeats on every later game.
        if (userUnlockData.m_nextUnlockGamesRemaining <= 0)
        {
            List<Unlock> eligibleUnlocks = new List<Unlock>();
            for (int i = 0; i < m_unlockables.Count; i++)
            {
                Unlock unlockable = m_unlockables[i];

                // An entry is eligible only if it is currently locked for every user. That makes
                // names already unlocked, forced locks and attract-mode state all part of
                // eligibility.
                if (userUnlockData.m_gamesPlayed >= unlockable.m_minProgress &&
                    string.IsNullOrEmpty(unlockable.m_achievementName) &&
                    unlockable.m_prefab != null &&
                    GetLocked(unlockable.m_prefab, unlockable.m_type) == true 
					)
                {
                    bool allowUnlock = true;
                    Player player = unlockable.m_prefab.GetComponent<Player>();
                    // Player prefabs that SystemPlayers.CalculateEvolveParent maps to null are
                    // skipped.
                    if (player != null && SystemPlayers.CalculateEvolveParent(player) == null)
                    {
                        allowUnlock = false;
                    }

                    if(allowUnlock)
                    {
                        eligibleUnlocks.Add(unlockable);
                    }
                }
            }

            if (eligibleUnlocks.Count > 0)
            {
                // Remove force unlocks - part of the mission
                for (int i = eligibleUnlocks.Count - 1; i >= 0; i--)
                {
                    // The loop runs backwards so RemoveAt does not shift entries that have not
                    // been visited yet.
                    Unlock unlockable = eligibleUnlocks[i];
                    if (unlockable.m_forceUnlock)
                    {
                        DoUnlock(unlockable, null);
                        eligibleUnlocks.RemoveAt(i);
					}
                }

				// Unlock id number of unlocks from list
				for ( int i = 0; i < userUnlockData.m_nextUnlockNum && eligibleUnlocks.Count > 0; ++i )
				{
					// Each pick is removed from the list, so no entry is granted twice. Example:
					// with m_nextUnlockNum 2 and three eligible entries, two distinct ones are
					// unlocked. With only one eligible entry, just that one is unlocked.
					Unlock toUnlock = eligibleUnlocks[UnityEngine.Random.Range(0, eligibleUnlocks.Count)];
					eligibleUnlocks.Remove( toUnlock );
					DoUnlock( toUnlock, null );                    
				}
				
				CalcNextUnlock(userUnlockData);
			}
		}
    }

    public void SetStartTutorialHACK(bool enabled)
    {
        // Disabling clears the flag for every user, while enabling sets it only for the primary
        // user.
        if (!enabled)
        {
            foreach (var u in m_usersData)
            {
                u.Value.m_startTutorial = false;
            }
        }
        else
        {
            var userUnlockData = GetPrimaryUserUnlockDataHACK();
            if(userUnlockData != null)
            {
                userUnlockData.m_startTutorial = enabled;
            }
        }
    }

    public void SetStartTutorialHACK(UserData userData, bool enabled)
    {
        if(userData == null)
        {
            return;
        }

        UserUnlockData userUnlockData = null;
        if (m_usersData.TryGetValue(userData.GetUid(), out userUnlockData))
        {
            userUnlockData.m_startTutorial = enabled;
        }
    }

    public bool GetStartTutorialHACK()
    {
        var userUnlockData = GetPrimaryUserUnlockDataHACK();
        // With no primary user data, this defaults to true.
        return userUnlockData != null ? userUnlockData.m_startTutorial : true;
    }

    public void SetTutorialCompletedHACK(bool completed)
    {
        var userUnlockData = GetPrimaryUserUnlockDataHACK();
        if (userUnlockData != null)
        {
            userUnlockData.m_tutorialCompleted = completed;
        }
    }

    public bool GetTutorialCompletedHACK()
    {
        var userUnlockData = GetPrimaryUserUnlockDataHACK();
        return userUnlockData != null ? userUnlockData.m_tutorialCompleted : true;
    }

    UserUnlockData GetPrimaryUserUnlockDataHACK()
    {
        // Returns null, with a warning, if there is no primary user or no unlock data under its
        // uid. The first warning is suppressed while the menu is in attract mode.
        var user = Singleton<SystemUsers>.Get.GetPrimaryUser();
        if (user == null)
        {
            if (!SystemMenu.GetAttractMode())
            {
                Debug.LogWarning("Tutorial Data Error: primary userdata is null");
            }
            return null;
        }

        UserUnlockData userUnlockData = null;
        if (m_usersData.TryGetValue(user.GetUid(), out userUnlockData))
        {
            return userUnlockData;
        }
        else
        {
            Debug.LogWarning("Tutorial Data Error: unlockData is null for primary user");
        }

        return null;
    }

    UserUnlockData GetTrackingUserData()
    {
        // This never returns null. An unknown tracking id replaces any existing entry under
        // c_defaultHackUserId with a fresh one and tracks that entry.
        if( !m_usersData.ContainsKey( m_userIdTracking) )
        {
            Debug.LogError( "SystemUnlocks is not currently tracking a valid user, this is really bad, fix it! Creating a default tracking user data.." );
            m_usersData[c_defaultHackUserId] = new UserUnlockData();
            m_userIdTracking = c_defaultHackUserId;
        }

        return m_usersData[m_userIdTracking];
    }

    public void DebugClearUnlocks()
    {
		foreach (var u in m_usersData)
		{
			u.Value.m_gamesPlayed = 0;
			u.Value.m_gamesPlayedSinceUpdate = 0;
			u.Value.m_nextUnlockGamesRemaining = 0;
			// m_nextUnlockNum is overwritten at once by CalcNextUnlock; the zeroed
			// gamesPlayedSinceUpdate makes the curves be sampled at 1.
			u.Value.m_nextUnlockNum = 0;
			CalcNextUnlock(u.Value);
		}

		ClearUnlocksForAll();

		// After the clear, the bare names of partially locked prefabs are unlocked again for every
		// user. Names built from them with a type are still resolved by the normal rules.
		foreach (GameObject prefab in m_partiallyLockedPrefabs)
		{
			AddUnlockId(prefab.name);
		}
    }

    public void DebugPrintUnlockSimulation()
    {
        // The simulation runs on the real unlock state. It clears every user first and leaves the
        // simulated unlocks in place afterwards.
        DebugClearUnlocks();

        UserUnlockData userUnlockData = GetTrackingUserData();

        String simResults = "---------------------------------------\n";
        simResults += "Unlock Simulation: \n";
        for(int i = 0; i < 30; ++i)
        {
            OnGameComplete();
            GetLastUnlocks();

            // Each game counts as 30 minutes. Example: 10 games gives 5 hours, and 3 games gives
            // 1.5, which RoundToInt turns into 2.
            float hours = (float)userUnlockData.m_gamesPlayed * 30.0f/60.0f;

            simResults += "\n" + userUnlockData.m_gamesPlayed + " Games = " + Mathf.RoundToInt(hours) + " hours";
            if(userUnlockData.m_gamesPlayed == 1)
            {
                simResults += " - 82% of players";
            }
            if(userUnlockData.m_gamesPlayed == 2)
            {
                simResults += " - 70% of players";
            }
            if(userUnlockData.m_gamesPlayed == 4)
            {
                simResults += " - 53% of players (Median time played)";
            }
            if(userUnlockData.m_gamesPlayed == 10)
            {
                simResults += " - 27% of players (Average Time played)";
            }
            if(userUnlockData.m_gamesPlayed == 40)
            {
                simResults += " - 2% of players";
            }
            simResults += "\n\n";

            var lastUnlocks = GetLastUnlocks();
            foreach(var unlock in lastUnlocks)
            {
                simResults += String.Format("    {0,-20} - {1}\n", unlock.m_description, (unlock.m_prefab != null ? unlock.m_prefab.name : string.Empty));
            }
        }

        Debug.Log(simResults);


        int namefix = 1;
        string filename = "UnlockSimulation" + namefix + ".stats";
        // The loop steps the number until the file name is free, so earlier results in the working
        // directory are not overwritten.
        while(System.IO.File.Exists( filename ))
        {
            filename = "UnlockSimulation" + namefix + ".stats";
            namefix++;
        }

        System.IO.StreamWriter sw = System.IO.File.CreateText( filename );
        sw.Write( simResults );
        sw.Close();
    }

    public void DebugUnlockAll()
    {
        // Every user gets every name registered as lockable. Forced locks still win in GetLocked.
        foreach (string id in m_unlockableObjects)
        {
            AddUnlockId( id );
        }
        SystemAchievements.Check();
    }

    public void DebugPrintUnlocks()
    {
        var debugPrint = " ************************************************ \n";
        debugPrint += " ***************** Print Unlocks **************** \n";
        debugPrint += " ************************************************ \n";

        foreach (var u in m_usersData)
        {
            debugPrint += " *** User: " + u.Key + " (" + u.Value.m_unlocks.Count + " unlocks) ***\n";
            foreach (string id in u.Value.m_unlocks)
            {
                debugPrint += " - " + id + "\n";
            }
        }
        
        debugPrint += "Tracking User: " + m_userIdTracking + "\n";

        Debug.Log(debugPrint);
    }

    void CalcNextUnlock( UserUnlockData userUnlockData )
    {
        // Worked example: at gamesPlayedSinceUpdate 0 the curves are read at x = 1. With min 0.25,
        // max 0.75 and a random value of 0.5, the rate is 0.5 unlocks per game. That gives 1 / 0.5
        // = 2 games until 1 unlock.
        float numUnlocks = Mathf.Lerp( m_unlocksPerGameMin.Evaluate( userUnlockData.m_gamesPlayedSinceUpdate + 1) , m_unlocksPerGameMax.Evaluate( userUnlockData.m_gamesPlayedSinceUpdate + 1) , UnityEngine.Random.value );

        // A rate of zero or below gives 0 here, which falls into the else branch: the next game
        // runs the unlock pass with RoundToInt(numUnlocks), so at exactly zero the count is 0.
        float gameTillUnlock = numUnlocks > 0 ? 1.0f / numUnlocks : 0;

        // Below one unlock per game, the reciprocal becomes the countdown and one unlock is
        // granted. At or above one per game, the check happens every game and the rate is rounded.
        // Example: 2.4 gives 1 game and 2 unlocks. Mathf.RoundToInt sends .5 to the even number,
        // so 2.5 gives 2.
        if( gameTillUnlock > 1.0f)
        {
            userUnlockData.m_nextUnlockGamesRemaining = Mathf.RoundToInt(gameTillUnlock);
            userUnlockData.m_nextUnlockNum = 1;
        }
        else
        {
            userUnlockData.m_nextUnlockGamesRemaining = 1;
            userUnlockData.m_nextUnlockNum = Mathf.RoundToInt(numUnlocks);
        }
    }

	void Awake()
	{
        SetSingleton();
        DontDestroyOnLoad( this );
        
        SystemSave.RegisterSaveable( this );

        // Users added after this point get their UserUnlockData through OnUserAdded.
        Singleton<SystemUsers>.Get.RegisterUserAddedCallback(OnUserAdded);
        Singleton<SystemUsers>.Get.RegisterUserRemovedCallback(OnUserRemoved);
    }

    void Start()
    {
        for( int i = 0; i < m_unlockables.Count; i++ )
        {
            Unlock unlockable = m_unlockables[ i ];

            // Both the bare prefab name and the prefab+type name become lockable. When the type is
            // empty, both calls yield the same name and the HashSet keeps one copy.
            m_unlockableObjects.Add( GetUnlockName( unlockable.m_prefab, null ) );
            m_unlockableObjects.Add( GetUnlockName( unlockable.m_prefab, unlockable.m_type ) );

            if( unlockable.m_additionalUnlocks != null )
            {
                for( int j = 0; j < unlockable.m_additionalUnlocks.Length; j++ )
                {
                    UnlockAdditional unlockAdditional = unlockable.m_additionalUnlocks[ j ];
                    m_unlockableObjects.Add( GetUnlockName( unlockAdditional.m_prefab, null ) );
                    m_unlockableObjects.Add( GetUnlockName( unlockAdditional.m_prefab, unlockAdditional.m_type ) );
                }
            }            
        }

        // Only one platform's lock list is applied, chosen by Constants.Platform. These names go
        // into m_forcedLocks, so no user unlock can open them.
        if( Constants.Platform == ePlatform.XBOne )
        {
            ForceLockCustomArray( Singleton<Constants>.Get.m_platformLockedObjectsXBOne );
        }
        else if( Constants.Platform == ePlatform.PS4 )
        {
            ForceLockCustomArray( Singleton<Constants>.Get.m_platformLockedObjectsPS4 );
        }
        else
        {
            ForceLockCustomArray( Singleton<Constants>.Get.m_platformLockedObjectsPC );
        }


        try
        {   
            
            int month = DateTime.Now.Month;
            int day = DateTime.Now.Day;
            foreach( UnlockedByDate i in m_unlockedByDate )
            {
                bool locked = true;

                // Example for a window from Nov 25 to Feb 5: in January the month is in range and
                // not an edge month, so it is unlocked. On Nov 10 the day is before the start, so
                // it is locked. On Feb 6 the day is after the end, so it is locked.
                if( IsWithinMonthRange( month, i.m_fromMonth, i.m_toMonth ) == true )
                {
                    locked = false;
                    // When the window starts and ends in the same month with fromDay > toDay, the
                    // days strictly between toDay and fromDay are locked. Example: from the 20th
                    // to the 5th, days 6 to 19 are locked, while days 1 to 5 and 20 onward are
                    // open. Every other month stays locked.
                    if( i.m_fromMonth == i.m_toMonth && month == i.m_fromMonth && i.m_fromDay > i.m_toDay)
                    {
                        if( day < i.m_fromDay && day > i.m_toDay)
                        {
                            locked = true;
                        }
                    }
                    else
                    {
                        if( month == i.m_fromMonth && day < i.m_fromDay )
                        {
                            locked = true;
                        }
                        if( month == i.m_toMonth && day > i.m_toDay )
                        {
                            locked = true;
                        }
                    }				
                }

                // An entry outside its window adds its names to the forced locks. An entry inside
                // removes them, which also removes that name if an earlier step forced it.
                for(int j = 0; j < i.m_unlocks.Length; ++j)
                {
                    if(locked)
                    {
                        m_forcedLocks.Add( GetUnlockName( i.m_unlocks[j].m_prefab, i.m_unlocks[j].m_type ) );
                    }
                    else
                    {
                        m_forcedLocks.Remove( GetUnlockName( i.m_unlocks[j].m_prefab, i.m_unlocks[j].m_type ) );
                    }
                }
            }
        }
        catch (ArgumentOutOfRangeException)
        {	// hack for ps4	-- this conversion cannot be done on ps4
            // In this branch every dated unlock is forced-locked, whatever the date.
            foreach( UnlockedByDate i in m_unlockedByDate )
            {
                for(int j = 0; j < i.m_unlocks.Length; ++j)
                {
                    m_forcedLocks.Add( GetUnlockName( i.m_unlocks[j].m_prefab, i.m_unlocks[j].m_type ) );
                }
            }
        }

        // Debug menu options
        SystemDebug.AddDebugItem( "Unlocks", "Unlocks 1. Unlock All", DebugUnlockAll );
        SystemDebug.AddDebugItem( "Unlocks", "Unlocks 2. Clear Unlocks", DebugClearUnlocks );
        SystemDebug.AddDebugItem( "Unlocks", "Unlocks 3. Simulate Unlocks", DebugPrintUnlockSimulation );
        SystemDebug.AddDebugItem( "Unlocks", "Unlocks 4. Print Unlocks", DebugPrintUnlocks );
    }

    static bool IsWithinMonthRange( int current, int start, int end )
    {
        current -= 1;
        start -= 1;
        end -= 1;

        // Months are shifted to 0..11 and rotated so the start month is 0, which lets windows
        // cross the year end. Example: start 11, end 2, current 1 gives end = Repeat(1 - 10, 12) =
        // 3 and current = Repeat(0 - 10, 12) = 2, so it is in range. Current 5 gives 6, so it is
        // out of range.
        current = (int)Mathf.Repeat( current - start, 12);
        end = (int)Mathf.Repeat( end - start, 12);

        return current >= 0 && current <= end;		
    }

    void ForceLockCustomArray( UnlockAdditional[] unlocks )
    {
        if( unlocks != null )
        {
            for( int i = 0; i < unlocks.Length; i++ )
            {
                UnlockAdditional unlockAdditional = unlocks[ i ];

                m_forcedLocks.Add( GetUnlockName( unlockAdditional.m_prefab, unlockAdditional.m_type ) );
            }
        }
    }


    Unlock FindBaseUnlock( GameObject prefab )
    {
        foreach (Unlock unlock in m_unlockables)
        {
            // Matches the first entry for this prefab that has no type, or returns null.
            if( unlock.m_prefab == prefab && string.IsNullOrEmpty( unlock.m_type ) )
            {
                return unlock;
            }
        }

        return null;
    }

    void OnDestroy()
    {
        // During shutdown nothing is unregistered, so the other systems are not touched.
        if( SystemMain.GetShutdownInProgress() )
        {
            return;
        }

        if (Singleton<SystemSave>.HasInstance())
        {
            SystemSave.UnregisterSaveable( this );
        }

        if( Singleton<SystemUsers>.HasInstance() )
        {
            Singleton<SystemUsers>.Get.UnregisterUserAddedCallback(OnUserAdded);
            Singleton<SystemUsers>.Get.UnregisterUserRemovedCallback(OnUserRemoved);
        }

        // Remove debug menu options
        if( Singleton<SystemDebug>.HasInstance() )
        {
            SystemDebug.RemoveDebugItem( "Unlocks 1. Unlock All" );
            SystemDebug.RemoveDebugItem( "Unlocks 2. Clear Unlocks" );
            SystemDebug.RemoveDebugItem( "Unlocks 3. Simulate Unlocks" );
        }
    }

    #region Save

    public void Sync( SaveHelper save )
    {
        // Only the user whose save is being processed is read or written. Its id may be swapped
        // for "User0" below.
        var userId = save.GetUserData().GetUid();
        var errorMsg = String.Empty;
        if (!m_usersData.ContainsKey(userId))
        {
            errorMsg = "Unable to find user data for " + userId;

            // this can happen if the users.saveData file hasn't loaded
            // let's try to use username "User0" to load data instead, since
            //  most players use it
            if(m_usersData.ContainsKey("User0"))
            {
                errorMsg += ". But there was a User0 data to fall back to.";
                userId = "User0";
            }
            else if(save.GetLoading())
            {
                // we need to make a blank user data to load into
                errorMsg += ". But we are loading so we can just create a blank user data to load into now.";
                OnUserAdded(userId);
            }
        }
        
        var userUnlocks = m_usersData[userId];
        if ( save.GetLoading() )
        {
            save.Sync( "unlock.numGames", ref m_usersData[ userId ].m_gamesPlayed );

            // On loading this always starts at 0 before the stored value is read. A stored 0
            // follows the same path as a current version.
            int saveVer = save.GetLoading() ? 0 : m_unlocksVersion;
            save.Sync( "unlock.ver", ref saveVer );
            // For a save from an older non-zero version, the stored countdown fields are not read.
            // The countdown is rebuilt from a zeroed gamesPlayedSinceUpdate, while the total games
            // played is kept.
            if (saveVer > 0 && saveVer < m_unlocksVersion)
            {
                userUnlocks.m_gamesPlayedSinceUpdate = 0;
                CalcNextUnlock(userUnlocks);
            }
            else
            {
                save.Sync( "unlock.numGamesFromUpdate", ref userUnlocks.m_gamesPlayedSinceUpdate );
                save.Sync( "unlock.nextIn", ref userUnlocks.m_nextUnlockGamesRemaining );
                save.Sync( "unlock.nextNum", ref userUnlocks.m_nextUnlockNum );
            }

            if (saveVer > 0 && saveVer < m_unlocksVersion)
            {
                // These unlocks are hidden, so they do not appear in m_lastUnlocks. The second
                // branch re-runs DoUnlock for entries with additional unlocks that GetUnlocked
                // reports as open. That check consults every loaded user and runs before this
                // user's own ids are read from "unlock.obj" below.
                for (int i = 0; i < m_unlockables.Count; i++)
                {
                    Unlock unlockable = m_unlockables[i];

                    if(unlockable.m_unlockOnUpdateToVersion > 0 && saveVer < unlockable.m_unlockOnUpdateToVersion && m_unlocksVersion >= unlockable.m_unlockOnUpdateToVersion)
                    {
                        DoUnlock(unlockable, true, userId);
                    }
                    else if(unlockable.m_additionalUnlocks != null && unlockable.m_additionalUnlocks.Length > 0 && GetUnlocked(unlockable.m_prefab, unlockable.m_type) == true)
                    {
                        DoUnlock(unlockable, true, userId);
                    }
                }
            }

            // Strictly greater, so the first-loaded user keeps tracking on a tie.
            if (userUnlocks.m_gamesPlayed > m_highestGamesPlayed)
            {
                m_userIdTracking = userId;
                m_highestGamesPlayed = userUnlocks.m_gamesPlayed;
            }
        }
        else if ( save.GetSaving() ) 
        { 
            save.Sync( "unlock.numGames", ref userUnlocks.m_gamesPlayed );
            int saveVer = m_unlocksVersion;
            save.Sync( "unlock.ver", ref saveVer );
            save.Sync( "unlock.numGamesFromUpdate", ref userUnlocks.m_gamesPlayedSinceUpdate );
            save.Sync( "unlock.nextIn", ref userUnlocks.m_nextUnlockGamesRemaining );
            save.Sync( "unlock.nextNum", ref userUnlocks.m_nextUnlockNum );
        }

        save.Sync("tute.enabled", ref m_usersData[userId].m_startTutorial);
        save.Sync("tute.completed", ref m_usersData[userId].m_tutorialCompleted);

        string[] nonTransientIds = null;
        if ( save.GetSaving() ) 
        {
            // The HashSet is copied to an array for saving. On loading, the same key fills the
            // array, and its ids are added only to this user.
            nonTransientIds = new string[userUnlocks.m_unlocks.Count];
            userUnlocks.m_unlocks.CopyTo(nonTransientIds);
        }
        save.Sync( "unlock.obj", ref nonTransientIds );
        if ( save.GetLoading()  && nonTransientIds != null)
        {
            for( int i = 0; i < nonTransientIds.Length; i++ )
            {
                string id = nonTransientIds[ i ];
                AddUnlockId( id, userId );
            }

			// Bare names of partially locked prefabs are added as unlocked for this user on every
			// load.
			foreach (GameObject prefab in m_partiallyLockedPrefabs)
			{
				AddUnlockId( prefab.name, userId );
			}
		}

        if (errorMsg != String.Empty)
        {
            Debug.LogError(errorMsg);
        }
    }

    public void PostSync( bool saved )
    {
    }

    #endregion

    #region Internal 

    static string GetUnlockName( GameObject obj, string type )
    {
        // Example: prefab "Knight" with type "Gold" gives "KnightGold". A null prefab gives just
        // "Gold", and a null prefab with no type gives an empty string. The type is appended with
        // no separator.
        if( !string.IsNullOrEmpty( type ) )
        {
            return obj != null ? obj.name + type : type;
        }

        return obj != null ? obj.name : string.Empty;
    }

    void OnUserAdded(string userId)
    {
        // A duplicate id is logged and the existing data is kept.
        if(m_usersData.ContainsKey(userId))
        {
            Debug.LogError("User data already exists for "+userId+". Won't create new user data over it as a precaution.");
        }
        else
        {
            m_usersData[userId] = new UserUnlockData();
            // The first user added, or the first one after the placeholder, becomes tracked. The
            // placeholder entry itself stays in m_usersData.
            if (string.IsNullOrEmpty(m_userIdTracking) ||
                m_userIdTracking == c_defaultHackUserId)
            {
                m_userIdTracking = userId;
            }
        }
    }

    void OnUserRemoved(string userId)
    {
        // When the tracked profile leaves, tracking moves to the remaining profile with the most
        // games. With >=, the last one enumerated wins a tie. If none remain, tracking is empty
        // until a placeholder is created.
        m_usersData.Remove(userId);
        if (m_userIdTracking == userId)
        {
            m_userIdTracking = string.Empty;
            m_highestGamesPlayed = 0;
            foreach (var u in m_usersData)
            {
                if (u.Value.m_gamesPlayed >= m_highestGamesPlayed)
                {
                    m_highestGamesPlayed = u.Value.m_gamesPlayed;
                    m_userIdTracking = u.Key;
                }
            }

            if (!string.IsNullOrEmpty(m_userIdTracking))
            {
                Debug.Log("SystemUnlocks: Switched tracking from '" + userId + "' to '" + m_userIdTracking + "'");
            }
        }
    }

    void DoUnlock(Unlock unlock, string userId)
    {
        DoUnlock(unlock, false, userId);
    }

    void DoUnlock(Unlock unlock, bool hidden, string userId )
    {
        // Hidden unlocks are granted without being reported as recent. The Contains check keeps an
        // entry from being listed twice within one game's pass.
        if(hidden == false && m_lastUnlocks.Contains(unlock) == false)
        {
            m_lastUnlocks.Add( unlock );
        }

        AddUnlockId(GetUnlockName(unlock.m_prefab, unlock.m_type), userId);
        // A typed unlock also unlocks the bare prefab name, so GetUnlocked(obj) becomes true as
        // well as GetUnlocked(obj, type).
        if( !string.IsNullOrEmpty( unlock.m_type ) )
        {
            AddUnlockId(GetUnlockName(unlock.m_prefab, null), userId);
        }

        if( unlock.m_additionalUnlocks != null )
        {
            for( int i = 0; i < unlock.m_additionalUnlocks.Length; ++i )
            {
                UnlockAdditional additional = unlock.m_additionalUnlocks[i];
                AddUnlockId(GetUnlockName(additional.m_prefab, additional.m_type), userId);
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Unlocked " + GetUnlockName(additional.m_prefab, additional.m_type));
                }

                if( !string.IsNullOrEmpty( additional.m_type ) )
                {
                    AddUnlockId(GetUnlockName(additional.m_prefab, null), userId);
                }
            }
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Unlocked " + GetUnlockName(unlock.m_prefab, unlock.m_type));
        }
    }

    void AddUnlockId( string id, string userId = null )
    {
        foreach (var u in m_usersData)
        {
            // A null or empty userId adds the id to every user. An id with no matching user
            // changes nothing.
            if (string.IsNullOrEmpty(userId) ||
                u.Key == userId)
            {   
                u.Value.m_unlocks.Add(id);
            }
        }
    }

    void ClearUnlocksForAll()
    {
        foreach (var u in m_usersData)
        {
            u.Value.m_unlocks.Clear();
        }
    }
    #endregion

}
