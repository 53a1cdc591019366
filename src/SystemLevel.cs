/*
 * Runs a single dungeon level. Start finds the cameras and GUI, binds players, and either starts
 * the map generator or hands control to challenge or tutorial helpers. The generator calls back:
 * OnFirstRoomComplete runs the start sequence that spawns the hero and ghosts, and
 * OnMapBuildingComplete switches the state to PLAYING. While playing, Update makes the most
 * recently touched room current, which spawns room content on first entry, refreshes door arrows
 * and checks pause input; reaching the stairs moves to EXITINGLEVEL, which loads the next scene
 * after a short delay. Monster, ghost and hero-death handling share the current room, the hero's
 * PlayerData and the monster list, and static getters expose the instance with fallbacks for when
 * none exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The Singleton base supplies m_instance, Instance, Get and HasInstance; the static getters below
/// read m_instance directly so they can return a fallback when no level is loaded.
/// </summary>
public class SystemLevel : Singleton<SystemLevel>
{
    /// <summary>
    /// Invoked from OnMonsterSpawned after the monster has been added to m_monstersSpawned and the
    /// alive count updated, so listeners see the new count.
    /// </summary>
    public Action<GameObject> CallbackOnSpawnMonster;
    /// <summary>
    /// Invoked partway through the hero hand-over in CoroutineHeroDeath, once the new hero object
    /// is bound to the new PlayerData but before m_heroPlayerData is switched to it.
    /// </summary>
    public Action<PlayerData> CallbackOnHeroRegainHumanity;
    /// <summary>
    /// Invoked by OnMapBuildingComplete just after the state has moved to PLAYING.
    /// </summary>
    public Action CallbackOnMapBuildingComplete;

    /// <summary>
    /// These static properties go through Instance rather than m_instance, so unlike the Get...
    /// methods further down they have no fallback value.
    /// </summary>
    public static AnimationClip SpawnAnimation { get { return Instance.m_spawnAnimation; } }
    public static GameObject PrefabPropSpawner { get { return Instance.m_prefabPropSpawner; } }
    public static GameObject PrefabTextEffectPickup { get { return Instance.m_prefabTextEffectPickup; } }
    /// <summary>
    /// The delay comes from the per-frame updated monster death data rather than a field of this
    /// class.
    /// </summary>
    public static float GhostSpawnDelay { get { return Instance.m_monsterDeathData.GhostSpawnDelay; } }
    public static MapGenerator MapGenerator { get { return Instance.m_mapGenerator; } }

    [SerializeField]
    private AudioCue m_levelTitleSound;
    [SerializeField]
    private AnimationCurve m_knockbackCurve;
    [SerializeField]
    private AnimationClip m_spawnAnimation = null;

    [HeaderAttribute("Prefabs")]
    [SerializeField]
    private GameObject m_prefabHero;
    [SerializeField]
    private GameObject m_prefabPropSpawner;
    [SerializeField]
    private SpawnGroup m_prefabStatues;
    /// <summary>
    /// SpawnRoomContent picks one entry with SystemBalance.Index, so the array needs an element for
    /// every index that value can take.
    /// </summary>
    [SerializeField]
    private SpawnGroup[] m_prefabPickupsBalanced;
    [SerializeField]
    private GameObject m_flickerEffect;
    [SerializeField]
    private GameObject m_prefabTextEffectPickup;
    /// <summary>
    /// Spawned at the start of each level; its strings are shuffled only on level 1 or below, so
    /// later levels keep the order from that shuffle.
    /// </summary>
    [SerializeField]
    private LevelTitle m_prefabLevelTitle;

    /// <summary>
    /// Started from Start only outside challenge mode and when the tutorial allows map generation;
    /// its two callbacks drive the level start sequence and the switch to PLAYING.
    /// </summary>
    [SerializeField]
    [HeaderAttribute("Map Generation")]
    private MapGenerator m_mapGenerator = new MapGenerator();

    /// <summary>
    /// Updated every frame in Update whatever the state, and its active flag suppresses door arrows
    /// and the normal hero hand-over.
    /// </summary>
    [SerializeField]
    [HeaderAttribute("Boss")]
    private BossEncounter m_bossEncounter = new BossEncounter();

    [SerializeField]
    [HeaderAttribute("Hero Battle")]
    private HeroBattleManager m_heroBattleManager = new HeroBattleManager();

    /// <summary>
    /// Initialised in Start with this object, updated every frame and told about each room entered;
    /// other systems pause and resume it by a source string.
    /// </summary>
    [HeaderAttribute("Ectoplasm")]
    [SerializeField]
    private GhostPickupManager m_ghostPickupManager = new GhostPickupManager();

    [SerializeField]
    [HeaderAttribute("Hero Challenge")]
    private SystemLevelChallengeHelper m_challengeModeManager = new SystemLevelChallengeHelper();

    [HeaderAttribute("Misc Data")]
    [SerializeField]
    private HeroAscendData m_heroAscendData = new HeroAscendData();
    [SerializeField]
    private MonsterDeathData m_monsterDeathData = new MonsterDeathData();
    [SerializeField]
    private Color m_backgroundColor = Color.white;
    [SerializeField]
    private float m_roomFadeInTime = 1f;
    [SerializeField]
    private float m_floorFadeOutTime = 1f;
    [SerializeField]
    private float m_floorFadeOutAlpha = 0.5f;
    [SerializeField]
    private float m_wallFadeOutTime = 1f;

    /// <summary>
    /// Prefabs and timings for the guidance arrows built in UpdateDoorArrows. The three delays set
    /// m_goArrowTimer: the new-room delay on first entry, the old-room delay on re-entering a seen
    /// room, and the unlock delay, which is re-applied every frame while doors are locked, the room
    /// has powerups or a boss is active.
    /// </summary>
    [Serializable]
    public class ArrowData
    {
        public GameObject m_prefabGoArrow;
        public GameObject m_prefabGoArrowStairs;
        public GameObject m_prefabGoArrowPowerups;
        public GameObject m_prefabGoArrowPortal;
        public GameObject m_prefabGoArrowHelpingHand;
        public float m_goArrowDelayNewRoom = 0.1f;
        public float m_goArrowDelayOldRoom = 0.5f;
        public float m_goArrowDelayUnlock = 0.1f;

        //Threshold for the helping hand logic to engage
        public float m_helpingHandFavourRequired = 20;
        /// <summary>
        /// The helping hand also needs the hero's level to be at most this value, and the highest
        /// level among all players to be at least the enemy minimum below.
        /// </summary>
        public float m_helpingHandMaxLevel = 3;
        public float m_helpingHandEnemyMinLevel = 5;
    }

    [SerializeField]
    private ArrowData m_arrowData = new ArrowData();

    /// <summary>
    /// Trap budget = room max difficulty * Lerp(min, max, InverseLerp(min hero level, max hero
    /// level, hero level)). With the defaults and a level-10 hero the factor is Lerp(0.5, 1, 0.5) =
    /// 0.75, so a room with max difficulty 20 gets 15, minus 2 per enemy spawner and 7.5 per statue
    /// already placed.
    /// </summary>
    [SerializeField]
    private float m_minRoomDifficultyScaleFactor = 0.5f;
    [SerializeField]
    private float m_maxRoomDifficultyScaleFactor = 1.0f;
    [SerializeField]
    private int m_roomDifficultyMinHeroLevel = 5;
    [SerializeField]
    private int m_roomDifficultyMaxHeroLevel = 15;
    [SerializeField]
    private float m_roomDifficultyMonsterValue = 2;
    [SerializeField]
    private float m_roomDifficultyStatueValue = 7.5f;

    /// <summary>
    /// Live monster objects; m_enemiesAlive is reset to this list's Count after every add and
    /// remove so the two stay equal.
    /// </summary>
    private List<GameObject> m_monstersSpawned = new List<GameObject>();
    /// <summary>
    /// Arrows currently placed; arrows that share a 2D position are moved from here into the
    /// cycling list and shown one at a time.
    /// </summary>
    private List<GameObject> m_goArrows = new List<GameObject>();
    private List<GameObject> m_goArrowCycling = new List<GameObject>();

    /// <summary>
    /// Maps each room the hero has touched to Time.timeSinceLevelLoad of its latest touch; Update
    /// makes the room with the largest time current. Cleared on teleport so stale times cannot pull
    /// the camera back.
    /// </summary>
    private Dictionary<Room, float> m_roomsInDictionary = new Dictionary<Room, float>();

    /// <summary>
    /// m_stateTime counts seconds since the last SetState call and is what the exit delay is
    /// measured against.
    /// </summary>
    private eGameState m_state = eGameState.BUILDING_MAP;
    private float m_stateTime = 0;

    private CameraMain m_camera = null;
    private Camera m_cameraGUI = null;
    private EffectFlicker m_flicker = null;
    private GUIGame m_gui = null;
    private PlayerData m_heroPlayerData = null;
    private Environment m_environment = null;
    private Room m_currentRoom = null;

    private int m_enemiesAlive = 0;

    /// <summary>
    /// Counted on first entry to a room; GetNumUnvisitedRooms subtracts it from the generator's
    /// room total.
    /// </summary>
    private int m_numSeenRooms = 0;

    private float m_goArrowCycleTimer = 0;
    private int m_goArrowCycleId = 0;
    private float m_goArrowTimer = 0;

    /// <summary>
    /// Set when a room containing or leading to these features is first entered and not cleared by
    /// this class; they decide which arrows UpdateDoorArrows builds.
    /// </summary>
    private bool m_foundStairs = false;
    private bool m_foundPowerups = false;
    private bool m_foundPortal = false;

    /// <summary>
    /// Seconds spent in EXITINGLEVEL before the next scene or the end of attract mode.
    /// </summary>
    private static readonly float EXIT_TIME = 1f;
    private static readonly float GO_ARROW_CYCLE_TIME = 0.75f;

    /// <summary>
    /// Used both as the sideways offset of the spawn-space raycasts and as the wall margin when
    /// CalcHeroSpawnPos picks random points.
    /// </summary>
    private static readonly float FODDER_SPAWN_CHECK_RADIUS = 4f;

    /// <summary>
    /// One slot per player id holding that player's pending delayed ghost spawn, so it can be
    /// stopped when the player gets a body some other way.
    /// </summary>
    private IEnumerator[] m_coroutinesSpawnGhostDelayed = new IEnumerator[Constants.MAX_PLAYERS];

    public static CameraMain GetCamera()
    {
        return m_instance == null ? null : m_instance.m_camera;
    }

    public static Camera GetCameraGUI()
    {
        // With no level loaded, Camera.main is returned instead of the GUI camera.
        return m_instance == null ? Camera.main : m_instance.m_cameraGUI;
    }

    /// <summary>
    /// Falls back to the player system's hero when this level has not set one yet, logging a
    /// warning only when debug errors are enabled.
    /// </summary>
    public static PlayerData GetHeroPlayerData()
    {
        if (m_instance == null || m_instance.m_heroPlayerData == null)
        {
            if (SystemDebug.ErrorsEnabled)
            {
                Debug.LogWarning("Hero not set in SystemLevel");
            }
            return SystemPlayers.GetHeroPlayerData();
        }
        return m_instance.m_heroPlayerData;
    }

    /// <summary>
    /// Unlike GetHeroPlayerData, this has no fallback and returns null when the level has no hero
    /// set.
    /// </summary>
    public static GameObject GetHeroObject()
    {
        if (m_instance == null || m_instance.m_heroPlayerData == null)
        {
            if (SystemDebug.ErrorsEnabled)
            {
                Debug.LogWarning("Hero not set in SystemLevel");
            }
            return null;
        }
        return m_instance.m_heroPlayerData.GameObject;
    }

    public static int GetEnemiesAlive()
    {
        return m_instance == null ? 0 : m_instance.m_enemiesAlive;
    }
    public List<GameObject> GetMonstersSpawned()
    {
        return m_monstersSpawned;
    }
    /// <summary>
    /// Rooms never entered, for example 12 generated rooms with 5 seen gives 7.
    /// </summary>
    public int GetNumUnvisitedRooms()
    {
        return m_mapGenerator.GetNumRooms() - m_numSeenRooms;
    }
    public static AnimationCurve GetKnockbackCurve()
    {
        return m_instance == null ? null : m_instance.m_knockbackCurve;
    }

    public static Color GetBackgroundColor()
    {
        return m_instance == null ? Color.white : m_instance.m_backgroundColor;
    }

    public static float GetRoomFadeInTime()
    {
        return m_instance == null ? 1.0f : m_instance.m_roomFadeInTime;
    }

    public static float GetFloorFadeOutTime()
    {
        return m_instance == null ? 1.0f : m_instance.m_floorFadeOutTime;
    }

    public static float GetFloorFadeOutAlpha()
    {
        return m_instance == null ? 1.0f : m_instance.m_floorFadeOutAlpha;
    }

    public static float GetWallFadeOutTime()
    {
        return m_instance == null ? 1.0f : m_instance.m_wallFadeOutTime;
    }

    public static GUIGame GetGUI()
    {
        return m_instance == null ? null : m_instance.m_gui;
    }

    public static GameObject GetPrefabHero()
    {
        return m_instance == null ? null : m_instance.m_prefabHero;
    }

    /// <summary>
    /// True while a hero battle runs and also while one is only flagged to start, so callers see it
    /// before it actually begins.
    /// </summary>
    public static bool GetHeroBattleActive()
    {
        return m_instance == null ? false : m_instance.m_heroBattleManager.GetActive() || m_instance.m_heroBattleManager.GetShouldStartHeroBattle();
    }

    public static HeroBattleManager GetHeroBattleManager()
    {
        return m_instance == null ? null : m_instance.m_heroBattleManager;
    }

    /// <summary>
    /// Reports locked only when there is a current room whose own doors are locked; otherwise
    /// false.
    /// </summary>
    public static bool GetDoorsLocked()
    {
        if (HasInstance() && m_instance.m_currentRoom != null)
        {
            return m_instance.m_currentRoom.GetDoorsLocked();
        }
        return false;
    }

    public static Room GetCurrentRoom()
    {
        return Instance.m_currentRoom;
    }

    /// <summary>
    /// Only objects whose direct parent is the current room's transform count; deeper children
    /// return false.
    /// </summary>
    public static bool GetInCurrentRoom(Transform transform)
    {
        if (Instance.m_currentRoom == null || transform == null)
        {
            return false;
        }

        return (transform.parent == Instance.m_currentRoom.transform);
    }

    /// <summary>
    /// Position test against the current room's own bounds, false while no room is current.
    /// </summary>
    public static bool GetInCurrentRoom(Vector2 position)
    {
        if (Instance.m_currentRoom == null)
        {
            return false;
        }

        return Instance.m_currentRoom.IsPointInRoom(position);
    }
    /// <summary>
    /// Also requires room.IsFullyInRoom, so a room that has just become current can still return
    /// false.
    /// </summary>
    public static bool IsCurrentRoom(Room room)
    {
        return room != null && Instance.m_currentRoom == room && room.IsFullyInRoom();
    }
    /// <summary>
    /// This getter and the boss getters below read m_instance with no fallback, so they need a
    /// loaded level.
    /// </summary>
    public static bool GetHasPortal()
    {
        return m_instance.m_environment.GetRoomPortal() != null;
    }
    public static bool GetBossEncounterActive()
    {
        return m_instance.m_bossEncounter.GetActive();
    }
    public static BossEncounter GetBossEncounter()
    {
        return m_instance.m_bossEncounter;
    }
    public bool GetBossEncounterAttempted()
    {
        return m_bossEncounter.GetEncounterAttempted();
    }
    public bool GetInBossRoom()
    {
        return m_bossEncounter.GetActive() && m_bossEncounter.GetInBossRoom();
    }
    /// <summary>
    /// Reads m_currentRoom directly, so it needs a current room to have been set.
    /// </summary>
    public bool GetInPowerUpRoom()
    {
        return m_currentRoom.m_isPowerupRoom;
    }
    /// <summary>
    /// These four getters forward to the powerup room data held by the map generator.
    /// </summary>
    public static SpawnGroup GetWeaponsGroup()
    {
        return Instance.m_mapGenerator.GetPowerupRoomData().GetWeaponsGroup();
    }
    public static SpawnGroup GetArtifactsGroup()
    {
        return Instance.m_mapGenerator.GetPowerupRoomData().GetArtifactsGroup();
    }
    public static SpawnGroup GetPotionsGroup()
    {
        return Instance.m_mapGenerator.GetPowerupRoomData().GetPotionsGroup();
    }
    public static SpawnGroup GetSpellsGroup()
    {
        return Instance.m_mapGenerator.GetPowerupRoomData().GetSpellsGroup();
    }
    public static Environment GetEnvironment()
    {
        return Instance.m_environment;
    }
    /// <summary>
    /// The singleton is registered in Awake so other objects' Start methods can already reach it;
    /// the debug tutorial option starts the tutorial only if one is not already running.
    /// </summary>
    private void Awake()
    {
        SetSingleton();

        if (SystemDebug.Enabled && Singleton<SystemDebug>.Get.m_debugTutorialMode && !SystemTutorial.GetActive())
        {
            SystemTutorial.StartTutorial();
        }
    }

    /// <summary>
    /// Sets up the level in a fixed order: hero data and environment first, because map generation
    /// uses the environment; then cameras, editor players, map generation, names, effects, GUI,
    /// callbacks and the starting state.
    /// </summary>
    private void Start()
    {
        SystemAchievements.OnSystemLevelStart();

        m_heroPlayerData = SystemPlayers.GetHeroPlayerData();
        m_environment = SystemGame.GetEnvironment();

        SetState(eGameState.BUILDING_MAP);
        m_enemiesAlive = 0;
        m_numSeenRooms = 0;

        m_camera = null;
        m_cameraGUI = null;

        // Attract mode pushes the rooms-since counters to 1000 so the comparisons against the
        // RoomsBetween thresholds in SpawnRoomContent pass from the first rooms, as long as those
        // thresholds stay below that value.
        if (SystemMenu.GetAttractMode())
        {
            SystemGame.RoomStats.m_roomsSinceEnemies = 1000;
            SystemGame.RoomStats.m_roomsSinceTraps = 1000;
        }

        // Both cameras are looked up by object name, so the scene must contain objects with
        // exactly these names carrying the expected components.
        GameObject cameraMain = GameObject.Find("CameraMain");
        m_camera = cameraMain.GetComponent<CameraMain>();

        GameObject cameraGUI = GameObject.Find("CameraGUI");
        m_cameraGUI = cameraGUI.GetComponent<Camera>();

        // Editor only: Player objects already placed in the scene are bound to player data,
        // hero-flagged ones to the hero's data and the rest to the first free slot. An enabled Bot
        // component marks the bound data as bot-controlled.
        if (Application.isEditor)
        {
            Player[] devPlayers = FindObjectsOfType(typeof(Player)) as Player[];
            for (int i = 0; devPlayers != null && i < devPlayers.Length && i < SystemPlayers.GetMaxPlayers(); ++i)
            {
                PlayerData newPlrData = null;
                Player plrData = devPlayers[i];
                if (plrData.GetIsHero())
                {
                    newPlrData = m_heroPlayerData;
                    if (plrData.GetComponent<Bot>() && plrData.GetComponent<Bot>().enabled)
                    {
                        newPlrData.DebugSetBot();
                    }
                }
                else
                {
                    // The search starts at slot 1 and takes the first slot that has no GameObject
                    // and is not the hero's data; if none is free, the scene player stays unbound.
                    for (int j = 1; j < SystemPlayers.GetMaxPlayers(); ++j)
                    {
                        if (SystemPlayers.GetPlayer(j).GameObject == null && SystemPlayers.GetPlayer(j) != m_heroPlayerData)
                        {
                            newPlrData = SystemPlayers.GetPlayer(j);
                            if (plrData.GetComponent<Bot>() && plrData.GetComponent<Bot>().enabled)
                            {
                                newPlrData.DebugSetBot();
                            }
                            break;
                        }
                    }
                }

                if (newPlrData != null)
                {
                    plrData.InitAsPlayer(newPlrData);
                }
            }
        }

        // Debug challenge mode puts the keyboard on slot 0 and a bot on slot 1 before the
        // challenge helper starts below.
        if (SystemDebug.Enabled && Singleton<SystemDebug>.Get.m_debugChallengeMode)
        {
            Singleton<SystemPlayers>.Get.AssignPlayer(0, eController.Keyboard1);
            Singleton<SystemPlayers>.Get.AssignBot(1);
        }

        if (!SystemMenu.GetChallengeMode() && SystemTutorial.GetShouldGenerateMap())
        {
            m_mapGenerator.Start(m_environment, OnMapBuildingComplete, OnFirstRoomComplete);
        }

        // Players with an empty name get a default taken from a four-entry array by player index,
        // so this relies on every unnamed player having an index below four.
        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
        {
            PlayerData plrData = SystemPlayers.GetPlayer(i);
            if (plrData.Name.Length == 0)
            {
                string[] names = { "BAR", "DUZ", "BEN", "ADE" };
                plrData.SetName(names[i]);
            }
        }

        m_flicker = ExtentionsMethodsPool.Spawn(m_flickerEffect).GetComponent<EffectFlicker>();

        // GUIGame is optional; when it is missing m_gui stays null and the GUI getters return
        // null.
        GameObject guiGameObj = GameObject.Find("GUIGame");
        if (guiGameObj != null)
        {
            m_gui = guiGameObj.GetComponent<GUIGame>();

            if (m_gui != null && SystemMenu.GetAttractMode())
            {
                m_gui.Hide("attractmode", false);
            }
        }

        // Paired with UnregisterCallbacks in OnDestroy; the callbacks spawn ghosts for newly
        // assigned players who have no body.
        Singleton<SystemPlayers>.Get.RegisterCallbacks(OnPlayerAssigned, OnPlayerUnassigned, OnPlayerReassigned);

        m_ghostPickupManager.Initialise(gameObject);

        // Challenge mode starts playing immediately, as does a tutorial that builds no map;
        // otherwise the state stays BUILDING_MAP until the generator calls OnMapBuildingComplete.
        if (SystemMenu.GetChallengeMode())
        {
            m_challengeModeManager.OnSystemLevelStart(m_prefabHero, m_gui, m_camera);
            SetState(eGameState.PLAYING);
        }
        else if (SystemTutorial.GetActive())
        {
            Singleton<SystemTutorial>.Get.OnSystemLevelStart(m_prefabHero, m_gui, m_camera);
            if (!SystemTutorial.GetShouldGenerateMap())
            {
                SetState(eGameState.PLAYING);
            }
        }

        //Debug points
        SystemDebug.AddDebugItem("A-System", "Toggle Debug Gui", DebugToggleGuiEnabled);
        // Each item added here is removed by the same label in OnDestroy, so a renamed label must
        // be changed in both places.
        SystemDebug.AddDebugItem("I-Player", "Print Player Modifiers", DebugPrintModifiers);
        SystemDebug.AddDebugItem("I-Player", "Print Stats", DebugPrintStats);
        SystemDebug.AddDebugItem("I-Player", "Confirm Players", DebugConfirmPlayers);
        SystemDebug.AddDebugItem("J-Room", "Open Doors", DebugOpenDoors);
        SystemDebug.AddDebugItem("J-Room", "Win Game", DebugEndGameWin);
        SystemDebug.AddDebugItem("J-Room", "Lose Game", DebugEndGameLose);
        SystemDebug.AddDebugItem("J-Room", "Reload Level", DebugReloadLevel);
        SystemDebug.AddDebugItem("J-Room", "Go To Store", DebugTeleportToStore);
        SystemDebug.AddDebugItem("J-Room", "Go To Boss", DebugSkipToBoss);
        SystemDebug.AddDebugItem("J-Room", "Go To Test Boss", DebugSkipToTestBoss);
        SystemDebug.AddDebugItem("J-Room", "Go To Portal", DebugTeleportToPortal);
        SystemDebug.AddDebugItem("H-Boss", "Increment Lvl + Evolve", DebugSimulateLevelIncrease);
        SystemDebug.AddDebugItem("H-Boss", "Skip to Lvl 10", DebugSkipToLevel10);
        SystemDebug.AddDebugItem("H-Boss", "Skip to Last Boss Attempt", DebugSkipToLastBossAttempt);
    }

    /// <summary>
    /// Hides the GUI under the quit source and passes the quit to whichever mode helper is running:
    /// challenge first, then tutorial.
    /// </summary>
    public static void OnGameQuit()
    {
        if (HasInstance())
        {
            if (m_instance.m_gui != null)
            {
                m_instance.m_gui.Hide("quit", false);
            }

            if (SystemMenu.GetChallengeMode())
            {
                m_instance.m_challengeModeManager.OnGameQuit();
            }
            else if (SystemTutorial.GetActive())
            {
                Singleton<SystemTutorial>.Get.OnGameQuit();
            }
        }
    }

    /// <summary>
    /// Skipped entirely during application shutdown; otherwise tells the pool the level is
    /// unloading, drops player callbacks, tears down the hero battle and removes the debug items
    /// added in Start.
    /// </summary>
    private void OnDestroy()
    {
        if (SystemMain.GetShutdownInProgress())
        {
            return;
        }

        if (Singleton<SystemPool>.HasInstance())
        {
            SystemPool.OnGameLevelDeload();
        }

        if (Singleton<SystemPlayers>.HasInstance())
        {
            Singleton<SystemPlayers>.Get.UnregisterCallbacks();
        }

        m_heroBattleManager.OnDestroy();

        SystemDebug.RemoveDebugItem("Print Player Modifiers");
        SystemDebug.RemoveDebugItem("Print Stats");
        SystemDebug.RemoveDebugItem("Confirm Players");
        SystemDebug.RemoveDebugItem("Open Doors");
        SystemDebug.RemoveDebugItem("Toggle Debug Gui");
        SystemDebug.RemoveDebugItem("Win Game");
        SystemDebug.RemoveDebugItem("Lose Game");
        SystemDebug.RemoveDebugItem("Reload Level");
        SystemDebug.RemoveDebugItem("Go To Boss");
        SystemDebug.RemoveDebugItem("Go To Test Boss");
        SystemDebug.RemoveDebugItem("Go To Portal");
        SystemDebug.RemoveDebugItem("Go To Store");
        SystemDebug.RemoveDebugItem("Increment Lvl + Evolve");
        SystemDebug.RemoveDebugItem("Skip to Lvl 10");
        SystemDebug.RemoveDebugItem("Skip to Last Boss Attempt");
    }

    /// <summary>
    /// Any focus change, gained or lost, while playing fullscreen in a built game asks for the
    /// pause menu on behalf of no particular player (-1).
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (m_state == eGameState.PLAYING)
        {
            if (!Application.isEditor && Screen.fullScreen)
            {
                ShowPauseMenuIfPossible(-1);
            }
        }
    }

    /// <summary>
    /// While playing: choose the current room, update arrows and handle pause. While exiting: leave
    /// once EXIT_TIME has passed. Timers, the boss encounter, monster death data, ghost pickups and
    /// debug keys are updated in every state.
    /// </summary>
    private void Update()
    {
        if (m_state == eGameState.PLAYING)
        {
            // Every touched room is first marked as not holding the player, then the one with the
            // latest touch wins. For example, touches at 10.2 s and 10.5 s make the second room
            // current. Because the best time starts at 0, a touch recorded at exactly 0 is never
            // chosen.
            Room newCurrentRoom = null;
            float newCurrentRoomTime = 0;
            foreach (KeyValuePair<Room, float> kvp in m_roomsInDictionary)
            {
                if (kvp.Key != null)
                {
                    kvp.Key.SetPlayerInRoom(false);
                    if (kvp.Value > newCurrentRoomTime)
                    {
                        newCurrentRoomTime = kvp.Value;
                        newCurrentRoom = kvp.Key;
                    }
                }
            }

            if (newCurrentRoom != null)
            {
                // The camera target is refreshed every frame, but the room-entry logic runs only
                // when the winning room differs from the current one.
                m_camera.SetTarget(newCurrentRoom.GetCameraRect(), newCurrentRoom.transform.position);
                if (m_currentRoom != newCurrentRoom)
                {
                    OnEnteredRoom(newCurrentRoom);
                }
                newCurrentRoom.SetPlayerInRoom(true);
            }

            UpdateDoorArrows();

            // Per-player pause requests are checked in id order and only the first is handled; a
            // general pause request is tried with -1 only if no player's request opened the menu.
            bool showedPause = false;
            for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
            {
                if (SystemInput.GetShouldPause(i))
                {
                    showedPause = ShowPauseMenuIfPossible(i);
                    break;
                }
            }

            if (!showedPause && SystemInput.GetShouldPause())
            {
                showedPause = ShowPauseMenuIfPossible(-1);
            }
        }
        else if (m_state == eGameState.EXITINGLEVEL)
        {
            // This branch keeps running every frame after EXIT_TIME until the scene actually
            // changes; attract mode ends attract instead of loading the evolve scene.
            if (m_stateTime > EXIT_TIME)
            {
                if (SystemMenu.GetAttractMode())
                {
                    SystemMenu.EndAttractMode();
                }
                else
                {
                    Singleton<SystemPlayers>.Instance.OnLevelComplete();

                    SystemMain.LoadLevel("SceneMenuEvolve");
                }
            }
        }

        m_stateTime += Time.deltaTime;
        m_bossEncounter.Update();
        m_monsterDeathData.Update();
        m_ghostPickupManager.Update();

        UpdateDebugKeys();
    }

    /// <summary>
    /// Tells the players and the GUI the encounter ended; it calls the GUI getter without a null
    /// check, so it needs the GUI to exist.
    /// </summary>
    public static void OnEncounterEnded()
    {
        Singleton<SystemPlayers>.Get.OnEncounterEnded();
        GetGUI().OnEncounterEnded();
    }

    /// <summary>
    /// Touches are ignored until Start has found the camera; later touches overwrite the stored
    /// time, which is what makes the most recently touched room win in Update.
    /// </summary>
    public void OnHeroTouchedRoom(Room room)
    {
        if (room == null || m_camera == null)
        {
            return;
        }

        m_roomsInDictionary[room] = Time.timeSinceLevelLoad;
    }

    public void OnMonsterSpawned(GameObject monster)
    {
        m_monstersSpawned.Add(monster);
        m_enemiesAlive = m_monstersSpawned.Count;
        if (CallbackOnSpawnMonster != null)
        {
            CallbackOnSpawnMonster(monster);
        }
    }

    /// <summary>
    /// Removing an object not in the list leaves it unchanged, and the count is re-synced either
    /// way.
    /// </summary>
    public void OnMonsterDespawned(GameObject monster)
    {
        m_monstersSpawned.Remove(monster);
        m_enemiesAlive = m_monstersSpawned.Count;
    }

    /// <summary>
    /// Killed objects without PlayerData are AI monsters such as fodder and only leave the monster
    /// list. For the hero, the first matching case wins: challenge, hero battle, humanity-regain
    /// disabled (plain death), active boss (boss notified, plain death), and otherwise the hero
    /// hand-over coroutine with the killer's player data as the new hero.
    /// </summary>
    public void OnPlayerKilled(Player killed, DamageInfo damage)
    {
        PlayerData killedData = killed.GetPlayerData();
        if (killedData == null)
        {
            OnMonsterDespawned(killed.gameObject);
            return;
        }

        if (killedData.IsHero)
        {
            if (SystemMenu.GetChallengeMode())
            {
                m_challengeModeManager.OnChallengeHeroKilled();
            }
            else if (m_heroBattleManager.GetActive())
            {
                m_heroBattleManager.OnPlayerKilled(killed, damage);
            }
            else if (!SystemTutorial.GetHumanityRegainedEnabled())
            {
                killedData.OnPlayerDied();
            }
            else if (m_bossEncounter.GetActive())
            {
                m_bossEncounter.OnHeroKilled(killed, damage);
                killedData.OnPlayerDied();
            }
            else
            {
                // The coroutine is started before OnPlayerDied, but its first step is a wait, so
                // the death is recorded before any hand-over work runs.
                StartCoroutine(CoroutineHeroDeath(killedData, damage.m_source.m_sourcePlayer));
                killedData.OnPlayerDied();
            }

        }
        else if (SystemMenu.GetChallengeMode())
        {
            m_challengeModeManager.OnChallengeMonsterKilled();
        }
        else
        {
            // Non-hero players: after dying, an active player leaves the monster list and gets a
            // ghost, delayed by one second when the Player asks for it; an inactive player's
            // object is reset and detached from its data.
            killedData.OnPlayerDied();

            if (killedData.IsActive)
            {
                OnMonsterDespawned(killedData.GameObject);

                SpawnGhost(killedData, killedData.GameObject, (killed != null && killed.GetDelayGhostSpawnOnDeath()) ? 1 : 0);
            }
            else if (killedData.GameObject != null)
            {
                killedData.GameObject.GetComponent<Player>().ResetPlayerData();
                killedData.OnGameObjectUnassigned();
            }
        }
    }

    public void OnBossKilled()
    {
        m_bossEncounter.OnBossKilled();
    }

    /// <summary>
    /// The exit begins only if the hero's Player accepts the stairs; the flicker despawn plays and
    /// EXITINGLEVEL starts the EXIT_TIME countdown in Update.
    /// </summary>
    public bool OnStairsReached(GameObject stairs, exSpriteAnimClip heroAnim, Vector2 heroOffset)
    {
        if (m_heroPlayerData.GameObject.GetComponent<Player>().GoDownStairs(stairs, heroAnim, heroOffset))
        {
            m_flicker.PlayDespawnAnim();
            SetState(eGameState.EXITINGLEVEL);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Only a non-hero player who is not alive can take a monster body; any pending delayed ghost
    /// for them is cancelled first so a ghost cannot appear after the monster.
    /// </summary>
    public bool SpawnMonster(PlayerData plrData, GameObject monsterPrefab, Vector2 position, bool flipMonster)
    {
        bool ret = false;
        if (plrData != null && !plrData.IsHero && !plrData.IsAlive)
        {
            if (monsterPrefab == null)
            {
                return false;
            }

            ret = true;
            CancelDelayedGhostSpawn(plrData);
            
            GameObject newMonster = ExtentionsMethodsPool.Spawn(monsterPrefab, position, Quaternion.identity);
            Player newPlayer = newMonster.GetComponent<Player>();
            newPlayer.InitAsPlayer(plrData);

            if (flipMonster)
            {
                // Flipping sets the x scale to -1 and faces the movement left; the input override
                // is set and reset around ForceRotationUpdate so the rotation updates without
                // leaving input locked.
                newMonster.transform.localScale = newMonster.transform.localScale.WithX(-1);
                PlayerMovement move = newMonster.GetComponent<PlayerMovement>();
                move.SetDirection(flipMonster ? -Vector2.right : Vector2.right);
                move.SetInputOverride(Vector2.zero);
                move.ForceRotationUpdate();
                move.ResetInputOverride();
            }

            if (m_currentRoom != null)
            {
                m_currentRoom.CloseDoors();  //Only close the doors when attacked, not when entering a room
            }
        }
        return ret;
    }

    /// <summary>
    /// Uses the ideal position when it is inside the current room with clear sides; otherwise tries
    /// up to 10 random points kept FODDER_SPAWN_CHECK_RADIUS from the walls, treats Vector2.zero as
    /// a failed pick, and falls back to the ideal position if none fits.
    /// </summary>
    private Vector2 CalcHeroSpawnPos(Vector2 idealPos)
    {
        if (m_currentRoom == null)
        {
            if (SystemDebug.ErrorsEnabled)
            {
                Debug.LogError("Unable to safely spawn hero - current room is null");
            }
            return idealPos;
        }
        if (m_currentRoom.IsPointInRoom(idealPos) && CheckForSpawnSpace(idealPos))
        {
            return idealPos;
        }
        else
        {
            for (int i = 0; i < 10; ++i)
            {
                Vector2 pos = m_currentRoom.CalcRandomPointInRoom(FODDER_SPAWN_CHECK_RADIUS);
                if (pos != Vector2.zero && CheckForSpawnSpace(pos))
                {
                    return pos;
                }
            }
        }

        if (SystemDebug.ErrorsEnabled)
        {
            Debug.LogError("Unable to safely spawn hero - can't find space in room");
        }
        return idealPos;
    }

    /// <summary>
    /// Fodder spawns only in a fully entered, non-powerup current room, at a point inside it with
    /// clear sides, and only when the player's data has a fodder prefab; it is initialised as AI
    /// owned by the spawning player's object. Returns true only when a fodder was actually spawned.
    /// </summary>
    public bool SpawnFodder(Player fromPlayer, Vector2 position)
    {
        if (m_currentRoom.IsFullyInRoom() && m_currentRoom.IsPointInRoom(position) && !m_currentRoom.m_isPowerupRoom && fromPlayer.GetPlayerData().GetFodderPrefab() != null)
        {
            if (!CheckForSpawnSpace(position))
            {
                return false;
            }

            GameObject fodder = ExtentionsMethodsPool.Spawn(fromPlayer.GetPlayerData().GetFodderPrefab(), position, Quaternion.identity);
            Player fodderPlayer = fodder.GetComponent<Player>();
            fodderPlayer.InitAsAI(fromPlayer.gameObject);

            if(m_currentRoom != null)
            {
                m_currentRoom.CloseDoors();  //Only close the doors when attacked, not when entering a room
            }
        }
        else
        {
            return false;
        }

        return true;
    }
    public Vector2 CalcRandomPointInCurrentRoom(float distFromWall)
    {
        if (m_currentRoom == null)
        {
            if (SystemDebug.ErrorsEnabled)
            {
                Debug.LogError("current room is null");
            }
            return Vector2.zero;
        }
        return m_currentRoom.CalcRandomPointInRoom(distFromWall);
    }
    /// <summary>
    /// The centre is the room's position plus the centre of its camera rectangle, and Vector2.zero
    /// when no room is current.
    /// </summary>
    public Vector2 GetCurrentRoomCenter()
    {
        if (m_currentRoom == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("current room is null");
            }
            return Vector2.zero;
        }
        return m_currentRoom.transform.position + (Vector3)m_currentRoom.GetCameraRect().center;
    }
    public void OnEnterPortal(GameObject portal)
    {
        m_bossEncounter.Start(m_currentRoom, portal);
    }
    /// <summary>
    /// Teleporting clears the touch history, moves the in-room flag, runs first-entry logic for
    /// unseen rooms, snaps the camera and resets the boss flicker focus. Outside challenge and
    /// tutorial, every active non-hero player's object is despawned and replaced by a ghost at a
    /// random point in the new room, so ghosts follow the teleport.
    /// </summary>
    public void OnTeleportToRoom(Room room)
    {
        if (m_currentRoom == room)
        {
            return;
        }
        m_roomsInDictionary.Clear();
        bool enterFirstTime = !room.GetSeenRoom();
        if (m_currentRoom != null)
        {
            m_currentRoom.SetPlayerInRoom(false);
        }
        room.SetPlayerInRoom(true);
        if (enterFirstTime)
        {
            ++m_numSeenRooms;

            OnEnteredRoomFirstTime(room);
        }

        OnEnteredRoom(room);

        m_camera.SetTarget(room.GetCameraRect(), room.transform.position, true);
        SystemLevel.Get.ClearFlickerFocusPointInstant("boss");

        FlickerReposition();

        if (!SystemMenu.GetChallengeMode() && !SystemTutorial.GetActive())
        {
            //Spawn ghosts for any dead players
            for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
            {
                PlayerData ghostData = SystemPlayers.GetPlayer(i);
                if (!ghostData.IsHero && ghostData.IsActive)
                {
                    if (ghostData.GameObject != null)
                    {
                        ExtentionsMethodsPool.Despawn(ghostData.GameObject);
                    }
                    SystemLevel.Get.SpawnGhost(ghostData, null);
                }
            }
        }
    }

    /// <summary>
    /// Casts two rays from z = -100 along +z for 200 units, offset FODDER_SPAWN_CHECK_RADIUS to
    /// each side; a hit against walls or water means no space. For (10, 5) the rays start at x = 14
    /// and x = 6.
    /// </summary>
    private bool CheckForSpawnSpace(Vector2 position)
    {
        //Check that the immediate left and right are clear
        if (Physics.Raycast(position.WithZ(-100f) + Vector3.right * FODDER_SPAWN_CHECK_RADIUS, Vector3.forward, 200f, Constants.COL_MASK_WALLS_WATER)
        || Physics.Raycast(position.WithZ(-100f) - Vector3.right * FODDER_SPAWN_CHECK_RADIUS, Vector3.forward, 200f, Constants.COL_MASK_WALLS_WATER))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The flicker methods below forward to the effect spawned in Start; focus points are tracked
    /// per source string, so each caller clears only its own.
    /// </summary>
    public bool GetFlickerTransitioning()
    {
        return m_flicker.GetTransitioning();
    }

    public void FlickerDespawn()
    {
        m_flicker.PlayDespawnAnim();
    }

    public void FlickerReposition()
    {
        m_flicker.Reposition();
    }

    public void FlickerSpawn()
    {
        m_flicker.PlaySpawnAnim();
    }

    public void SetFlickerFocusPoint(string source, Vector2 point)
    {
        m_flicker.SetFocusPoint(source, point);
    }

    public void SetFlickerFocusPointInstant(string source, Vector2 point)
    {
        m_flicker.SetFocusPointInstant(source, point);
    }

    public void ClearFlickerFocusPoint(string source)
    {
        m_flicker.ClearFocusPoint(source);
    }

    public void ClearFlickerFocusPointInstant(string source)
    {
        m_flicker.ClearFocusPointInstant(source);
    }

    /// <summary>
    /// A newly assigned player who is not alive and has no object gets a ghost; with no object
    /// passed, SpawnGhost places it at a random point in the current room.
    /// </summary>
    public void OnPlayerAssigned(int playerId)
    {
        PlayerData plrData = SystemPlayers.GetPlayer(playerId);
        if (!plrData.IsAlive && plrData.GameObject == null)
        {
            SpawnGhost(plrData, plrData.GameObject);
        }
    }

    public void OnPlayerUnassigned(int playerId)
    {

    }

    /// <summary>
    /// The check and ghost use the new id, since that is where the player's data now lives.
    /// </summary>
    public void OnPlayerReassigned(int playerId, int playerIdNew)
    {
        PlayerData plrData = SystemPlayers.GetPlayer(playerIdNew);
        if (!plrData.IsAlive && plrData.GameObject == null)
        {
            SpawnGhost(plrData, plrData.GameObject);
        }
    }

    /// <summary>
    /// Runs first-entry handling for unseen rooms, notifies the room and ghost pickups, then
    /// updates the current room and toggles hero stats when crossing into or out of a powerup room.
    /// </summary>
    private void OnEnteredRoom(Room room)
    {
        if (!room.GetSeenRoom())
        {
            OnEnteredRoomFirstTime(room);
        }

        room.OnEntered();
        m_ghostPickupManager.OnEnterRoom(room);
        

        // The old-room delay applies only when no arrow delay is pending. For a first entry the
        // first-entry handler has just set the 0.1 s new-room delay, which is above 0 and is kept.
        if (m_goArrowTimer <= 0)
        {
            m_goArrowTimer = m_arrowData.m_goArrowDelayOldRoom;
        }

        // The previous room's powerup flag is captured before m_currentRoom is overwritten, so the
        // show/hide below fires only on a change.
        bool inPowerupRoom = m_currentRoom != null && m_currentRoom.m_isPowerupRoom;
        m_currentRoom = room;

        if (m_currentRoom != null)
        {
            if (m_currentRoom.m_isPowerupRoom && !inPowerupRoom)
            {
                //Entered powerup Room!
                GetGUI().ShowHeroStats();
            }
            else if (!m_currentRoom.m_isPowerupRoom && inPowerupRoom)
            {
                GetGUI().HideHeroStats();
            }
        }
    }

    /// <summary>
    /// Fills a room once, guarded by m_hasContent. Non-root rooms, and every room in attract mode,
    /// get statues, enemies, traps, locks and pickups, each gated by a rooms-since counter against
    /// a randomised threshold; the root room gets only a tip sign and pickups. Every room then gets
    /// feature, large, small and decal props.
    /// </summary>
    private void SpawnRoomContent(Room room)
    {
        if (room.m_hasContent)
        {
            return;
        }

        if (room != m_mapGenerator.GetRootRoom() || SystemMenu.GetAttractMode())
        {
            int numStatues = 0;

            //statues
            if (SystemGame.GetLevel() > 1 && !room.m_hasEnemies && !room.m_isPowerupRoom && !room.m_corridor && SystemGame.RoomStats.m_roomsSinceStatues > SystemBalance.RoomsBetweenStatues && !SystemMenu.GetAttractMode())
            {
                int numStatueProps = Mathf.Min(room.m_maxStatues, Mathf.RoundToInt(SystemBalance.StatuesPerRoom.GetRandom()));
                numStatues = room.SpawnProps(m_prefabStatues, numStatueProps);
                if (numStatues > 0)
                {
                    SystemGame.RoomStats.m_roomsSinceStatues = 0;
                    SystemBalance.RoomsBetweenStatues.Randomise();
                }
            }

            //enemies
            int numEnemySpawners = 0;
            // Enemies are placed when the counter passes its threshold or the running average of
            // spawners is below the target, but never alongside statues or in corridors; the
            // average is fed the result even when it is zero.
            if (SystemGame.RoomStats.m_roomsSinceEnemies > SystemBalance.RoomsBetweenEnemies || SystemGame.RoomStats.m_averageSpawners.GetAverage() < SystemBalance.EnemiesPerRoomAverage)
            {
                if (numStatues == 0 && !room.m_corridor)
                {
                    int numMonsters = Mathf.RoundToInt(SystemBalance.EnemiesPerRoom.GetRandom());
                    numEnemySpawners = room.SpawnEnemySpawners(numMonsters);

                    if (numEnemySpawners > 0)
                    {
                        room.m_hasEnemies = true;
                        SystemGame.RoomStats.m_roomsSinceEnemies = 0;
                        SystemBalance.RoomsBetweenEnemies.Randomise();
                    }
                    SystemGame.RoomStats.m_averageSpawners.AddValue(numEnemySpawners);
                }
            }

            //traps
            if (!room.m_isPowerupRoom && SystemGame.RoomStats.m_roomsSinceTraps > SystemBalance.RoomsBetweenTraps)
            {
                int maxTraps = Mathf.Min(room.m_maxTraps, Mathf.RoundToInt(SystemBalance.TrapsPerRoom.GetRandom()));

                // With monsters present, the trap cap is also limited so traps and enemies fit
                // together. For example, maxTraps 3, EnemiesPerRoom.Max 5 and room max enemies 4
                // give Min(3, Min(4, 2)) = 2.
                if (numEnemySpawners > 0)
                {
                    //If there's some monsters in the room we want to make sure we still have space for them
                    maxTraps = Mathf.Min(maxTraps, Mathf.Min(room.GetMaxEnemies(), Mathf.RoundToInt(SystemBalance.EnemiesPerRoom.Max - maxTraps)));
                }

                SpawnGroup prefabTraps = m_environment.GetTraps();

                float maxDifficulty = room.m_maxDifficulty * Mathf.Lerp(m_minRoomDifficultyScaleFactor, m_maxRoomDifficultyScaleFactor, Mathf.InverseLerp(m_roomDifficultyMinHeroLevel, m_roomDifficultyMaxHeroLevel, m_heroPlayerData.Level));

                maxDifficulty -= m_roomDifficultyMonsterValue * numEnemySpawners;
                maxDifficulty -= m_roomDifficultyStatueValue * numStatues;

                //Place Traps
                int count = 0;
                int tries = 0;
                // Each pass draws a random trap and places it if its difficulty fits the remaining
                // budget and the room accepts it. Budget 9 with difficulty-4 traps: 9 to 5 to 1,
                // after which no more fit. The loop stops when the budget hits 0, maxTraps are
                // placed or 20 draws are used; a budget that starts negative is zeroed on the
                // first pass.
                do
                {
                    GameObject prefabTrapSpawner = prefabTraps.GetObject();
                    if (prefabTrapSpawner)
                    {
                        float diff = prefabTrapSpawner.GetComponent<PropTrap>().GetDifficulty();
                        if (diff <= maxDifficulty && room.SpawnInRoom(prefabTrapSpawner) != null)
                        {
                            count++;
                            maxDifficulty -= diff;
                        }
                    }

                    //Because of floats / rounding issues, just consider 0.5 as the cut off for "dont place any more traps"
                    if (maxDifficulty < 0.5f)
                    {
                        maxDifficulty = 0;
                    }
                    tries++;
                } while (maxDifficulty > 0 && count < maxTraps && tries < 20);

                if (count > 0)
                {
                    room.m_hasTraps = true;
                    SystemGame.RoomStats.m_roomsSinceTraps = 0;
                    SystemBalance.RoomsBetweenTraps.Randomise();
                }
            }

            // A lock encounter needs a room with traps but no enemies, not a powerup room and
            // without stairs; the counter resets only when the encounter actually spawns.
            if (!room.m_hasEnemies && room.m_hasTraps && !room.m_isPowerupRoom && !room.HasStairs() && SystemGame.RoomStats.m_roomsSinceLocks > SystemBalance.RoomsBetweenLocks)
            {
                GameObject prefabLockEncounter = m_environment.GetLocks().GetObject();
                if (prefabLockEncounter != null)
                {
                    DoorLockEncounter lockInfo = prefabLockEncounter.GetComponent<DoorLockEncounter>();
                    if (lockInfo.SpawnEncounter(room))
                    {
                        SystemGame.RoomStats.m_roomsSinceLocks = 0;
                        SystemBalance.RoomsBetweenLocks.Randomise();
                    }
                }
            }

            //Pickups
            if (SystemGame.GetLevel() > 1 && SystemGame.RoomStats.m_roomsSincePickups > SystemBalance.RoomsBetweenPickups)
            {
                if (room.SpawnProps(m_prefabPickupsBalanced[SystemBalance.Index], Mathf.RoundToInt(SystemBalance.PickupsPerRoom.GetRandom())) > 0)
                {
                    SystemGame.RoomStats.m_roomsSincePickups = 0;
                    SystemBalance.RoomsBetweenPickups.Randomise();
                }
            }
        }
        else
        {
            if (m_environment.GetSignTips() != null && SystemMenu.GetTuteTipsEnabled())
            {
                room.SpawnInRoom(m_environment.GetSignTips());
            }

            if (SystemGame.GetLevel() > 1 && SystemGame.RoomStats.m_roomsSincePickups > SystemBalance.RoomsBetweenPickups)
            {
                if (room.SpawnProps(m_prefabPickupsBalanced[SystemBalance.Index], Mathf.RoundToInt(SystemBalance.PickupsPerRoom.GetRandom())) > 0)
                {
                    SystemGame.RoomStats.m_roomsSincePickups = 0;
                    SystemBalance.RoomsBetweenPickups.Randomise();
                }
            }
        }

        //Crate,stumps,comp,books (Prop Feature)
        if (SystemBalance.FeaturePropChance > UnityEngine.Random.value)
        {
            room.SpawnProps(m_environment.GetPropsFeature(), Mathf.RoundToInt(room.m_maxFeatureProps.GetRandom()));
        }

        //Full Crates, Skele Skulls
        room.SpawnProps(m_environment.GetPropsLarge(), Mathf.RoundToInt(room.m_maxLargeProps.GetRandom()));

        //small Crates, Skele Bones, wooden logs, rocks
        room.SpawnProps(m_environment.GetPropsSmall(), Mathf.RoundToInt(room.m_maxSmallProps.GetRandom()));

        //Overlay decal (blood,mud)
        room.SpawnProps(m_environment.GetPropsDecal(), Mathf.RoundToInt(room.m_maxDecalProps.GetRandom()));


        // Counters are incremented after placement, so a counter reset to 0 above leaves this room
        // at 1; corridors do not advance the enemy and statue counters.
        ++SystemGame.RoomStats.m_roomsSinceTraps;
        ++SystemGame.RoomStats.m_roomsSinceLocks;
        ++SystemGame.RoomStats.m_roomsSincePickups;

        room.m_hasContent = true;

        if (!room.m_corridor)
        {
            ++SystemGame.RoomStats.m_roomsSinceEnemies;
            ++SystemGame.RoomStats.m_roomsSinceStatues;
        }
    }

    /// <summary>
    /// Records the visit, sets the short new-room arrow delay and the found flags, then fills the
    /// room. A root room with a pending hero battle gets hero battle content instead, and normal
    /// content is added only when the tutorial allows map generation.
    /// </summary>
    private void OnEnteredRoomFirstTime(Room room)
    {
        ++m_numSeenRooms;
        m_goArrowTimer = m_arrowData.m_goArrowDelayNewRoom;

        if (room.HasDoorToPowerupRoom() || room.HasPowerups())
        {
            m_foundPowerups = true;
        }

        if (room.HasStairs())
        {
            m_foundStairs = true;
        }
        if (room.HasPortal())
        {
            m_foundPortal = true;
        }

        room.OnEnteredFirstTime();
        if (room == m_mapGenerator.GetRootRoom() && m_heroBattleManager.GetShouldStartHeroBattle())
        {
            m_heroBattleManager.SpawnRoomContent(room, m_environment);
        }
        else if (SystemTutorial.GetShouldGenerateMap())
        {
            SpawnRoomContent(room);
        }
    }

    /// <summary>
    /// Called by the map generator once the first room is ready, before the whole map is finished.
    /// </summary>
    private void OnFirstRoomComplete()
    {
        StartCoroutine(CoroutineLevelStartSequence());
    }

    private void OnMapBuildingComplete()
    {
        SetState(eGameState.PLAYING);

        if(CallbackOnMapBuildingComplete != null)
        {
            CallbackOnMapBuildingComplete();
        }
    }

    public bool GetMapBuildingComplete()
    {
        return !(m_state == eGameState.BUILDING_MAP);
    }

    /// <summary>
    /// Every state change restarts m_stateTime, which is what the exit delay is measured against.
    /// </summary>
    private void SetState(eGameState state)
    {
        m_stateTime = 0;
        m_state = state;
    }

    /// <summary>
    /// Position priority: the given object, then a random point in the current room, then the
    /// hero's object, then the origin. The Vector3 is passed to the Vector2 overload, so its z is
    /// dropped.
    /// </summary>
    public void SpawnGhost(PlayerData plrData, GameObject plrObject, float delay = 0)
    {
        Vector3 targetPosition = Vector3.zero;
        if (plrObject != null)
        {
            targetPosition = plrObject.transform.position;
        }
        else if (m_currentRoom != null)
        {
            targetPosition = m_currentRoom.CalcRandomPointInRoom(0.1f);
        }
        else if (m_heroPlayerData.GameObject != null)
        {
            targetPosition = m_heroPlayerData.GameObject.transform.position;
        }

        SpawnGhost(plrData, targetPosition, delay);
    }

    /// <summary>
    /// Does nothing while the tutorial disables ghosts. Any pending spawn for this player is
    /// cancelled first, leaving at most one per player; a positive delay stores a coroutine in the
    /// player's slot, otherwise the player's ghost prefab spawns at z = 0 and is bound to their
    /// data.
    /// </summary>
    public void SpawnGhost(PlayerData plrData, Vector2 spawnPos, float delay = 0)
    {
        if (!SystemTutorial.GetGhostsEnabled())
        {
            return;
        }

        CancelDelayedGhostSpawn(plrData);

        if (delay > 0)
        {
            m_coroutinesSpawnGhostDelayed[plrData.Id] = CoroutineSpawnGhostDelayed(plrData, spawnPos, delay);
            StartCoroutine(m_coroutinesSpawnGhostDelayed[plrData.Id]);
        }
        else
        {
            GameObject ghostObject = ExtentionsMethodsPool.Spawn(plrData.Setup.m_ghost, spawnPos.WithZ(0));

            Player ghostPlayer = ghostObject.GetComponent<Player>();
            ghostPlayer.InitAsPlayer(plrData);
        }

    }

    /// <summary>
    /// The ghost pickup getters below read m_instance without a fallback; pause and resume are
    /// keyed by a source string.
    /// </summary>
    public static GhostPickupManager GetGhostPickupManager()
    {
        return m_instance.m_ghostPickupManager;
    }
    public static void ResumeGhostPickupManager(string source)
    {
        m_instance.m_ghostPickupManager.Resume(source);
    }
    public static void PauseGhostPickupManager(string source)
    {
        m_instance.m_ghostPickupManager.Pause(source);
    }

    /// <summary>
    /// Stops the player's pending delayed ghost spawn and clears its slot; a null player or empty
    /// slot does nothing.
    /// </summary>
    private void CancelDelayedGhostSpawn (PlayerData forPlayer)
    {
        if(forPlayer == null)
        {
            return;
        }

        if (m_coroutinesSpawnGhostDelayed[forPlayer.Id] != null)
        {
            StopCoroutine(m_coroutinesSpawnGhostDelayed[forPlayer.Id]);
            m_coroutinesSpawnGhostDelayed[forPlayer.Id] = null;
        }
    }

    /// <summary>
    /// After the wait it calls the immediate overload with the default zero delay, so the ghost
    /// spawns at the position captured when the delay began.
    /// </summary>
    IEnumerator CoroutineSpawnGhostDelayed(PlayerData plrData, Vector2 spawnPos, float delay)
    {
        yield return Wait.ForTime(delay);

        SpawnGhost(plrData, spawnPos);
    }

    /// <summary>
    /// Hands the hero role to the killer in four timed steps from m_heroAscendData: effects, slow
    /// motion with invincibility, the swap, then restoring normal play. The killer's object is
    /// re-read from newHeroData after every wait because it can change while waiting; "ascend" tags
    /// pair each begin and end call.
    /// </summary>
    IEnumerator CoroutineHeroDeath(PlayerData killedData, PlayerData newHeroData)
    {
        bool reattachEffectInstanceToPlayer = true;
        // Without a killing player, for example damage with no source player, the coroutine ends
        // at once; OnPlayerKilled has already recorded the hero's death.
        if (killedData == null || newHeroData == null)
        {
            yield break;
        }
        GameObject killer = null;
        GameObject spawnedEffectInstance = null;

        //Timeline: [Spawn Effect] [Hero Change] [Cleanup Effect]

        //effect 
        yield return Wait.WaitForTime(this, m_heroAscendData.m_waitTimeEffect);
        killer = newHeroData.GameObject;

        // The killer may have a delayed ghost pending; cancelling it keeps a ghost from appearing
        // during the hand-over.
        CancelDelayedGhostSpawn(newHeroData);

        if (killer != null)
        {
            if (newHeroData.Setup.m_heroSpawnEffect != null)
            {
                // The effect is parented to the killer only while the killer is alive, since the
                // flag being compared is true.
                bool parentToKiller = killer != null && newHeroData.IsAlive == reattachEffectInstanceToPlayer;

                // The killer is moved to a clear spot first, so the effect and the hero spawned
                // later share a valid position.
                killer.transform.position = CalcHeroSpawnPos(killer.transform.position);

                spawnedEffectInstance = ExtentionsMethodsPool.Spawn(newHeroData.Setup.m_heroSpawnEffect, (Vector2)killer.transform.position, Quaternion.identity, parentToKiller ? killer.transform : null);
            }
        }
        else
        {
            if (SystemDebug.ErrorsEnabled)
            {
                Debug.LogError("Killer == null");
            }
        }

        if (newHeroData != null)
        {
            if (newHeroData.Setup.m_ascendEffect != null)
            {
                ExtentionsMethodsPool.Spawn(newHeroData.Setup.m_ascendEffect);
            }
        }

        //wait for effect to go partially
        yield return Wait.WaitForTime(this, m_heroAscendData.m_waitTimeAscend);
        killer = newHeroData.GameObject;

        // Slow motion and invincibility start here and are ended under the same "ascend" tag in
        // the last step.
        SystemTime.SlowMoBegin("ascend", m_heroAscendData.m_ascendGameSpeed);

        if(killer != null)
        {
            if (killer != null)
            {
                killer.GetComponent<Health>().StartInvincibility("ascend");
                killer.GetComponent<Player>().AttackOff("ascend");
            }
        }
        else if (Debug.isDebugBuild)
        {
            Debug.Log("Killer == null #2");
        }

        //wait for hero swap
        yield return Wait.WaitForTime(this, m_heroAscendData.m_waitTimeHeroChange);
        killer = newHeroData.GameObject;
        Player killerPlayer = null;
        if (newHeroData != null && killedData != null)
        {
            // The new hero spawns where the killer stood, or near the origin if the killer has no
            // object, after CalcHeroSpawnPos checks the spot.
            Vector3 playerPos = Vector3.zero;
            if (killer != null)
            {
                killerPlayer = killer.GetComponent<Player>();

                //If killer is alive, remove their monster from the level
                if (killerPlayer.GetPlayerData().IsAlive)
                {
                    // A living killer's monster leaves the monster list and their game data
                    // forgets it, because the same player now controls the hero.
                    OnMonsterDespawned(killerPlayer.GetPlayerData().GameObject);
                    killerPlayer.GetPlayerData().GameData.ClearCurrentMonster();
                } 
                playerPos = killer.transform.position;
            }

            playerPos = CalcHeroSpawnPos(playerPos).WithZ(0);

            GameObject playerGameObj = ExtentionsMethodsPool.Spawn(m_prefabHero, playerPos);
            Player playerPlayer = playerGameObj.GetComponent<Player>();
            playerPlayer.InitAsPlayer(newHeroData);

            if (CallbackOnHeroRegainHumanity != null)
            {
                CallbackOnHeroRegainHumanity(newHeroData);
            }

            //Reset killed player after swapping their data
            if (killerPlayer != null)
            {
                killerPlayer.ResetPlayerData();
            }

            // From here the level's hero is the killer's data, so GetHeroPlayerData and the arrows
            // follow the new hero.
            m_heroPlayerData = newHeroData;

            if(spawnedEffectInstance != null)
            {
                // The effect moves onto the new hero but keeps its own z, so its draw depth is
                // unchanged.
                spawnedEffectInstance.transform.parent = newHeroData.GameObject.transform;
                spawnedEffectInstance.transform.position = ((Vector2)newHeroData.GameObject.transform.position).WithZ(spawnedEffectInstance.transform.position.z);
            }

            if (killer != null && killer.gameObject != null)
            {
                ExtentionsMethodsPool.Despawn(killer.gameObject);
            }

            killer = playerGameObj;

            // The old hero's object is captured before it is detached, so the old hero's ghost
            // appears where they died.
            GameObject killedObject = killedData.GameObject;
            if (killedObject != null)
            {
                if (m_currentRoom != null)
                {
                    m_currentRoom.OnHeroDeath(killedObject.transform);
                }

                killedObject.GetComponent<Player>().ResetPlayerData();
                killedData.OnGameObjectUnassigned();
            }

            SpawnGhost(killedData, killedObject, 0);

            Singleton<SystemPlayers>.Get.OnHeroChange();

            SystemMain.PlayMusicOnHeroChange();
        }
        else
        {
            Debug.LogError("Failed to create new hero, newHeroData == null || killedData == null");
        }

        //wait for everything to be good
        yield return Wait.WaitForTime(this, m_heroAscendData.m_waitTimeEnd);
        // This now resolves to the new hero's object, so invincibility and attacks are restored on
        // the new hero.
        killer = newHeroData.GameObject;

        SystemTime.SlowMoEnd("ascend");

        if (killer != null)
        {
            killer.GetComponent<Health>().StopInvincibility("ascend");
            killer.GetComponent<Player>().AttackOn("ascend");
        }
    }

    /// <summary>
    /// Places an arrow 10 units back from the door against its direction, rotated to face that
    /// direction. Room at (100, 100), door at (50, 0) facing (1, 0) gives (140, 100). Returns null
    /// when the door or prefab is missing.
    /// </summary>
    private GameObject CreateArrow(DoorData doorData, GameObject prefabArrow)
    {
        if (doorData != null && prefabArrow != null)
        {
            Vector3 goArrowPosition = (Vector2)m_currentRoom.transform.position + doorData.m_position + doorData.GetDirectionVector() * -10;
            Quaternion goArrowRotation = Utils.GetDirectionRotation(doorData.GetDirectionVector());
            return ExtentionsMethodsPool.Spawn(prefabArrow, goArrowPosition, goArrowRotation);
        }
        return null;
    }

    public bool HasFoundPortal()
    {
        return m_foundPortal;
    }

    public bool HasFoundStairs()
    {
        return m_foundStairs;
    }

    public bool HasFoundPowerups()
    {
        return m_foundPowerups;
    }

    /// <summary>
    /// While the timer counts down, every placed arrow is despawned each frame; when it reaches
    /// zero the arrow set is rebuilt once. Locked doors, a room with powerups or an active boss
    /// keep re-arming the timer, so no arrows are built meanwhile.
    /// </summary>
    private void UpdateDoorArrows()
    {
        if (m_currentRoom != null)
        {
            if(m_currentRoom.GetDoorsLocked() ||
                m_currentRoom.HasPowerups() ||
                m_bossEncounter.GetActive())
            {
                m_goArrowTimer = m_arrowData.m_goArrowDelayUnlock;
            }

            if (m_goArrowTimer > 0)
            {
                m_goArrowTimer -= Time.smoothDeltaTime;
                if (m_goArrowTimer <= 0)
                {
                    m_goArrows.Clear();
                    m_goArrowCycling.Clear();

                    // The portal arrow appears once the hero is level 10 or more and the boss has
                    // not been attempted yet.
                    if (!GetBossEncounterAttempted() && GetHeroPlayerData().Level >= 10 && m_arrowData.m_prefabGoArrowPortal != null)
                    {
                        DoorData portalDoor = m_currentRoom.GetDoorToPortalRoom();
                        GameObject goArrow = CreateArrow(portalDoor, m_arrowData.m_prefabGoArrowPortal);
                        if (goArrow != null)
                        {
                            m_goArrows.Add(goArrow);
                        }
                    }

                    // The stairs arrow appears once stairs were found, or at level 10 and above
                    // after a boss attempt.
                    if (m_foundStairs || (GetHeroPlayerData().Level >= 10 && GetBossEncounterAttempted()))
                    {
                        if (m_arrowData.m_prefabGoArrowStairs != null)
                        {
                            DoorData stairsDoor = m_currentRoom.GetDoorToStairs();
                            GameObject goArrow = CreateArrow(stairsDoor, m_arrowData.m_prefabGoArrowStairs);
                            if (goArrow != null)
                            {
                                m_goArrows.Add(goArrow);
                            }
                        }
                    }

                    if (m_foundPowerups)
                    {
                        if (m_arrowData.m_prefabGoArrowPowerups != null)
                        {
                            DoorData powerupsDoor = m_currentRoom.GetDoorToPowerupRoom();
                            if (powerupsDoor != null)
                            {
                                GameObject goArrow = CreateArrow(powerupsDoor, m_arrowData.m_prefabGoArrowPowerups);
                                if (goArrow != null)
                                {
                                    m_goArrows.Add(goArrow);
                                }
                            }
                        }
                    }

                    //find any duplicates and load into arrowcycle
                    if (m_goArrows.Count > 1)
                    {
                        for (int i = 0; i < m_goArrows.Count; ++i)
                        {
                            for (int j = i + 1; j < m_goArrows.Count; ++j)
                            {
                                if ((Vector2)m_goArrows[i].transform.position == (Vector2)m_goArrows[j].transform.position)
                                {
                                    m_goArrowCycling.Add(m_goArrows[i]);
                                    m_goArrowCycling.Add(m_goArrows[j]);
                                }
                            }
                        }
                    }

                    if (m_goArrowCycling.Count > 0)
                    {
                        m_goArrowCycleTimer = 0;
                        m_goArrowCycleId = 0;

                        foreach (GameObject go in m_goArrowCycling)
                        {
                            m_goArrows.Remove(go);
                        }
                    }

                    // The helping hand needs hero favour of at least the threshold, the hero at or
                    // below its maximum level, and some player at or above the enemy minimum
                    // level. With the defaults: favour 20, hero level 3 or lower, and another
                    // player at level 5 or more.
                    bool showHelpingHand = m_heroPlayerData != null && m_heroPlayerData.GameData.Favour >= m_arrowData.m_helpingHandFavourRequired && m_heroPlayerData.Level <= m_arrowData.m_helpingHandMaxLevel;
                    if (showHelpingHand)
                    {
                        int maxPlayerLevel = 0;
                        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
                        {
                            maxPlayerLevel = Mathf.Max(maxPlayerLevel, (int)SystemPlayers.GetPlayer(i).Level);
                        }
                        showHelpingHand = maxPlayerLevel >= m_arrowData.m_helpingHandEnemyMinLevel;
                    }
                    if (m_arrowData.m_prefabGoArrowHelpingHand && showHelpingHand && !m_currentRoom.HasPowerups())
                    {
                        if(m_currentRoom.HasStoreTeleporter())
                        {
                            // Next to a store teleporter the hand sits 10 units above it, rotated
                            // -90 degrees; otherwise it marks the door to the powerup room.
                            Vector3 helpingHandPosition = m_currentRoom.GetStoreTeleporter().transform.position.WithZ(0) + new Vector3(0, 10, 0);
                            GameObject helpingHandGo = ExtentionsMethodsPool.Spawn(m_arrowData.m_prefabGoArrowHelpingHand, helpingHandPosition, Quaternion.Euler(0, 0, -90));
                            if (helpingHandGo != null)
                            {
                                m_goArrows.Add(helpingHandGo);
                            }
                        }
                        else
                        {
                            GameObject helpingHandGo = null;
                            if (m_foundPowerups)
                            {
                                DoorData powerupsDoor = m_currentRoom.GetDoorToPowerupRoom();
                                helpingHandGo = CreateArrow(powerupsDoor, m_arrowData.m_prefabGoArrowHelpingHand);
                                if (helpingHandGo != null)
                                {
                                    m_goArrows.Add(helpingHandGo);
                                }
                            }

                            if (helpingHandGo == null)
                            {
                                DoorData powerupsDoor = m_currentRoom.GetDoorToPowerupRoom();
                                helpingHandGo = CreateArrow(powerupsDoor, m_arrowData.m_prefabGoArrowHelpingHand);
                                if (helpingHandGo != null)
                                {
                                    m_goArrows.Add(helpingHandGo);
                                }
                            }
                        }
                    }

                    // Plain arrows sit on each door whose room has no powerups and is either
                    // unseen or still has an unopened door; they use the door position itself,
                    // without the 10-unit offset of CreateArrow.
                    foreach (DoorData doorData in m_currentRoom.m_doors)
                    {
                        int dummyId = 0;
                        if (doorData.m_room != null
                            && !doorData.m_room.HasPowerups()
                            && (!doorData.m_room.GetSeenRoom()
                            || doorData.m_room.GetDoorToUnopenedDoor(m_currentRoom, ref dummyId) != null))
                        {
                            Vector3 goArrowPosition = m_currentRoom.transform.position + (Vector3)doorData.m_position;
                            Quaternion goArrowRotation = Utils.GetDirectionRotation(doorData.GetDirectionVector());
                            m_goArrows.Add(ExtentionsMethodsPool.Spawn(m_arrowData.m_prefabGoArrow, goArrowPosition, goArrowRotation));
                        }
                    }

                }
                else
                {
                    foreach (GameObject goArrow in m_goArrows)
                    {
                        ExtentionsMethodsPool.Despawn(goArrow);
                    }
                    m_goArrows.Clear();
                    foreach (GameObject goArrow in m_goArrowCycling)
                    {
                        ExtentionsMethodsPool.Despawn(goArrow);
                    }
                    m_goArrowCycling.Clear();
                }
            }

            //cycle go arrows if any double exist
            if (m_goArrowCycling.Count > 1)
            {
                m_goArrowCycleTimer -= Time.deltaTime;
                if (m_goArrowCycleTimer <= 0)
                {
                    for (int i = 0; i < m_goArrowCycling.Count; i++)
                    {
                        m_goArrowCycling[i].SetActive(i == m_goArrowCycleId);
                    }
                    ++m_goArrowCycleId;
                    m_goArrowCycleTimer = GO_ARROW_CYCLE_TIME;
                    if (m_goArrowCycleId >= m_goArrowCycling.Count)
                    {
                        m_goArrowCycleId = 0;
                    }
                }
            }

        }
    }

    /// <summary>
    /// The debug cycle ids start at -1 so the first key press selects index 0; the weapon id starts
    /// at 0 for the same reason, since the combo id is advanced first.
    /// </summary>
    private int m_debugWeaponId = 0;
    private int m_debugComboId = -1;
    private int m_debugMonsterId = -1;
    private int m_debugPowerupId = -1;

    /// <summary>
    /// Debug shortcuts run only when debug is enabled and Tab is held. Tab alone also feeds the
    /// player assignment check when a hero exists in a debug build.
    /// </summary>
    private void UpdateDebugKeys()
    {
        if (!SystemDebug.Enabled)
        {
            return;
        }

        if (GetHeroObject() != null && Debug.isDebugBuild && Input.GetKey(KeyCode.Tab))
        {
            Singleton<SystemPlayers>.Get.CheckAssignmentInput(Input.GetKey(KeyCode.Tab), false);
        }

        if (Input.GetKey(KeyCode.Tab))
        {
            // Tab+R reloads the scene; with Left Shift held it instead runs the normal level exit.
            if (Input.GetKeyDown(KeyCode.R))
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    DebugEndLevel();
                }
                else
                {
                    DebugReloadLevel();
                }
            }
            else if (Input.GetKeyDown(KeyCode.F))
            {
                for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
                {
                    SystemPlayers.GetPlayer(i).GameData.OnFavourCollected(10);
                }
            }
            else if (Input.GetKeyDown(KeyCode.G))
            {
                for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
                {
                    SystemPlayers.GetPlayer(i).GameData.DebugIncrementLifeStat(PlayerStats.eStat.GoldEarned, 10);
                }
            }
            else if (Input.GetKeyDown(KeyCode.X))
            {
                GetHeroPlayerData().OnCollectXP(1);
            }
            else if (Input.GetKeyDown(KeyCode.D))
            {
                DebugOpenDoors();
            }
            else if (Input.GetKeyDown(KeyCode.B))
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    m_bossEncounter.Start(m_currentRoom);
                }
                else
                {
                    m_bossEncounter.Start(m_currentRoom, null, Singleton<SystemDebug>.Get.m_testBoss);
                }
            }
            else if (Input.GetKeyDown(KeyCode.L))
            {
                DebugSimulateLevelIncrease();
            }
            else if (Input.GetKeyDown(KeyCode.S))
            {
                DebugTeleportToStore();
            }
            else if (Input.GetKeyDown(KeyCode.M))
            {
                // Tab+M gives the first active non-hero player with an object the next monster
                // from the debug list: the new monster spawns at their position, a living player's
                // old monster leaves the list, and the old object is despawned.
                int activePlayerId = -1;
                PlayerData plrData = null;
                for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
                {
                    plrData = SystemPlayers.GetPlayer(i);
                    if (plrData != null && plrData.IsActive && !plrData.IsHero)
                    {
                        activePlayerId = i;
                        break;
                    }
                }

                if (activePlayerId >= 0 && plrData.GameObject != null && Singleton<SystemDebug>.Get.m_monsterList != null && Singleton<SystemDebug>.Get.m_monsterList.Count > 0)
                {
                    ++m_debugMonsterId;
                    if (m_debugMonsterId >= Singleton<SystemDebug>.Get.m_monsterList.Count)
                    {
                        m_debugMonsterId = 0;
                    }
                    GameObject prefab = Singleton<SystemDebug>.Get.m_monsterList[m_debugMonsterId].gameObject;
                    if (prefab == null)
                    {
                        return;
                    }
                    Vector3 currentPosition = plrData.GameObject.transform.position;
                    currentPosition.z = 0;
                    GameObject newMonsterGameObj = ExtentionsMethodsPool.Spawn(prefab, currentPosition);

                    if (plrData.IsAlive)
                    {
                        OnMonsterDespawned(plrData.GameObject);
                    }

                    ExtentionsMethodsPool.Despawn(plrData.GameObject);

                    Player newMonsterPlayer = newMonsterGameObj.GetComponent<Player>();
                    newMonsterPlayer.InitAsPlayer(plrData);
                }
            }
            else if (Input.GetKeyDown(KeyCode.W))
            {
                if (m_heroPlayerData != null && m_heroPlayerData.IsActive && m_heroPlayerData.GameObject != null)
                {
                    Player playerTest = m_heroPlayerData.GameObject.GetComponent<Player>();
                    if (playerTest != null && Singleton<SystemDebug>.Get.m_weaponList != null && Singleton<SystemDebug>.Get.m_weaponList.Count > 0)
                    {
                        // Tab+W steps through combos and moves to the next weapon after the last
                        // combo, wrapping at the end; Shift steps backwards. If weapon 0 has two
                        // combos, presses give (0, 0), (0, 1), then (1, 0).
                        if (!Input.GetKey(KeyCode.LeftShift))
                        {
                            ++m_debugComboId;
                            if (m_debugComboId >= Singleton<SystemDebug>.Get.m_weaponList[m_debugWeaponId].m_combos.Count)
                            {
                                m_debugComboId = 0;
                                ++m_debugWeaponId;
                                if (m_debugWeaponId >= Singleton<SystemDebug>.Get.m_weaponList.Count)
                                {
                                    m_debugWeaponId = 0;
                                }
                            }
                        }
                        else
                        {
                            --m_debugComboId;
                            if (m_debugComboId < 0)
                            {
                                --m_debugWeaponId;
                                if (m_debugWeaponId < 0)
                                {
                                    m_debugWeaponId = Singleton<SystemDebug>.Get.m_weaponList.Count - 1;
                                }
                                m_debugComboId = Singleton<SystemDebug>.Get.m_weaponList[m_debugWeaponId].m_combos.Count - 1;
                            }
                        }

                        WeaponData newWeapon = new WeaponData();
                        newWeapon.Init(Singleton<SystemDebug>.Get.m_weaponList[m_debugWeaponId], m_debugComboId);

                        Debug.Log("Weapon: " + newWeapon.GetDisplayName() + " - " + newWeapon.GetBaseCost() + "g" + "\n" + newWeapon.GetDescription());

                        playerTest.ChangeWeapon(newWeapon);
                    }
                }
            }
            else if (Input.GetKeyDown(KeyCode.P))
            {
                // Tab+P has the hero collect the next powerup in the debug list, wrapping at the
                // end.
                if (m_heroPlayerData != null && m_heroPlayerData.IsActive && Singleton<SystemDebug>.Get.m_powerupList != null && Singleton<SystemDebug>.Get.m_powerupList.Count > 0)
                {
                    ++m_debugPowerupId;
                    if (m_debugPowerupId >= Singleton<SystemDebug>.Get.m_powerupList.Count)
                    {
                        m_debugPowerupId = 0;
                    }

                    Powerup.Collect(Singleton<SystemDebug>.Get.m_powerupList[m_debugPowerupId], m_heroPlayerData);

                    Debug.Log("Powerup: " + Singleton<SystemDebug>.Get.m_powerupList[m_debugPowerupId].m_displayName);
                }
            }
            else if (Input.GetKeyDown(KeyCode.T))
            {
                DebugToggleGuiEnabled();
            }
            else if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                DebugDamageHero();
            }
            else if (Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                DebugHealHero();
            }
        }
    }

    private void DebugPrintStats()
    {
        Singleton<SystemMain>.Get.LogStats();
    }

    private void DebugPrintModifiers()
    {
        Singleton<SystemPlayers>.Get.DebugPrintModifiers();
    }

    private void DebugConfirmPlayers()
    {
        Singleton<SystemPlayers>.Get.OnPlayersConfirmed();
    }

    /// <summary>
    /// Unlocks the room's doors, sends MsgDespawn to every living non-hero player object among the
    /// first GetNumActivePlayers ids, and sets the enemy count to zero.
    /// </summary>
    private void DebugOpenDoors()
    {
        m_currentRoom.DebugUnlockDoors();
        for (int i = 0; i < SystemPlayers.GetNumActivePlayers(); ++i)
        {
            if (SystemPlayers.GetPlayer(i).GameObject != null && !SystemPlayers.GetPlayer(i).IsHero && SystemPlayers.GetPlayer(i).IsAlive)
            {
                SystemPlayers.GetPlayer(i).GameObject.SendMessage("MsgDespawn");
            }
        }
        m_enemiesAlive = 0;
    }

    /// <summary>
    /// The debug overlay keeps a ring of the last 240 frame times, allocated when it is first
    /// drawn.
    /// </summary>
    bool m_debugGuiEnabled = false;
    float[] m_frames;
    int m_frameIndex;

    private void DebugToggleGuiEnabled()
    {
        m_debugGuiEnabled = !m_debugGuiEnabled;
    }

    private void DebugDamageHero()
    {
        if (GetHeroPlayerData() != null && GetHeroPlayerData().GameObject != null)
        {
            GetHeroPlayerData().GameObject.GetComponent<Health>().DamageNoSource(1);
        }
    }

    private void DebugHealHero()
    {
        if (GetHeroPlayerData() != null && GetHeroPlayerData().GameObject != null)
        {
            GetHeroPlayerData().GameObject.GetComponent<Health>().Heal(1);
        }
    }

    private void DebugEndGameWin()
    {
        Singleton<SystemPlayers>.Get.OnBossKilled();
        SystemMain.OnGameCompleted(true);
        SystemMain.LoadLevel("SceneMenuWin");
    }

    private void DebugEndGameLose()
    {
        SystemMain.OnGameCompleted(false);
        SystemMain.LoadLevel("SceneMenuBoss");
    }

    /// <summary>
    /// Players are told the level is complete before the active scene reloads, as in the normal
    /// exit.
    /// </summary>
    private void DebugReloadLevel()
    {
        Singleton<SystemPlayers>.Instance.OnLevelComplete();

        SystemMain.LoadLevel(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Starts the same exit as reaching the stairs: despawn flicker, then EXITINGLEVEL.
    /// </summary>
    private void DebugEndLevel()
    {
        m_flicker.PlayDespawnAnim();
        SetState(eGameState.EXITINGLEVEL);
    }
    private void DebugSkipToBoss()
    {
        m_bossEncounter.Start(m_currentRoom);
    }
    private void DebugSkipToTestBoss()
    {
        m_bossEncounter.Start(m_currentRoom, null, Singleton<SystemDebug>.Get.m_testBoss);
    }
    /// <summary>
    /// The hero is moved to the room's origin and the teleport handling runs so camera, arrows and
    /// ghosts follow.
    /// </summary>
    private void DebugTeleportToStore()
    {
        Room powerupRoom = m_currentRoom.FindPowerupRoom();
        if (powerupRoom != null)
        {
            m_heroPlayerData.GameObject.transform.position = powerupRoom.transform.position;
            OnTeleportToRoom(powerupRoom);
        }
    }
    private void DebugTeleportToPortal()
    {
        Room portalRoom = m_currentRoom.FindPortalRoom();
        if (portalRoom != null)
        {
            m_heroPlayerData.GameObject.transform.position = portalRoom.transform.position;
            OnTeleportToRoom(portalRoom);
        }
    }

    private void DebugSkipToLevel10()
    {
        Singleton<SystemPlayers>.Get.DebugSkipToLevel10();
    }
    private void DebugSimulateLevelIncrease()
    {
        Singleton<SystemPlayers>.Get.DebugSimulateLevelIncrease();
    }

    /// <summary>
    /// Grants single XP until the hero reaches level 10 and adds boss attempts until one remains,
    /// then reloads the scene.
    /// </summary>
    private void DebugSkipToLastBossAttempt()
    {
        if (GetHeroPlayerData() != null)
        {
            while (GetHeroPlayerData().Level < 10)
            {
                GetHeroPlayerData().OnCollectXP(1);
            }
            while (SystemMenu.GetBossAttemptsAllowed() - GetHeroPlayerData().BossAttempts > 1)
            {
                GetHeroPlayerData().GameData.DebugIncrementLifeStat(PlayerStats.eStat.BossAttempts, 1);
            }
            SystemMain.LoadLevel(SceneManager.GetActiveScene().name);
        }
    }

    /// <summary>
    /// Chooses the hero, shows the level title and music, spawns the hero in the root room, enters
    /// that room, then releases the hero and spawns ghosts on a timed schedule before notifying the
    /// tutorial.
    /// </summary>
    IEnumerator CoroutineLevelStartSequence()
    {
        if (SystemGame.GetLevel() == 1 && !SystemGame.GetIsTutorialMatch())
        {
            Singleton<SystemPlayers>.Get.OnGameStart();
        }

        Room rootRoom = m_mapGenerator.GetRootRoom();

        Singleton<SystemPlayers>.Instance.OnLevelStart();

        m_heroPlayerData = SystemPlayers.GetHeroPlayerData();
        if (SystemGame.GetLevel() == 1 || SystemMenu.GetAttractMode())
        {
            if (!SystemGame.GetIsTutorialMatch())
            {//Choose randomly from an active player

                // Picks a random active player: randId is drawn from [0, active count) and ids are
                // walked counting only active players. With players 0, 2 and 3 active and randId
                // 1, player 2 becomes hero.
                int activeId = 0;
                int randId = UnityEngine.Random.Range(0, SystemPlayers.GetNumActivePlayers());
                for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
                {
                    PlayerData firstHeroData = SystemPlayers.GetPlayer(i);
                    if (firstHeroData != null && firstHeroData.IsActive)
                    {
                        if (activeId == randId)
                        {
                            m_heroPlayerData = firstHeroData;
                        }
                        ++activeId;
                    }
                }
            }
        }

        GameObject levelName = null;
        if (!SystemMenu.GetAttractMode())
        {
            if (m_prefabLevelTitle != null)
            {
                if (SystemGame.GetLevel() <= 1)
                {
                    m_prefabLevelTitle.ShufflePrefabStrings();
                }

                levelName = ExtentionsMethodsPool.Spawn(m_prefabLevelTitle.gameObject);

                if (!m_heroBattleManager.GetShouldStartHeroBattle())
                {
                    SystemAudio.Play(m_levelTitleSound);
                }
            }

            // Unless a hero battle is pending, the music starts 0.2 s in and the sequence waits
            // 1.8 s more, 2 s in all.
            if (!m_heroBattleManager.GetShouldStartHeroBattle())
            {
                yield return Wait.WaitForTime(this, 0.2f);
                SystemMain.PlayMusicGame();
                yield return Wait.WaitForTime(this, 1.8f);
            }
        }
        else
        {
            yield return Wait.WaitForFixedUpdate(this);
        }

        // A hero without an object spawns near a random root-room door, 16 to 32 units inward
        // against the door's direction. A door at (0, 40) facing (0, 1) with distance 20 gives (0,
        // 20) relative to the room; the hero starts in a cutscene.
        if (m_heroPlayerData.GameObject == null)
        {
            DoorData spawnNearDoor = rootRoom.m_doors[UnityEngine.Random.Range(0, rootRoom.m_doors.Count)];
            Vector3 playerSpawnPos = rootRoom.transform.position + (Vector3)(spawnNearDoor.m_position - spawnNearDoor.GetDirectionVector() * UnityEngine.Random.Range(16f, 32f));

            GameObject heroGameObject = ExtentionsMethodsPool.Spawn(m_prefabHero, (Vector2)playerSpawnPos, Quaternion.identity);
            Player heroPlayer = heroGameObject.GetComponent<Player>();
            heroPlayer.InitAsPlayer(m_heroPlayerData);

            if (Singleton<SystemPlayers>.Get.GetHeroInitialHealth() > 0)
            {
                heroGameObject.GetComponent<Health>().ChangeHealth(Singleton<SystemPlayers>.Get.GetHeroInitialHealth());
            }

            heroGameObject.GetComponent<Player>().StartCutscene(true, false);
        }

        if (m_heroBattleManager.GetShouldStartHeroBattle())
        {
            m_heroBattleManager.StartHeroBattle(m_prefabHero, rootRoom, m_flicker, levelName);
        }

        // The seen count is set before the first-entry and entry handlers run for the root room.
        m_numSeenRooms = 1;

        OnEnteredRoomFirstTime(rootRoom);
        OnEnteredRoom(rootRoom);
        rootRoom.SetPlayerInRoom(true);
        m_camera.SetTarget(rootRoom.GetCameraRect(), rootRoom.transform.position, true);


        if (!m_heroBattleManager.GetActive())
        {
            m_flicker.PlaySpawnAnim();

            // The title stays up for 1.5 s of this phase, minus the waits spent. Ghost waits of
            // 0.3 and 0.5 s give 1.5 - 0.75 - 0.8 = -0.05, so no extra wait is added.
            float timeBeforeLevelNameRemoved = 1.5f;
            yield return Wait.WaitForTime(this, 0.75f);
            timeBeforeLevelNameRemoved -= 0.75f;

            //Modification for Bot controlled Heroes
            bool heroStartMoveLater = m_heroPlayerData.IsBot && !SystemMenu.GetAttractMode();
            if (!heroStartMoveLater && m_heroPlayerData != null && m_heroPlayerData.GameObject != null)
            {
                m_heroPlayerData.GameObject.GetComponent<Player>().EndCutscene();
            }

            // Ghosts for active non-hero players without objects appear in shuffled order, 0.2 to
            // 0.6 s apart.
            ShuffledIndex shuffledIndex = new ShuffledIndex(SystemPlayers.GetMaxPlayers());

            for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
            {
                int id = shuffledIndex.Next();
                PlayerData plrData = SystemPlayers.GetPlayer(id);
                if (plrData.IsActive && !plrData.IsHero && plrData.GameObject == null)
                {
                    float waittime = UnityEngine.Random.Range(0.2f, 0.6f);
                    timeBeforeLevelNameRemoved -= waittime;
                    yield return Wait.WaitForTime(this, waittime);

                    SpawnGhost(plrData, null);
                }
            }

            if(timeBeforeLevelNameRemoved > 0)
            {
                yield return Wait.WaitForTime(this, timeBeforeLevelNameRemoved);
            }

            if (levelName != null)
            {
                Destroy(levelName);
            }

            if (heroStartMoveLater && m_heroPlayerData != null && m_heroPlayerData.GameObject != null)
            {
                m_heroPlayerData.GameObject.GetComponent<Player>().EndCutscene();
            }
        }

        // Reached on every path, including hero battles, so the tutorial always learns the
        // sequence finished.
        SystemTutorial.OnLevelStartSequenceComplete();
    }

    /// <summary>
    /// Shows the current FPS, the FPS of the average frame time over the last 240 frames, and the
    /// FPS of the longest frame. Until the ring fills, unused entries are zero, which lowers the
    /// average frame time.
    /// </summary>
    void OnGUI()
    {
        if (m_debugGuiEnabled)
        {
            GUIStyle LabelStyle = new GUIStyle();
            LabelStyle.fontSize = (int)((float)Screen.height / 20.0f);
            GUI.contentColor = Color.white;
            LabelStyle.normal.textColor = Color.white;
            GUI.color = Color.white;
            GUI.contentColor = Color.white;
            if (m_frames == null)
            {
                m_frames = new float[240];
            }
            m_frames[m_frameIndex] = Time.deltaTime;
            float average = 0f;
            float largest = 0f;
            for (int i = 0; i < 240; ++i)
            {
                average += m_frames[i];
                largest = Mathf.Max(largest, m_frames[i]);
            }
            average /= 240f;
            ++m_frameIndex;
            if (m_frameIndex >= 240)
            {
                m_frameIndex = 0;
            }
            GUILayout.Label(string.Format("FPS: {0:f1}\n     {1:f1} (avg)\n     {2:f1} (lowest)", new object[]
            {
            1f / Time.deltaTime,
            1f / average,
            1f / largest

            }), LabelStyle, new GUILayoutOption[0]);

            // Total seconds are split into minutes and seconds, so 125 s shows as 02:05.
            GUILayout.Label(string.Format("Time: {0}:{1}", (((int)GetHeroPlayerData().StatsGame.GetStat(PlayerStats.eStat.TimeTotal)) / 60).ToString("00"), (((int)GetHeroPlayerData().StatsGame.GetStat(PlayerStats.eStat.TimeTotal)) % 60).ToString("00")), LabelStyle, new GUILayoutOption[0]);
        }
    }

    /// <summary>
    /// True when the menu system returned a pause menu, which Update uses to stop checking further
    /// pause requests.
    /// </summary>
    private bool ShowPauseMenuIfPossible(int player)
    {
        return SystemMenu.Get.ShowPauseIfPossible(player) != null;
    }



    /// <summary>
    /// The three setters below let the challenge, hero battle and tutorial helpers replace the
    /// hero's data; null is rejected with an error and the previous hero is kept.
    /// </summary>
    public void ChallengeSetHeroPlayerData(PlayerData data)
    {
        if (data != null)
        {
            m_heroPlayerData = data;
        }
        else
        {
            Debug.LogError("Tried to ChallengeSetHeroPlayerData to Null");
        }
    }

    public void HeroBattleSetHeroPlayerData(PlayerData data)
    {
        if (data != null)
        {
            m_heroPlayerData = data;
        }
        else
        {
            Debug.LogError("Tried to HeroBattleSetHeroPlayerData to Null");
        }
    }

    public void TutorialSetHeroPlayerData(PlayerData data)
    {
        if (data != null)
        {
            m_heroPlayerData = data;
        }
        else
        {
            Debug.LogError("Tried to TutorialSetHeroPlayerData to Null");
        }
    }

    /// <summary>
    /// BUILDING_MAP lasts until the generator finishes, PLAYING runs room and arrow logic, and
    /// EXITINGLEVEL counts towards the scene change.
    /// </summary>
    private enum eGameState
    {
        BUILDING_MAP,
        PLAYING,
        EXITINGLEVEL,
    }
}
