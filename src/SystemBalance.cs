/*
 * Keeps one BalanceData set of gameplay numbers for each player-count tier and exposes the
 * selected set through static properties. The set covers health, dungeon generation counts,
 * favour, gold, XP, vitae, ectoplasm, hero upgrades and boss multipliers. OnActivePlayersChanged
 * chooses the tier. Every property reads the array entry at that index each time it is accessed,
 * so a tier change affects every later read at once. The static members reach the data through the
 * singleton instance, which Awake registers.
 */
using System;
using UnityEngine;

public class SystemBalance : Singleton<SystemBalance>
{
    /// <summary>
    /// One tier's worth of balance values, edited per entry of m_balance in the inspector. The
    /// field initialisers only apply to entries created with defaults.
    /// </summary>
    [Serializable]
    public class BalanceData
    {
        public float m_heroHealth = 15.0f;
        public float m_monsterHealthMultiplier = 1.0f;
        public PlayerModifier[] m_playerModifiers;
        public int m_monsterLives = -1;
        public float m_evolveMultiplier = 1.0f;

        //dungeon generation
        public MinMaxRange m_roomsBetweenEnemies = new MinMaxRange(1, 2);
        public MinMaxRange m_roomsBetweenTraps = new MinMaxRange(0, 2);
        public MinMaxRange m_roomsBetweenLocks = new MinMaxRange(0, 3);
        public MinMaxRange m_roomsBetweenStatues = new MinMaxRange(3, 6);
        public MinMaxRange m_roomsBetweenPickups = new MinMaxRange(0, 3);
        public float m_enemiesPerRoomAverage = 3.0f;
        public MinMaxRange m_enemiesPerRoom = new MinMaxRange(1, 5);
        public MinMaxRange m_powerupsPerRoom = new MinMaxRange(1, 2);
        public MinMaxRange m_trapsPerRoom = new MinMaxRange(0, 4);
        public MinMaxRange m_locksPerRoom = new MinMaxRange(0, 4);
        public MinMaxRange m_propsPerRoom = new MinMaxRange(3, 15);
        public MinMaxRange m_statuesPerRoom = new MinMaxRange(1, 3);
        public MinMaxRange m_pickupsPerRoom = new MinMaxRange(1, 2);
        public float m_featurePropChance = 1.0f;

        public float m_favourPerHit;
        public float m_favourPerDamage = 1.0f;
        public float m_favourPerKill = 1.0f;
        public float m_favourPerHeroBattleKill = 10.0f;

        public float m_favourPerExtraLevel = 50.0f;
        public float m_goldPerFavour = 3.0f;
        public float m_goldStarting = 0.0f;
        public float m_goldPerExtraLevel = 0.0f;
        public float m_friendlyDamageMultiplier;

        public float m_xpPerHeroKilled = 2.0f;
        public float m_xpPerMonsterKilled = 1.0f;
        public float m_xpPerPickup = 0.24f;
        public AnimationCurve m_xpCurve = new AnimationCurve();

        public float m_vitaeMultiplier = 10.0f;
        public float m_vitaePerLevel = 2.0f;
        public float m_vitaeRubberBandedRatio = 1.0f / 2.0f;
        public float m_powerupCostMultiplier = 1.0f;

        public float m_ectoplasmMax = 3.0f;
        public float m_ectoplasmPerPickup = 1.0f;
        public float m_ectoplasmFodderCost = 1.0f;

        public eHeroUpgradeType[] m_heroLevelUpgrades;

        public float m_bossResistanceMultiplier = 1.0f;
        public float m_bossDamageMultiplier = 1.0f;
    }

    /// <summary>
    /// Indexed by m_index. The array is sized 4, but OnActivePlayersChanged only ever selects
    /// indices 0 to 2.
    /// </summary>
    [SerializeField]
    private BalanceData[] m_balance = new BalanceData[4];
    public static int Index { get { return m_instance.m_index; } }

