/*
 * Runs the tutorial as a scene-persistent singleton: it builds a hand-authored map for the first
 * level, runs tutorial sequence prefabs one after another and answers other systems' questions
 * through static getters. Each getter returns the normal-game default when no instance exists, so
 * outside the tutorial the rest of the game behaves as usual. m_tutorialLevel counts finished
 * sequences and picks what OnSystemLevelStart does next. The tutorial ends when the second-level
 * sequence finishes, which reports completion, removes the scene hook and despawns this object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SystemTutorial : Singleton<SystemTutorial>
{
	/// <summary>
	/// SetBotCommand stores this value as given, and nothing in this class acts on it.
	/// </summary>
	public enum eBotCommand
	{
		Default,
		Stationary,
		Idle,
		MoveToRoom,
		SmashProps
	}

	/// <summary>
	/// One edge of the authored map. m_doorId indexes the parent room's m_doors, and m_nodeName is
	/// looked up against MapNode.m_name.
	/// </summary>
	[System.Serializable]
	private class MapLink
	{
		public int m_doorId;
		public string m_nodeName = string.Empty;
	}

	/// <summary>
	/// One authored room. m_room is the prefab to spawn, and m_roomInstance stays null until
	/// BuildMapRecursive fills it. GetRoom, TeleportToRoom and GetCurrentRoomNodeName all read
	/// m_roomInstance.
	/// </summary>
	[System.Serializable]
	private class MapNode
	{
		public Room m_room;
		public string m_name = string.Empty;
		/// <summary>
		/// Only used when BuildMap spawns the node directly. Rooms reached through a link are
		/// placed by SpawnFromDoor instead.
		/// </summary>
		public Vector2 m_startOffset = Vector2.zero;

		public bool m_isPortalRoom = false;
		public bool m_isPowerupRoom = false;

		[ReorderableArray]
		public MapLink[] m_links;

		[HideInInspector]
		public Room m_roomInstance = null;
	}

	[SerializeField] private Environment m_environment;
	[SerializeField, ReorderableArray] private MapNode[] m_map;
	[SerializeField] private TutorialSequenceBase m_sequenceFirstLevel;
	[SerializeField] private TutorialSequenceBase m_sequenceEvolveMenu;
	[SerializeField] private TutorialSequenceBase m_sequenceSecondLevel;
	[SerializeField] private TutorialGuiManager m_tutorialGui;

	/// <summary>
	/// Set when a sequence starts, so OnLevelStartSequenceComplete can forward to it.
	/// </summary>
	private TutorialSequenceBase m_currentSequence						= null;
	private GameObject m_prefabHero										= null;
	private GUIGame m_gui												= null;
	private Room m_rootRoom												= null;
	private Room m_powerupRoom											= null;
	private bool m_spawnGhosts											= false;
	private bool m_spawnEctoplasm										= false;
	private bool m_humanityRegainedEnabled								= false;
	private bool m_hideXPBar											= false;
	private eBotCommand m_botCommand									= eBotCommand.Default;
	private Room m_botTargetRoom										= null;
	private GameObject m_botAttackTarget								= null;
	private exSpriteAnimClip m_heroIdleAnimOverride						= null;
	private exSpriteAnimClip m_heroRunAnimOverride						= null;
	private AudioClip m_dialogAudioClip									= null;
	/// <summary>
	/// Counts finished sequences. First level done gives 1, evolve menu done gives 2, and then the
	/// next OnSystemLevelStart runs the second-level sequence.
	/// </summary>
	private int m_tutorialLevel											= 0;

	public static bool GetShouldStartTutorial()
	{
		// True only when the unlock flag is set and neither attract mode nor challenge mode is on.
		return Singleton<SystemUnlocks>.Get.GetStartTutorialHACK() && !SystemMenu.GetAttractMode() && !SystemMenu.GetChallengeMode();
	}

	public static void StartTutorial()
	{
		// Instantiating the prefab runs Awake, which registers the singleton. Clearing the flag
		// makes GetShouldStartTutorial false from then on.
		if (Singleton<SystemTutorial>.m_instance == null)
		{
			Object.Instantiate(Singleton<Constants>.Get.m_prefabSystemTutorial);
		}

		Singleton<SystemUnlocks>.Get.SetStartTutorialHACK(false);
	}

	public static bool GetActive()
	{
		return Singleton<SystemTutorial>.m_instance != null;
	}

	public static bool GetTutorialCompleted()
	{
		return Singleton<SystemUnlocks>.Get.GetTutorialCompletedHACK();
	}

	/// <summary>
	/// With no tutorial running, ghosts, ectoplasm and humanity regained are all allowed. Inside
	/// the tutorial they stay off until a sequence turns them on through the setters.
	/// </summary>
	public static bool GetGhostsEnabled()
	{
		return Singleton<SystemTutorial>.m_instance == null ? true : Singleton<SystemTutorial>.m_instance.m_spawnGhosts;
	}

	public static bool GetAllowSpawnEctoplasm()
	{
		return Singleton<SystemTutorial>.m_instance == null ? true : Singleton<SystemTutorial>.m_instance.m_spawnEctoplasm;
	}

	public static bool GetHumanityRegainedEnabled()
	{
		return Singleton<SystemTutorial>.m_instance == null ? true : Singleton<SystemTutorial>.m_instance.m_humanityRegainedEnabled;
	}

	public static bool GetShouldHideXPBar()
	{
		return Singleton<SystemTutorial>.m_instance == null ? false : Singleton<SystemTutorial>.m_instance.m_hideXPBar;
	}

	public static bool GetShouldGenerateMap()
	{
		// Skipped only for the first tutorial level, where BuildMap creates the map by hand.
		return !GetActive() || Singleton<SystemTutorial>.m_instance.m_tutorialLevel != 0;
	}

	public static exSpriteAnimClip GetHeroIdleAnim()
	{
		// Null means no override is set.
		return GetActive() ? Singleton<SystemTutorial>.m_instance.m_heroIdleAnimOverride : null;
	}

	public static exSpriteAnimClip GetHeroRunAnim()
	{
		return GetActive() ? Singleton<SystemTutorial>.m_instance.m_heroRunAnimOverride : null;
	}
	
	public static AudioSource PlayDialog(AudioCue cue)
	{
		// Priority is forced to 0 for dialog. The playing clip is remembered so that OnPause and
		// OnUnPause can act on it. This expects a tutorial instance whenever a source is returned.
		cue.m_priority = 0;
		AudioSource source = SystemAudio.Play(cue);
		if (source != null)
		{
			Singleton<SystemTutorial>.m_instance.m_dialogAudioClip = source.clip;
		}

		return source;
	}

	public void OnSystemLevelStart(GameObject prefabHero, GUIGame gui, CameraMain camera)
	{
		m_prefabHero = prefabHero;
		m_gui = gui;

		// These callbacks are unregistered in OnDestroy.
		Singleton<SystemTime>.Get.RegisterPauseCallbacks(OnPause, OnUnPause);

		// The order matters because BuildMap sets m_rootRoom, which the next steps enter and
		// teleport to. At level 1 neither branch runs.
		if (m_tutorialLevel == 0)
		{
			Singleton<SystemPlayers>.Get.OnGameStart();

			BuildMap();
			Singleton<SystemPlayers>.Instance.OnLevelStart();

			m_rootRoom.OnEnteredFirstTime();
			m_rootRoom.SetPlayerInRoom(true);

			Singleton<SystemLevel>.Get.OnTeleportToRoom(m_rootRoom);

			StartCoroutine(CoroutineStartTutorialSequence(m_sequenceFirstLevel));
		}
		else if (m_tutorialLevel == 2 && m_sequenceSecondLevel)
		{
			StartCoroutine(CoroutineStartTutorialSequence(m_sequenceSecondLevel));
		}
	}

	/// <summary>
	/// Runs on every scene load. It checks the active scene's name rather than the loaded scene,
	/// and only the evolve menu starts a sequence here.
	/// </summary>
	public void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
	{
		// Evolve menu
		if (SceneManager.GetActiveScene().name == "SceneMenuEvolve" && m_sequenceEvolveMenu != null)
		{
			StartCoroutine(CoroutineStartTutorialSequence(m_sequenceEvolveMenu));
		}
	}
	
	public static void OnLevelStartSequenceComplete()
	{
		// Does nothing when no tutorial or no sequence is running.
		if (GetActive() && Singleton<SystemTutorial>.m_instance.m_currentSequence != null)
		{
			Singleton<SystemTutorial>.m_instance.m_currentSequence.OnLevelStartSequenceComplete();
		}
	}
	
	public void OnGameQuit()
	{
		// Reports the tutorial as not completed, then unhooks the scene event and despawns itself.
		SystemMenu.OnTutorialEnded(false, false);
		
		SceneManager.sceneLoaded -= OnSceneLoaded;
		SceneManager.sceneLoaded -= OnSceneLoaded;

		gameObject.Despawn();
	}

	public void OnTutorialComplete(bool quitToMenu)
	{
		// quitToMenu is passed straight through to the menu system.
		SystemMenu.OnTutorialEnded(true, quitToMenu);

		SceneManager.sceneLoaded -= OnSceneLoaded;
		
		gameObject.Despawn();
	}
	
	public GameObject GetPrefabHero()
	{
		return m_prefabHero;
	}

	public GUIGame GetGUI()
	{
		return m_gui;
	}

	public Room GetRootRoom()
	{
		return m_rootRoom;
	}

	public Room GetRoom(string nodeName)
	{
		// Returns the first node with a matching name. The result is null for an unknown name or
		// before BuildMap has run.
		MapNode node = System.Array.Find(m_map, (MapNode room) => room.m_name == nodeName);
		if (node == null)
		{
			return null;
		}
		return node.m_roomInstance;
	}

	public Room GetPowerupRoom()
	{
		return m_powerupRoom;
	}

	public TutorialGuiManager GetTutorialGui()
	{
		return m_tutorialGui;
	}
	
	public void TeleportToRoom(string roomNodeName)
	{
		MapNode node = System.Array.Find(m_map, (MapNode room) => room.m_name == roomNodeName);
		// Does nothing for an unknown name or when the hero is already in that room. Otherwise it
		// moves the hero to the room's position and then notifies the level system.
		if (node != null && SystemLevel.GetCurrentRoom() != node.m_roomInstance)
		{
			SystemLevel.GetHeroPlayerData().GameObject.transform.position = node.m_roomInstance.transform.position;
			Singleton<SystemLevel>.Get.OnTeleportToRoom(node.m_roomInstance);
		}
	}

	public void SetGhostSpawningEnabled(bool enabled = true)
	{
		m_spawnGhosts = enabled;
	}

	public void SetSpawnEctoplasmEnabled(bool enabled = true)
	{
		m_spawnEctoplasm = enabled;
	}

	public void SetHumanityRegainedEnabled(bool enabled = true)
	{
		m_humanityRegainedEnabled = enabled;
	}

	public void SetShouldHideXPBar(bool hide)
	{
		m_hideXPBar = hide;
	}

	public string GetCurrentRoomNodeName()
	{
		Room currRoom = SystemLevel.GetCurrentRoom();
		// Reverse lookup by instance. It returns null when the current room was not built from
		// m_map.
		MapNode node = System.Array.Find(m_map, (MapNode room) => room.m_roomInstance == currRoom);
		if (node != null)
		{
			return node.m_name;
		}

		return null;
	}

	public void OverrideHeroAnims(exSpriteAnimClip idleAnim, exSpriteAnimClip runAnim, Player playerToImmediatelyEffect = null)
	{
		// Passing null clears an override, because the static getters return these fields as they
		// are. A player passed in gets EndCutscene called on it right away.
		m_heroIdleAnimOverride = idleAnim;
		m_heroRunAnimOverride = runAnim;

		if (playerToImmediatelyEffect != null)
		{
			playerToImmediatelyEffect.EndCutscene();
		}
	}

	public eBotCommand GetBotCommand()
	{
		return m_botCommand;
	}

	public void SetBotCommand(eBotCommand botCommand)
	{
		m_botCommand = botCommand;
	}

	public Room GetBotTargetRoom()
	{
		return m_botTargetRoom;
	}

	public void SetBotTargetRoom(string mapNodeName)
	{
		// An unknown node name sets the target to null.
		m_botTargetRoom = GetRoom(mapNodeName);
	}

	public void SetBotAttackTarget(GameObject target)
	{
		m_botAttackTarget = target;
	}

	public GameObject GetBotAttackTarget()
	{
		return m_botAttackTarget;
	}
	
	private void Awake()
	{
		SetSingleton();
		// Persisting across scenes keeps the sceneLoaded hook and m_tutorialLevel alive between
		// the first level, the evolve menu and the second level.
		DontDestroyOnLoad(this);

		// any and all tutorial code has to be placed here
		// the systems won't be destroyed after the game has ended
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	private void BuildMap()
	{
		// Each node that no link has built yet is spawned at its offset with z = 100, and its
		// links are then built recursively. m_map[0] is never pre-built, so it always becomes the
		// root. For example, with A linking to B, plus a separate C, A spawns first, B spawns from
		// A's door and is skipped by the loop, and C spawns at its own offset.
		SystemLevel.MapGenerator.Start(m_environment, manual: true);

		// build root room ignoring links then iterate through the links
		for (int i = 0; i < m_map.Length; i++)
		{
			MapNode node = m_map[i];

			// already built; links to another room
			if (node.m_roomInstance != null)
			{
				continue;
			}

			GameObject roomObj = node.m_room.gameObject.Spawn(node.m_startOffset.WithZ(100.0f));
			Room room = roomObj.GetComponent<Room>();

			// the first room is always the root
			if (m_rootRoom == null)
			{
				m_rootRoom = room;
			}

			BuildMapRecursive(room, node);
		}

		SystemLevel.MapGenerator.OnManualGenerationComplete();
	}

	private void BuildMapRecursive(Room room, MapNode node)
	{
		// The instance is set first so that BuildMap's loop skips nodes already reached through
		// links. A node named by two links is spawned once per link, and the last spawn is the one
		// kept.
		node.m_roomInstance = room;

		// build recursive
		for (int i = 0; i < node.m_links.Length; i++)
		{
			MapLink link = node.m_links[i];
			MapNode adjNode = System.Array.Find(m_map, (MapNode item) => item.m_name == link.m_nodeName);

			Room adjRoom = SystemLevel.MapGenerator.SpawnFromDoor(adjNode.m_room, room, room.m_doors[link.m_doorId]);
			BuildMapRecursive(adjRoom, adjNode);
		}

		if (node.m_isPortalRoom)
		{
			// The room is marked as the powerup room and the powerup is spawned here, separately
			// from the portal setup.
			SystemLevel.MapGenerator.SetupPortalRoom(room);
		}

		if (node.m_isPowerupRoom)
		{
			m_powerupRoom = room;
			// do this separately from setup portal room because we can't spawn the powerup until we get the 2nd level start event (room won't be setup yet)
			SystemLevel.MapGenerator.SpawnPowerupRoom(m_powerupRoom);
		}

		// Walls are built only after the rooms behind this room's doors exist. Each prop count is
		// a random value from the room's range, rounded to an int.
		room.BuildWalls();

		// same as world gen
		room.SpawnProps(m_environment.GetPropsLarge(), Mathf.RoundToInt(room.m_maxLargeProps.GetRandom()));
		room.SpawnProps(m_environment.GetPropsSmall(), Mathf.RoundToInt(room.m_maxSmallProps.GetRandom()));
		room.SpawnProps(m_environment.GetPropsDecal(), Mathf.RoundToInt(room.m_maxDecalProps.GetRandom()));
	}

	private IEnumerator CoroutineStartTutorialSequence(TutorialSequenceBase sequence)
	{
		// The sequence runs on a clone of the prefab, so the serialized prefab stays unchanged.
		// Waiting one frame lets the clone finish initialising before its coroutine starts.
		GameObject currSequenceObj = Instantiate(sequence.gameObject) as GameObject;
		m_currentSequence = currSequenceObj.GetComponent<TutorialSequenceBase>();
		m_currentSequence.Initialise(this);

		yield return Wait.ForEndOfFrame();
		yield return StartCoroutine(m_currentSequence.CoroutineSequence());
		
		Destroy(currSequenceObj);
		// Each finished sequence advances the level. Only the second-level sequence ends the
		// tutorial, and it returns to the menu.
		m_tutorialLevel++;

		// The second level's sequence is the tutorial's last.
		if (sequence == m_sequenceSecondLevel)
		{
			OnTutorialComplete(true);
		}
	}

	private void OnDestroy()
	{
		Singleton<SystemTime>.Get.UnregisterPauseCallbacks(OnPause, OnUnPause);
		// Unpauses the dialog clip so it is not left paused after the tutorial ends.
		SystemAudio.UnPause(m_dialogAudioClip);
	}

	private void OnPause()
	{
		SystemAudio.Pause(m_dialogAudioClip);
	}

	private void OnUnPause()
	{
		SystemAudio.UnPause(m_dialogAudioClip);
	}
}
