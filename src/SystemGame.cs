/*
 * Tracks the current run as a persistent singleton: the level counter, the current and next
 * environments, the rotations that pick bosses and environments from Constants, used floor names,
 * room-generation counters and hero-battle dialog flags. OnLevelLoad moves the run forward on each
 * game scene. It marks the game as started, sets the level, then works out the environment for
 * this level and the next. The boss rotation, the environment rotation and the dialog flags are
 * saved and loaded through Sync once Start has registered with SystemSave. Awake sizes both
 * rotations from Constants.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SystemGame : Singleton<SystemGame>, ISaveable
{
    // Game.
    private int m_level;
    /// <summary>
    /// Level at which CalcEnvironment next moves the environment rotation forward.
    /// </summary>
    private int m_nextEnvironmentLevel;
    private Environment m_environmentCurr;
    private Environment m_environmentNext;
    /// <summary>
    /// Reset does not clear this set, so floor names stay used after Reset.
    /// </summary>
    private HashSet<string> m_usedLevelNames;
    /// <summary>
    /// Casting a ShuffledIndex to int gives the current index into the matching Constants array.
    /// </summary>
    private ShuffledIndex m_environmentOrder;
    private ShuffledIndex m_bossOrder;
    private bool m_gameStarted;

    // Hero Battle
    private BigBadBitMask m_heroBattleIntroDialogSeen = new BigBadBitMask();
    private BigBadBitMask m_heroBattleOutroDialogSeen = new BigBadBitMask();

    // Global room generation stats - persist through the whole game session
    private RoomStatsContainer m_roomStats = new RoomStatsContainer();
    /// <summary>
    /// Counters that persist across rooms; Start seeds them from SystemBalance.
    /// </summary>
    public class RoomStatsContainer
    {
        public RunningAverage m_averageSpawners = new RunningAverage();
        public int m_roomsSinceEnemies;
        public int m_roomsSinceTraps;
        public int m_roomsSinceLocks;
        public int m_roomsSinceStatues;
        public int m_roomsSincePickups;
    }

    // Debug
    private bool m_isTutorialMatch;

    public static Environment GetEnvironment()
    {
        return HasInstance() ? m_instance.m_environmentCurr : null;
    }

    public static Environment GetEnvironmentNext()
    {
        return HasInstance() ? m_instance.m_environmentNext : null;
    }

    /// <summary>
    /// Reads m_instance directly, so it needs the singleton to exist.
    /// </summary>
    public static RoomStatsContainer RoomStats
    {
        get { return m_instance.m_roomStats; }
    }

    public static int GetLevel()
    {
        if (!HasInstance())
            return 0;
        return Instance.m_level;
    }

    public static bool GetGameInProgress()
    {
        return m_instance.m_gameStarted;
    }

    public static bool GetIsTutorialMatch()
    {
        return m_instance.m_isTutorialMatch || SystemTutorial.GetActive();
    }

    /// <summary>
    /// Clears the level and the run flags but keeps the rotations, used floor names and room stats.
    /// </summary>
    public void Reset()
    {
        m_level = 0;
        m_nextEnvironmentLevel = 0;
        m_gameStarted = false;
        m_isTutorialMatch = false;
    }

    // Called when a new level is loaded.
    public void OnLevelLoad( bool isGameScene, bool attractMode )
    {
        if ( !isGameScene )
        {
            return;
        }

        // OnStartGame runs once, on the first game scene after Awake or Reset.
        if ( !m_gameStarted )
        {
            OnStartGame();
            m_gameStarted = true;
        }

        if( attractMode )
        {
            // Attract mode picks a level from 2 to 4, because the int overload of Random.Range
            // excludes its maximum.
            m_level = UnityEngine.Random.Range( 2, 5 );
        }
        else
        {
            // Increment the boss pattern.
            if ( m_level == 0 && !SystemMenu.GetChallengeMode() )
                m_bossOrder.Next();
            
            // Increment the level.
            if( SystemTutorial.GetActive() )
            {
                // Outside attract mode the boss rotation moves forward only while the level is
                // still 0, which means once per new game, and not in challenge mode. The tutorial
                // pins the level to 1; otherwise the level goes up by one, so the first load takes
                // it from 0 to 1.
                m_level = 1;
            }
            else
            {
                ++m_level;
            }


        }

        // Both calls can move the shared environment rotation and m_nextEnvironmentLevel forward,
        // so the current level must be worked out before the next one.
        m_instance.m_environmentCurr = m_instance.CalcEnvironment( m_level );
        m_instance.m_environmentNext = m_instance.CalcEnvironment( m_level + 1 );
    }

    // Returns a random level name.
    public string GetNewFloorName()
    {
        // The current environment must have at least one floor name.
        var names = m_environmentCurr.GetFloorNames();
        string name = null;

        // Tries up to 1000 random picks to find an unused name; if every name is used, the last
        // pick is returned anyway and stays in the set.
        for (int i = 0; i < 1000; ++i)
        {
            name = names[UnityEngine.Random.Range(0, names.Length)];
            if (m_usedLevelNames.Contains(name) == false)
                break;
        }

        m_usedLevelNames.Add(name);
        return name;
    }

    // Calculate the next boss.
    public static Boss CalcNextBoss( int numActivePlayers )
    {
        if( !HasInstance() )
        {
            return null;
        }

        // A tutorial match steps the boss rotation until it reaches index 0, so the tutorial
        // always faces the first configured boss.
        if( GetIsTutorialMatch() )
        {
            while((int)m_instance.m_bossOrder != 0)
            {
                m_instance.m_bossOrder.Next();
            }
        }

        // In single-boss mode the current rotation entry is used without moving it; the legacy
        // path moves it on every call.
        if ( Singleton<Constants>.Get.m_singleBossPerGame )
        {
            return Singleton<Constants>.Get.m_bosses[ (int)m_instance.m_bossOrder ];
        }

        return m_instance.CalcNextBossLegacy( numActivePlayers );
    }

    public static bool GetHeroBattleIntroDialogSeen(int id)
    {
        return m_instance.m_heroBattleIntroDialogSeen.GetAt(id);
    }
    public static void SetHeroBattleIntroDialogSeen(int id, bool value)
    {
        m_instance.m_heroBattleIntroDialogSeen.SetAt(id, value);
    }
    public static void ClearHeroBattleIntroDialogSeen()
    {
        m_instance.m_heroBattleIntroDialogSeen.Clear();
    }

    public static bool GetHeroBattleOutroDialogSeen(int id)
    {
        return m_instance.m_heroBattleOutroDialogSeen.GetAt(id);
    }
    public static void SetHeroBattleOutroDialogSeen(int id, bool value)
    {
        m_instance.m_heroBattleOutroDialogSeen.SetAt(id, value);
    }
    public static void ClearHeroBattleOutroDialogSeen()
    {
        m_instance.m_heroBattleOutroDialogSeen.Clear();
    }

    // The game has started.
    private void OnStartGame()
    {
        // Counts as a tutorial match when the tutorial is active or when debugging is on with the
        // tutorial debug flag set.
        m_isTutorialMatch = SystemTutorial.GetActive() || ( SystemDebug.Enabled && Singleton<SystemDebug>.Get.m_debugTutorialMode );
    }

    // Calculate the position in the boss pattern.
    private Boss CalcNextBossLegacy( int numActivePlayers )
    {
        m_bossOrder.Next();

        // Skips bosses that need more players than are active; for example, with 2 players a boss
        // that needs 3 is passed over.
        while( numActivePlayers < Singleton<Constants>.Get.m_bosses[ (int)m_bossOrder ].GetMinPlayersRequired() )
        {
           m_bossOrder.Next();
        }

        return Singleton<Constants>.Get.m_bosses[ (int)m_bossOrder ];
    }

    // Calculates the environment to use.
	private Environment CalcEnvironment( int level )
	{
        // If we're in attract mode grab a random / completely shuffled environment.
        if( SystemMenu.GetAttractMode() || SystemMenu.GetChallengeMode() )
        {
            // Attract and challenge modes choose uniformly from all environments, ignoring the
            // rotation and the threshold.
            int index = UnityEngine.Random.Range( 0, Singleton<Constants>.Get.m_environments.Length );
            return Singleton<Constants>.Get.m_environments[ index ];
        }

        if( SystemTutorial.GetActive() )
        {
            // The tutorial fixes the threshold at 3 and looks up the environment whose display
            // name is "Crypt"; the result is null if none matches.
            m_nextEnvironmentLevel = 3;
            return Array.Find( Singleton<Constants>.Get.m_environments, (Environment item ) => item.GetDisplayName() == "Crypt" );
        }

		// For example, with a threshold of 0 the level-1 call moves the rotation forward; if the
		// random gap rounds to 3, the next change happens at level 4.
		if ( level >= m_nextEnvironmentLevel ) 
		{
            // Increment the pattern.
			m_environmentOrder.Next();

            // Calculate the next environment level.
            m_nextEnvironmentLevel = level + Mathf.RoundToInt( Singleton<Constants>.Get.m_levelsBetweenEnvironments.GetRandom() );
		}

		return Singleton<Constants>.Get.m_environments[ (int)m_environmentOrder ];
	}

	// Init.
	private void Awake()
	{
        SetSingleton();
		
        DontDestroyOnLoad(this);

        // Init the used level names.
        m_usedLevelNames = new HashSet<string>();

        // Constants must already exist here, because both rotations are sized from its arrays.
        m_bossOrder = new ShuffledIndex( Singleton<Constants>.Get.m_bosses.Length );
        m_environmentOrder = new ShuffledIndex( Singleton<Constants>.Get.m_environments.Length );
    }

	// Start.
	private void Start()
	{
        // Registers so that Sync runs whenever SystemSave saves or loads.
        SystemSave.RegisterSaveable( this );
        
        // Room statistics
        RoomStats.m_averageSpawners.SetAverage( (int)SystemBalance.EnemiesPerRoomAverage );

        // So that we can't see one of each content type, using random up to the max range
        // and first room will include all types of content because we start
        // this at 1 ;)
        RoomStats.m_roomsSinceEnemies = Mathf.RoundToInt( SystemBalance.RoomsBetweenEnemies.GetRandom() + 1 );
        RoomStats.m_roomsSinceTraps = Mathf.RoundToInt( SystemBalance.RoomsBetweenTraps.GetRandom() + 1 );
        // Statues use the minimum of their range plus one rather than a random value, unlike the
        // other counters.
        RoomStats.m_roomsSinceStatues = Mathf.RoundToInt( SystemBalance.RoomsBetweenStatues.Min ) + 1;
        RoomStats.m_roomsSinceLocks = Mathf.RoundToInt( SystemBalance.RoomsBetweenLocks.GetRandom() ) + 1;
        RoomStats.m_roomsSincePickups = Mathf.RoundToInt( SystemBalance.RoomsBetweenPickups.GetRandom() + 1 );
    }

    
    public void Sync( SaveHelper file )
    {
        // Only the dialog masks and the two rotations are saved; the level and environments are
        // rebuilt by OnLevelLoad.
        file.Sync( "lib.HBIDS", ref m_heroBattleIntroDialogSeen.m_masks );
        file.Sync( "lib.HBODS", ref m_heroBattleOutroDialogSeen.m_masks );
        m_bossOrder.Sync( "GAME.BO", file );
        m_environmentOrder.Sync( "GAME.EO", file );
    }

    public void PostSync( bool saved )
    {
    }
}