    /// <summary>
    /// Only OnActivePlayersChanged changes this, and it always clamps the value into 0..2. Until
    /// that is called, the first entry is used.
    /// </summary>
    private int m_index = 0; //0 = 2 players, 1 = 3 players, 2 = 4 players

    /// <summary>
    /// Each of these accessors reads m_balance[m_index] fresh on every call, so callers never hold
    /// a value from a stale tier unless they cache it themselves.
    /// </summary>
    public static float HeroHealth { get { return m_instance.m_balance[m_instance.m_index].m_heroHealth; } }
    public static float MonsterHealthMultiplier { get { return m_instance.m_balance[m_instance.m_index].m_monsterHealthMultiplier; } }
    public static PlayerModifier[] PlayerModifiers { get { return m_instance.m_balance[m_instance.m_index].m_playerModifiers; } }
    public static int MonsterLives { get { return m_instance.m_balance[m_instance.m_index].m_monsterLives; } }
    public static float EvolveMultiplier { get { return m_instance.m_balance[m_instance.m_index].m_evolveMultiplier; } }

    public static MinMaxRange RoomsBetweenEnemies { get { return m_instance.m_balance[m_instance.m_index].m_roomsBetweenEnemies; } }
    public static MinMaxRange RoomsBetweenTraps { get { return m_instance.m_balance[m_instance.m_index].m_roomsBetweenTraps; } }
    public static MinMaxRange RoomsBetweenLocks { get { return m_instance.m_balance[m_instance.m_index].m_roomsBetweenLocks; } }
    public static MinMaxRange RoomsBetweenStatues { get { return m_instance.m_balance[m_instance.m_index].m_roomsBetweenStatues; } }
    public static MinMaxRange RoomsBetweenPickups { get { return m_instance.m_balance[m_instance.m_index].m_roomsBetweenPickups; } }
    public static float EnemiesPerRoomAverage { get { return m_instance.m_balance[m_instance.m_index].m_enemiesPerRoomAverage; } }
    public static MinMaxRange EnemiesPerRoom { get { return m_instance.m_balance[m_instance.m_index].m_enemiesPerRoom; } }
    public static MinMaxRange PowerupsPerRoom { get { return m_instance.m_balance[m_instance.m_index].m_powerupsPerRoom; } }
    public static MinMaxRange TrapsPerRoom { get { return m_instance.m_balance[m_instance.m_index].m_trapsPerRoom; } }
    public static MinMaxRange LocksPerRoom { get { return m_instance.m_balance[m_instance.m_index].m_locksPerRoom; } }
    public static MinMaxRange PropsPerRoom { get { return m_instance.m_balance[m_instance.m_index].m_propsPerRoom; } }
    public static MinMaxRange StatuesPerRoom { get { return m_instance.m_balance[m_instance.m_index].m_statuesPerRoom; } }
    public static MinMaxRange PickupsPerRoom { get { return m_instance.m_balance[m_instance.m_index].m_pickupsPerRoom; } }
    public static float FeaturePropChance { get { return m_instance.m_balance[m_instance.m_index].m_featurePropChance; } }

    public static float FavourPerHit { get { return m_instance.m_balance[m_instance.m_index].m_favourPerHit; } }
    public static float FavourPerDamage { get { return m_instance.m_balance[m_instance.m_index].m_favourPerDamage; } }
    public static float FavourPerKill { get { return m_instance.m_balance[m_instance.m_index].m_favourPerKill; } }
    public static float FavourPerHeroBattleKill { get { return m_instance.m_balance[m_instance.m_index].m_favourPerHeroBattleKill; } }
    public static float FavourPerExtraLevel { get { return m_instance.m_balance[m_instance.m_index].m_favourPerExtraLevel; } }
    public static float GoldStarting { get { return m_instance.m_balance[m_instance.m_index].m_goldStarting; } }
    public static float GoldPerFavour { get { return m_instance.m_balance[m_instance.m_index].m_goldPerFavour; } }
    public static float GoldPerExtraLevel { get { return m_instance.m_balance[m_instance.m_index].m_goldPerExtraLevel; } }
    public static float FriendlyDamageMultiplier { get { return m_instance.m_balance[m_instance.m_index].m_friendlyDamageMultiplier; } }

