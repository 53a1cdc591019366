/*
 * Shared hub for computer-controlled players. It keeps the selected bot difficulty and bot count,
 * stores both through the save system, and runs registered listeners whenever either changes. Bots
 * read their tuning through the static Data and DataPVP properties and their per-room target lists
 * through static getters. Update watches the current room and rebuilds the spawner, statue, trap,
 * boss and actionable-prop lists when it changes, while three coroutines refresh ghost pickups,
 * fodders and hitable props every 0.1 to 0.3 seconds. FixedUpdate samples one random on-screen
 * point per physics step to keep a set of safe nodes that trigger hits from enemy damage can
 * remove, and GetSafePosition and GetRandomSafePosition answer from that set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SystemBot : Singleton<SystemBot>, ISaveable
{
    /// <summary>
    /// Count is not a level; it only sizes the wrap and clamp ranges, so valid indices are 0 to 2.
    /// </summary>
    public enum eDifficulty { Easy, Normal, Hard, Count };
    /// <summary>
    /// One entry per difficulty, indexed by m_difficultyIndex and m_difficultyIndexPVP; its length
    /// must cover every value below eDifficulty.Count, or Data will index out of range.
    /// </summary>
    [SerializeField]
    private DifficultyData[] m_data = new DifficultyData[3];
    private int m_difficultyIndex = 0;                      // This player's selected difficulty
    private int m_difficultyIndexPVP = 0;                   // Monsters difficulty if hero is playing as a person
    private int m_numBots = 2;          // how many bots are playing
    [SerializeField]
    private GameObject m_safeAreaColliderPrefab;

    /// <summary>
    /// Tuning for the locally selected difficulty, read through Instance on every access.
    /// </summary>
    public static DifficultyData Data
    {
        get { return Instance.m_data[Instance.m_difficultyIndex]; }
    }

    /// <summary>
    /// Tuning for bots in a match against heroes; Update sets its index to Hard unless a living
    /// human is playing, in which case it uses the selected difficulty.
    /// </summary>
    public static DifficultyData DataPVP
    {
        get { return Instance.m_data[Instance.m_difficultyIndexPVP]; }
    }

    static readonly string STR_SAVE_BOTCOUNT = "bot.cnt";
    static readonly string STR_SAVE_BOTDIFFICULTY = "bot.diff";

    /// <summary>
    /// Listeners run by InvokeChangeCallback after a difficulty or bot count change; they are
    /// removed by the object that owns them, not by delegate.
    /// </summary>
    private List<System.Action> m_actionsOnDataChange = new List<System.Action>();

    // - Getters for lists a bot might need to interact with
    private Room m_currentRoom = null;
    /// <summary>
    /// Rebuilt by OnRoomChange: empty arrays when the room is null, and still null if no room
    /// change has happened yet.
    /// </summary>
    private PropSpawner[] m_spawners = null;
    private PropMonsterStatue[] m_statues = null;
    private BotTrap[] m_traps = null;
    /// <summary>
    /// The coroutines clear and refill these lists in place, so callers of the getters hold a live
    /// list whose contents change between passes.
    /// </summary>
    private List<Pickup> m_ghostPickups = new List<Pickup>();
    private List<PropFodder> m_fodders = new List<PropFodder>();
    /// <summary>
    /// Filled only through RegisterMonsterTargetZone; duplicates are not checked, so a zone added
    /// twice needs two removals.
    /// </summary>
    private List<StatusZone> m_monsterTargetZones = new List<StatusZone>();
    private List<ParticleMotion> m_avoidableProjectiles = new List<ParticleMotion>();
    private List<PropHitable> m_hitablePropsHero = new List<PropHitable>();
    private List<PropHitable> m_hitablePropsMonster = new List<PropHitable>();
    /// <summary>
    /// Split by which side may activate each prop; one prop can appear in several of these lists at
    /// once.
    /// </summary>
    private List<PropActionable> m_actionablePropsHero = new List<PropActionable>();
    private List<PropActionable> m_actionablePropsMonster = new List<PropActionable>();
    private List<PropActionable> m_actionablePropsGhost = new List<PropActionable>();
    /// <summary>
    /// Set only while a boss encounter is active in the current room; the boss bots are gathered
    /// including inactive children.
    /// </summary>
    private Boss m_boss = null;
    private BotBoss[] m_bossBots = null;
    
    /// <summary>
    /// Seconds a fodder must exceed in GetUninhabitedTime before CoroutineFindFodders offers it to
    /// bots.
    /// </summary>
    public static readonly float FODDER_INHABIT_MIN_TIME = 5.0f;
    

    /// <summary>
    /// A sampled point; m_timeSafe grows each physics step the node survives and carries over when
    /// a new sample absorbs it, while m_timeSinceCheck starts at zero only when a node is created.
    /// </summary>
    class SafeNode
    {
        public Vector2 m_pos = Vector2.zero;
        public float m_timeSafe = 0;
        public float m_timeSinceCheck = 0;
    }

    public static PropSpawner[] GetSpawners()
    {
        return Instance.m_spawners;
    }

    public static PropMonsterStatue[] GetMonsterStatues()
    {
        return Instance.m_statues;
    }

    public static BotTrap[] GetTraps()
    {
        return Instance.m_traps;
    }

    public static List<Pickup> GetGhostPickups()
    {
        return Instance.m_ghostPickups;
    }

    public static List<PropFodder> GetFodders()
    {
        return Instance.m_fodders;
    }

    public static List<StatusZone> GetMonsterTargetZones()
    {
        return Instance.m_monsterTargetZones;
    }

    public static List<PropHitable> GetHitablePropsHero()
    {
        return Instance.m_hitablePropsHero;
    }

    public static List<PropHitable> GetHitablePropsMonster()
    {
        return Instance.m_hitablePropsMonster;
    }

    public static List<PropActionable> GetActionablePropsHero()
    {
        return Instance.m_actionablePropsHero;
    }

    public static void RemoveActionablePropHero(PropActionable prop)
    {
        Instance.m_actionablePropsHero.Remove(prop);
    }

    public static List<PropActionable> GetActionablePropsMonster()
    {
        return Instance.m_actionablePropsMonster;
    }

    public static List<PropActionable> GetActionablePropsGhost()
    {
        return Instance.m_actionablePropsGhost;
    }

    /// <summary>
    /// Returns the first registered zone whose object is active, skipping destroyed entries, or
    /// null when none is active or no instance exists.
    /// </summary>
    public static GameObject GetMonsterTargetZone()
    {
        if (!HasInstance())
            return null;

        for (int i = 0; i < Instance.m_monsterTargetZones.Count; ++i)
        {
            StatusZone zone = Instance.m_monsterTargetZones[i];
            if (zone != null && zone.gameObject.activeSelf)
                return zone.gameObject;
        }

        return null;
    }

    public static void RegisterMonsterTargetZone(StatusZone zone)
    {
        Instance.m_monsterTargetZones.Add(zone);
    }

    public static void DeregisterMonsterTargetZone(StatusZone zone)
    {
        Instance.m_monsterTargetZones.Remove(zone);
    }

    public static Boss GetBoss()
    {
        return Instance.m_boss;
    }

    public static BotBoss[] GetBossBots()
    {
        return Instance.m_bossBots;
    }

    public eDifficulty ToggleDifficulty()
    {
        // Wraps instead of clamping: Hard is 2, 2 + 1 = 3, and Repeat(3, 3) = 0, so Easy follows
        // Hard.
        m_difficultyIndex = (int)Mathf.Repeat(m_difficultyIndex + 1, (float)eDifficulty.Count);
        InvokeChangeCallback();

        return (eDifficulty)m_difficultyIndex;
    }

    public eDifficulty IncrementDifficulty()
    {
        // Clamped at Hard, and listeners are still called when the index was already at the limit.
        m_difficultyIndex = Mathf.Clamp(m_difficultyIndex + 1, 0, (int)eDifficulty.Count - 1);
        InvokeChangeCallback();

        return (eDifficulty)m_difficultyIndex;
    }

    public eDifficulty DecrementDifficulty()
    {
        // Clamped at Easy; as in IncrementDifficulty, the callback runs even if the value did not
        // move.
        m_difficultyIndex = Mathf.Clamp(m_difficultyIndex - 1, 0, (int)eDifficulty.Count - 1);
        InvokeChangeCallback();

        return (eDifficulty)m_difficultyIndex;
    }

    public void SetDifficulty(eDifficulty difficulty)
    {
        // Only an actual change notifies listeners, unlike the step methods above.
        if (m_difficultyIndex != (int)difficulty)
        {
            m_difficultyIndex = (int)difficulty;
            InvokeChangeCallback();
        }
    }

    public eDifficulty GetDifficulty()
    {
        return (eDifficulty)m_difficultyIndex;
    }

    public int GetNumBots()
    {
        return m_numBots;
    }

    public void ResetNumBots()
    {
        if (m_numBots != 0)
        {
            m_numBots = 0;
            InvokeChangeCallback();
        }
    }

    public int ToggleNumBots()
    {
        int prevValue = m_numBots;

        m_numBots++;
        // Bots and humans share four slots: with one human the count runs 0, 1, 2, 3 and then
        // wraps back to 0.
        if (m_numBots > 4 - SystemPlayers.GetNumHumanPlayers())
        {
            m_numBots = 0;
        }

        // With four humans the cap is zero, so 0 becomes 1 and is reset to 0, and no listener is
        // called.
        if (prevValue != m_numBots)
        {
            InvokeChangeCallback();
        }

        return m_numBots;
    }

    public void IncrementNumBots()
    {
        // Uses the same four-slot cap as ToggleNumBots; at the cap nothing changes and listeners
        // are not called.
        if (m_numBots < 4 - SystemPlayers.GetNumHumanPlayers())
        {
            m_numBots++;
            InvokeChangeCallback();
        }
    }

    public void DecrementNumBots()
    {
        if (m_numBots > 0)
        {
            m_numBots--;
            InvokeChangeCallback();
        }
    }

    public void RegisterChangeCallback(System.Action callback)
    {
        m_actionsOnDataChange.Add(callback);
    }

    public void UnregisterChangeCallback(Object obj)
    {
        // Removes every callback whose delegate target is obj, so all listeners registered from
        // one object go in a single call.
        m_actionsOnDataChange.RemoveAll((toRemove) => toRemove.Target == obj);
    }

    /// <summary>
    /// Silently ignored when no instance exists; the same holds for removal.
    /// </summary>
    public static void AddAvoidableProjectile(ParticleMotion projectile)
    {
        if (HasInstance())
            Instance.m_avoidableProjectiles.Add(projectile);
    }

    public static void RemoveAvoidableProjectile(ParticleMotion projectile)
    {
        if (HasInstance())
            Instance.m_avoidableProjectiles.Remove(projectile);
    }

    /// <summary>
    /// Returns the live list, or null when no instance exists, so callers must check for null.
    /// </summary>
    public static List<ParticleMotion> GetAvoidableProjectiles()
    {
        return HasInstance() ? Instance.m_avoidableProjectiles : null;
    }
    
    void Awake()
    {
        SetSingleton();
        // Keeps the settings and the listener list across scene loads.
        DontDestroyOnLoad(this);
        // Assignment changes are hooked only if SystemPlayers already exists at Awake; otherwise
        // OnPlayerAssignmentChange is never registered by this object.
        if (SystemPlayers.HasInstance())
            SystemPlayers.Get.RegisterAssignmentChangeCallback(OnPlayerAssignmentChange);
        SystemSave.RegisterSaveable(this);
    }

    void OnDestroy()
    {
        // Deregistration is skipped entirely while shutdown is in progress.
        if (SystemMain.GetShutdownInProgress())
            return;
        
        if (SystemPlayers.HasInstance())
            SystemPlayers.Get.UnregisterAssignmentChangeChangeCallback(this);

        if (SystemSave.HasInstance())
            SystemSave.UnregisterSaveable(this);
    }

    /// <summary>
    /// Keeps bots plus humans within four: with 3 bots and 2 humans the maximum is 2, so the count
    /// drops to 2 and listeners are called.
    /// </summary>
    private void OnPlayerAssignmentChange()
    {
        int maxPlayers = 4 - SystemPlayers.GetNumHumanPlayers();
        if (m_numBots > maxPlayers)
        {
            m_numBots = maxPlayers;
            InvokeChangeCallback();
        }
    }

    /// <summary>
    /// Callbacks must not register or unregister listeners while they run, because changing a List
    /// during foreach throws.
    /// </summary>
    private void InvokeChangeCallback()
    {
        foreach (System.Action cb in m_actionsOnDataChange)
        {
            cb();
        }
    }

    /// <summary>
    /// The three scans run while the component is enabled; OnDisable stops them, and enabling again
    /// starts fresh copies.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(CoroutineFindPickups());
        StartCoroutine(CoroutineFindFodders());
        StartCoroutine(CoroutineFindHitableProps());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Reset to Hard every frame, then lowered to the selected difficulty as soon as one
        // active, living, non-bot player is found.
        m_difficultyIndexPVP = (int)eDifficulty.Hard;

        if (SystemPlayers.HasInstance())
        {
            for (int index = 0; index < SystemPlayers.GetMaxPlayers(); index++)
            {
                PlayerData player = SystemPlayers.GetPlayer(index);
                if (player.IsActive && player.IsAlive && !player.IsBot)
                {
                    // This player is a living person, so the monster will match our difficulty
                    m_difficultyIndexPVP = m_difficultyIndex;
                    break;
                }
            }
        }

        // Debug shortcut: while Tab is held, Comma lowers and Period raises the difficulty,
        // bounded by Easy and Hard.
        if (SystemDebug.Enabled && Input.GetKey(KeyCode.Tab))
        {
            if (Input.GetKeyDown(KeyCode.Comma))
            {
                m_difficultyIndex = Mathf.Max(0, m_difficultyIndex - 1);
                InvokeChangeCallback();
                Debug.Log("Bot Difficulty: " + ((eDifficulty)m_difficultyIndex).ToString());
            }
            else if (Input.GetKeyDown(KeyCode.Period))
            {
                m_difficultyIndex = Mathf.Min((int)eDifficulty.Hard, m_difficultyIndex + 1);
                InvokeChangeCallback();
                Debug.Log("Bot Difficulty: " + ((eDifficulty)m_difficultyIndex).ToString());
            }
        }

        // OnRoomChange runs before m_currentRoom is updated, so during that call m_currentRoom
        // still holds the previous room.
        if (SystemLevel.HasInstance() && SystemLevel.GetCurrentRoom() != m_currentRoom)
        {
            OnRoomChange(SystemLevel.GetCurrentRoom());
            m_currentRoom = SystemLevel.GetCurrentRoom();
        }
    }

    void OnRoomChange(Room newRoom)
    {
        // Clears the safe nodes and every per-room list, so no targets from the old room survive
        // the switch.
        m_safeNodes.Clear();
        m_hitablePropsHero.Clear();
        m_hitablePropsMonster.Clear();
        m_actionablePropsHero.Clear();
        m_actionablePropsMonster.Clear();
        m_actionablePropsGhost.Clear();

        // With no room, the arrays are set to empty rather than null, while the boss and its bots
        // become null.
        if (newRoom == null)
        {
            m_spawners = new PropSpawner[0];
            m_statues = new PropMonsterStatue[0];
            m_traps = new BotTrap[0];
            m_boss = null;
            m_bossBots = null;
            return;
        }

        m_spawners = newRoom.transform.GetComponentsInChildren<PropSpawner>();
        m_statues = newRoom.transform.GetComponentsInChildren<PropMonsterStatue>();
        // The true argument includes inactive traps; spawners and statues are found only when
        // active.
        m_traps = newRoom.transform.GetComponentsInChildren<BotTrap>(true);
        // The boss and its bot parts are looked up only while an encounter is active.
        if (SystemLevel.GetBossEncounterActive())
        {
            m_boss = newRoom.GetComponentInChildren<Boss>();
            if (m_boss)
                m_bossBots = m_boss.GetComponentsInChildren<BotBoss>(true);
        }
        else
        {
            m_boss = null;
            m_bossBots = null;
        }
        
        // Unlike hitable props, actionable props are gathered once per room change and not
        // refreshed periodically.
        PropActionable[] actionableProps = newRoom.GetComponentsInChildren<PropActionable>();
        foreach (PropActionable actionable in actionableProps)
        {
            if (actionable.GetActivateForHero())
                m_actionablePropsHero.Add(actionable);
            if (actionable.GetActivateForMonster())
                m_actionablePropsMonster.Add(actionable);
            if (actionable.GetActivateForGhost())
                m_actionablePropsGhost.Add(actionable);
        }
    }

    IEnumerator CoroutineFindPickups()
    {
        // A new list object replaces any earlier one, so a reference fetched before a restart no
        // longer updates.
        m_ghostPickups = new List<Pickup>();
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));

            // While the camera is zoomed or there is no room, the list keeps whatever the last
            // pass left in it.
            if (SystemLevel.HasInstance() && m_currentRoom != null && !SystemLevel.GetCamera().GetZoomed())
            {
                // Refresh the targets list
                // - This is cheaper performance wise than the garbage generated by an actual t          argeting component
                Pickup[] pickups = SystemLevel.GetGhostPickupManager().GetGhostPickups();
                m_ghostPickups.Clear();

                for (int i = 0; i < pickups.Length; ++i)
                {
                    Pickup pickup = pickups[i];
                    Vector3 viewportPos = SystemLevel.GetCamera().GetComponent<Camera>().WorldToViewportPoint(pickup.transform.position);

                    // Keeps only pickups inside the ghost movement bounds in viewport space: x
                    // from 1 − HORIZ to HORIZ and y from 1 − BOTTOM to TOP; if HORIZ were 0.9, x
                    // would have to lie between 0.1 and 0.9.
                    if (viewportPos.x >= (1f - PlayerMovement.GHOST_CONSTRAINT_HORIZ) && viewportPos.x <= (PlayerMovement.GHOST_CONSTRAINT_HORIZ)
                        && viewportPos.y >= (1f - PlayerMovement.GHOST_CONSTRAINT_BOTTOM) && viewportPos.y <= (PlayerMovement.GHOST_CONSTRAINT_TOP))
                        m_ghostPickups.Add(pickup);
                }

            }
        }
    }

    IEnumerator CoroutineFindFodders()
    {
        // Doing this seems faster than setting up a find in the room & adding/removing individual fodders
        // This could break on crazy performance levels, so watch it for future refactoring
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
            if (SystemLevel.HasInstance())
            {
                // Rebuilt from scratch on each pass from all spawned monsters, skipping destroyed
                // entries.
                m_fodders.Clear();
                List<GameObject> monsters = SystemLevel.Get.GetMonstersSpawned();
                foreach (GameObject monster in monsters)
                {
                    if (monster != null)
                    {
                        PropFodder fodder = monster.GetComponent<PropFodder>();
                        // Strictly greater: a fodder with exactly 5 seconds is still excluded.
                        if (fodder != null && fodder.GetUninhabitedTime() > FODDER_INHABIT_MIN_TIME)
                            m_fodders.Add(fodder);
                    }
                }
                // Shuffled on each pass, so the list order carries no meaning for readers.
                m_fodders.Shuffle();
            }
        }
    }

    IEnumerator CoroutineFindHitableProps()
    {
        // Fresh lists replace the ones OnRoomChange also clears.
        m_hitablePropsHero = new List<PropHitable>();
        m_hitablePropsMonster = new List<PropHitable>();
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));

            if (SystemLevel.HasInstance() && m_currentRoom != null)
            {
                m_hitablePropsHero.Clear();
                m_hitablePropsMonster.Clear();

                // Scans the whole room hierarchy on each pass, finding only active props.
                PropHitable[] hitableProps = m_currentRoom.GetComponentsInChildren<PropHitable>();
                foreach (PropHitable prop in hitableProps)
                {
                    // Props whose Health is dead are skipped; props without Health are kept.
                    Health health = prop.GetComponent<Health>();
                    if (health != null && !health.IsAlive())
                        continue;

                    if (prop.GetShouldBotHeroTarget())
                        m_hitablePropsHero.Add(prop);
                    if (prop.GetShouldBotMonsterTarget())
                        m_hitablePropsMonster.Add(prop);
                }
            }
        }
    }
    
    public void Sync(SaveHelper save)
    {
        // Only the primary user's save holds bot settings, and values are clamped after each sync:
        // a stored count of 5 becomes 3, and a difficulty of −1 becomes Easy.
        if (save.IsPrimaryUser())
        {
            save.Sync(STR_SAVE_BOTCOUNT, ref m_numBots);
            // The cap of 3 ignores the current human count; the tighter 4 − humans limit is
            // applied later only if OnPlayerAssignmentChange runs.
            m_numBots = Mathf.Clamp(m_numBots, 0, 3);

            save.Sync(STR_SAVE_BOTDIFFICULTY, ref m_difficultyIndex);
            m_difficultyIndex = Mathf.Clamp(m_difficultyIndex, 0, (int)eDifficulty.Count - 1);
        }
    }

    public void PostSync(bool saved)
    {

    }

    void save()
    {

    }
    
    /// <summary>
    /// Falls back to Vector2.zero while no best node is chosen, for example while no hero object
    /// exists.
    /// </summary>
    public Vector2 GetSafePosition()
    {
        if (m_bestSafeNode != null)
            return m_bestSafeNode.m_pos;

        return Vector2.zero;
    }

    /// <summary>
    /// Shuffles the shared node list in place, then returns the first prioritised node in that
    /// random order, or otherwise the first node.
    /// </summary>
    public Vector2 GetRandomSafePosition()
    {
        m_safeNodes.Shuffle();
        if (m_safeNodes.Count <= 0)
            return Vector2.zero;

        // A node is prioritised when it has been safe for over 4 s and was created less than 1 s
        // ago; with a 0.02 s step, a node that inherits 3.99 s has 4.01 s after aging and 0.02 s
        // since its check, so it qualifies.
        SafeNode priorityNode = m_safeNodes.Find((safeNode) => { return safeNode.m_timeSafe > SAFENODE_PRIOTISE_TIME_MIN && safeNode.m_timeSinceCheck < SAFENODE_PRIOTISE_TIMESINCECHECK_MAX; });
        
        if (priorityNode != null)
            return priorityNode.m_pos;

        // Seriously, just return the first one
        // - (Is there a time when this would even happen?)
        return m_safeNodes[0].m_pos;
    }
    
    static readonly float SAFENODE_PRIOTISE_TIME_MIN = 4f;
    static readonly float SAFENODE_PRIOTISE_TIMESINCECHECK_MAX = 1f;
    /// <summary>
    /// Radius inside which a new sample absorbs older nodes; the squared form, 100, avoids square
    /// roots in distance tests.
    /// </summary>
    static readonly float SAFENODE_RADIUS = 10f;
    static readonly float SAFENODE_RADIUS_SQR = SAFENODE_RADIUS * SAFENODE_RADIUS;
    /// <summary>
    /// Nodes are merged, aged and chosen in FixedUpdate, removed by the safe-area trigger
    /// callbacks, and cleared on room change.
    /// </summary>
    List<SafeNode> m_safeNodes = new List<SafeNode>();

    /// <summary>
    /// Collision overload, so one handler serves both the trigger and the collision delegates.
    /// </summary>
    void OnSafeAreaColliderTriggerEnter(Collision collision)
    {
        OnSafeAreaColliderTriggerEnter(collision.collider);
    }

    void OnSafeAreaColliderTriggerEnter(Collider collider)
    {
        // Hits act around the collider's current position, which FixedUpdate last moved to the
        // newest sample.
        if (m_safeAreaCollider == null)
            return;

        bool killNode = false;

        // On layers 13 and 19 the spot becomes unsafe only if the owning DamageEffect, or else
        // StatusZone, has a source whose player is not the hero's player data.
        if (collider.gameObject.layer == 13 || collider.gameObject.layer == 19)
        {
            DamageEffect damageEffect = ExtentionMethods.GetComponentInParents<DamageEffect>(collider.gameObject);
            if (damageEffect)
            {
                // If a DamageEffect exists but has no source, killNode stays false and the
                // StatusZone fallback is not tried.
                if (damageEffect.GetSource() != null)
                    killNode = (damageEffect.GetSource().m_sourcePlayer != SystemLevel.GetHeroPlayerData());
            }
            else
            {
                StatusZone statusZone = ExtentionMethods.GetComponentInParents<StatusZone>(collider.gameObject);
                if (statusZone && statusZone.GetSource() != null)
                    killNode = (statusZone.GetSource().m_sourcePlayer != SystemLevel.GetHeroPlayerData());
            }
        
            if (killNode)
            {
                m_safeNodes.RemoveAll((node) => {
                    // Wide purge: 100 × 4 = 400 squared units, so nodes within 20 units of the
                    // collider are dropped.
                    return (node.m_pos - (Vector2)m_safeAreaCollider.transform.position).sqrMagnitude < SAFENODE_RADIUS_SQR * 4;
                });
            }
        }
        else if (collider.gameObject.layer == 9 || collider.gameObject.layer == 24 || collider.gameObject.layer == 4)
        {
            // Layers 9, 24 and 4 remove only nearby nodes: 100 × 0.1 = 10 squared units, a radius
            // of about 3.16.
            m_safeNodes.RemoveAll((node) => {
                return (node.m_pos - (Vector2)m_safeAreaCollider.transform.position).sqrMagnitude < SAFENODE_RADIUS_SQR * 0.1f;
            });
        }
    }

    GameObject m_safeAreaCollider = null;
    /// <summary>
    /// Cached choice, recomputed only after this node leaves the list, not on every step.
    /// </summary>
    SafeNode m_bestSafeNode = null;
    /// <summary>
    /// Each physics step samples one point, merges it with nearby nodes, ages all nodes, and picks
    /// a new best node if the old one is gone.
    /// </summary>
    void FixedUpdate()
    {
        if (SystemLevel.HasInstance())
        {
            if (m_safeAreaCollider == null)
            {
                // The collider is spawned from the pool on the first step with a level, and its
                // callbacks are wired once at that point.
                m_safeAreaCollider = ExtentionsMethodsPool.Spawn(m_safeAreaColliderPrefab);
                if (m_safeAreaCollider == null)
                    return;

                TriggerCallback[] triggerCallbacks = m_safeAreaCollider.GetComponentsInChildren<TriggerCallback>();
                foreach (TriggerCallback triggerCallback in triggerCallbacks)
                {
                    triggerCallback.SetDelegateOnTriggerEnter(OnSafeAreaColliderTriggerEnter);
                    triggerCallback.SetDelegateOnCollisionEnter(OnSafeAreaColliderTriggerEnter);
                }
            }

            Room room = SystemLevel.GetCurrentRoom();
            if (room == null)
                return;

            // - Find a new viable position
            Vector2 newPos = Vector2.zero;
            // Up to 21 random viewport points are tried, with i running from 0 to 20; if none lies
            // inside the room, this step adds no node.
            for (int i = 0; true; i++)
            {
                newPos = SystemLevel.GetCamera().GetComponent<Camera>().ViewportToWorldPoint(new Vector3(Random.value, Random.value, 0));
                if (room.IsPointInRoom(newPos))
                    break;

                // Well we're trying to return if we end up in a position outside of the room
                // If you ever set up the camera at an angle this will need further consideration to new positions
                if (i >= 20)
                    return;
            }

            // - Move the collider to the new position
            m_safeAreaCollider.transform.position = newPos;

            // - Remove nodes we're inside
            float newTimeSafe = 0;
            // Runs backwards so RemoveAt does not skip the element that shifts into the freed
            // index.
            for (int i = m_safeNodes.Count - 1; i >= 0; i--)
            {
                SafeNode oldNode = m_safeNodes[i];
                // Nodes within radius 10 are absorbed, and the new node keeps the largest
                // m_timeSafe among them, so a spot's safe time survives resampling.
                if ((oldNode.m_pos - newPos).sqrMagnitude < SAFENODE_RADIUS_SQR)
                {
                    if (oldNode.m_timeSafe > newTimeSafe)
                        newTimeSafe = oldNode.m_timeSafe;

                    m_safeNodes.RemoveAt(i);
                }
            }

            m_safeNodes.Add(new SafeNode() { m_pos = newPos, m_timeSafe = newTimeSafe });
            // If the best node was just absorbed, or was removed earlier by a trigger, clear it so
            // a new one is chosen below.
            if (!m_safeNodes.Exists((node) => { return node == m_bestSafeNode; }))
                m_bestSafeNode = null;

            // - Increment all node times
            foreach (SafeNode node in m_safeNodes)
            {
                // The new node is aged too, so it starts one fixed step old.
                node.m_timeSafe += Time.fixedDeltaTime;
                node.m_timeSinceCheck += Time.fixedDeltaTime;
            }

            // - Find the best node
            if (m_bestSafeNode == null)
            {
                if (SystemLevel.GetHeroObject() == null)
                    return;

                Vector2 heroPos = SystemLevel.GetHeroObject().transform.position;

                bool bestPrioritised = false;
                // −1 marks that no distance has been recorded yet; squared distances are never
                // negative, so it cannot match a real value.
                float bestDistSqr = -1;
                foreach (SafeNode node in m_safeNodes)
                {
                    bool thisPrioritised = node.m_timeSafe > SAFENODE_PRIOTISE_TIME_MIN && node.m_timeSinceCheck < SAFENODE_PRIOTISE_TIMESINCECHECK_MAX;
                    float thisDistSqr = (node.m_pos - heroPos).sqrMagnitude;

                    // A prioritised node beats an unprioritised one outright, and within the same
                    // class the node nearest the hero wins; a prioritised node 30 units away beats
                    // an unprioritised one 5 units away, and on an exact tie the earlier node
                    // stays.
                    if (m_bestSafeNode == null ||
                        (thisPrioritised && !bestPrioritised) ||
                        (thisPrioritised == bestPrioritised && (bestDistSqr == -1 || thisDistSqr < bestDistSqr)))
                    {
                        m_bestSafeNode = node;
                        bestPrioritised = thisPrioritised;
                        bestDistSqr = thisDistSqr;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Editor view: white for prioritised nodes, grey for the others, green for the current best
    /// node.
    /// </summary>
    void OnDrawGizmos()
    {
        foreach (SafeNode node in m_safeNodes)
        {
            bool isPrioritised = node.m_timeSafe > SAFENODE_PRIOTISE_TIME_MIN && node.m_timeSinceCheck < SAFENODE_PRIOTISE_TIMESINCECHECK_MAX;
            Gizmos.color = isPrioritised ? Color.white : Color.grey;

            Gizmos.DrawWireSphere(node.m_pos.WithZ(0), SAFENODE_RADIUS);
            // The best node is redrawn on every loop pass, and only when at least one node exists.
            if (m_bestSafeNode != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawWireSphere(m_bestSafeNode.m_pos.WithZ(0), SAFENODE_RADIUS);
            }
        }
    }
}
