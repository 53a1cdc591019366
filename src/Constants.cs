using System;
using System.Collections.Generic;
using UnityEngine;

public class Constants : Singleton<Constants> {

	/// <summary>
	/// Static so any code can read the platform without the singleton; the editor override in Awake
	/// replaces it.
	/// </summary>
	static public ePlatform Platform = ePlatform.PC;

	// Platform overide for testing
	[Header("Platform")]
	public bool m_platformOverride;
	public ePlatform m_platformToOverrideWith = ePlatform.PC;
	public SystemUnlocks.UnlockAdditional[] m_platformLockedObjectsPC;
	public SystemUnlocks.UnlockAdditional[] m_platformLockedObjectsXBOne;
	public SystemUnlocks.UnlockAdditional[] m_platformLockedObjectsPS4;

	[Serializable]
	private class PlatformVersion {
		public RuntimePlatform[] m_platforms;
		public int m_majorVersion;
		public int m_minorVersion;
		public int m_buildNumber;
		/// <summary>
		/// Four placeholders in order: major, minor, build number, release name, e.g. 1, 2, 30 and
		/// "Beta" give "v1.2.30 (Beta)".
		/// </summary>
		public string m_format = "v{0}.{1}.{2} ({3})";
		public string m_releaseName = string.Empty;
	}
	[SerializeField]
	PlatformVersion[] m_versionPlatformOverrides;
	[SerializeField] [Header("Version")]
	PlatformVersion m_versionDefault = new PlatformVersion();
	[HideInInspector]
	static public string m_versionString;
	
	// General
	static public readonly int MAX_PLAYERS = 4;		// Number of clowns
	static public readonly int BOSS_ATTEMPTS_ALLOWED = 3;	// The times a player can do something to earn the boss prize

	// Messages
	static public readonly string MSG_SETSPAWNER			= "MsgSetSpawner";
	static public readonly string MSG_GRAB					= "MsgGrab";
	static public readonly string MSG_ONOBJECTSPAWN			= "MsgOnObjectSpawn";
	static public readonly string MSG_SETCRIT				= "MsgSetCrit";
	static public readonly string MSG_SETATTACKER			= "MsgSetAttacker";
	static public readonly string MSG_REGISTERSTAYCALLBACK	= "MsgRegisterStayCallback";
	static public readonly string MSG_ONDAMAGESTAY			= "MsgOnDamageStay";
	static public readonly string MSG_SETSTATE				= "MsgSetState";
	static public readonly string MSG_SNAPHEALTH			= "MsgSnapHealth";

	// Shader names
	static readonly public string STR_SHADER_SPRITETINTED			= "CyleRia/SpriteTinted";
	static readonly public string STR_SHADER_SPRITEPALETTED			= "CyleRia/SpritePaletted";
	static readonly public string STR_MAINTEX						= "_MainTex";
	static readonly public string STR_COLORRAMP						= "_ColorRamp";

	// Environments
	[Header("Environments")]
	public Environment[] m_environments;

	// The min/max no. of levels to play per environment
	public MinMaxRange m_levelsBetweenEnvironments = new MinMaxRange(2, 4);

	// Bosses
	[Header("Bosses")]
	public Boss[] m_bosses;

	// Hero leveling up
	[Header("Hero leveling up")]
	public GameObject[] m_heroLevelUpEffects;

	// Stat ghosts!
	public DamageEffectData m_ghostWrathUpEffect;

	// Boss killer names
	public bool m_singleBossPerGame;
	[TextArea(1, 6)]
	[Tooltip("List of boss killer names displayed on win screen. Maps to number of bosses killed")]
	public string m_bossKillerNames;
	[Tooltip("Final name in above list will be saved for when user reaches this many boss kills")]
	public int m_bossKillerFinalNameLevel = 10;

	[Serializable]
	public class HeroStatData {
		public string m_name;					// The name of the stat
		public exSpriteAnimClip m_icon;			// The hourglass etc
		public eHeroStatTypes m_stat;			// The stat type
		public PlayerModifier[] m_modifiers;	// Modifiers to apply per upgrade, e.g. fighting
		public PlayerStats.eStat m_playerStat = PlayerStats.eStat.HeroVitality;
		public int m_starting = 5;				// Starting value
		/// <summary>
		/// Lowest value the stat can reach, counted from zero up to the starting value.
		/// </summary>
		public int m_min = 0;					// 0 - starting
		/// <summary>
		/// Highest value the stat can reach, counted from the starting value up to twenty.
		/// </summary>
		public int m_max = 20;					// starting - 20
	}
	public HeroStatData[] m_heroStats;