    public static float XPPerHeroKilled { get { return m_instance.m_balance[m_instance.m_index].m_xpPerHeroKilled; } }
    public static float XPPerMonsterKilled { get { return m_instance.m_balance[m_instance.m_index].m_xpPerMonsterKilled; } }
    public static float XPPerPickup { get { return m_instance.m_balance[m_instance.m_index].m_xpPerPickup; } }
    public static AnimationCurve XPCurve { get { return m_instance.m_balance[m_instance.m_index].m_xpCurve; } }

    public static float VitaeMultiplier { get { return m_instance.m_balance[m_instance.m_index].m_vitaeMultiplier; } }
    public static float VitaePerLevel { get { return m_instance.m_balance[m_instance.m_index].m_vitaePerLevel; } }
    public static float VitaeRubberBandedRatio { get { return m_instance.m_balance[m_instance.m_index].m_vitaeRubberBandedRatio; } }
    public static float PowerupCostMultiplier { get { return m_instance.m_balance[m_instance.m_index].m_powerupCostMultiplier; } }

    public static float EctoplasmMax { get { return m_instance.m_balance[m_instance.m_index].m_ectoplasmMax; } }
    public static float EctoplasmPerPickup { get { return m_instance.m_balance[m_instance.m_index].m_ectoplasmPerPickup; } }
    public static float EctoplasmFodderCost { get { return m_instance.m_balance[m_instance.m_index].m_ectoplasmFodderCost; } }
    /// <summary>
    /// The number of whole fodder costs that fit into the ectoplasm maximum, rounded down. With the
    /// defaults, 3 / 1 gives 3. With a cost of 1.5, 3 / 1.5 gives 2. With a cost of 2, 3 / 2 = 1.5
    /// floors to 1.
    /// </summary>
    public static int FodderMax { get { return Mathf.FloorToInt(EctoplasmMax / EctoplasmFodderCost); } }

    public static float BossResistanceMultiplier { get { return m_instance.m_balance[m_instance.m_index].m_bossResistanceMultiplier; } }
    public static float BossDamageMultiplier { get { return m_instance.m_balance[m_instance.m_index].m_bossDamageMultiplier; } }

    /// <summary>
    /// Maps a hero level to an entry of the current tier's m_heroLevelUpgrades. Level 1 reads index
    /// 0 and level 3 reads index 2. A fractional level is rounded first, so 2.4 becomes index 1.
    /// Mathf.RoundToInt sends .5 to the even neighbour, so 1.5 reads index 0 and 2.5 reads index 2.
    /// Any index that fails IsIndexValid returns eHeroUpgradeType.None.
    /// </summary>
    public static eHeroUpgradeType GetUpgradeType(float level)
    {
        var upgrade = Mathf.RoundToInt(level - 1);
        if (m_instance.m_balance[m_instance.m_index].m_heroLevelUpgrades.IsIndexValid(upgrade))
            return m_instance.m_balance[m_instance.m_index].m_heroLevelUpgrades[upgrade];
        return eHeroUpgradeType.None;
    }

    /// <summary>
    /// Registers the singleton first so that the static accessors have an instance to read. Then it
    /// marks the object so it survives scene loads, which keeps the tier index chosen in one scene
    /// for the scenes after it.
    /// </summary>
    private void Awake()
    {
        SetSingleton();
        DontDestroyOnLoad(this);
    }

    private void Update()
    {

    }

    /// <summary>
    /// Converts a player count to a tier index by subtracting 2 and clamping to 0..2. For example,
    /// 3 players give index 1, 1 player gives -1 which becomes 0, and 6 players give 4 which
    /// becomes 2.
    /// </summary>
    public static void OnActivePlayersChanged(int numActivePlayers)
    {
        Instance.m_index = Mathf.Clamp(numActivePlayers - 2, 0, 2);
    }
}
