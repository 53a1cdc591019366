/*
 * Acts as the persistent root of the game: it clones the configured system prefabs and an input
 * system under itself, survives scene loads, and sets up each scene as it arrives. OnSceneLoaded
 * checks the active scene's name against two lists to decide whether it is a game scene and
 * whether title music may play. It then notifies SystemGame, spawns the level prefab, or starts
 * title music. During launch, the static m_applicationLaunchInProgress flag makes OnSceneLoaded
 * skip the SystemGame and level steps, which CoroutineOnApplicationStart performs once save data
 * is loaded. Music calls remember the last cue so it is not restarted, and cabinet mode is stored
 * through ISaveable; changing it swaps the input prefab and reloads the primary user's save. Debug
 * keys and the stats dump work only when SystemDebug.Enabled is true.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.CrashLog;

public class SystemMain : Singleton<SystemMain>, ISaveable
{
    /// <summary>
    /// Scene names treated as game levels, compared by exact name against the active scene.
    /// </summary>
    [SerializeField]
    private string[] m_gameSceneNames;
    /// <summary>
    /// Scenes where OnSceneLoaded never starts title music.
    /// </summary>
    [SerializeField]
    private string[] m_noMusicSceneNames;
    /// <summary>
    /// Instantiated on each game-scene load, or once by the launch coroutine when the app starts in
    /// a game scene.
    /// </summary>
    [SerializeField]
    private SystemLevel m_systemGame;
    /// <summary>
    /// Each entry's GameObject is cloned once at startup, keeps the prefab's name and is parented
    /// under this object.
    /// </summary>
    [SerializeField]
    private List<Component> m_systems;

    /// <summary>
    /// Default input prefab; the cabinet variant below replaces it when cabinet mode is switched
    /// on.
    /// </summary>
    [SerializeField]
    private SystemInput m_prefabSystemInput;
    [SerializeField]
    private SystemInputCab m_prefabSystemInputCab;

    /// <summary>
    /// Recomputed by every OnSceneLoaded; false until the first one runs.
    /// </summary>
    private bool m_isGameScene = false;
    /// <summary>
    /// True until the launch coroutine finishes; while set, OnSceneLoaded leaves SystemGame
    /// notification and level spawning to that coroutine so they are not done twice.
    /// </summary>
    private static bool m_applicationLaunchInProgress = true;
    private static readonly string UNITY_PROJECT_ID = "YOUR_UNITY_PROJECT_ID";

    /// <summary>
    /// Last cue started by PlayMusic or PlayMusicSynced, used to avoid restarting a cue that is
    /// already current.
    /// </summary>
    private AudioCue m_playingMusic = null;
    /// <summary>
    /// Save key for m_cabinetMode.
    /// </summary>
    private static readonly string SAVE_STR_CABINET_MODE = "main.cab";
    /// <summary>
    /// Holds the cabinet flag only for save sync; after a load it carries the stored value that
    /// CheckCabinetMode applies.
    /// </summary>
    private bool m_cabinetMode = false;
    private bool m_attractMode = false;
    private bool m_guiHidden = false;
    private SystemInput m_systemInput = null;
    private Camera m_cameraMain = null;
    private Camera m_cameraMenu = null;
    private static bool m_shutdownInProgress = false;
    private static bool m_deloadInProgress = false;

    /// <summary>
    /// Debug time multiplier set by the debug keys and reapplied after each scene load whenever it
    /// is not 1.
    /// </summary>
    private float m_debugSlowMo = 1f;

    // Interface
    public static bool GetIsGameLevel()
    {
        // Returns the flag cached by the last OnSceneLoaded, or false when there is no instance.
        return HasInstance() ? Instance.m_isGameScene : false;
    }

    /// <summary>
    /// Reads the active scene name directly instead of the cached flag, so it is correct even
    /// before OnSceneLoaded has run, as in the launch coroutine.
    /// </summary>
    public static bool GetIsGameLevelOnLevelLoad()
    {
        if (!HasInstance())
            return false;

        for (int a = 0; a < m_instance.m_gameSceneNames.Length; ++a)
        {
            if (m_instance.m_gameSceneNames[a] == SceneManager.GetActiveScene().name)
            {
                return true;
            }
        }

        return false;
    }

    public static void SetCameraMain(Camera camera)
    {
        m_instance.m_cameraMain = camera;
    }

    public static void SetCameraMenu(Camera camera)
    {
        m_instance.m_cameraMenu = camera;
    }

    public static Camera GetCameraMain()
    {
        return m_instance.m_cameraMain;
    }

    public static Camera GetCameraMenu()
    {
        return m_instance.m_cameraMenu;
    }

    /// <summary>
    /// Starts the cue only if it differs from the remembered one or no music is playing. It returns
    /// null when skipped or when cue is null; for example, a second PlayMusic(title) while the
    /// title plays returns null and does not restart it.
    /// </summary>
    public static AudioSource PlayMusic(AudioCue cue, float fadeInTime = 0)
    {
        AudioSource audioSource = null;

        if (Instance.m_playingMusic != cue || !SystemAudio.GetMusicPlaying())
        {
            if (cue != null)
            {
                audioSource = SystemAudio.PlayMusic(cue, fadeInTime);
                Instance.m_playingMusic = cue;
            }
        }

        return audioSource;
    }

    /// <summary>
    /// Unlike PlayMusic, this does not check whether music is still playing, so the remembered cue
    /// is skipped even if it has stopped.
    /// </summary>
    public static void PlayMusicSynced(AudioCue cue, float fadeInTime)
    {
        if (Instance.m_playingMusic != cue && cue != null)
        {
            SystemAudio.PlayMusicSynced(cue, fadeInTime);
            Instance.m_playingMusic = cue;
        }
    }

    public static void PlayMusicTitle()
    {
        PlayMusic(Constants.Get.m_musicTitle, 0);
    }

    /// <summary>
    /// A hero at level 10 or above gets the level-10 track, synced over 1s. Otherwise the
    /// environment track starts fresh if nothing or only the title was playing, or is synced with
    /// the current track.
    /// </summary>
    public static void PlayMusicOnHeroChange()
    {
        if (SystemMenu.GetAttractMode())
            return;

        if (SystemPlayers.HasInstance() &&
            SystemPlayers.GetHeroPlayerData() != null &&
            SystemPlayers.GetHeroPlayerData().Level >= 10)
        {
            PlayMusicSynced(Constants.Get.m_musicLevel10, 1.0f);
        }
        else if (Instance.m_playingMusic == null || Instance.m_playingMusic == Constants.Get.m_musicTitle)
        {
            PlayMusic(SystemGame.GetEnvironment().GetMusic(), 1.0f);
        }
        else
        {
            PlayMusicSynced(SystemGame.GetEnvironment().GetMusic(), 1.0f);
        }
    }

    /// <summary>
    /// A negative fadeTime means the default: 0.2s for the level-10 track and 2s when replacing a
    /// non-title track. Coming from the title or silence, the environment track starts with no
    /// fade.
    /// </summary>
    public static void PlayMusicGame(float fadeTime = -1)
    {
        if (SystemMenu.GetAttractMode())
            return;

        if (SystemPlayers.HasInstance() &&
            SystemPlayers.GetHeroPlayerData() != null &&
            SystemPlayers.GetHeroPlayerData().Level >= 10)
        {
            PlayMusic(Constants.Get.m_musicLevel10, fadeTime >= 0f ? fadeTime : 0.2f);
        }
        else if (Instance.m_playingMusic == null || Instance.m_playingMusic == Constants.Get.m_musicTitle)
        {
            PlayMusic(SystemGame.GetEnvironment().GetMusic(), 0f);
        }
        else
        {
            PlayMusic(SystemGame.GetEnvironment().GetMusic(), fadeTime >= 0f ? fadeTime : 2f);
        }
    }

    public static void LoadLevel(int levelid)
    {
        // GetDeloadInProgress reports true from here until OnSceneLoaded clears the flag when the
        // new scene arrives.
        m_deloadInProgress = true;
        SceneManager.LoadScene(levelid);
    }

    public static void LoadLevel(string levelName)
    {
        m_deloadInProgress = true;
        SceneManager.LoadScene(levelName);
    }

    public static void OnGameCompleted(bool won = true)
    {
        Singleton<SystemPlayers>.Get.OnGameComplete(won);
        Singleton<SystemUnlocks>.Get.OnGameComplete();
    }

    public static void StartNewGame()
    {
        // Only loads the scene; game setup happens through OnSceneLoaded.
        LoadLevel("SceneGame");
    }

    public static void ResetNewGame()
    {
        // The tutorial match uses Easy bots once the tutorial is done and Normal bots before
        // that. Other matches keep the current difficulty.
        if (SystemGame.GetIsTutorialMatch())
        {
            Singleton<SystemBot>.Get.SetDifficulty(SystemTutorial.GetTutorialCompleted() ? SystemBot.eDifficulty.Easy : SystemBot.eDifficulty.Normal);
        }

        // Runs after the difficulty choice above; the game state is reset before the players.
        Singleton<SystemGame>.Instance.Reset();
        Singleton<SystemPlayers>.Instance.Reset();
    }

    public static bool GetGUIHidden()
    {
        return Instance.m_guiHidden;
    }

    public static void SetAttractMode(bool attractModeOn)
    {
        // Attract mode also hides the GUI, and OnSceneLoaded suppresses title music while it is
        // on.
        Instance.m_attractMode = attractModeOn;
        Instance.m_guiHidden = attractModeOn;
    }

    public static bool GetShutdownInProgress()
    {
        return m_shutdownInProgress;
    }

    public static bool GetDeloadInProgress()
    {
        // Also true during shutdown, so callers need to check only one flag.
        return m_deloadInProgress || m_shutdownInProgress;
    }

    public static Coroutine SaveAndQuitLevel()
    {
        // Runs on the persistent instance, so the coroutine keeps running through the scene change
        // it triggers.
        return m_instance.StartCoroutine(m_instance.CoroutineSaveAndQuitLevel());
    }

    // Methods
    public Coroutine CheckCabinetMode()
    {
        // Applies the cabinet value restored by save sync; the coroutine does nothing if input is
        // already in that mode.
        return StartCoroutine(CoroutineSetInputSystem(m_cabinetMode));
    }

    // Unity
    private void Awake()
    {
        // A second copy that arrives with a later scene destroys itself before subscribing or
        // spawning systems, so only one set exists.
        SetSingleton();

        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        SceneManager.sceneLoaded += OnSceneLoaded;

        // Keeps this object and everything parented under it alive across scene loads.
        DontDestroyOnLoad(this);

        OnApplicationStart();
    }

    private void Update()
    {
        UpdateDebugKeys();
    }

    void OnApplicationQuit()
    {
        // Lets other code tell an application quit apart from a normal scene change through
        // GetShutdownInProgress and GetDeloadInProgress.
        m_shutdownInProgress = true;
    }

    // Local
    private void OnApplicationStart()
    {
        // Hides the cursor and stops the screen from sleeping during play.
        Cursor.visible = false;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        foreach (Component comp in m_systems)
        {
            Transform tran = GameObject.Instantiate(comp.gameObject).transform;
            tran.name = comp.name;
            tran.parent = transform;
        }

        // Crash reporting starts only in PC builds outside the editor; the third argument is the
        // Steam personal name when Steam is initialized, otherwise empty.
        if (Constants.Platform == ePlatform.PC && !Application.isEditor)
        {
            string version = string.Empty;
            if (SystemSteam.Initialized)
            {
                version = SystemSteam.GetPersonalName();
            }

            CrashReporting.Init(UNITY_PROJECT_ID, Constants.m_versionString, version);
        }

        SystemSave.RegisterSaveable(this);

        // Always starts with the standard input prefab; cabinet mode is applied later through
        // CheckCabinetMode.
        SetInputSystem(m_prefabSystemInput);

        StartCoroutine(CoroutineOnApplicationStart());
    }

    private IEnumerator CoroutineOnApplicationStart()
    {
        // When the app launches straight into a game scene, a primary user with no controller is
        // created and its save is loaded before the level is set up.
        if (GetIsGameLevelOnLevelLoad())
        {
            UserData userData = Singleton<SystemUsers>.Get.AddUser(eController.None);
            userData.SetPrimaryUser(true);
            yield return Singleton<SystemSave>.Get.Load(userData);
        }

        // Waits for the end of two frames before touching the resolution and setting up the level.
        yield return Wait.WaitForEndOfFrame(this, false);

        yield return Wait.WaitForEndOfFrame(this, false);

        if (Constants.Platform == ePlatform.PC)
        {
            // Searches for the index of the current screen size. If none matches, resolutionId
            // stays 0 and entry 0 is applied, keeping the fullscreen state; for example, 1920x1080
            // matching entry 5 re-applies 1920x1080.
            int resolutionId = 0;
            for (int a = 0; a < Screen.resolutions.Length; ++a)
            {
                if (Screen.resolutions[a].width == Screen.width && Screen.resolutions[a].height == Screen.height)
                {
                    resolutionId = a;
                    break;
                }
            }

            if (Screen.resolutions.IsIndexValid(resolutionId))
            {
                Screen.SetResolution(Screen.resolutions[resolutionId].width, Screen.resolutions[resolutionId].height, Screen.fullScreen);
            }
        }

        // Does the game-level setup that OnSceneLoaded skipped during launch, passing
        // m_isGameScene as last set by that callback.
        if (GetIsGameLevelOnLevelLoad())
        {
            Singleton<SystemGame>.Instance.OnLevelLoad(m_isGameScene, m_attractMode);
            Instantiate(m_systemGame);
        }

        // From here on, OnSceneLoaded handles scene setup itself.
        m_applicationLaunchInProgress = false;
        yield return null;
    }

    private IEnumerator CoroutineSaveAndQuitLevel()
    {
        // The level is told about the quit and all users are saved before the reset and the return
        // to the menu, so the save reflects the game before it is cleared.
        if (SystemLevel.HasInstance())
        { 
            SystemLevel.OnGameQuit();
        }
        yield return Singleton<SystemSave>.Get.SaveAllUsers();
        ResetNewGame();
        LoadLevel("SceneMenuMain");
    }

    private IEnumerator CoroutineSetInputSystem(bool cabinetMode)
    {
        if (SystemInput.GetCabinetMode() != cabinetMode)
        {
            Debug.Log("Setting cabinet mode: " + cabinetMode.ToString());

            // Swaps in the matching input prefab, then waits a frame before reloading the save.
            SetInputSystem(cabinetMode ? m_prefabSystemInputCab : m_prefabSystemInput);

            yield return Wait.WaitForEndOfFrame(this, false);

            // Load with new savedata
            UserData user = Singleton<SystemUsers>.Get.GetPrimaryUser();
            // Reuses the primary user or creates one with no controller, then reloads its save
            // under the new input mode.
            if (!user)
            {
                user = Singleton<SystemUsers>.Get.AddUser(eController.None);
                user.SetPrimaryUser(true);
            }
            yield return Singleton<SystemSave>.Get.Load(user);
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        // Only the surviving instance handles scene loads.
        if (Instance != null && Instance != this)
            return;

        m_deloadInProgress = false;

        // Slow motion is cleared on every load; a debug multiplier other than 1 is then applied
        // again.
        SystemTime.SlowMoClear();
        if (m_debugSlowMo != 1f)
        {
            SystemTime.SetDebugTimeMultiplier(m_debugSlowMo);
        }
        bool noMusic = false;

        m_isGameScene = false;
        // Exact name match against the active scene, stopping at the first hit.
        for (int a = 0; a < m_gameSceneNames.Length; ++a)
        {
            if (m_gameSceneNames[a] == SceneManager.GetActiveScene().name)
            {
                m_isGameScene = true;
                break;
            }
        }

        for (int a = 0; a < m_noMusicSceneNames.Length; ++a)
        {
            if (m_noMusicSceneNames[a] == SceneManager.GetActiveScene().name)
            {
                noMusic = true;
                break;
            }
        }


        // Attract mode always suppresses title music.
        if (m_attractMode)
        {
            noMusic = true;
        }

        if (!m_applicationLaunchInProgress)
        {
            Singleton<SystemGame>.Instance.OnLevelLoad(m_isGameScene, m_attractMode);
        }

        if (m_isGameScene && !m_applicationLaunchInProgress)
        {
            Instantiate(m_systemGame);
        }

        // Title music is only requested for non-game scenes; PlayMusic skips it if the title is
        // already playing, so moving between menus does not restart it.
        if (!m_isGameScene && !noMusic)
        {
            PlayMusicTitle();
        }
    }

    public static void SetCabinetMode(bool cabinetMode)
    {
        // The same mode check is repeated inside the coroutine; it is checked here so no coroutine
        // starts when nothing changes.
        if (SystemInput.GetCabinetMode() != cabinetMode)
        {
            m_instance.StartCoroutine(m_instance.CoroutineSetInputSystem(cabinetMode));
        }
    }

    private void SetInputSystem(SystemInput prefabSystemInput)
    {
        // The old input object is removed at once rather than at end of frame, so two input
        // systems never exist side by side.
        if (m_systemInput != null)
            DestroyImmediate(m_systemInput.gameObject);

        Transform tran = GameObject.Instantiate(prefabSystemInput.gameObject).transform;
        tran.name = prefabSystemInput.name;
        tran.parent = transform;
        m_systemInput = tran.GetComponent<SystemInput>();
    }
    
    // ISaveable
    public void Sync(SaveHelper save)
    {
        // Reads the live mode first so a save writes the current value; on a load, the ref
        // argument receives the stored value instead.
        m_cabinetMode = SystemInput.GetCabinetMode();
        save.Sync(SAVE_STR_CABINET_MODE, ref m_cabinetMode);
    }
    
    public void PostSync(bool saved)
    {
    }

    // Debugging
    private void UpdateDebugKeys()
    {
        // All debug shortcuts need SystemDebug enabled and Tab held; only the first matching key
        // in the chain runs each frame.
        if (!SystemDebug.Enabled)
            return;

        if (Input.GetKey(KeyCode.Tab))
        {
            // Unlock all items for the player
            if (Input.GetKeyDown(KeyCode.U))
            {
                // Holding Left Shift clears unlocks instead of unlocking everything.
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    Singleton<SystemUnlocks>.Get.DebugClearUnlocks();
                }
                else
                {
                    Singleton<SystemUnlocks>.Get.DebugUnlockAll();
                }
            }
            // Debug slow motion
            else if (Input.GetKeyDown(KeyCode.PageDown))
            {
                // PageDown scales the multiplier by 0.75 (1 → 0.75 → 0.5625), PageUp adds 0.1 and
                // End resets it to 1. The value is kept in m_debugSlowMo so it survives scene
                // loads.
                m_debugSlowMo = SystemTime.GetDebugTimeMultiplier() * 0.75f;
                SystemTime.SetDebugTimeMultiplier(m_debugSlowMo);
            }
            // Debug slow motion
            else if (Input.GetKeyDown(KeyCode.PageUp))
            {
                m_debugSlowMo = SystemTime.GetDebugTimeMultiplier() + 0.1f;
                SystemTime.SetDebugTimeMultiplier(m_debugSlowMo);
            }
            // Debug slow motion
            else if (Input.GetKeyDown(KeyCode.End))
            {
                m_debugSlowMo = 1f;
                SystemTime.SetDebugTimeMultiplier(m_debugSlowMo);
            }
            // Assign debug controllers to players
            else if (Input.GetKeyDown(KeyCode.C))
            {
                // Clears all assignments, then gives player 0 the keyboard and players 1 to 3
                // controllers 1 to 3.
                Singleton<SystemPlayers>.Get.UnassignAll();
                Singleton<SystemPlayers>.Get.AssignPlayer(0, eController.Keyboard1);
                Singleton<SystemPlayers>.Get.AssignPlayer(1, eController.Controller1);
                Singleton<SystemPlayers>.Get.AssignPlayer(2, eController.Controller2);
                Singleton<SystemPlayers>.Get.AssignPlayer(3, eController.Controller3);
            }
            // Toggle GUI visibility for debug
            else if (Input.GetKeyDown(KeyCode.H))
            {
                // The same flag is overwritten by SetAttractMode.
                m_guiHidden = !m_guiHidden;
            }
            // Debug clear save data
            else if (Input.GetKeyDown(KeyCode.Delete))
            {
                Singleton<SystemSave>.Get.DeleteAll();
            }
            // Unlock codex entries
            else if (Input.GetKeyDown(KeyCode.V))
            {
                // Left Control marks all weapons found, Left Shift clears found entries, and plain
                // V marks everything found.
                if (Input.GetKey(KeyCode.LeftControl))
                {
                    Singleton<SystemLibrary>.Get.DebugFindAllWeapons();
                }
                else if (Input.GetKey(KeyCode.LeftShift))
                {
                    Singleton<SystemLibrary>.Get.DebugClearFoundEntries();
                }
                else
                {
                    Singleton<SystemLibrary>.Get.DebugFindAll();
                }
            }
        }
    }

    public void LogStats()
    {
        if (SystemDebug.Enabled)
        {
            // Takes the first player marked active and non-temporary; if none is, the last slot
            // checked is used.
            PlayerData primaryPlayer = null;
            for (int a = 0; a < SystemPlayers.GetMaxPlayers(); a++)
            {
                primaryPlayer = SystemPlayers.GetPlayer(a);
                if (primaryPlayer.IsActiveNonTemporary)
                    break;
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("---------------------------------------\n");
            sb.Append("STATS\n");
            sb.Append("---------------------------------------\n");
            // Splits the total time into two-digit quotient and remainder of 60; for example, 125
            // prints as 02:05.
            sb.AppendFormat("Game Time: {0}:{1}\n", ((int)(primaryPlayer.StatsGame.GetStat(PlayerStats.eStat.TimeTotal) / 60)).ToString("00"), ((int)(primaryPlayer.StatsGame.GetStat(PlayerStats.eStat.TimeTotal) % 60)).ToString("00"));
            sb.AppendFormat("Game Levels: {0}\n", SystemGame.GetLevel());
            sb.AppendLine("---------------------------------------");

            sb.AppendLine("\n");

            // Player Specific Debug text
            for (int a = 0; a < SystemPlayers.GetMaxPlayers(); ++a)
            {
                PlayerData playerData = SystemPlayers.GetPlayer(a);
                if (playerData == null)
                    continue;
                // Missing and inactive slots are skipped, so player numbers in the log may have
                // gaps.
                if (!playerData.IsActive)
                    continue;
                sb.AppendFormat("PLAYER {0} - {1} ({2}):\n", a, playerData.Name, playerData.IsBot ? "Bot" : "Human");
                sb.AppendFormat("   Level: {0}\n", playerData.Level);
                sb.AppendFormat("   Weapon: {0}\n", playerData.GameData.GetWeaponData().GetDisplayName());
                sb.AppendFormat("   Spell: {0}\n", playerData.GameData.GetPowerupSwappablePrefab().name);

                sb.Append("   Powerups:\n");
                foreach (Powerup powerupData in playerData.GameData.GetPowerups())
                {
                    sb.AppendFormat("      {0}\n", powerupData.GetDisplayName());
                }

                sb.Append("   Monsters:\n");
                foreach (PlayerMonsterData monsterData in playerData.GameData.GetMonsterData())
                {
                    sb.AppendFormat("      {0}\n", monsterData.GetPrefab().name);
                }

                sb.Append("   Stats:\n");
                // Walks every stat index below Count and prints its enum name and value.
                for (int x = 0; x < (int)PlayerStats.eStat.Count; ++x)
                {
                    sb.AppendFormat("      {0}: {1}\n", ((PlayerStats.eStat)x).ToString(), playerData.StatsGame.GetStat((PlayerStats.eStat)x));
                }

                sb.Append("   ---------------------------------------\n");
            }

            sb.AppendLine();

            Debug.Log(sb.ToString());

            // Writes to the working directory. If GameStats12.stats exists, the next name is
            // GameStats12a.stats, then GameStats12b.stats, so earlier dumps are never overwritten.
            string filename = "GameStats" + SystemUnlocks.GetNumGamesPlayed() + ".stats";
            char letter = 'a';
            while (File.Exists(filename))
            {
                filename = "GameStats" + SystemUnlocks.GetNumGamesPlayed() + letter + ".stats";
                letter++;
            }
            var stream = File.CreateText(filename);
            stream.Write(sb.ToString());
            stream.Close();
        }
    }
}