	[Serializable]
	public class HeroUpgradeType {
		public string m_name;					// The name of the stat
		public eHeroUpgradeType m_stat;			// The upgrade type
		public PlayerModifier[] m_modifiers;	// Modifiers to apply per upgrade, without this it applies to base + stats
		public HeroStatModifier[] m_heroStatUpgrades;	// Stat upgrades to apply to hero
		public GameObject m_effect;				// Effect for particle system
	}
	public HeroUpgradeType[] m_heroUpgradeTypes;

	[Header("Weapons")]
	public string[] m_weaponNamesSlow;
	public string[] m_weaponNamesFast;
	public string[] m_weaponNamesWeak;
	public string[] m_weaponNamesStrong;
	public string[] m_weaponMagicDescription;

	// The gold required for the next trade
	public float m_weaponTradeMin = 10.0f;
	public float m_weaponTradeMultiplier = 10.0f;
	public float m_weaponCostMultiplier = 1.0f;
	public float m_weaponCostMultiplierStart = 15.0f;
	[Tooltip("The amount of gold between weapons with different value for comparison (eg ++value)")]
	public float m_weaponValueCompareAmount = 25.0f;
	
	[Range(0.0f, 1.0f)]
	[Tooltip("Cost multiplier applied when weapons is slow and weak")]
	public float m_weaponCostMultMin = 0.75f;

	[Range(1.0f, 5.0f)]
	[Tooltip("Cost multiplier applied when weapons is fast and strong")]
	public float m_weaponCostMultMax = 1.25f;

	// Starting gear
	[Header("Starting equipment")]
	public SpawnGroup m_startingWeapons;
	public Powerup m_startingPowerup;

	// Fonts
	[Header("Text Sprites")]
	public Material m_textSpriteMaterial;
	[ReorderableArray]
	public GUIText.TextSpriteData[] m_textSprites;

	// Effects
	[Header("Ghost sucky effect")]
	public GameObject m_ghostSuckEffect;

	// Prefabs
	[Header("Prefab")]
	public SystemTutorial m_prefabSystemTutorial;
	public SpawnGroup m_prefabBloodPools;
	public SpawnGroup m_prefabBloodSmears;
	public GameObject m_prefabDespawnEffect;
	public GameObject m_prefabAttackDirectionIndicator;
	public GameObject m_prefabPixelSprite;
	public GameObject m_prefabDoorLockBarrierFront;
	public GameObject m_prefabDoorLockBarrierSide;
	public GameObject m_prefabStoreTeleporter;
	public GameObject m_prefabTrapExtraDamageIndicator;
	public EffectText m_prefabEffectTextPickupCost;	// little text pop ups like +XP and $GOLD

	// Status effect objects
	public Status m_statusLowHealth;
	public Status m_statusHealthy;

	// Pickups
	public GameObject m_pickupXP;

	// for hero attack cooldown indicator
	public GameObject m_attackCooldownEffect;
	
	// Animation anims
	public exSpriteAnimClip m_heroGrabDeathAnim;
	public exSpriteAnimClip m_heroBattleDeathAnim;
	public exSpriteAnimClip m_heroBattleLastDeathAnim;

	// Unity Animations
	public UnityEngine.AnimationClip m_unityAnimAttackPrevented;

	// Shaders
	public Shader m_clipShader;

	// GUI
	public GUIHealthBar m_guiHealthBar;
	public GUIHealthBar m_guiHealthBarHero;
	public GUIXPBar m_guiXPBar;
	public GUIEctoplasmBar m_guiEctoplasmBar;
	public GUIActionIndicator m_guiActionIndicator;

	// Spawn groups
	public GameObject m_spawnGroupContainer;

	// Misc Prefabs
	public GameObject[] m_easterEggPrefabs;

	// Materials
	public Material m_materialHeroPaletteClip;
	public Material m_materialPaletteClip;
	public Material m_materialTintedClip;

	// Music and sound
	[Header("Music and Sound")]
	public AudioCue m_musicTitle;
	public AudioCue m_musicGame;
	public AudioCue m_musicLevel10;
	public AudioCue m_musicBossLeadIn;
	public AudioCue m_musicBoss;
	public AudioCue m_musicWin;
	public AudioCue m_musicLose;
	public AudioCue m_soundMenuAppear;
	public AudioCue m_soundMenuDisappear;
	public AudioCue m_soundGuiAppear;
	public AudioCue m_soundGuiDisappear;

	// Constants
	[Header("Misc Constants")]
	public float m_buttonQueueTimer = 0.1f;
	public float m_buttonQueueTimerSpecial = 0.2f;
	public float m_knockbackStunCooldown = 0.8f;
	public float m_ghostFadeDisabledTime = 3.0f;
	public Color m_fodderFlashColor = new Color(1f, 0f, 0f);
	public float m_fodderFlashTime = 0.3f;
	public float m_fodderFlashRate = 0.075f;
	public Color m_healthFlashColor = Color.red;
	public float m_healthFlashTime = 0.1f;
	public float m_bleedingHealthRatio = 0.15f;		// Under 15% health want major finisher
	public float m_healthyHealthRatio = 0.90f;		// Over 90% to see this
	public float m_heroDropXPMin = 4.0f;			// When hero dies by grab, they drop XP
	public float m_heroDropXPMax = 8.0f;
	public float m_attackCooldownEffectMinTime = 1.0f;	// Time before effect appears
	public float m_attackCooldownEffectLookahead = 0.2f;

	// Directions
	static public readonly Vector3 SCALE_FLIPPED = new Vector3(-1.0f, 1.0f, 1.0f);
	static public readonly Vector2 TOP_WALL_OFFSET = new Vector2(0.0f, 14.0f);
	public const float EFFECT_DEPTH_LOW = -10.0f;	// Effect z, 10 units toward the camera as Attacks spawns effects

	// Masks
	static public readonly int COL_MASK_WALLS = ( 1 << 9 | 1 << 24 );
	static public readonly int COL_MASK_DAMAGE = ( 1 << 13 | 1 << 19 );
	static public readonly int COL_MASK_WALLS_DAMAGE = COL_MASK_WALLS | COL_MASK_DAMAGE;
	/// <summary>
	/// Walls plus layer 4, for checks that water should block as well.
	/// </summary>
	static public readonly int COL_MASK_WALLS_WATER = COL_MASK_WALLS | ( 1 << 4 );

	// Bot names
	static public readonly string[] RAND_NAMES = {	"CAT", "FOO", "SAD", "FUN", "DAG", "BIG", "MAD", "HAT", "RAD", "ODD",
													"EYE", "MOO", "ZAP", "ZIP", "PIE", "LOL" };

	/// <summary>
	/// HashSet gives constant-time checks when testing whether a name was left at a default.
	/// </summary>
	static public readonly HashSet<string> DEFAULT_NAMES = new HashSet<string>{	"NEW", "001", "010", "011", "100", "BAR", "DUZ", "BEN", "ADE" };

	/// <summary>
	/// All four bot names are also in the default name set.
	/// </summary>
	static public readonly string[] BOT_NAMES = {	"001", "010", "011", "100" };

	// Tutorial data
	public TutorialData m_tutorialData = new TutorialData();

	void Awake() {
		SetSingleton();
		DontDestroyOnLoad(this);

		// Platform overrides
		if( Application.isEditor && m_platformOverride ) {
			Platform = m_platformToOverrideWith;
		}

		PlatformVersion version = m_versionDefault;
		// No break out of the outer loop, so when several overrides list the current platform the
		// last one in the array wins.
		for (int i = 0; i < m_versionPlatformOverrides.Length; ++i) {
			PlatformVersion eachVersion = m_versionPlatformOverrides[i];
			for (int p = 0; p < eachVersion.m_platforms.Length; ++p) {
				if (Application.platform == eachVersion.m_platforms[p]) {
					version = eachVersion;
					break;
				}
			}
		}

		// Built once at startup, so edits to the version fields later in play don't change the
		// string.
		m_versionString = string.Format(version.m_format, version.m_majorVersion, version.m_minorVersion, version.m_buildNumber, version.m_releaseName);
	}

}
