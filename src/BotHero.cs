/*
 * Drives a computer-controlled hero by turning game state into joystick and button inputs on its
 * bot data. Each frame it runs behaviours in a fixed priority list, and the first one that reports
 * acting claims the frame. Behaviours ask for movement through SeekPathTarget, which only records
 * a target and sets flags. Two coroutines started in OnEnable poll those flags and leave a unit
 * direction in m_pathDirection, which Run and RunSmooth bend around walls, damage and projectiles.
 * A pause timer with a bitmask of exempt behaviours lets one behaviour hold control, and a panic
 * timer escalates when the hero stops making progress.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Reads inherited state such as m_player, m_data, m_botData, m_attacks, m_currentRoom and
/// m_transform. Update returns early while the player or its data is missing, and most methods
/// below assume those checks have already passed.
/// </summary>
public class BotHero : Bot
{
    /// <summary>
    /// Data available in inspector
    /// </summary>
    [Serializable]
    public class Attack
    {
        public float m_rangeRetreat = 0f;
        public float m_rangeInner = 0f;
        public float m_rangeOuter = 0f;
        public bool m_retreatWhileAttacking = false;
    }

    /// <summary>
    /// Near and far ray lengths passed to the wall-avoidance check whenever Run or RunSmooth
    /// steers. UpdateRetreat halves both, to 2.5 and 15, for its sideways circling, so the bot can
    /// pass closer to obstacles while it circles.
    /// </summary>
    private static readonly float WALL_AVOID_DIST_MIN = 5f;
    private static readonly float WALL_AVOID_DIST_MAX = 30f;
    /// <summary>
    /// Random delay range used by PressInputWithFrequency for attack presses. The field is readonly
    /// but the object it holds is not, so each Randomise call after a started attack re-rolls the
    /// delay shared by every BotHero instance.
    /// </summary>
    private static readonly MinMaxRange BUTTON_PRESS_TIMER = new MinMaxRange(0.125f, 0.3f);

    /// <summary>
    /// Flat distance under which UpdateRetreat backs off whatever the attack's own ranges are,
    /// still capped by SystemBot.DataPVP.m_rangeRetreatMax. A target 30 units away is retreated
    /// from even when the attack's inner range is 10.
    /// </summary>
    private static readonly float TARGET_ATTACK_RANGE_TEMP = 40f;

    /// <summary>
    /// These radii are compared with squared distances. The teleporter is used within 6 units, a
    /// purchasable within 3, the slow final approach to a purchasable starts inside 10 units, and
    /// the portal is entered within 5.
    /// </summary>
    private static readonly float ACTION_RADIUS_STORE_TELEPORTER = 36f;
    private static readonly float ACTION_RADIUS_PURCHASABLE = 9f;
    private static readonly float ACTION_RADIUS_PURCHASABLE_CLOSE = 100f;
    private static readonly float ACTION_RADIUS_PORTAL = 25f;
    /// <summary>
    /// Added to an item's position to get the spot the bot stands on, 12 units below the item,
    /// before it presses Action to buy it.
    /// </summary>
    private static readonly Vector2 TARGET_OFFSET_PURCHASABLE = new Vector2(0f, -12.0f);
    
    /// <summary>
    /// Bomb chase tuning for UpdateBossFightKourok. The bot aims 10 units behind the bomb on the
    /// bomb's line to its target. It strikes only from within 90 degrees of that line and within 10
    /// units sideways of it.
    /// </summary>
    private static readonly float BOMB_TARGET_OFFSET = 10f;
    private static readonly float BOMB_BOSS_TARGET_ANGLE = 90f;
    private static readonly float BOMB_TANGENT_MAX_DIST = 10f;

    /// <summary>
    /// Offset from the boss's vulnerable point to the spot that is both pathed to and targeted.
    /// BOSS_NONVULNERABLE_ATTACKRANGE is the outer attack range the bot must exceed before it pokes
    /// at a boss that is attackable but not vulnerable.
    /// </summary>
    private static readonly Vector2 TARGET_OFFSET_BOSS_WEAKPOINT = new Vector2(5f, -10f);
    private static readonly float BOSS_NONVULNERABLE_ATTACKRANGE = 99.0f;

    /// <summary>
    /// m_retreatTime is clamped to three times this value. TryAttack stops honouring a retreat once
    /// the accumulated retreat time passes one second, so a bot pinned inside its retreat range
    /// eventually fights back.
    /// </summary>
    private static readonly float RETREAT_TIME_MAX = 1f;
    /// <summary>
    /// Each idle wander target is kept for 0.5 to 2 seconds. ACTION_RADIUS_IDLE is already squared,
    /// so 100 means a target counts as reached within 10 units. UpdateEscapeDamage reuses it to
    /// decide when a safe area has been reached.
    /// </summary>
    private static readonly MinMaxRange IDLE_RUN_TIME = new MinMaxRange(0.5f, 2f);
    private static readonly float ACTION_RADIUS_IDLE = 10 * 10; // @ NOTE: Sqr radius

    /// <summary>
    /// The bot must move PANIC_RADIUS from its panic anchor to count as making progress; Update
    /// scales it by the hero speed modifier and the input multiplier. PANIC_TIME is the unit of the
    /// escalation steps in Update, which fall at 0.5, 1.5, 2 and 4 seconds. ALLOW_PANIC_TIME keeps
    /// panic tracking alive that long after the last request. It is also how long the hero may stay
    /// outside the Run state before tracking stops.
    /// </summary>
    public static readonly float PANIC_RADIUS = 20f;
    public static readonly float PANIC_TIME = 0.5f;
    private static readonly float ALLOW_PANIC_TIME = 0.1f;

    /// <summary>
    /// Ray parameters for ordinary obstacle avoidance. The retreat variants below use wider ray
    /// angles and a 120 degree correction, so a fleeing bot turns harder away from whatever blocks
    /// it.
    /// </summary>
    private static readonly float AVOID_OBJS_RADIUS_MIN = 6f;
    private static readonly float AVOID_OBJS_RADIUS_MAX = 12f;
    private static readonly float AVOID_OBJS_RAY_ANGLE = 15f;
    private static readonly float AVOID_OBJS_ANGLE_CORRECT = 45f;

    private static readonly float AVOID_OBJS_RETREAT_RAY_ANGLE = 30f;
    private static readonly float AVOID_OBJS_RETREAT_ANGLE_CORRECT = 120f;

    /// <summary>
    /// Body-damage avoidance rays start above the feet by up to this offset. The offset depends on
    /// how steeply the heading points up, so upward runs test body height rather than the floor.
    /// </summary>
    private static readonly float AVOID_DAMAGE_RAY_OFFSET_Y_MAX = 20f; // @ NOTE: just below a players head
    private static readonly float AVOID_DAMAGE_RADIUS_MIN = 10f;
    private static readonly float AVOID_DAMAGE_RADIUS_MAX = 25f;
    private static readonly float AVOID_DAMAGE_RAY_ANGLE = 20f;
    private static readonly float AVOID_DAMAGE_CORRECTION_ANGLE = 120f;

    /// <summary>
    /// Tighter rays for damage on layer 19, which the projectile code treats as shadows. In the
    /// defensive loop these are checked before the body-damage rays.
    /// </summary>
    private static readonly float AVOID_DAMAGE_SHADOW_RADIUS_MIN = 6f;
    private static readonly float AVOID_DAMAGE_SHADOW_RADIUS_MAX = 12f;
    private static readonly float AVOID_DAMAGE_SHADOW_RAY_ANGLE = 20f;
    private static readonly float AVOID_DAMAGE_SHADOW_CORRECTION_ANGLE = 95f;

    /// <summary>
    /// Projectiles are projected 0.5 seconds ahead. The avoid radius adds 10 units around the body,
    /// or 4 around a shadow, to the projectile's own bot avoid radius.
    /// </summary>
    private static readonly float PROJECTILE_PROJECT_TIME = 0.5f;
    private static readonly float PROJECTILE_AVOID_RAD_BODY = 10f;
    private static readonly float PROJECTILE_AVOID_RAD_SHADOW = 4f;

    private static readonly Vector2 PLAYER_HITABLE_OFFSET = new Vector2(0f, 10f);

    /// <summary>
    /// Bit masks for physics raycasts: layer 9 for walls, and layers 14 and 25 for damageable
    /// things. GetAttackInRange checks hits on 14 and 25 for shield-like nullifiers.
    /// </summary>
    private static readonly int LAYER_LINEOFSIGHT_WALL = 1 << 9;
    private static readonly int LAYER_LINEOFSIGHT_DAMAGABLE = 1 << 14 | 1 << 25;

    /// <summary>
    /// Inside this distance a pickup is approached straight along the path direction with
    /// acceleration only. This skips the wall and damage steering that RunSmooth applies.
    /// </summary>
    private static readonly float PICKUP_DIRECT_MOVE_RADIUS = 15f;

    /// <summary>
    /// Each value is used as a bit index in m_pauseExceptions, so ShouldUpdate can let a listed
    /// behaviour run during a pause. Declaration order is not the order Update tries them in;
    /// Tutorial and HeroBattle are tried first.
    /// </summary>
    private enum eUpdateActions
    {
        EscapeDamage,
        EnterRoom,
        GetPickups,
        UseActionableProp,
        EnemyEncounter,
        BossFight,

        BreakLocks,
        UseStoreTeleporter,
        UseStore,
        Explore,
        IdleMovement,

        HeroBattle,

        Tutorial,
    };

    /// <summary>
    /// First-target shortcut. After a kill, or while there is no target, the next target change
    /// waits only targetChangeTime times this value; for example 2 seconds times 0.125 gives 0.25
    /// seconds.
    /// </summary>
    [SerializeField] float m_targetChangeFirstMult = 0.125f;
    /// <summary>
    /// Durations of the alternating aggressive and defensive phases. UpdateAgressionState
    /// multiplies each by the matching SystemBot.DataPVP multiplier when it flips the phase.
    /// </summary>
    [SerializeField] MinMaxRange m_agressiveTime = new MinMaxRange(2f, 3f);
    [SerializeField] MinMaxRange m_defensiveTime = new MinMaxRange(0.5f, 1.5f);

    float m_targetChangeTimer = 0f;

    /// <summary>
    /// m_pathTarget is where SeekPathTarget wants to go. UpdatePath writes a unit direction toward
    /// the next waypoint into m_pathDirection, zeroed within 1 unit, and the waypoint distance into
    /// m_pathDistance. Update clears both request flags every frame and SeekPathTarget sets them.
    /// Coroutine ticks resume after Update, so they recompute only while some behaviour asked for a
    /// path this frame. m_pathfinderLock stops both coroutines working at once.
    /// </summary>
    Vector2 m_pathDirection = Vector2.zero;
    Vector2 m_pathTarget = Vector2.zero;
    bool m_pathfinderLock = false;
    bool m_updatePathFinder = false;
    bool m_updatePath = false;
    bool m_updatePathPanicTarget = false;
    float m_pathDistance = 0f;

    /// <summary>
    /// Last intended heading before steering corrections. The dodge-through-damage branch of
    /// UpdateEscapeDamage reuses it.
    /// </summary>
    Vector2 m_directionHeaded = Vector2.zero;

    /// <summary>
    /// Per-room caches. Locks and pickups are taken in OnRoomChange, and CoroutineFindRoomObjects
    /// refreshes pickups and the store teleporter every 0.15 seconds.
    /// </summary>
    PropDoorLock[] m_locks = null;
    Pickup[] m_pickups = null;
    Prop m_storeTeleporter = null;
    System.Collections.Generic.List<PropPurchasable> m_purchasables = null;
    BossDoor m_bossDoor = null;
    Boss m_boss = null;
    BossTentacleBlobBomb m_bossBomb = null;
    /// <summary>
    /// Combat pacing. m_aggressive flips whenever m_agressionTimer runs out. TryAttack sets
    /// m_retreating, and the end of Update folds it into m_retreatTime. m_attackDelayTimer
    /// throttles normal attacks after each started attack.
    /// </summary>
    bool m_aggressive = true;
    bool m_retreating = false;
    float m_retreatTime = 0f;
    float m_agressionTimer = 0f;
    float m_attackDelayTimer = 0f;
    /// <summary>
    /// Pause state read by ShouldUpdate. While m_pauseTime is positive, only actions whose bit is
    /// set in m_pauseExceptions run.
    /// </summary>
    float m_pauseTime = 0f;
    BitMask m_pauseExceptions = new BitMask();
    /// <summary>
    /// Set by FixedUpdate and cleared at the end of a full Update. UpdateEscapeDamage uses it to
    /// decrement m_inDamageCollision at physics-step rate rather than per frame.
    /// </summary>
    bool m_fixedUpdate = false;
    PropPurchasable m_nextPurchasable = null;
    bool m_mapBuildingComplete = false;
    /// <summary>
    /// Gold plus gold for favour as seen on the last frame; any change triggers
    /// CalculateNextStoreItemToBuy.
    /// </summary>
    float m_goldCached = 0f;
    
    /// <summary>
    /// UpdateExplore tries the boss only after more than this much gold has been spent overall. It
    /// also needs more than m_tryBossAgainMinGoldSpent spent since the last attempt that
    /// UpdateBossFight recorded.
    /// </summary>
    [SerializeField]
    float m_tryBossMinGoldSpent = 250f;

    [SerializeField]
    float m_tryBossAgainMinGoldSpent = 50f;

    /// <summary>
    /// UpdateEnterRoom runs while m_enterRoomThinkTimer is at most m_enterRoomThinkTime.
    /// OnRoomChange zeroes the timer and picks the duration.
    /// </summary>
    float m_enterRoomThinkTime = 0f;
    float m_enterRoomThinkTimer = 0f;

    /// <summary>
    /// Nearest escape found in the current physics window: the distance and direction out of the
    /// closest damage area or projectile path. Each report sets the counter to 2. When the counter
    /// runs out, these reset to MaxValue and zero, so the next report always wins.
    /// </summary>
    float m_escapeDamageDist = float.MaxValue;
    Vector2 m_escapeDamageDirection = Vector2.zero;
    int m_inDamageCollision = 0;

    [HideInInspector]
    public string m_debugString;

    /// <summary>
    /// Powerup usage style copied in by SetPowerupData; each flag enables the Alt press in one
    /// situation. m_powerupUseTimer, reset by ResetPowerupUseTimer, spaces those presses out.
    /// </summary>
    bool m_powerupMoveToUse = false;
    bool m_powerupUseLikeSpecial = false;
    bool m_powerupUseDefensivly = false;
    bool m_powerupUseDodgeThroughDamage = false;
    bool m_powerupUseOnRetreat = false;
    bool m_powerupUseToGetToEnemy = false;
    float m_powerupUseTimer = 0f;
    MinMaxRange m_powerupExtraCooldown = new MinMaxRange();

    float m_idleRunTimer = 0f;
    Vector2 m_idleRunPos = Vector2.zero;

    [HideInInspector]
    public float m_panicTimer = 0f;
    /// <summary>
    /// Stuck detection. m_panicPosition is the anchor the bot must leave by m_panicRadius,
    /// m_panicTimer counts time without doing so, and m_panicTarget is where it is trying to go.
    /// m_pausePanicTimer suspends accumulation after a dodge or an idle escalation.
    /// m_noAvoidanceTime switches off wall steering for a second after panic triggers.
    /// </summary>
    float m_pausePanicTimer = 0f;
    int m_panicDodgeAttempts = 0;
    int m_panicIdleAttmempts = 0;
    [HideInInspector]
    public Vector2 m_panicPosition = Vector2.zero;
	Vector2 m_panicTarget = Vector2.zero;
    [HideInInspector]
    public float m_panicRadius = PANIC_RADIUS;
    bool m_allowPanic = false;
    float m_allowPanicTimer = 0f;
    float m_noAvoidanceTime = 1f;

    /// <summary>
    /// Two-step use flag. The first arrival at a prop or purchasable sets it and pauses; the next
    /// call presses Action and clears it.
    /// </summary>
    bool m_usingProp = false;
    GameObject m_lastTargetPickup = null;

    /// <summary>
    /// Time spent failing to escape damage. Above 0.2 seconds, UpdateEscapeDamage paths to the
    /// global safe position instead.
    /// </summary>
    float m_timeUnableToEscapeDamage = 0f;
    bool m_usingPurchsable = false;

    /// <summary>
    /// Toggle timer for poking a non-vulnerable Kourok boss from range; short aggressive windows
    /// alternate with waits.
    /// </summary>
    float m_nonVulnerableAttackTimer = 0f;
    bool m_nonVulnerableAgressive = false;


    /// <summary>
    /// Only stores the flags. They take effect when combat, retreat and damage escape next decide
    /// whether to press Alt.
    /// </summary>
    public void SetPowerupData(MinMaxRange extraCooldown, bool moveToUse, bool useLikeSpecial, bool useDefensivly, bool useOnRetreat, bool useToGetToEnemy, bool useToDodgeThroughDamage)
    {
        m_powerupExtraCooldown = extraCooldown;
        m_powerupMoveToUse = moveToUse;
        m_powerupUseLikeSpecial = useLikeSpecial;
        m_powerupUseDefensivly = useDefensivly;
        m_powerupUseDodgeThroughDamage = useToDodgeThroughDamage;
        m_powerupUseOnRetreat = useOnRetreat;
        m_powerupUseToGetToEnemy = useToGetToEnemy;
    }

    // @ NOTE: Stored inside an attack
    public float GetAttackRadiusInner()
    {
        // Each getter reads a range from the player's next attack data and returns 0 when there is
        // none; the special variants read the special attack from m_attacks instead. A retreat
        // radius of 0 makes every candidate pass the retreat test in CalculateCombatTarget.
        if (GetNextAttackData() != null)
        {
            return GetNextAttackData().m_rangeInner;
        }

        return 0f;
    }

    public float GetAttackRadiusOuter()
    {
        if (GetNextAttackData() != null)
        {
            return GetNextAttackData().m_rangeOuter;
        }

        return 0f;
    }

    public float GetAttackRadiusRetreat()
    {
        if (GetNextAttackData() != null)
        {
            return GetNextAttackData().m_rangeRetreat;
        }

        return 0f;
    }

    // @ NOTE: Stored inside an attack
    public float GetSpecialAttackRadiusInner()
    {
        if (GetSpecialAttackData() != null)
        {
            return GetSpecialAttackData().m_rangeInner;
        }

        return 0f;
    }

    public float GetSpecialAttackRadiusOuter()
    {
        if (GetSpecialAttackData() != null)
        {
            return GetSpecialAttackData().m_rangeOuter;
        }

        return 0f;
    }

    public float GetSpecialAttackRadiusRetreat()
    {
        if (GetSpecialAttackData() != null)
        {
            return GetSpecialAttackData().m_rangeRetreat;
        }

        return 0f;
    }

    /// <summary>
    /// The bot starts aggressive, because m_aggressive is initialised true. It stays aggressive
    /// until this timer, counted down only during combat updates, runs out. With the defaults that
    /// is a random share of 1.5 seconds, and a quarter of that in hero battles.
    /// </summary>
    void Start()
    {
        base.Start();

        m_agressionTimer = (UnityEngine.Random.value * m_defensiveTime.Max);
        if (SystemLevel.GetHeroBattleActive() == true)
        {
            m_agressionTimer *= 0.25f;
        }

        m_enterRoomThinkTimer = float.MaxValue; // Start paused so start inputs work right, enter room won't

        // Needs the map generator's powerup room data to exist when Start runs. The
        // CalculateNextStoreItemToBuy call at the end depends on m_purchasables being filled here.
        SetPurchasables();
	}

    /// <summary>
    /// The three loops run on their own intervals, independent of Update, and are started again on
    /// every enable.
    /// </summary>
    void OnEnable()
    {
        base.OnEnable();

        // Synchronise co-routine resumes
        StartCoroutine(CoroutineUpdatePathfinder());
        StartCoroutine(CoroutineUpdatePath());

        StartCoroutine(CoroutineFindRoomObjects());
    }

    /// <summary>
    /// Builds this bot's shopping list. Null entries are dropped, then items the bot should not buy
    /// or that are forbidden or owned. A random cull then keeps about 70 percent of weapons and
    /// half of the spells and other items. Walking backwards keeps indices valid after RemoveAt.
    /// With four weapons and two spells, the bot keeps 2.8 weapons and one spell on average, so
    /// different bots favour different items.
    /// </summary>
    void SetPurchasables()
    {
        m_purchasables = SystemLevel.MapGenerator.GetPowerupRoomData().GetPurchasableProps().FindAll(item => { return item != null;});

        for (int itemIndex = m_purchasables.Count - 1; itemIndex >= 0; --itemIndex)
        {
            PropPurchasable purchasable = m_purchasables[itemIndex];
            if (purchasable.GetShouldBotPurchase() == false|| purchasable.GetForbiddenOrOwned())
            {
                m_purchasables.RemoveAt(itemIndex);
                continue;
            }

            if (purchasable.GetPurchasableType() == ePurchasableType.Weapon)
            {
                if (UnityEngine.Random.value < 0.3f)
                {
                    m_purchasables.RemoveAt(itemIndex);
                    continue;
                }
            }
            else if (purchasable.GetPurchasableType() == ePurchasableType.Spell)
            {
                if (UnityEngine.Random.value < 0.5f)
                {
                    m_purchasables.RemoveAt(itemIndex);
                    continue;
                }
            }
            else
            {
                if (UnityEngine.Random.value < 0.5f)
                {
                    m_purchasables.RemoveAt(itemIndex);
                    continue;
                }
            }
        }

        CalculateNextStoreItemToBuy();
    }

    void FixedUpdate()
    {
        // Records that a physics step ran before the next Update. It also wakes the rigidbody
        // whenever it is found sleeping.
        m_fixedUpdate = true;

        // Frozen/stunned souls will sleep
        if ((GetComponent<Rigidbody>() != null) && GetComponent<Rigidbody>().IsSleeping() == true)
        {
            GetComponent<Rigidbody>().WakeUp();
        }
    }

    void Update()
    {
        base.Update();

        if (enabled == false)
            return;
        
        if (m_player == null)
        {
            // Player has disconnected
            return;
        }

        if (m_data == null || m_data.BotData == null)
        {
            // Player probably disconnected
           return;
        }

        if (SystemLevel.GetHeroPlayerData().IsActive == false)
        {
            return;
        }

        if (m_botData == null)
        {
            // A missing bot data object is treated as a hard error. The disconnection cases above
            // just skip the frame.
            throw new Exception("BotHero: m_botData null");
        }

        if (m_player.GetPlayerData() == null)
        {
            if (SystemDebug.ErrorsEnabled == true)
            {
                Debug.LogError("Bot hero m_player.GetPlayerData() is null");
            }
            return;
        }

        // Check for building complete once and then stop polling
        if (m_mapBuildingComplete == false && Singleton<SystemLevel>.Get.GetMapBuildingComplete() == true)
        {
            m_mapBuildingComplete = true;
            CalculateNextStoreItemToBuy();
        }

        // Check for changes in gold and update
        float goldCurrent = m_data.GameData.Gold + m_player.GetPlayerData().GetGoldForFavour();
        if (m_goldCached != goldCurrent)
        {
            CalculateNextStoreItemToBuy();

            m_goldCached = goldCurrent;
        }

        // Cleared every frame so the path coroutines only act on requests made by this frame's
        // behaviour.
        m_updatePath = false;
        m_updatePathFinder = false;

        // The pause counts down continuously; ShouldUpdate treats any negative value as unpaused.
        m_pauseTime -= Time.deltaTime;

        bool updated = false;

        // Priority chain: once a behaviour returns true, ShouldUpdate blocks every later one this
        // frame. Pickups appear twice: first within 40 units with a damage-free line, before
        // combat, then within 120 units without that check, after combat.
        if (ShouldUpdate(updated, eUpdateActions.Tutorial) == true && UpdateTutorial() == true)
        {
            updated = true;
        }

        if (ShouldUpdate(updated, eUpdateActions.HeroBattle) == true && UpdateHeroBattle() == true)
        {
            updated = true;
        }

        if (ShouldUpdate(updated, eUpdateActions.EscapeDamage) == true && UpdateEscapeDamage() == true)
        {
            updated = true;
        }

        if (ShouldUpdate(updated, eUpdateActions.EnterRoom) == true && UpdateEnterRoom() == true)
        {
            updated = true;
        }

        if ((ShouldUpdate(updated, eUpdateActions.GetPickups) == true) && (UpdateGetPickups(40f, true) == true))
        {
            updated = true;
        }

        if (ShouldUpdate(updated, eUpdateActions.BossFight) == true && UpdateBossFight() == true)
        {
            updated = true;
        }

        if (ShouldUpdate(updated, eUpdateActions.EnemyEncounter) == true && UpdateEnemyEncounter() == true)
        {
            updated = true;
        }

        if ((ShouldUpdate(updated, eUpdateActions.GetPickups) == true) && (UpdateGetPickups(120f, false) == true))
        {
            updated = true;
        }

        if (ShouldUpdate(updated, eUpdateActions.BreakLocks) == true && UpdateBreakLocks() == true)
        {
            updated = true;
        }

        if (ShouldUpdate(updated, eUpdateActions.UseStoreTeleporter) == true && UpdateUseStoreTeleporter() == true)
        {
            updated = true;
        }

        if (ShouldUpdate(updated, eUpdateActions.UseStore) == true && UpdateUseStore() == true)
        {
            updated = true;
        }

        if (ShouldUpdate(updated, eUpdateActions.Explore) == true && UpdateExplore() == true)
        {
            updated = true;
        }

        if (ShouldUpdate(updated, eUpdateActions.IdleMovement) == true && UpdateIdle() == true)
        {
            updated = true;
        }
        
        // No behaviour claimed the frame, so the stick eases back to zero.
        if (updated == false)
        {
            m_pathDirection = Vector2.zero;
            m_botData.AccelInputJoystick(Vector2.zero, Bot.ACCEL_JOYSTICK_FAST);
        }

        // m_retreatTime rises while TryAttack asked to retreat this frame and falls while the bot
        // is otherwise aggressive; it is clamped to 0 to 3 seconds. For example, 1.2 seconds of
        // retreating pushes it past RETREAT_TIME_MAX. TryAttack then attacks even from inside the
        // retreat range until aggressive frames bring the time back down.
        if (m_retreating == true)
        {
            m_retreatTime += Time.deltaTime;
        }
        else if (GetAggressive() == true)
        {
            m_retreatTime -= Time.deltaTime;
        }

        m_retreatTime = Mathf.Clamp(m_retreatTime, 0f, RETREAT_TIME_MAX * 3f);

        m_retreating = false;

		// check panic
        m_pausePanicTimer -= Time.deltaTime;
        // While m_pausePanicTimer is positive after a dodge or idle escalation, panic stays
        // allowed but its timer does not grow. This gives the escape action time to work.
        bool allowPanicThisFrame = m_pausePanicTimer > 0f;
        if (allowPanicThisFrame == true)
        {
            m_allowPanic = true;
        }
        // Panic is suppressed once the hero has been in any state other than Run for more than 0.1
        // seconds.
        if ((m_player == null) || ((m_player.GetState() != Player.ePlayerState.Run) && (m_player.GetStateTime() > ALLOW_PANIC_TIME) && (allowPanicThisFrame == false)))
        {
            m_allowPanic = false;
        }
        // m_allowPanicTimer keeps the check below active for 0.1 seconds after the last frame that
        // allowed panic. This bridges frames where no behaviour requested it.
        if (m_allowPanic == true)
        {
            m_allowPanicTimer = ALLOW_PANIC_TIME;
        }

		if (m_allowPanicTimer > 0f)
		{
			// The progress radius scales with hero speed, so a faster hero must cover more ground
			// in the same time to avoid counting as stuck.
			m_panicRadius = m_data.GameData.Modify(PlayerModifier.eType.HeroSpeed, PANIC_RADIUS) * m_move.GetInputMultiplier();
			Vector2 panicDelta = m_panicPosition - (Vector2)m_transform.position;
			float panicDist = Utils.NormalizeMag(ref panicDelta);

			// During the suspension window the anchor follows the hero. Otherwise, leaving the
			// radius resets the anchor, timer and attempt counters. Only staying inside the radius
			// for more than PANIC_TIME escalates.
			if (allowPanicThisFrame == true)
			{
				// don't reset panic timer
				m_panicPosition = m_transform.position;
			}
			else if (panicDist > m_panicRadius)
			{
				m_panicPosition = m_transform.position;
				m_panicTimer = 0f;
				m_panicDodgeAttempts = 0;
				m_panicIdleAttmempts = 0;
			}

            if (allowPanicThisFrame == false)
            {
                m_panicTimer += Time.deltaTime;
            }

			// First step, after 0.5 seconds stuck: look 6 units toward the panic target on the
			// damageable layers. If a hitable prop blocks the way, the bot dashes with Alt on the
			// first two attempts when the defensive powerup is ready, and otherwise attacks the
			// prop. Either way accumulation is suspended for 0.6 seconds. Panic also switches off
			// wall steering for a second.
			if ((m_panicTimer > PANIC_TIME) && (allowPanicThisFrame == false))
			{
				Vector2 panicDir = (m_panicTarget - (Vector2)m_transform.position).normalized;
                m_noAvoidanceTime = 1f;   // 1 second of run
                RaycastHit[] hitInfos = Physics.RaycastAll(m_transform.position, panicDir, 6f, LAYER_LINEOFSIGHT_DAMAGABLE);
				for (int i = 0; i < hitInfos.Length; ++i)
				{
					if (hitInfos[i].collider != null && hitInfos[i].collider.gameObject != null && hitInfos[i].collider.gameObject.GetComponentInParents<PropHitable>())
					{
						if (m_panicDodgeAttempts < 2 && m_powerupUseDefensivly == true && m_player.GetSpecialReady() == true)
						{
							m_botData.SetInputJoystick(panicDir);
							m_botData.PressInputWithFrequency(eInput.Alt, BUTTON_PRESS_TIMER);
							m_pausePanicTimer = 0.6f;
							m_panicDodgeAttempts++;
						}
						else
						{
							m_botData.SetInputJoystick(panicDir);
							m_botData.PressInputWithFrequency(eInput.Action, BUTTON_PRESS_TIMER);
							m_pausePanicTimer = 0.6f;
						}
						break;
					}
				}

				// After 1.5 seconds: the first time, everything except idle wandering is paused
				// for 2 seconds, with a 3 second suspension. The second time, pickups, actionable
				// props and the store teleporter are paused for 8 seconds while everything else
				// continues.
				if (m_panicTimer > PANIC_TIME * 3f)
				{
					if (m_panicIdleAttmempts == 0)
					{
						m_panicIdleAttmempts++;
						PauseHeroWithExceptions(2f, eUpdateActions.IdleMovement);
						m_pausePanicTimer = 3f;
					}
					else if (m_panicIdleAttmempts == 1)
					{
						m_panicIdleAttmempts++;
						PauseHeroActions(8f, eUpdateActions.GetPickups, eUpdateActions.UseActionableProp, eUpdateActions.UseStoreTeleporter);
					}
				}

				// After 2 seconds the player's animation collision is turned off unless the player
				// is on layer 16. After 4 seconds the player is moved straight onto the panic
				// target.
				if (m_panicTimer > PANIC_TIME * 4f)
				{
					if (m_player.gameObject.layer != 16)
					{
						m_player.AnimCollideOff();
					}
				}

				if (m_panicTimer > PANIC_TIME * 8f)
				{
					m_player.transform.position = m_panicTarget;
				}
			}
		}
		else if (m_pausePanicTimer <= 0f)
		{
			// Without a recent panic request, the timer resets only once any suspension has run
			// out.
			m_panicTimer = 0f;
		}

		// reset vars
        m_noAvoidanceTime -= Time.deltaTime;
		// Per-frame decay. m_allowPanic must be requested again each frame, by SeekPathTarget,
		// UpdatePanicTarget or UpdateRunThroughDoor.
		m_allowPanic = false;

        m_allowPanicTimer -= Time.deltaTime;

        m_fixedUpdate = false;

        // debug
		if (Application.isEditor == true)
		{
			Debug.DrawLine(m_transform.position, (Vector3)((Vector2)m_transform.position + (m_data.BotData.GetInputJoystick() * 5f)), Color.cyan);
		}
	}

    void UpdatePanicTarget(Vector2 panicTarget)
    {
        m_allowPanic = true;
        m_panicTarget = panicTarget;
    }

    bool ShouldUpdate(bool updated, eUpdateActions action)
    {
        // An action may run only if nothing earlier this frame acted, and either the pause has
        // expired or the action is exempt. For example, after PauseHeroWithExceptions(2f,
        // IdleMovement) only IdleMovement can run for 2 seconds.
        return updated == false && (m_pauseTime < 0f || m_pauseExceptions.IsSet((int)action));
    }

    /// <summary>
    /// Run sets the stick at once, while RunSmooth accelerates toward the steered direction. Both
    /// remember the unsteered heading in m_directionHeaded.
    /// </summary>
    void Run(Vector2 direction)
    {
        m_directionHeaded = direction;
        m_data.BotData.SetInputJoystick(EvaluateDirectionCollisionDefensive(m_directionHeaded, WALL_AVOID_DIST_MIN, WALL_AVOID_DIST_MAX, AVOID_OBJS_RAY_ANGLE, AVOID_OBJS_ANGLE_CORRECT));
    }

    void RunSmooth(Vector2 direction)
    {
        m_directionHeaded = direction;
        m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(m_directionHeaded, WALL_AVOID_DIST_MIN, WALL_AVOID_DIST_MAX, AVOID_OBJS_RAY_ANGLE, AVOID_OBJS_ANGLE_CORRECT), Bot.ACCEL_JOYSTICK_FAST);
    }

    bool GetAttackInRange(BotAttackData attackData, out bool blockedByShield)
    {
        // Range uses a strict less-than on the outer range. Two parallel rays, shifted 2 units to
        // either side along the tangent of the target direction, must both reach the target.
        bool attackInRange = GetTargetDist() < attackData.m_rangeOuter;
        blockedByShield = false;

        if (GetTarget() != null && attackInRange)
        {
            for (int i = 0; i < 2 && attackInRange == true; ++i)
            {
                foreach (RaycastHit hitInfo in Physics.RaycastAll(GetAttackPos() + ((GetTargetDir().GetTangent()) * (i == 0 ? 2 : -2)), GetTargetDir(), GetTargetDist(), LAYER_LINEOFSIGHT_WALL | LAYER_LINEOFSIGHT_DAMAGABLE))
                {
                    if (hitInfo.collider.gameObject.layer == 14 ||
                        hitInfo.collider.gameObject.layer == 25)
                    {
                        // is blocking spell active?
                        DamageNullifier nullifier = hitInfo.collider.transform.root.GetComponent<DamageNullifier>();
                        // A hostile nullifier that can nullify this player acts as a shield and
                        // blocks the attack. The exception is a frame where the half-second
                        // increment has passed and the roll lands at 0.25 or below. With a shield
                        // and a target under 15 units, only enemy encounter is paused, for 0.2
                        // seconds, so lower behaviours move the bot meanwhile.
                        if (nullifier != null && nullifier.CanNullify(m_data) == true && nullifier.GetSource() != null && nullifier.GetSource().IsFriendly(gameObject) == false)
                        {
                            if (Utils.GetTimeIncrementPassed(0.5f) == false || UnityEngine.Random.value > 0.25f)
                            {
                                if (GetTargetDistBase() < 15f)
                                {
                                    PauseHeroActions(0.2f, eUpdateActions.EnemyEncounter);
                                }

                                blockedByShield = true;
                                attackInRange = false;
                                break;
                            }
                        }
                    }
                    else if (attackData.m_requireLineOfSight == true && hitInfo.collider.transform.IsChildOf(GetTarget().transform) == false)
                    {
                        // Walls and other non-damageable hits break line of sight only for attacks
                        // that require it, and never when the hit belongs to the target's own
                        // hierarchy.
                        attackInRange = false;
                        break;
                    }
                }
            }
        }

        return attackInRange;
    }

    bool TryAttack(BotAttackData attackData, eInput attackButton, bool moveToUse, bool ignoreRetreat)
    {
        // Returns whether it drove input this frame. In range it attacks, unless the target is
        // inside the retreat range. There it backs away when moveToUse is set, until accumulated
        // retreat time passes RETREAT_TIME_MAX; ignoreRetreat skips that rule. Out of range or
        // shield-blocked, it advances when moveToUse allows. Example: retreat range 8, target at
        // 6, m_retreatTime 0.4 gives no attack; the bot runs away and marks m_retreating.
        bool actioning = false;
        bool blockedByShield = false;

        bool attackInRange = GetAttackInRange(attackData, out blockedByShield);
        if (attackInRange)
        {
            // @ NOTE: Stored inside the attacks/attack info
            bool retreat = GetTargetDist() <= attackData.m_rangeRetreat;
            if (retreat == true)
            {
                m_retreating = true;
            }

            if (ignoreRetreat == true || retreat == false || m_retreatTime > RETREAT_TIME_MAX)
            {
                actioning = true;

                m_data.BotData.SetInputJoystick(GetTargetDirError());

                // PressInputWithFrequency returns true once the press actually fires. Only then is
                // the shared delay re-rolled. For normal attacks, m_attackDelayTimer is also set
                // to the attack cooldown times a random PVP multiplier.
                if (m_data.BotData.PressInputWithFrequency(attackButton, BUTTON_PRESS_TIMER) == true)
                {
                    m_debugString = "Attack Ready: StartedAttack";
                    BUTTON_PRESS_TIMER.Randomise();


                    // @ NOTE: Set delay to allow attack to know its timer by now
                    if (attackButton == eInput.Action)
                    {
                        m_attackDelayTimer = m_attacks.GetCooldownTime() * SystemBot.DataPVP.m_attackDelayMult.GetRandom();
                    }
                }
                else
                {
                    m_debugString = "Attack Ready: PressingButton";
                }
            }
            else if (moveToUse == true)
            {
                m_debugString = "Attack Ready: Retreat";

                actioning = true;

                // A ready retreat powerup fires only when its timer expires. Until then this
                // branch sets no stick input but still reports acting.
                if (m_powerupUseOnRetreat == true && m_player.GetSpecialReady() == true)
                {
                    m_powerupUseTimer -= Time.deltaTime;

                    if (m_powerupUseTimer < 0f)
                    {
                        ResetPowerupUseTimer();
                        Run(-GetTargetDirError());
                        m_data.BotData.PressInput(eInput.Alt);
                    }
                }
                else
                {
                    Run(-GetTargetDirError());
                }
            }
        }
        else if (moveToUse == true || blockedByShield == true)
        {
            m_debugString = "Attack Ready: Advancing";

            Vector2 directionHeaded = GetTargetDirError();

			// With a wall or water between hero and target base, the pathfinder is used, and its
			// direction only when the next waypoint is more than 4 units off. With a clear line,
			// the target becomes the panic target, so getting stuck while closing in escalates.
			if (Physics.Raycast(m_transform.position, GetTargetDirBase(), GetTargetDistBase(), Constants.COL_MASK_WALLS_WATER) == true)
			{
				SeekPathTarget(GetTargetPosBase(), true);
				if (m_pathDistance > 4f)
				{
					directionHeaded = m_pathDirection;
				}
			}
			else
			{
				UpdatePanicTarget(GetTargetPosBase());
			}

			actioning = true;
            RunSmooth(directionHeaded);

            if (m_powerupUseToGetToEnemy == true && m_player.GetSpecialReady() == true)
            {
                m_powerupUseTimer -= Time.deltaTime;

                if (m_powerupUseTimer < 0f)
                {
                    ResetPowerupUseTimer();
                    m_data.BotData.PressInput(eInput.Alt);
                }
            }
        }
        return actioning;
    }
    void ResetPowerupUseTimer()
    {
        // Delay before the next Alt press: a random extra cooldown plus a PVP delay derived from
        // the special's charge time.
        m_powerupUseTimer = m_powerupExtraCooldown.GetRandom() + SystemBot.DataPVP.GetSpecialDelayTime(m_player.GetSpecialChargeTime());
    }

    /// <summary>
    /// Works in three stages. A bot stuck too long first paths to the global safe position. Then
    /// projectile threats refresh the escape data. Then, while in a damage area, the bot runs along
    /// the escape direction, optionally with an Alt dash. Returning true claims the frame.
    /// </summary>
    bool UpdateEscapeDamage()
    {
        bool updated = false;

        const float timeUseSaveArea = 0.2f;
        
        // After 0.2 seconds of failed escapes the safe area takes over, and the method returns
        // early until the bot gets there. Reaching within 10 units of it clears the failure time.
        // A zero safe position falls through to the normal escape.
        if (m_timeUnableToEscapeDamage > timeUseSaveArea)
        {
            Vector2 saveArea = SystemBot.Get.GetSafePosition();

            if (saveArea != Vector2.zero)
            {
                SeekPathTarget(saveArea, true);

                if (m_powerupUseDefensivly == true && m_player.GetSpecialReady() == true && m_player.GetStatusManager().GetPreventAttack() == false)
                {
                    ResetPowerupUseTimer();
                    m_data.BotData.SetInputJoystick(m_pathDirection);
                    m_data.BotData.PressInput(eInput.Alt);
                }
                else
                {
                    m_data.BotData.AccelInputJoystick(EvaluateDirectionCollision(m_pathDirection, AVOID_OBJS_RADIUS_MIN, AVOID_OBJS_RADIUS_MAX, AVOID_OBJS_RAY_ANGLE, AVOID_OBJS_ANGLE_CORRECT), Bot.ACCEL_JOYSTICK_FAST);
                }

                if (((saveArea - (Vector2)m_player.transform.position).sqrMagnitude < ACTION_RADIUS_IDLE) == true)
                {
                    m_timeUnableToEscapeDamage = 0f;   // @ NOTE: Reset as path to safety area (we assume), since the area is within idle radius
                }
                else
                {
                    m_debugString = "Escape damage: Path to save area";

                    return true;
                }
            }
        }
        
        bool isAvoidingProjectile = UpdateIncomingProjectileDanger();

        // The escape runs only while the bot is in damage and either m_damageAvoidOn is set or the
        // bot is not aggressive.
        if (m_inDamageCollision > 0)
        {
            if (m_damageAvoidOn || !GetAggressive())
            {
                m_debugString = isAvoidingProjectile ? "Escape Damage: Avoid projectile" : "Escape damage";

                bool powerupActive = false;

                if (m_powerupUseDefensivly == true && m_player.GetSpecialReady() == true && m_player.GetStatusManager().GetPreventAttack() == false)
                {
                    powerupActive = true;

                    ResetPowerupUseTimer();

                    // Dodge-through keeps the original heading and relies on the Alt press to
                    // carry the bot across the damage. Otherwise the dash follows the escape
                    // direction.
                    if (m_powerupUseDodgeThroughDamage == true)
                    {
                        m_data.BotData.SetInputJoystick(EvaluateDirectionCollision(m_directionHeaded, AVOID_OBJS_RADIUS_MIN, AVOID_OBJS_RADIUS_MAX, AVOID_OBJS_RAY_ANGLE, AVOID_OBJS_ANGLE_CORRECT));
                    }
                    else
                    {
                        m_data.BotData.SetInputJoystick(EvaluateDirectionCollisionDefensive(m_escapeDamageDirection, AVOID_OBJS_RADIUS_MIN, AVOID_OBJS_RADIUS_MAX, AVOID_OBJS_RAY_ANGLE, AVOID_OBJS_ANGLE_CORRECT));
                    }

                    m_data.BotData.PressInput(eInput.Alt);
                }

                if (powerupActive == false)
                {
                    m_data.BotData.SetInputJoystick(EvaluateDirectionCollisionDefensive(m_escapeDamageDirection, AVOID_OBJS_RADIUS_MIN, AVOID_OBJS_RADIUS_MAX, AVOID_OBJS_RAY_ANGLE, AVOID_OBJS_ANGLE_CORRECT));
                    // Casts a ray along the chosen stick direction against damage layers and
                    // walls, reaching 12 units past the escape distance. A hit within 6 units past
                    // that distance means the way out is blocked, and m_timeUnableToEscapeDamage
                    // grows. Example: escape distance 4 and a hit at 8, which is under 10, so the
                    // time grows.
                    if (RaycastForDamage(m_transform.position, m_data.BotData.GetInputJoystick(), m_escapeDamageDist + 12f, (1 << 19 | 1 << 13) | Constants.COL_MASK_WALLS) < (m_escapeDamageDist + 6f))
                    {
                        Debug.DrawRay(m_transform.position, (m_data.BotData.GetInputJoystick() * (m_escapeDamageDist + 12f)), Color.magenta);

                        m_timeUnableToEscapeDamage += Time.deltaTime;
                    }
                }

                updated = true;
            }
        }

        // Outside damage the failure time decays in real time, so short blocks do not add up
        // across encounters.
        if (m_inDamageCollision <= 0)
        {
            m_timeUnableToEscapeDamage = Mathf.Max(0f, m_timeUnableToEscapeDamage - Time.deltaTime);
        }

        // Each damage report sets the counter to 2, and it drops only on frames after a physics
        // step, so a report keeps the bot in damage for about two steps. When it runs out the
        // escape data resets, so the next report is accepted whatever its distance.
        if (m_fixedUpdate == true)
        {
            m_inDamageCollision--;
            if (m_inDamageCollision <= 0)
            {
                m_escapeDamageDist = float.MaxValue;
                m_escapeDamageDirection = Vector2.zero;
            }
        }

        return updated;
    }

    /// <summary>
    /// Runs from OnRoomChange until the think time elapses. For the first 0.25 seconds it heads for
    /// the random point chosen on entry, then it wanders idly. With a think time of 1 second, that
    /// is 0.25 seconds of entry run and 0.75 seconds idle. In hero battles the think time is 0,
    /// which gives a single frame.
    /// </summary>
    bool UpdateEnterRoom()
    {
        if (m_enterRoomThinkTimer <= m_enterRoomThinkTime)
        {
            m_debugString = "Entering Room";

            m_enterRoomThinkTimer += Time.deltaTime;

            if (m_enterRoomThinkTimer < 0.25f)
            {
                SeekPathTarget(true);
            }
            else
            {
                UpdateIdle();
            }
            return true;
        }
        return false;
    }

    protected override void OnRoomChange(Room newRoom)
    {
        // Leaving to no room empties the lock and pickup arrays and forgets the boss, so later
        // loops see empty input. m_storeTeleporter is not cleared here.
        if (newRoom == null)
        {
            m_locks = new PropDoorLock[0];
            m_pickups = new Pickup[0];
            m_bossDoor = null;
            m_boss = null;
            return;
        }

        if (SystemLevel.GetHeroBattleActive() == true)
        {
            m_enterRoomThinkTime = 0f;
        }
        else
        {
            m_enterRoomThinkTime = newRoom.GetTimesVisited() <= 1 ? SystemBot.Data.m_heroEnterNewRoomThinkTime.GetRandom() : SystemBot.Data.m_heroEnterOldRoomThinkTime.GetRandom(); // Will not enter immediately, will enter this direction for a while before unpausing to aim for targets
        }
        m_enterRoomThinkTimer = 0f;
        m_idleRunTimer = 0f;
        m_targetChangeTimer = 0f;

        // Starts the entry run toward a random point in the new room; UpdateEnterRoom follows it
        // for the first 0.25 seconds.
        SeekPathTarget(newRoom.CalcRandomPointInRoom(16f), true);

        // Locks are collected only here, while pickups are also refreshed by
        // CoroutineFindRoomObjects.
        m_locks = newRoom.transform.GetComponentsInChildren<PropDoorLock>();
        m_pickups = newRoom.transform.GetComponentsInChildren<Pickup>();

        if (newRoom.m_isPowerupRoom == true)
        {
            CalculateNextStoreItemToBuy();
        }

        // Boss references are taken from the room only during a boss encounter; either may still
        // be null if the room has none.
        if (SystemLevel.GetBossEncounterActive() == true)
        {
            m_bossDoor = newRoom.GetComponentInChildren<BossDoor>();
            m_boss = newRoom.GetComponentInChildren<Boss>();
        }
        else
        {
            m_bossDoor = null;
            m_boss = null;
        }
    }

    IEnumerator CoroutineFindRoomObjects()
    {
        const float findRoomObjectsTime = 0.15f;
        while (true)
        {
            yield return new WaitForSeconds(findRoomObjectsTime);

            // Polls every 0.15 seconds, so a newly spawned pickup can take that long to be
            // noticed.
            if (m_currentRoom != null)
            {
                m_pickups = m_currentRoom.transform.GetComponentsInChildren<Pickup>();
                m_storeTeleporter = m_currentRoom.GetStoreTeleporter();
            }
        }
    }

    /// <summary>
    /// Tries pickups, then hitable props, then actionable props, and takes the first that qualifies
    /// in list order, not the nearest. A pickup must be collectible, within inRadius, and, when
    /// needLineOfSight is set, not behind damage on layers 13 or 19. Health pickups are skipped
    /// above 95 percent health.
    /// </summary>
    bool UpdateGetPickups(float inRadius, bool needLineOfSight)
    {
        if (m_pickups == null)
        {
            return false;
        }

        for (int i = 0; i < m_pickups.Length; ++i)
        {
            Pickup pickup = m_pickups[i];
            if (pickup == null)
            {
                continue;
            }
            if (pickup.CanCollect(m_player.gameObject, m_player) == false)
            {
                continue;
            }
            if (m_health.GetHealthRatio() > 0.95f && pickup.GetMessage() == "MsgCollectHealth")
            {
                continue;
            }
            
            Vector2 direction = pickup.transform.position - m_transform.position;
            float distance = Utils.NormalizeMag(ref direction);
            if (distance > inRadius)
            {
                continue;
            }
            // RayDamage here ignores walls and only looks at damage shapes, skipping this player's
            // own retaliation damage.
            if (needLineOfSight == true && RayDamage(m_transform.position, direction, distance, 1 << 19 | 1 << 13) == true)
            {
                continue;
            }

			SeekPathTarget(pickup.transform.position, true);

            // Within 15 units the bot accelerates straight along the path direction without
            // RunSmooth's steering, so avoidance does not push it off a pickup it is about to
            // reach.
            if (distance < PICKUP_DIRECT_MOVE_RADIUS)
            {
                m_directionHeaded = m_pathDirection;
                m_data.BotData.AccelInputJoystick(m_directionHeaded, Bot.ACCEL_JOYSTICK_FAST);
            }
            else
            {
                RunSmooth(m_pathDirection);
            }

            // Switching to a new pickup restarts the panic timer, so chasing several items in turn
            // is not read as being stuck.
            if (pickup.gameObject != m_lastTargetPickup)
            {
                m_panicTimer = 0;
            }
            m_lastTargetPickup = pickup.gameObject;

            m_debugString = "Getting Pickups";

            return true;
        }

        // Props compare squared distance against the squared radius. The first prop in range that
        // UpdateSmashSmashable accepts claims the frame.
        foreach (PropHitable hitProp in SystemBot.GetHitablePropsHero())
        {
            if (hitProp != null)
            {
                Vector2 deltaToProp = hitProp.transform.position - m_transform.position;
                if (deltaToProp.sqrMagnitude > inRadius * inRadius)
                {
                    continue;
                }

                if (UpdateSmashSmashable(hitProp.gameObject) == false)
                {
                    continue;
                }

                m_debugString = "Hitting hittable prop";

                return true;
            }
        }

        foreach (PropActionable actionableProp in SystemBot.GetActionablePropsHero())
        {
            if (actionableProp == null || actionableProp.GetShouldBotAction(m_data.Id) == false || actionableProp.GetCanAction(m_data) == false)
            {
                continue;
            }
            else
            {
                Vector2 deltaToProp = actionableProp.transform.position - m_transform.position;
                if (deltaToProp.sqrMagnitude > inRadius * inRadius)
                {
                    continue;
                }

                if (UpdateUseActionableProp(actionableProp) == false)
                {
                    continue;
                }

                m_debugString = "Actioning Prop";

                return true;
            }
        }

        // Nothing was found, so the two-step actionable use is abandoned. A later use starts again
        // with the settle pause.
        m_usingProp = false;
        return false;
    }

    /// <summary>
    /// Walks to the prop's collider centre until the player reports this prop as its actionable
    /// prop. On the first frame there it stops, and pauses everything except combat and damage
    /// escape for 0.4 to 0.6 seconds. Pickups are paused, so the next call comes after that and
    /// presses Action. It then pauses again with pickups allowed, and removes the prop from
    /// SystemBot's list. Always claims the frame.
    /// </summary>
    bool UpdateUseActionableProp(PropActionable prop)
    {
        Vector2 propCentre = prop.GetComponent<Collider>().bounds.center;
        if (m_player.GetActionableProp() != prop)
        {
            SeekPathTarget(propCentre, true);
            RunSmooth(m_pathDirection);
        }
        else
        {
            m_directionHeaded = Vector2.zero;
            m_data.BotData.AccelInputJoystick(Vector2.zero, Bot.ACCEL_JOYSTICK_FAST);

            if (m_usingProp == false)
            {
                m_usingProp = true;
                PauseHeroWithExceptions(UnityEngine.Random.Range(0.4f, 0.6f), eUpdateActions.EnemyEncounter, eUpdateActions.EscapeDamage);
            }
            else
            {
                m_botData.PressInput(eInput.Action);

                m_usingProp = false;
                PauseHeroWithExceptions(UnityEngine.Random.Range(0.2f, 0.5f), eUpdateActions.GetPickups, eUpdateActions.EnemyEncounter, eUpdateActions.EscapeDamage);
                SystemBot.RemoveActionablePropHero(prop);
            }
        }

        return true;
    }

    /// <summary>
    /// Sets the prop as the target, so the target distance and direction below refer to it. Range
    /// is inclusive here, and only walls count for line of sight. Out of range it paths to 2 units
    /// below the prop. In range it attacks when the cooldown is over or an attack is still winding
    /// up without its effect. Failing that it plays attack movement, then stands still. Returns
    /// false only for a null prop or missing attack data.
    /// </summary>
    bool UpdateSmashSmashable(GameObject prop)
    {
        if (prop == null)
        {
            return false;
        }

        // Player moves up close if necessary
        bool overriden = false;
        SetTarget(prop);
        BotAttackData attackData = GetNextAttackData();
        if (attackData == null)
        {
            return false;
        }
        bool attackInRange = GetTargetDist() <= attackData.m_rangeOuter;

        if (attackData.m_requireLineOfSight == true)
        {
            RaycastHit[] hitInfos = Physics.RaycastAll(GetAttackPos(), GetTargetDir(), GetTargetDist(), Constants.COL_MASK_WALLS);
            for (int i = 0; i < hitInfos.Length; ++i)
            {
                if (GetTarget() != null && hitInfos[i].collider.transform.IsChildOf(GetTarget().transform) == false)
                {
                    attackInRange = false;
                    break;
                }
            }
        }

        // @NOTE: drops into seek path
        if (attackInRange == false)
        {
            SeekPathTarget((Vector2)prop.transform.position + (-Vector2.up * 2f), true);
            RunSmooth(m_pathDirection);
            overriden = true;
        }

        // Attack if ready, initiates when near enough/within allowance already
        if (overriden == false)
        {
            if (m_attacks.GetCooldownTimeRemaining() <= 0f || (m_attacks.GetAttacking() == true && m_attacks.GetHasCurrAttackSpawnedEffect() == false))
            {
                overriden = TryAttack(attackData, eInput.Action, true, true);
            }
        }

        // Update attacking anim
        if (overriden == false)
        {
            overriden = UpdateAttackMovement();
        }

        if (overriden == false)
        {
            m_pathDirection = Vector2.zero;
            m_data.BotData.AccelInputJoystick(Vector2.zero, Bot.ACCEL_JOYSTICK_FAST);
        }

        // Zeroing the target change timer lets the next CalculateCombatTarget pick a real enemy at
        // once instead of keeping the prop.
        m_targetChangeTimer = 0f;
        return true;
    }
    
    /// <summary>
    /// Acts on the first locked lock it can handle, in array order. Attack locks are smashed,
    /// WalkOver locks are walked onto, and locks with any other action are passed over, as are
    /// unlocked ones.
    /// </summary>
    bool UpdateBreakLocks()
    {
        if (m_locks == null)
        {
            return false;
        }

        m_debugString = "Smashing Locks";

        for (int i = 0; i < m_locks.Length; ++i)
        {
            PropDoorLock prop = m_locks[i];

            if (prop.GetLocked() == true)
            {
                if (prop.GetBotAction() == PropDoorLock.eBotAction.Attack)
                {
                    if (UpdateSmashSmashable(prop.gameObject) == true)
                    {
                        return true;
                    }
                }
                else if (prop.GetBotAction() == PropDoorLock.eBotAction.WalkOver)
                {
                    SeekPathTarget(prop.transform.position, true);
                    RunSmooth(m_pathDirection);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Pauses everything except the actions whose bits are set in the given mask.
    /// </summary>
    void PauseHeroWithExceptions(float time, BitMask exceptions)
    {
        m_pauseTime = time;
        m_pauseExceptions = exceptions;
    }

    /// <summary>
    /// Pauses everything except the listed actions. The mask is cleared first so earlier exceptions
    /// do not carry over.
    /// </summary>
    void PauseHeroWithExceptions(float time, params eUpdateActions[] exceptions)
    {
        m_pauseTime = time;

        m_pauseExceptions.Clear();
        foreach (eUpdateActions action in exceptions)
        {
            m_pauseExceptions.SetAt((int)action);
        }
    }

    /// <summary>
    /// The inverse of the method above: every bit is set and the listed ones cleared, so only the
    /// listed actions pause. For example, PauseHeroActions(0.2f, EnemyEncounter) lets every other
    /// behaviour run while enemy encounter waits.
    /// </summary>
    void PauseHeroActions(float time, params eUpdateActions[] actionsToPause)
    {
        m_pauseTime = time;

        m_pauseExceptions.Clear();
        m_pauseExceptions.Value = ~0;

        foreach (eUpdateActions action in actionsToPause)
        {
            m_pauseExceptions.UnsetAt((int)action);
        }
    }

    /// <summary>
    /// Uses the current room's store teleporter only when the room has no direct door to the
    /// powerup room. Gold must be at least 40 before powerups are found, or 80 after, and after
    /// finding them there must be something to buy. Beyond 6 units it paths there. Closer, it
    /// stops, presses Action and pauses for 1.5 to 2 seconds. The teleporter stays exempt from that
    /// pause, so the bot may press again if still able.
    /// </summary>
    bool UpdateUseStoreTeleporter()
    {
        if (m_storeTeleporter == null || m_storeTeleporter.GetCanAction(m_data) == false)
        {
            return false;
        }

        if (m_currentRoom == null || m_currentRoom.HasDoorToPowerupRoom() == true)
        {
            return false;
        }

        // Can we afford it, only used for first, so enough for immediate purchase then
        if (m_data.GameData.Gold < (Singleton<SystemLevel>.Get.HasFoundPowerups() == true ? 80f : 40f))
        {
            return false;
        }

        if (Singleton<SystemLevel>.Get.HasFoundPowerups() == true && GetNextStoreItemToBuy() == null)
        {
            return false;
        }

        m_debugString = "Using Store Teleporter";

        Vector2 propCentre = m_storeTeleporter.GetComponent<Collider>().bounds.center;
    
        if ((propCentre - (Vector2)m_player.transform.position).sqrMagnitude > ACTION_RADIUS_STORE_TELEPORTER)
        {
            SeekPathTarget(propCentre, true);
            RunSmooth(m_pathDirection);
        }
        else
        {
            m_pathDirection = Vector2.zero;
            m_data.BotData.AccelInputJoystick(Vector2.zero, Bot.ACCEL_JOYSTICK_FAST);
            m_botData.PressInput(eInput.Action);

            PauseHeroWithExceptions(UnityEngine.Random.Range(1.5f, 2f), eUpdateActions.UseStoreTeleporter, eUpdateActions.EnemyEncounter, eUpdateActions.EscapeDamage);
        }

        return true;
    }

    /// <summary>
    /// Runs only inside the powerup room while ShouldVisitStore holds, which guarantees
    /// GetNextStoreItemToBuy is non-null below. The approach uses three zones by squared distance
    /// to the standing spot. Beyond 10 units it pathfinds; between 3 and 10 it walks straight at
    /// half stick; within 3 it buys in two steps, like actionable props.
    /// </summary>
    bool UpdateUseStore()
    {
        if (m_currentRoom == null)
        {
            return false;
        }

        // Sanity check, can't disable the process, but just incase/if we add non-store things to the powerup room
        if (m_currentRoom.m_isPowerupRoom == false || ShouldVisitStore() == false)
        {
            m_usingPurchsable = false;
            return false;
        }

        Vector2 goToPos = ((Vector2)GetNextStoreItemToBuy().transform.position) + TARGET_OFFSET_PURCHASABLE;
        float sqrDist = (goToPos - (Vector2)m_player.transform.position).sqrMagnitude;

        // Go to
        if (sqrDist > ACTION_RADIUS_PURCHASABLE)
        {
            if (sqrDist < ACTION_RADIUS_PURCHASABLE_CLOSE)
            {
                // Move close slowly, so they don't pass the item and drift away
                Vector2 goToDir = (goToPos - (Vector2)m_player.transform.position).normalized;
                m_pathDirection = goToDir * 0.5f;

                m_data.BotData.SetInputJoystick(m_pathDirection);
            }
            else
            {
                SeekPathTarget(goToPos, true);
                Run(m_pathDirection);
                m_debugString = "Store: Moving to item";
            }
        }
        else // Use it
        {
            m_pathDirection = Vector2.zero;
            m_data.BotData.SetInputJoystick(Vector2.zero);

            if (m_usingPurchsable == false)
            {
                m_usingPurchsable = true;
                PauseHeroWithExceptions(UnityEngine.Random.Range(1.5f, 2f), eUpdateActions.EnemyEncounter, eUpdateActions.EscapeDamage);
            }
            else
            {
                // After pressing, the next item is recomputed at once. Update's gold check also
                // recomputes it if the purchase changes gold.
                m_botData.PressInput(eInput.Action);

                m_usingPurchsable = false;
                CalculateNextStoreItemToBuy();
                PauseHeroWithExceptions(UnityEngine.Random.Range(0.2f, 0.5f), eUpdateActions.EnemyEncounter, eUpdateActions.EscapeDamage);
            }
            m_debugString = "Store: Purchasing item";
        }

        return true;
    }

    /// <summary>
    /// The store is worth visiting only once powerups have been found, with at least 20 gold
    /// including favour, and with an item chosen.
    /// </summary>
    bool ShouldVisitStore()
    {
        if (Singleton<SystemLevel>.Get.HasFoundPowerups() == false)
        {
            return false;
        }

        if (m_data.GameData.Gold + m_data.GetGoldForFavour() < 20f) // Likely can't afford anything anyway
        {
            return false;
        }

        // Nothing worth buying
        if (GetNextStoreItemToBuy() == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Chooses one item in tiers, stopping at the first tier that yields a pick. Tier one is the
    /// affordable weapon with the highest base cost above the current weapon's. Tier two is the
    /// priciest affordable spell costing more than the current swappable powerup's modified base
    /// cost. Tier three is the priciest affordable artifact or potion. Example: 150 gold, current
    /// weapon base 80, and weapons of base 100 costing 120 and base 140 costing 160; only the first
    /// is affordable, so it is chosen. The first loop also prunes null, forbidden and owned items
    /// for the later loops.
    /// </summary>
    void CalculateNextStoreItemToBuy()
    {
        if (m_player == null || m_data == null)
        {
            return;
        }

        PlayerGameData playerGameData = m_data.GameData;

        m_nextPurchasable = null;

        // Base weapon cost, only try to purchase if it's more expensive than the current
        float weaponBaseCost = playerGameData.GetWeaponData().GetBaseCost();

        float gold = m_data.GameData.Gold + m_data.GameData.GetGoldForFavour();

        // Weapons, best one the bot can afford, that's better than their current weapon
        for (int itemIndex = m_purchasables.Count - 1; itemIndex >= 0; --itemIndex)
        {
            PropPurchasable purchasable = m_purchasables[itemIndex];
            if (purchasable == null || purchasable.GetForbiddenOrOwned() == true)
            {
                m_purchasables.RemoveAt(itemIndex);
                continue;
            }
            
            float purchasableCost = purchasable.GetCost();
            float purchasableBaseCost = purchasable.GetBaseCost();

            if (purchasable.GetPurchasableType() == ePurchasableType.Weapon && gold >= purchasableCost && purchasableBaseCost > weaponBaseCost)
            {
                if (m_nextPurchasable == null || purchasableBaseCost > m_nextPurchasable.GetBaseCost())
                {
                    m_nextPurchasable = purchasable;
                }
            }
        }

        // Found weapon/upgrade
        if (m_nextPurchasable != null)
        {
            return;
        }
        
        // Spells
        float spellBaseCost = playerGameData.Modify(PlayerModifier.eType.PurchasableCost, playerGameData.GetPowerupSwappablePrefab().GetBaseCost());

        for (int itemIndex = 0; itemIndex < m_purchasables.Count; ++itemIndex)
        {
            PropPurchasable purchasable = m_purchasables[itemIndex];
            float purchasableCost = purchasable.GetCost();

            if (purchasable.GetPurchasableType() == ePurchasableType.Spell && gold >= purchasableCost && purchasableCost > spellBaseCost)
            {
                if (m_nextPurchasable == null || purchasableCost > m_nextPurchasable.GetCost())
                {
                    m_nextPurchasable = purchasable;
                }
            }
        }

        if (m_nextPurchasable != null)
        {
            return;
        }

        // Artifacts/potions (If they can afford them and they haven't got them, get them)
        for (int itemIndex = 0; itemIndex < m_purchasables.Count; ++itemIndex)
        {
            PropPurchasable purchasable = m_purchasables[itemIndex];
            float purchasableCost = purchasable.GetCost();
                
            if (purchasable.GetPurchasableType() == ePurchasableType.Artifact || purchasable.GetPurchasableType() == ePurchasableType.Potion)
            {
                if (gold >= purchasableCost)
                {
                    if (m_nextPurchasable == null || purchasableCost > m_nextPurchasable.GetCost())
                    {
                        m_nextPurchasable = purchasable;
                    }
                }
            }
        }

        if (m_nextPurchasable != null)
        {
            return;
        }
    }

    PropPurchasable GetNextStoreItemToBuy()
    {
        return m_nextPurchasable;
    }

    /// <summary>
    /// Acquires or keeps a combat target. While aggressive and allowed to attack, it first tries
    /// the special, either as a timed buff press or as a special attack through TryAttack. Next
    /// comes the normal attack, gated by m_attackDelayTimer and the cooldown. Anything that did not
    /// act falls through to attack movement and finally UpdateRetreat, whose result becomes the
    /// return value.
    /// </summary>
    bool UpdateEnemyEncounter()
    {
        // Not in battle mode
        UpdateCombatTarget(false /*bot decides when to acq new target*/);
        if (GetTarget() == null)
        {
            return false;
        }

        UpdateAgressionState();

        // The attack delay counts down only while the bot is not mid-attack or the cooldown has
        // gone negative. It therefore measures time after an attack rather than during it.
        if (m_attacks.GetAttacking() == false || m_attacks.GetCooldownTimeRemaining() < 0f)
        {
            m_attackDelayTimer -= Time.deltaTime;
        }

        bool updated = false;

        // See enemies, update attack
        if (GetAggressive() == true && m_player.GetStatusManager().GetPreventAttack() == false)
        {
            // Normal attack
            BotAttackData attackData = GetNextAttackData();
            if (attackData == null)
            {
                return false;
            }

            // Use special if ready
            if (m_player.GetSpecialReady() == true)
            {
                // If special attack is simply a buff do it like a cooldown
                if (m_powerupUseLikeSpecial == true)
                {
                    m_powerupUseTimer -= Time.deltaTime;
                    if (m_powerupUseTimer < 0f)
                    {
                        ResetPowerupUseTimer();
                        m_data.BotData.PressInput(eInput.Alt);
                    }
                }
                // If they've actually get a special attack, use that (overrides normal attack data)
                else if (m_attacks.HasSpecialAttack() == true)
                {
                    m_powerupUseTimer -= Time.deltaTime;
                    if (m_powerupUseTimer < 0f)
                    {
                        ResetPowerupUseTimer();

                        updated = TryAttack(GetSpecialAttackData(), eInput.Alt, m_powerupMoveToUse, false);

                        if (updated == true)
                        {
                            attackData = GetSpecialAttackData();
                        }
                    }
                }
            }

            // Usual attack logic with cooldowns and time delays. To simulate mouse clicks and nothing instant
            if (updated == false && m_attackDelayTimer <= 0f)
            {
                // Also allowed while an attack is running but has not yet spawned its effect, so
                // presses can continue into an attack that has not landed.
                if (m_attacks.GetCooldownTimeRemaining() <= 0f || (m_attacks.GetAttacking() == true && m_attacks.GetHasCurrAttackSpawnedEffect() == false))
                {
                    updated = TryAttack(attackData, eInput.Action, true, false);
                }
            }
        }

        // Update attacking movement
        if (updated == false)
        {
            updated = UpdateAttackMovement();
        }

        // Else try retreat
        if (updated == false)
        {
            return UpdateRetreat();
        }

        return true;
    }

    bool UpdateRetreat()
    {
        return UpdateRetreat(0f, true);
    }

    /// <summary>
    /// Backs away when the target is within 40 units, the attack's inner or retreat range, or
    /// whileInRange when that is positive, all capped by DataPVP.m_rangeRetreatMax. Example with
    /// cap 50, inner 20 and whileInRange 30: a target at 35 is retreated from because of the flat
    /// 40, and one at 45 is not. Out of range it circles along the tangent at half the wall
    /// distances when allowed, and otherwise returns false.
    /// </summary>
    bool UpdateRetreat(float whileInRange, bool runTangentWhenOutOfRange)
    {
        BotAttackData attackData = GetNextAttackData();

        if (attackData == null)
        {
            return false;
        }

        bool retreatInRange = (GetTargetDist() < TARGET_ATTACK_RANGE_TEMP 
        || GetTargetDist() < attackData.m_rangeInner 
        || GetTargetDist() < attackData.m_rangeRetreat 
        || (whileInRange > 0f && GetTargetDist() < whileInRange))
        && GetTargetDist() < SystemBot.DataPVP.m_rangeRetreatMax;

        if (retreatInRange == true)
        {
            m_debugString = "Retreat" + m_agressionTimer;

            bool powerupActive = false;

            if (m_powerupUseOnRetreat == true && m_player.GetSpecialReady() == true && m_player.GetStatusManager().GetPreventAttack() == false)
            {
                m_powerupUseTimer -= Time.deltaTime;

                if (m_powerupUseTimer < 0f)
                {
                    powerupActive = true;
                    ResetPowerupUseTimer();

                    m_directionHeaded = -GetTargetDirError();
                    m_data.BotData.SetInputJoystick(EvaluateDirectionCollisionDefensive(m_directionHeaded, WALL_AVOID_DIST_MIN, WALL_AVOID_DIST_MAX, AVOID_OBJS_RETREAT_RAY_ANGLE, AVOID_OBJS_RETREAT_ANGLE_CORRECT));
                    m_data.BotData.PressInput(eInput.Alt);
                }
            }

            if (powerupActive == false)
            {
                m_directionHeaded = -GetTargetDirError();
                // Retreat eases in with acceleration 20, and circling below uses 10. A ready
                // retreat powerup instead sets the stick at once and presses Alt.
                m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(m_directionHeaded, WALL_AVOID_DIST_MIN, WALL_AVOID_DIST_MAX, AVOID_OBJS_RETREAT_RAY_ANGLE, AVOID_OBJS_RETREAT_ANGLE_CORRECT), 20f);
            }
        }
        else if (runTangentWhenOutOfRange == true)
        {
            m_debugString = "Idle" + m_agressionTimer;
            m_directionHeaded = GetTargetDirError().GetTangent();
            m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(m_directionHeaded, WALL_AVOID_DIST_MIN * 0.5f, WALL_AVOID_DIST_MAX * 0.5f, AVOID_OBJS_RETREAT_RAY_ANGLE, AVOID_OBJS_RETREAT_ANGLE_CORRECT), 10f);
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Aggression is also cancelled whenever the status system says to run away, without touching
    /// the phase timer.
    /// </summary>
    protected override bool GetAggressive()
    {
        return m_aggressive == true && GetStatusShouldRunAway() == false;
    }


    /// <summary>
    /// Flips between aggressive and defensive each time the timer runs out. Example with both
    /// multipliers at 1: 2 to 3 seconds attacking, then 0.5 to 1.5 seconds defensive, quartered in
    /// hero battles to 0.125 to 0.375.
    /// </summary>
    void UpdateAgressionState()
    {
        m_agressionTimer -= Time.deltaTime;

        if (m_agressionTimer <= 0f)
        {
            m_aggressive = !m_aggressive;
            if (m_aggressive == true)
            {
                m_agressionTimer = m_agressiveTime.GetRandom() * SystemBot.DataPVP.m_heroAgressiveTimeMult;
            }
            else
            {
                m_agressionTimer = m_defensiveTime.GetRandom() * SystemBot.DataPVP.m_heroDefensiveTimeMult;
                if (SystemLevel.GetHeroBattleActive() == true && m_aggressive == false)
                {
                    m_agressionTimer *= 0.25f;
                }
            }
        }
    }

    /// <summary>
    /// Candidates are the spawned monsters or, in a hero battle, the other living active heroes
    /// among the four player slots. Returns the current target until the change timer expires or
    /// force is set. It then scans for the closest candidate under the squared range limit; a limit
    /// at or below zero means no limit. With no candidates it shortens the timer and returns null.
    /// </summary>
    Transform CalculateCombatTarget(bool force, float inRangeSqr)
    {
        System.Collections.Generic.List<GameObject> monstersSpawned = Singleton<SystemLevel>.Get.GetMonstersSpawned();
        if (SystemLevel.GetHeroBattleActive() == true)
        {
            monstersSpawned = new System.Collections.Generic.List<GameObject>();
            for (int i = 0; i < 4; ++i)
            {
                PlayerData playerData = SystemPlayers.GetPlayer(i);
                if (m_data != playerData && playerData.IsActive == true && playerData.IsHero == true && playerData.IsAlive == true && playerData.GameObject != null)
                {
                    monstersSpawned.Add(playerData.GameObject);
                }
            }
        }

        if (monstersSpawned.Count > 0)
        {
            if (GetTarget() != null)
            {
                // A dead target is dropped, and the next choice comes after only targetChangeTime
                // times m_targetChangeFirstMult. The shared range is re-rolled for the following
                // full wait.
                Health targetHealth = GetTarget().GetComponent<Health>();
                if (targetHealth.IsDead() == true)
                {
                    ClearTarget();
                    m_targetChangeTimer = ((float)SystemBot.DataPVP.m_targetChangeTime) * m_targetChangeFirstMult;
                    
                    // Pre-reroll
                    SystemBot.DataPVP.m_targetChangeTime.Randomise();
                }
            }
            else
            {
                m_targetChangeTimer = Mathf.Min(m_targetChangeTimer, ((float)SystemBot.DataPVP.m_targetChangeTime) * m_targetChangeFirstMult); // Select new targets faster on first no target
            }

            m_targetChangeTimer -= Time.deltaTime;
            if (m_targetChangeTimer <= 0f || force == true)
            {
                m_targetChangeTimer = SystemBot.DataPVP.m_targetChangeTime.GetRandom();

                float randomTargetPercentage = UnityEngine.Random.value;
                float rangeFallback = inRangeSqr <= 0f ? float.MaxValue : inRangeSqr;
                Transform targetPrevious = null;
                bool prefreCloserToTarget = true;
                for (int i = 0; i < monstersSpawned.Count; ++i)
                {
                    if (monstersSpawned[i] != null)
                    {
                        Transform enemyTransform = monstersSpawned[i].transform;
                        float sqrDist = ((Vector2)enemyTransform.position - (Vector2)transform.position).sqrMagnitude;
                        if (sqrDist < rangeFallback)
                        {
                            // Once a candidate is chosen, others inside the retreat radius are
                            // skipped, unless the limit has already shrunk inside that radius.
                            // Each remaining candidate's bot target chance is compared with a
                            // single roll. A candidate that beats the roll is favoured, and once
                            // chosen it can only be replaced by a closer favoured one. Example
                            // with roll 0.6 and retreat radius 0: A at 10 with chance 0 is taken,
                            // and B at 8 with chance 0.8 replaces it. C at 5 with chance 0 is then
                            // refused, so B wins.
                            if (sqrDist > (GetAttackRadiusRetreat() * GetAttackRadiusRetreat()) || ((rangeFallback <= (GetAttackRadiusRetreat() * GetAttackRadiusRetreat())) || targetPrevious == null))  // Look for closer if the fallback range is as close or closer than the retreat range
                            {
                                float botTargetChance = enemyTransform.GetComponent<Player>().GetBotTargetChance();
                                bool preferCloserToTarget = botTargetChance == 0f || botTargetChance < randomTargetPercentage;
                                if (preferCloserToTarget == false || prefreCloserToTarget == true)
                                {
                                    rangeFallback = sqrDist;
                                    targetPrevious = enemyTransform;
                                    prefreCloserToTarget = preferCloserToTarget;
                                }
                            }
                        }
                    }
                }
                return targetPrevious;
            }
        }
        else if (GetTarget() != null)
        {
            // Not the first time, we want to engage with new monster for at least this long
            m_targetChangeTimer = ((float)SystemBot.DataPVP.m_targetChangeTime) * m_targetChangeFirstMult;
            
            // Pre-reroll
            SystemBot.DataPVP.m_targetChangeTime.Randomise();

            return null;
        }

        return GetTarget();
    }

    void UpdateCombatTarget(bool force)
    {
        // Passes -1 so the scan has no distance limit, then hands the result to SetTarget.
        Transform newTarget = CalculateCombatTarget(force, -1f);
        if (newTarget != null || newTarget != GetTarget())
        {
            SetTarget(newTarget);
        }
    }

    /// <summary>
    /// While an attack plays, attacks flagged to retreat run away from the target. Other attacks
    /// close to the inner range and then stand still. Returns false when not attacking, or without
    /// current attack data, so callers can fall back.
    /// </summary>
    bool UpdateAttackMovement()
    {
        if (m_attacks.GetAttacking() == false)
        {
            return false;
        }

        BotAttackData attackData = GetCurrAttackData();

        if (attackData == null)
        {
            return false;
        }

        if (attackData.m_retreatWhileAttacking == true)
        {
            Run(-GetTargetDirError());
        }
        else if (GetTargetDist() > attackData.m_rangeInner)
        {
            m_debugString = "Attacking: Move";

            m_directionHeaded = GetTargetDirError();
            m_data.BotData.SetInputJoystick(EvaluateDirectionCollision(m_directionHeaded, WALL_AVOID_DIST_MIN, WALL_AVOID_DIST_MAX, AVOID_OBJS_RAY_ANGLE, AVOID_OBJS_ANGLE_CORRECT));
        }
        else
        {
            m_debugString = "Attacking: Still";

            m_directionHeaded = Vector2.zero;
            m_data.BotData.AccelInputJoystick(Vector2.zero, Bot.ACCEL_JOYSTICK_FAST);
        }

        return true;
    }

    /// <summary>
    /// Takes the frame only during a boss encounter. When a boss door exists, it acts only while
    /// the door cannot be gone through; otherwise only while inside the boss room. It records gold
    /// spent so UpdateExplore waits for more spending before another attempt. It then dispatches on
    /// the boss component, defaulting to the Kourok logic when the boss is missing or of another
    /// type.
    /// </summary>
    bool UpdateBossFight()
    {
        if (SystemLevel.GetBossEncounterActive() == false)
        {
            return false;
        }

        if (m_bossDoor != null)
        {
            if (m_bossDoor.GetCanGoThrough() == true)
            {
                return false;
            }
        }
        else
        {
            if (SystemLevel.GetBossEncounter().GetInBossRoom() == false)
            {
                return false;
            }
        }

        m_botData.SetGoldSpentLastBossAttempt(m_data.StatsGame.GetStat(PlayerStats.eStat.GoldSpent));

        if (m_boss != null)
        {
            if (m_boss.GetComponent<BossHydra>() != null)
            {
                return UpdateBossFightHydra();
            }
            else if (m_boss.GetComponent<BossBuriedStatue>() != null)
            {
                return UpdateBossFightBuriedStatue();
            }
            else if (m_boss.GetComponent<BossDecomposing>() != null)
            {
                return UpdateBossFightDecomposing();
            }
        }

        return UpdateBossFightKourok();
    }

    /// <summary>
    /// First grabs pickups within 1000 units along a damage-free line, subject to the pause. While
    /// the boss is attackable, the scan limit is the boss distance squared times 4, so other
    /// enemies within twice the boss distance win. When it is not attackable, the negative limit
    /// removes the cap. With no other target and an attackable boss, the boss becomes the target,
    /// offset toward its vulnerable position.
    /// </summary>
    bool UpdateBossFightHydra()
    {
        if (ShouldUpdate(false, eUpdateActions.GetPickups) == true && UpdateGetPickups(1000f, true) == true)
        {
            return true;
        }

        bool updated = false;

        BotAttackData attackData = GetNextAttackData();
        if (attackData == null)
        {
            return false;
        }

        // Prefer to stay close to the boss when not struggling
        bool bossAttackable = m_boss != null;
        if (bossAttackable == false)
        {
            return false;
        }

        Vector2 directionToBossVulnerable = m_boss.GetVulnerableTargetPosition() - (Vector2)m_boss.transform.position;
        float penalty = (m_boss.GetAttackable() == true ? 4f : -1f);
        Transform target = CalculateCombatTarget(false, (((Vector2)transform.position - (Vector2)m_boss.transform.position).sqrMagnitude) * penalty); // Make the chance to change to the boss 4 times better than another target when it's attackable
        if (target != null)
        {
            SetTarget(target);
        }
        else if (m_boss.GetAttackable() == true)
        {
            SetTarget(m_boss.gameObject, directionToBossVulnerable, Vector2.zero); // HACK to make me skip target changes and default to the boss
        }
        
        if (GetTarget() == null)
        {
            return false;
        }

        UpdateAgressionState();


        if (updated == false)
        {
            if (m_attacks.GetAttacking() == false || m_attacks.GetCooldownTimeRemaining() < 0f)
            {
                m_attackDelayTimer -= Time.deltaTime;
            }

            if (GetAggressive() == true)
            {
                // Use special if ready
                if (m_player.GetSpecialReady() == true)
                {
                    // If special attack is simply a buff do it like a cooldown
                    if (m_powerupUseLikeSpecial == true)
                    {
                        m_powerupUseTimer -= Time.deltaTime;

                        if (m_powerupUseTimer < 0f)
                        {
                            ResetPowerupUseTimer();
                            m_data.BotData.PressInput(eInput.Alt);
                        }
                    }
                    // If they've actually get a special attack, use that (overrides normal attack data)
                    else if (m_attacks.HasSpecialAttack() == true)
                    {
                        m_powerupUseTimer -= Time.deltaTime;

                        if (m_powerupUseTimer < 0f)
                        {
                            ResetPowerupUseTimer();

                            updated = TryAttack(GetSpecialAttackData(), eInput.Alt, m_powerupMoveToUse, false);

                            if (updated == true)
                            {
                                attackData = GetSpecialAttackData();
                            }
                        }
                    }
                }

                // Usual attack logic with cooldowns and time delays. To simulate mouse clicks and nothing instant
                if (updated == false && m_attackDelayTimer <= 0f)
                {
                    if (m_attacks.GetCooldownTimeRemaining() <= 0f || (m_attacks.GetAttacking() == true && m_attacks.GetHasCurrAttackSpawnedEffect() == false))
                    {
                        // If there's a hydra in the way, don't attack, reposition away instead
                        float distToTarget = GetTargetDistBase() - attackData.m_rangeRetreat;
                        // The ray runs from the target toward the hero against the base direction,
                        // on layer 19 only, covering the gap down to retreat range. Anything hit
                        // first means a body lies between them.
                        bool hydraInWay = distToTarget > 0f && RaycastForDamage(GetTarget().transform.position, -GetTargetDirBase(), distToTarget, 1 << 19) < distToTarget;
                        if (hydraInWay == false)
                        {
                            updated = TryAttack(attackData, eInput.Action, true, false);
                        }
                        else
                        {
                            if (UpdateRetreat(30f, false) == false)
                            {
                                UpdateIdle(false);
                            }
                            return true;
                        }
                    }
                }
            }

            // Update attacking movement
            if (updated == false)
            {
                updated = UpdateAttackMovement();
            }

            // Else try retreat
            if (updated == false)
            {
                // Falls back to a retreat that applies only within 30 units and never circles,
                // then to idle wandering without panic tracking.
                if (UpdateRetreat(30f, false) == false)
                {
                    UpdateIdle(false);
                }
                return true;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Relies on the dispatcher having found this component on m_boss. A combat target within the
    /// hero's distance to the statue's target point takes precedence; there is no limit when the
    /// boss is not attackable. Otherwise, when the statue has a target, the bot paths to its
    /// walk-to point while anything but the target object blocks the line, then attacks the target
    /// point. It attacks when aggressive or while the boss is vulnerable, and retreats only when
    /// neither holds.
    /// </summary>
    bool UpdateBossFightBuriedStatue()
    {
        BotAttackData attackData = GetNextAttackData();
        if (attackData == null)
        {
            return false;
        }

        UpdateAgressionState();

        bool updated = false;
        bool hasAttackTarget = false;
        BossBuriedStatue status = m_boss.GetComponent<BossBuriedStatue>();
        Vector2 targetPos = status.GetBotTargetPosition();
        Vector2 walktoPos = status.GetBotTargetWalkToPosition();

        // If we're fighting the boss we need to do it for real, or we run from fodder to the boss then back repeatedly
        bool bossAttackable = m_boss.GetAttackable();
        Transform fallbackTarget = CalculateCombatTarget(false, bossAttackable == true ? (((Vector2)transform.position - targetPos).sqrMagnitude) : -1f /*nothing within -1     */);
        if (fallbackTarget != null)
        {
            SetTarget(fallbackTarget);
            hasAttackTarget = true;
        }

        if (hasAttackTarget == false && status.GetBotHasTarget() == true)
        {
            if (RayToTarget(status.GetBotTargetObject().transform, walktoPos, Constants.COL_MASK_WALLS_WATER) == true)
            {
                m_debugString = "Pathfinding to boss target point";
                
                SeekPathTarget(walktoPos, true);
                RunSmooth(m_pathDirection);
                updated = true;
            }
            else
            {
                m_debugString = "Attacking boss target point";

                SetTarget(targetPos);
                hasAttackTarget = true;
            }
        }

        if (updated == false && hasAttackTarget == true)
        {
            if (m_attacks.GetAttacking() == false || m_attacks.GetCooldownTimeRemaining() < 0f)
            {
                m_attackDelayTimer -= Time.deltaTime;
            }

            if (GetAggressive() == true || m_boss.GetVulnerable() == true)
            {
                // Use special if ready
                if (m_player.GetSpecialReady() == true)
                {
                    // If special attack is simply a buff do it like a cooldown
                    if (m_powerupUseLikeSpecial == true)
                    {
                        m_powerupUseTimer -= Time.deltaTime;

                        if (m_powerupUseTimer < 0f)
                        {

                            ResetPowerupUseTimer();
                            m_data.BotData.PressInput(eInput.Alt);
                        }
                    }
                    // If they've actually get a special attack, use that (overrides normal attack data)
                    else if (m_attacks.HasSpecialAttack() == true)
                    {
                        m_powerupUseTimer -= Time.deltaTime;

                        if (m_powerupUseTimer < 0f)
                        {
                            ResetPowerupUseTimer();

                            updated = TryAttack(GetSpecialAttackData(), eInput.Alt, m_powerupMoveToUse, false);

                            if (updated == true)
                            {
                                attackData = GetSpecialAttackData();
                            }
                        }
                    }
                }

                // Usual attack logic with cooldowns and time delays. To simulate mouse clicks and nothing instant
                if (updated == false && m_attackDelayTimer <= 0f)
                {
                    if (m_attacks.GetCooldownTimeRemaining() <= 0f || (m_attacks.GetAttacking() == true && m_attacks.GetHasCurrAttackSpawnedEffect() == false))
                    {
                        updated = TryAttack(attackData, eInput.Action, true, true);
                    }
                }
            }

            // Update attacking movement
            if (updated == false)
            {
                updated = UpdateAttackMovement();
            }

            // Else try retreat
            if (updated == false && m_boss.GetVulnerable() == false && GetAggressive() == false)
            {
                if (UpdateRetreat(30f, false) == false)
                {
                    UpdateIdle(false);
                }
                updated = true;
            }

            if (updated == false)
            {
                m_pathDirection = Vector2.zero;
                m_data.BotData.AccelInputJoystick(Vector2.zero, Bot.ACCEL_JOYSTICK_FAST);
            }
        }
        else if (updated == false)
        {
            UpdateIdle(false);
        }

        return true;
    }

    /// <summary>
    /// Returning false leaves the frame to the lower behaviours, starting with enemy encounters.
    /// </summary>
    bool UpdateBossFightDecomposing()
    {
        // Nothing yet
        return false;
    }

    /// <summary>
    /// When the boss is attackable and vulnerable, the bot paths to and targets the weak point plus
    /// the offset, pausing only damage escape for 0.1 seconds each frame. Otherwise, a combat
    /// target that is not a bomb makes it return false so enemy encounters take over. A live bomb
    /// is chased and struck toward its target. With no bomb, a long-range attack may poke the
    /// non-vulnerable boss, and any other case idles without panic.
    /// </summary>
    bool UpdateBossFightKourok()
    {
        bool actioning = false;
        bool runTo = false;
        bool attackInRange = false;

        BotAttackData attackData = GetNextAttackData();
        if (attackData == null)
        {
            return false;
        }
        
        // Prefer to stay close to the boss
        bool bossAttackable = m_boss != null && m_boss.GetAttackable() == true;
        bool bossVulnerable = m_boss != null && m_boss.GetVulnerable() == true;
        if (bossAttackable == true && bossVulnerable == true)
        {
            m_debugString = "Boss: Attacking weak point";

            SeekPathTarget(m_boss.GetVulnerableTargetPosition() + TARGET_OFFSET_BOSS_WEAKPOINT, false);
            SetTarget(m_boss.GetVulnerableTargetPosition() + TARGET_OFFSET_BOSS_WEAKPOINT);

            attackInRange = GetTargetDist() <= attackData.m_rangeOuter;
            runTo = true;

            // Boss is the player's focus, don't run off to escape damage
            PauseHeroActions(0.1f, eUpdateActions.EscapeDamage);
        }
        else
        {
            UpdateCombatTarget(false /*bot decides when to acq new target*/);
            if (GetTarget() != null && GetTarget().GetComponent<BossTentacleBlobBomb>() == null)
            {
                return false;
            }

            // FindObjectOfType scans the scene, so it runs only when SystemTime reports 0.32
            // seconds have passed; in between, the cached bomb is reused.
            if (SystemTime.TimePassed(0.32f) == true)
            {
                m_bossBomb = UnityEngine.Object.FindObjectOfType<BossTentacleBlobBomb>();
            }

            // As long as the bomb exists and it's still active
            if (m_bossBomb != null && m_bossBomb.gameObject.activeSelf == true && GetStatusShouldRunAway() == false)
            {
                m_debugString = "Boss: Pursuing bomb";

                SetTarget(m_bossBomb.gameObject);

                Vector2 bombToBoss = m_bossBomb.GetBombTarget() - GetTargetPos();
                bombToBoss.Normalize();
                Vector2 attackToBoss = GetTargetPos() - GetAttackPos();
                float dist = Utils.NormalizeMag(ref attackToBoss);

                // Follow the bomb's path, don't aim past it (too soon)
                Vector2 seekPoint = m_bossBomb.transform.position.y - base.transform.position.y >= 0
                    ? GetTargetPos() - (bombToBoss * BOMB_TARGET_OFFSET) - GetAttackPosOffset()
                    : GetTargetPos() - new Vector2(16f * Mathf.Sign(attackToBoss.x), 0f);
                // When the bomb is level with or above the hero, the seek point is 10 units behind
                // the bomb on its line to the bomb target, shifted by the attack offset. When the
                // bomb is below, the point is 16 units beside it horizontally, on the hero's side.
                SeekPathTarget(seekPoint, false);

                // Strikes only when the bomb is within outer range and the hero-to-bomb direction
                // is within 90 degrees of the bomb-to-target direction. The cosine limit is 0, so
                // the hero must stand behind the bomb, and under 10 units off that line. Example:
                // bomb target straight right of the bomb, hero 6 units left of it and 3 below. The
                // dot product is positive and the side offset of 3 is under 10, so it strikes,
                // pushing the stick toward the target.
                attackInRange = dist < attackData.m_rangeOuter && Vector2.Dot(bombToBoss, attackToBoss) > Mathf.Cos(BOMB_BOSS_TARGET_ANGLE * Mathf.Deg2Rad) &&
                    Mathf.Abs(Vector2.Dot(bombToBoss.GetTangent(), GetTargetPos() - GetAttackPos())) < BOMB_TANGENT_MAX_DIST;

                if (attackInRange == true)
                {
                    m_pathDirection = bombToBoss;
                    m_data.BotData.SetInputJoystick(m_pathDirection);

                    actioning = true;
                    if (m_data.BotData.PressInputWithFrequency(eInput.Action, BUTTON_PRESS_TIMER) == true)
                    {
                        m_debugString = "Attack Ready: StartedAttack";
                        BUTTON_PRESS_TIMER.Randomise();
                    }
                }

                runTo = true;
            }
            // When the bomb does not exist or isn't active, just wander around, looking for a bomb
            else
            {
                m_debugString = "Boss: Waiting for fodder";

                // Attack slowly from a distance when the boss is attackable but not vulnerable
                if (bossAttackable == true && attackData.m_rangeOuter > BOSS_NONVULNERABLE_ATTACKRANGE)
                {
                    m_nonVulnerableAttackTimer -= Time.deltaTime;

                    if (m_nonVulnerableAttackTimer <= 0f)
                    {
                        m_nonVulnerableAgressive = !m_nonVulnerableAgressive;
                        // Integer arguments make Random.Range exclusive of 4, so the waiting phase
                        // is exactly 3 seconds, while the poking phase lasts 0.5 to 1.5 seconds.
                        m_nonVulnerableAttackTimer = m_nonVulnerableAgressive ? UnityEngine.Random.Range(0.5f, 1.5f) : UnityEngine.Random.Range(3, 4);
                    }

                    if (m_nonVulnerableAgressive == true)
                    {
                        m_debugString = "Boss: Attacking weak point (non-vulnerable)";

                        SeekPathTarget(m_boss.GetNonVulnerableTargetPosition(), false);
                        SetTarget(m_boss.GetNonVulnerableTargetPosition());

                        attackInRange = GetTargetDist() <= attackData.m_rangeOuter;
                        runTo = true;
                    }
                }
            }
        }

        // Applies when there is a destination but nothing has fired yet. Out of range the bot runs
        // along the path. In range it attacks ignoring retreat, or else plays attack movement, or
        // else stands still.
        if (runTo == true && actioning == false)
        {
            if (attackInRange == false)
            {
                RunSmooth(m_pathDirection);
                actioning = true;
            }

            if (actioning == false)
            {
                if (m_attacks.GetCooldownTimeRemaining() <= 0f || (m_attacks.GetAttacking() == true && m_attacks.GetHasCurrAttackSpawnedEffect() == false))
                {
                    actioning = TryAttack(attackData, eInput.Action, true, true);
                }
            }

            // Update attacking anim
            if (actioning == false)
            {
                actioning = UpdateAttackMovement();
            }

            if (actioning == false)
            {
                m_directionHeaded = Vector2.zero;
                m_data.BotData.AccelInputJoystick(Vector2.zero, Bot.ACCEL_JOYSTICK_FAST);
            }
        }
        else if (actioning == false)
        {
            UpdateIdle(false);
        }

        return true;
    }

    /// <summary>
    /// tryBoss needs level 10 or more and the boss encounter not yet attempted. It also needs more
    /// than m_tryBossMinGoldSpent spent, more than m_tryBossAgainMinGoldSpent since the last
    /// attempt, a portal on the level, and no infinite soak test. Example with defaults: 300 spent,
    /// and 220 at the last attempt, gives 80 over 50, so it tries.
    /// </summary>
    bool UpdateExplore()
    {
        Room currentRoom = m_currentRoom;
        if (!currentRoom)
        {
            return false;
        }

        float goldSpent = m_data.StatsGame.GetStat(PlayerStats.eStat.GoldSpent);
        bool tryBoss = m_data.Level >= 10f
            && !Singleton<SystemLevel>.Get.GetBossEncounterAttempted()
            && goldSpent > m_tryBossMinGoldSpent
            && goldSpent - m_botData.GetGoldSpentLastBossAttempt() > m_tryBossAgainMinGoldSpent
            && SystemLevel.GetHasPortal()
            && !SystemDebug.GetSoakTestInfinite();

        // A portal in this room is entered directly unless the store is worth visiting. Within 5
        // units the bot presses Action on every call.
        if (tryBoss && currentRoom.HasPortal() && !ShouldVisitStore())
        {
            // Go into portal
            PropPortal portal = currentRoom.GetComponentInChildren<PropPortal>();
            Vector2 posPortal = portal.transform.position;
            if ((posPortal - (Vector2)m_player.transform.position).sqrMagnitude > ACTION_RADIUS_PORTAL)
            {
                SeekPathTarget(posPortal, true);
                RunSmooth(m_pathDirection);
            }
            else
            {
                m_botData.PressInput(eInput.Action);
            }
            m_debugString = "Going to Portal";
            
            return true;
        }


        // Door choice, first match wins. The order is: store; portal room when trying the boss;
        // unopened doors at level 10 and below or during a boss encounter; stairs in this room,
        // walked to directly. Then comes a door toward the stairs once they are found, or once the
        // boss was tried at level 10 or more. Then any unopened door, and finally the room's first
        // door. Locked doors leave the frame to other behaviours.
        if (!currentRoom.GetDoorsLocked())
        {
            int ignored = 0;
            DoorData doorTo = null;

            // Always go to store, probably the single most powerful thing they can do, really
            if (doorTo == null && ShouldVisitStore())
            {
                m_debugString = "Going to Store";
                doorTo = currentRoom.GetDoorToPowerupRoom();
            }

            // @ NOTE: Most bots should head to the portal
            if (doorTo == null && tryBoss)
            {
                m_debugString = "Going to Portal Room";
                doorTo = currentRoom.GetDoorToPortalRoom();
            }

            // Explore unopened doors while on early levels or during a boss encounter
            if (doorTo == null)
            {
                if (m_data.Level <= 10f || SystemLevel.GetBossEncounterActive() == true)
                {
                    m_debugString = "Going to Unopened door";
                    doorTo = currentRoom.GetDoorToUnopenedDoor(null, ref ignored);
                }
            }

            // stairs if possible in our current room and go to the next level
            if (doorTo == null && currentRoom.HasStairs())
            {
                m_debugString = "Going to Stairs";

                Stairs stairs = currentRoom.GetComponentInChildren<Stairs>();
                SeekPathTarget(stairs.transform.position, true);
                RunSmooth(m_pathDirection);
                return true;
            }

            if (doorTo == null)
            {
                if (Singleton<SystemLevel>.Get.HasFoundStairs() || (m_data.Level >= 10f && Singleton<SystemLevel>.Get.GetBossEncounterAttempted()))
                {
                    m_debugString = "Going to Stairs";
                    doorTo = currentRoom.GetDoorToStairs();
                }
            }

            // Always pick unopened doors until at stairs, even if it's a room we've already visited
            if (doorTo == null)
            {
                m_debugString = "Searching for Stairs";
                doorTo = currentRoom.GetDoorToUnopenedDoor(null, ref ignored);
            }

            if (doorTo == null)
            {
                m_debugString = "Going to fallback door";
                doorTo = currentRoom.GetFirstDoor();
            }

            return UpdateRunThroughDoor(currentRoom, doorTo);
        }

        return false;
    }

    /// <summary>
    /// Beyond 10 units, the bot paths to a point 5 units inside the room in front of the door.
    /// Within 10 units, it pushes straight along the door's direction and sets the panic target 15
    /// units past the door. Getting caught on the doorway then escalates toward the next room.
    /// </summary>
    bool UpdateRunThroughDoor(Room currentRoom, DoorData doorData)
    {
        if (doorData == null)
        {
            return false;
        }

        // Go to door
        Vector2 positionDoor = (Vector2)currentRoom.transform.position + doorData.m_position;
        
        if (((Vector2)transform.position - positionDoor).sqrMagnitude < 100f)
        {
            m_directionHeaded = doorData.GetDirectionVector();
            m_data.BotData.AccelInputJoystick(m_directionHeaded, Bot.ACCEL_JOYSTICK_FAST);

            m_allowPanic = true;
            m_panicTarget = positionDoor + (doorData.GetDirectionVector() * 15f);
        }
        else
        {
            SeekPathTarget(positionDoor + (-doorData.GetDirectionVector() * 5f), true);
            RunSmooth(m_pathDirection);
        }
        return true;
    }

    /// <summary>
    /// Picks a new wander point when the timer expires, the point is within 10 units, or none is
    /// set. Up to five safe positions are tried for a damage-free line, and the last one is kept
    /// even if every line is blocked. A zero result falls back to a random point in the current
    /// room.
    /// </summary>
    bool UpdateIdle(bool allowPanic = true)
    {

        m_idleRunTimer -= Time.deltaTime;
        if(m_idleRunTimer < 0f || ((((Vector2)transform.position - m_idleRunPos).sqrMagnitude < ACTION_RADIUS_IDLE)) || m_idleRunPos == Vector2.zero)
        {
            m_idleRunTimer = IDLE_RUN_TIME.GetRandom();

            bool foundIdlePos = false;
            for (int retries = 0; retries < 5 && foundIdlePos == false; ++retries)
            {
                m_idleRunPos = Singleton<SystemBot>.Get.GetRandomSafePosition();
                Vector2 directionTo = m_idleRunPos - (Vector2)transform.position;
                float distTo = Utils.NormalizeMag(ref directionTo);
                if (RaycastForDamage(transform.position, directionTo, distTo, Constants.COL_MASK_DAMAGE) >= distTo)
                {
                    foundIdlePos = true;
                }
            }

            if (m_idleRunPos == Vector2.zero)
            {
                m_idleRunPos = Singleton<SystemLevel>.Get.CalcRandomPointInCurrentRoom(12f);
            }

            // @ NOTE: Delays the panicker!
            if (m_panicTimer < PANIC_TIME)
            {
                // Each new wander point resets a timer still under PANIC_TIME, so idle wandering
                // does not build toward escalation; a timer already past it keeps escalating.
                m_panicTimer = 0f;
            }
        }
        
        SeekPathTarget(m_idleRunPos, allowPanic);
        RunSmooth(m_pathDirection);

        m_debugString = "Nothing To Do";
        return true;
    }

    /// <summary>
    /// Never claims the frame. During the two cutscene states it keeps a target, zeroes the stick
    /// and may pause everything except itself. Because the exception is HeroBattle, the pause is
    /// re-applied on every such frame, so the random move delay counts from the last cutscene
    /// frame.
    /// </summary>
    bool UpdateHeroBattle()
    {
        if (SystemLevel.GetHeroBattleActive() == true)
        {
            if (m_player.GetState() == Player.ePlayerState.Cutscene || m_player.GetState() == Player.ePlayerState.CutsceneInterruptible)
            {
                UpdateCombatTarget(false /*bot decides when to acq new target*/);
                m_data.BotData.SetInputJoystick(Vector2.zero);

                // First time players choose a character, and sometimes create a second bot they're standing on the platform only when both cutscene states disabled
                bool startingDel = m_player.GetState() == Player.ePlayerState.Cutscene;
                if (startingDel == false && SystemUnlocks.GetNumGamesPlayed() == 0 && SystemBot.Get.GetNumBots() < SystemPlayers.GetNumActivePlayers())
                {
                    startingDel = !SystemPlayers.GetActivePlayers().Exists(plrData => { return !plrData.IsAlive; }); // If there's no dead one, the status may have not caught up yet, better be safe and stop them
                }
                if (startingDel == true)
                {
                    PauseHeroWithExceptions(SystemBot.Data.m_heroBattleMoveDelay.GetRandom(), eUpdateActions.HeroBattle);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Follows the tutorial's bot command. Default returns false so the normal chain runs, and
    /// MoveToRoom returns false while doors are locked. Every other handled command claims the
    /// frame, even when the called behaviour did nothing.
    /// </summary>
    bool UpdateTutorial()
    {
        if (SystemTutorial.GetActive() == false)
        {
            return false;
        }

        switch (Singleton<SystemTutorial>.Get.GetBotCommand())
        {
            case SystemTutorial.eBotCommand.Default:
                {
                    return false;
                }

            case SystemTutorial.eBotCommand.Stationary:
                {
                    m_botData.SetInputJoystick(Vector2.zero);
                }
                break;

            case SystemTutorial.eBotCommand.Idle:
                {
                    UpdateIdle();
                }
                break;

            case SystemTutorial.eBotCommand.MoveToRoom:
                {
                    if (m_currentRoom.GetDoorsLocked() == false)
                    {
                        UpdateRunThroughDoor(m_currentRoom, m_currentRoom.GetDoorTo(Singleton<SystemTutorial>.Get.GetBotTargetRoom()));
                    }
                    else
                    {
                        return false;
                    }
                }
                break;

            case SystemTutorial.eBotCommand.SmashProps:
                {
                    UpdateSmashSmashable(Singleton<SystemTutorial>.Get.GetBotAttackTarget());
                }
                break;
        }

        return true;
    }

    /// <summary>
    /// Every 2 seconds, if a path was requested this frame, the current room's pathfinder is
    /// rebuilt. The lock flag is shared with UpdatePath; both run on the main thread, so it is set
    /// and cleared within one call.
    /// </summary>
    IEnumerator CoroutineUpdatePathfinder()
    {
        const float secondsBetweenExpensiveUpdates = 2f;

        // Update pathfinding at set intervals to prevent spam
        while (true)
        {
            yield return new WaitForSeconds(secondsBetweenExpensiveUpdates);

            if (m_updatePathFinder == true && m_pathfinderLock == false)
            {
                m_pathfinderLock = true;

                Room currentRoom = m_currentRoom;
                if (currentRoom)
                {
                    currentRoom.InitPathfinder();
                }

                m_pathfinderLock = false;
            }
        }
    }

    /// <summary>
    /// Recomputes the path direction about every 0.15 seconds, so behaviours can act on a direction
    /// up to that old.
    /// </summary>
    IEnumerator CoroutineUpdatePath()
    {
        const float findPathInterval = 0.1501f;

        while(true)
        {
            yield return new WaitForSeconds(findPathInterval);

            UpdatePath();
        }
    }

    /// <summary>
    /// Asks the room's pathfinder for the next point toward m_pathTarget, creating the pathfinder
    /// first if needed. Example: a next point 8 units to the right gives direction (1, 0) and
    /// distance 8; under 1 unit the direction is zeroed so the bot stops. When the request allowed
    /// panic, the waypoint becomes the panic target, so panic moves toward the path rather than the
    /// final goal.
    /// </summary>
    void UpdatePath()
    {
        if (m_updatePath == true && m_pathfinderLock == false)
        {
            m_pathfinderLock = true;
        
            Room currentRoom = m_currentRoom;
            if (currentRoom)
            {
                if (currentRoom.GetPathfinder() == null)
                {
                    currentRoom.InitPathfinder();
                }
                Vector2 finalPoint = currentRoom.GetPathfinder().FindNextPoint(transform.position, m_pathTarget);

                m_pathDirection = finalPoint - (Vector2)transform.position;
                m_pathDistance = Utils.NormalizeMag(ref m_pathDirection);

                if (m_pathDistance < 1f)
                {
                    m_pathDirection = Vector2.zero;
                }

                if (m_updatePathPanicTarget == true)
                {
                    m_panicTarget = finalPoint;
                }

                // Debug draw points
                if (Application.isEditor == true)
                {
                    Debug.DrawLine(m_pathTarget - Vector2.up, m_pathTarget + Vector2.up, Color.red, 0.25f);
                    Debug.DrawLine(m_pathTarget - Vector2.right, m_pathTarget + Vector2.right, Color.red, 0.25f);

                    Debug.DrawLine(finalPoint - Vector2.up, finalPoint + Vector2.up, Color.yellow, 0.25f);
                    Debug.DrawLine(finalPoint - Vector2.right, finalPoint + Vector2.right, Color.yellow, 0.25f);
                }
            }
        
            m_pathfinderLock = false;
        }
    }

    /// <summary>
    /// Records a path request for the coroutines, and whether panic may track it. When the stored
    /// target is already within 1 unit, the path is computed now. An arrived bot then gets its zero
    /// direction this frame instead of up to 0.15 seconds later.
    /// </summary>
    void SeekPathTarget(bool allowPanic)
    {
        m_updatePath = true;
        m_updatePathFinder = true;
        m_allowPanic = allowPanic;
        m_updatePathPanicTarget = allowPanic;

        // Calc instantly if target already reached (most useful for bots attacking boss, no real gain/impact)
        if ((m_pathTarget - (Vector2)transform.position).sqrMagnitude < 1f)
        {
            UpdatePath();
        }
    }

    /// <summary>
    /// Sets the destination, then makes the same request.
    /// </summary>
    void SeekPathTarget(Vector2 target, bool allowPanic)
    {
        m_pathTarget = target;

        SeekPathTarget(allowPanic);
    }

    /// <summary>
    /// Current attack data comes from m_attacks and next attack data from the player. Each helper
    /// returns the bot tuning attached to the attack, or null when any link is missing; callers
    /// treat null as unable to fight.
    /// </summary>
    BotAttackData GetCurrAttackData()
    {
        if(m_attacks == null)
        {
            return null;
        }

        AttackData data = m_attacks.GetCurrAttackData();
        if(data == null)
        {
            return null;
        }

        return data.m_botData;
    }

    BotAttackData GetNextAttackData()
    {
        if (m_player == null)
        {
            return null;
        }

        AttackData data = m_player.GetNextAttackData();
        if (data == null)
        {
            return null;
        }

        return data.m_botData;
    }

    BotAttackData GetSpecialAttackData()
    {
        if (m_attacks == null)
        {
            return null;
        }

        AttackData data = m_attacks.GetSpecialAttackData();
        if (data == null)
        {
            return null;
        }

        return data.m_botData;
    }

    /// <summary>
    /// Active only for an aggressive bot with m_damageAvoidOn unset outside boss encounters, the
    /// exact opposite of the defensive check. For each avoidable projectile moving toward the
    /// player, it predicts a hit; low-priority ones are skipped while an attack winds up. Each hit
    /// sets m_inDamageCollision to 2 and offers the tangent away from the flight path, keeping the
    /// one that needs the least sideways movement. Returns whether any escape was recorded.
    /// </summary>
    bool UpdateIncomingProjectileDanger()
    {
        // Ignore if not waiting/ignoring
        bool waitTillDone = m_damageAvoidOn == true || GetAggressive() == false || SystemLevel.GetBossEncounterActive() == true;
        if (waitTillDone == true)
        {
            return false;
        }

        // Ignore low priority projectiles when in combat/triggered an attack
        bool ignoreLowPriority = ShouldIgnoreLowPriorityDamage();

        // Run away from the projectiles
        bool usedEscape = false;
        List<ParticleMotion> projectiles = SystemBot.GetAvoidableProjectiles();
        for (int i = projectiles.Count, j = 0; j < i; ++j)
        {
            ParticleMotion projectile = projectiles[j];
            if (projectile == null || projectile.gameObject.activeSelf == false || projectile.GetBotEscapeIncoming() == false)
            {
                continue;
            }

            if (ignoreLowPriority == true && projectile.GetBotHighPriorityAvoid() == false)
            {
                continue;
            }

            Vector2 projectileToPlayer = CollisionAvoidCalcProjectileToPlayer(projectile);

            // Safety should care about shadows too
            float radius;
            if (Vector2.Dot(projectileToPlayer, projectile.GetVelocity()) > 0f && CollisionAvoidCalcProjectileWillHit(projectile, projectileToPlayer, out radius) == true)
            {
                m_inDamageCollision = 2;
                
                // Run perpendicular in the direction most away from the projectiles flying path
                Vector2 projectileTangent = projectile.GetDirection().GetTangent();
                if (Vector2.Dot(projectileTangent, projectileToPlayer) < 0f)
                {
                    projectileTangent = -projectileTangent;
                }

                // Take note if it's the closet run away point
                float distEscape = Mathf.Max(0f, radius - Vector2.Dot(projectileToPlayer, projectileTangent));
                // The sideways distance still needed is the radius minus the current offset along
                // the chosen tangent. Example: a radius of 14 (avoid radius 4 plus body 10) and an
                // offset of 5 gives 9.
                if (distEscape < m_escapeDamageDist)
                {
                    m_escapeDamageDirection = projectileTangent;
                    m_escapeDamageDist = distEscape;

                    usedEscape = true;
                }
            }
        }

        return usedEscape;
    }

    /// <summary>
    /// Returns near-zero headings unchanged. In the defensive state, it first turns away from the
    /// first projectile heading for the player that this heading runs into. It keeps the tangent
    /// nearest the original heading as a dash direction. Wall steering follows unless panic has
    /// switched it off. Up to two passes then steer off shadow and body damage, stopping once a
    /// pass changes the heading by less than a dot of 0.8. If a dodge is wanted and a defensive
    /// powerup is ready, Alt is pressed along the dash direction, which is then returned.
    /// </summary>
    public Vector2 EvaluateDirectionCollisionDefensive(Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle)
    {
        if (direction.sqrMagnitude < 0.01f)
        {
            return direction;
        }

        // Ignore if not waiting/ignoring
        bool waitTillDone = m_damageAvoidOn == true || GetAggressive() == false || SystemLevel.GetBossEncounterActive() == true;

        // Modify direction due to projectiles but not if we should be shooting
        bool shouldDodgeThroughDamage = false;
        Vector2 directionDodgethroughDamage = direction;
        if (waitTillDone == true)
        {
            List<ParticleMotion> projectiles = SystemBot.GetAvoidableProjectiles();
            for (int i = projectiles.Count, j = 0; j < i; ++j)
            {
                ParticleMotion projectile = projectiles[j];
                if (projectile == null || projectile.gameObject.activeSelf == false)
                {
                    continue;
                }

                Vector2 projectileToPlayer = CollisionAvoidCalcProjectileToPlayer(projectile);

                // Safety should care about shadows too
                float radius;
                if (Vector2.Dot(projectileToPlayer, projectile.GetVelocity()) > 0f && Vector2.Dot(projectileToPlayer, direction) < 0f && CollisionAvoidCalcProjectileWillHit(projectile, projectileToPlayer, out radius) == true)
                {
                    // Turn away to the side of the projectile's path
                    Vector2 projectileTangent = projectile.GetDirection().GetTangent();
                    shouldDodgeThroughDamage = true;
                    directionDodgethroughDamage = Vector2.Dot(direction, projectileTangent) > 0f ? projectileTangent : -projectileTangent;
                    direction = Vector2.Dot(projectileTangent, projectileToPlayer) > 0f ? projectileTangent : -projectileTangent;

                    // Only one able to change direction per direction update
                    break;
                }
            }
        }

        // Avoid running straight into walls
        if (m_noAvoidanceTime <= 0f)    // @ NOTE: Should override for a second window incase they're trying to run through a wall to escape damage
        {
            direction = EvaluateDirectionCollision(direction, radiusMin, radiusMax, rayAngle, correctionAngle);
        }

        if (waitTillDone == true)
        {
            for (int repeat = 2; repeat > 0; --repeat)
            {
                Vector2 directionCheck = direction;

                // Avoid attack if in shadow
                direction = EvaluateDirectionCollision(direction, AVOID_DAMAGE_SHADOW_RADIUS_MIN, AVOID_DAMAGE_SHADOW_RADIUS_MAX, AVOID_DAMAGE_SHADOW_RAY_ANGLE, AVOID_DAMAGE_SHADOW_CORRECTION_ANGLE, 1 << 19, 1);

                // The ray start is raised by an amount derived from the heading's vertical
                // component through Asin, between 0 and AVOID_DAMAGE_RAY_OFFSET_Y_MAX.
                float yOffsetStart = Utils.Interpolate(0f, AVOID_DAMAGE_RAY_OFFSET_Y_MAX, -Mathf.PI * 0.5f, Mathf.PI * 0.5f, Mathf.Asin(direction.y));
                direction = EvaluateDirectionCollision(((Vector2)transform.position + new Vector2(0f, yOffsetStart)), direction, AVOID_DAMAGE_RADIUS_MIN, AVOID_DAMAGE_RADIUS_MAX, AVOID_DAMAGE_RAY_ANGLE, AVOID_DAMAGE_CORRECTION_ANGLE, 1 << 13, 1 /*no sub iterations, we're already doing enough*/);

                if (Vector2.Dot(directionCheck, direction) > 0.8f)
                {
                    repeat = -1; // Stop 
                }
                else if (m_powerupUseDodgeThroughDamage == true)
                {
                    shouldDodgeThroughDamage = true;
                }
            }
        }

        if (shouldDodgeThroughDamage == true && m_powerupUseDefensivly == true && m_player.GetSpecialReady() == true && m_player.GetStatusManager().GetPreventAttack() == false)
        {
            ResetPowerupUseTimer();
            m_data.BotData.SetInputJoystick(directionDodgethroughDamage);
            m_data.BotData.PressInput(eInput.Alt);

            return directionDodgethroughDamage;
        }

        return direction;
    }

    /// <summary>
    /// Shadows on layer 19 are measured against the hero's feet; anything else against a point 10
    /// units up on the body.
    /// </summary>
    Vector2 CollisionAvoidCalcProjectileToPlayer(ParticleMotion projectile)
    {
        // Calc player proj shadow vector vs just pos
        bool projIsShadow = projectile.gameObject.layer == 19;

        Vector2 projTarget = transform.position;
        if (projIsShadow == false)
        {
            projTarget.y += 10f;
        }

        return projTarget - (Vector2)projectile.transform.position;
    }

    /// <summary>
    /// Limits the projectile's future travel to 0.5 seconds and finds its closest point to the
    /// player along its direction. Example: speed 40 covers 20 units. With the player 30 units
    /// ahead and 6 to the side, the closest point is at 20, giving sqrt(100 + 36), about 11.7. That
    /// is under a radius of 12 (avoid radius 2 plus body 10), so the projectile counts as a hit.
    /// </summary>
    bool CollisionAvoidCalcProjectileWillHit(ParticleMotion projectile, Vector2 projectileToPlayer, out float radius)
    {
        bool projIsShadow = projectile.gameObject.layer == 19;

        // Will it cause damage in the near future?
        float distToProject = projectile.GetVelocity().magnitude * PROJECTILE_PROJECT_TIME;
        Vector2 projectilePointClosest = projectile.GetDirection() * Mathf.Clamp(Vector2.Dot(projectile.GetDirection(), projectileToPlayer), 0f, distToProject);

        radius = projectile.GetBotAvoidRadius() + (projIsShadow == true ? PROJECTILE_AVOID_RAD_SHADOW : PROJECTILE_AVOID_RAD_BODY);
        return (projectilePointClosest - projectileToPlayer).sqrMagnitude < (radius * radius);
    }

    /// <summary>
    /// Any hit counts as damage in the way, except a hit on layers 13 or 19 whose damage effect or
    /// status zone comes from this same player. Those are skipped so the bot does not flee its own
    /// retaliation damage.
    /// </summary>
    bool RayDamage(Vector2 start, Vector2 dir, float dist, int mask)
    {
        RaycastHit[] raycasts = Physics.RaycastAll(start, dir, dist, mask);
        for (int i = 0, j = raycasts.Length; i < j; ++i)
        {
            bool isNotCollisionWithPlayerBerserkDmg = true;//Start as not Berserk dmg(unless it is player)

            if (raycasts[i].collider.gameObject.layer == 13 || raycasts[i].collider.gameObject.layer == 19)
            {
                // Stops the player's own berserk damage being avoided
                DamageEffect damageEffect = ExtentionMethods.GetComponentInParents<DamageEffect>(raycasts[i].collider.gameObject);
                if (damageEffect) {
                    if (damageEffect.GetSource() != null) {
                        isNotCollisionWithPlayerBerserkDmg = damageEffect.GetSource().m_sourcePlayer != m_data; //Set to false if it is player berserk countermeasure(being retaliated by same player.)
                    }
                }else {
                    StatusZone statusZone = ExtentionMethods.GetComponentInParents<StatusZone>(raycasts[i].collider.gameObject);
                    if (statusZone && statusZone.GetSource() != null) {
                        isNotCollisionWithPlayerBerserkDmg = statusZone.GetSource().m_sourcePlayer != m_data; //Set to false if it is player berserk countermeasure(being retaliated by same player.)
                    }
                }
            }

            if (isNotCollisionWithPlayerBerserkDmg == true)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Half extents and centre are taken in local space by collider type. Boxes use half their
    /// size; capsules use radius and half height along their axis, and a Z-axis capsule reduces to
    /// its radius; spheres use the radius. The position moves into local space, snaps to the
    /// nearest of the four edge lines keeping the other coordinate, and moves back. Example: box
    /// size (4, 2), local point (1, 0.8): edge distances 3, 1, 1.8 and 0.2, so the top edge wins at
    /// (1, 1). Other collider types leave size and centre at zero.
    /// </summary>
    Vector2 GetClosestPointOnCollider(Collider collider, Vector2 pos)
    {
        Vector2 size = Vector2.zero;
        Vector2 center = Vector2.zero;

        if (collider.GetType() == typeof(BoxCollider))
        {
            BoxCollider col = (BoxCollider)collider;
            size = col.size * 0.5f;
            center.Set(col.center.x, col.center.y);
        }
        else if (collider.GetType() == typeof(CapsuleCollider))
        {
            CapsuleCollider col = (CapsuleCollider)collider;
            if (col.direction == 0)
            {
                size.Set(Mathf.Max(col.radius, col.height * 0.5f), col.radius);
            }
            else if (col.direction == 1)
            {
                size.Set(col.radius, Mathf.Max(col.radius, col.height * 0.5f));
            }
            else
            {
                size.Set(col.radius, col.radius);
            }
            center.Set(col.center.x, col.center.y);
        }
        else if (collider.GetType() == typeof(SphereCollider))
        {
            SphereCollider col = (SphereCollider)collider;
            size.Set(col.radius, col.radius);
            center.Set(col.center.x, col.center.y);
        }

        pos = collider.transform.InverseTransformPoint(pos);

        float distTo = 0f;
        float distClosest = float.MaxValue;
        Vector2 distClosestPos = Vector2.zero;

        distTo = Mathf.Abs(pos.x - (center.x - size.x));
        distClosest = distTo;
        distClosestPos.Set(center.x - size.x, pos.y);

        distTo = Mathf.Abs(pos.x - (center.x + size.x));
        if (distTo < distClosest)
        {
            distClosest = distTo;
            distClosestPos.Set(center.x + size.x, pos.y);
        }

        distTo = Mathf.Abs(pos.y - (center.y - size.y));
        if (distTo < distClosest)
        {
            distClosest = distTo;
            distClosestPos.Set(pos.x, center.y - size.y);
        }

        distTo = Mathf.Abs(pos.y - (center.y + size.y));
        if (distTo < distClosest)
        {
            distClosest = distTo;
            distClosestPos.Set(pos.x, center.y + size.y);
        }

        return collider.transform.TransformPoint(distClosestPos);
    }

    /// <summary>
    /// Ignores low-priority damage while an attack winds up. Otherwise it marks the bot as in
    /// damage for two physics steps. If this source's nearest edge is closer than the best so far,
    /// it stores that distance and direction. The direction is flipped when it points toward the
    /// collider centre, so from outside it points away and from inside it exits through the nearest
    /// edge. Exactly on the edge, it uses the direction of the bounds centre.
    /// </summary>
    void MsgOnDamageStay(GameObject obj)
    {
        if (enabled == false)
            return;
        
        // Ignore low priority if in combat/triggered an attack
        if (ShouldIgnoreLowPriorityDamage())
        {
            DamageEffect effect = obj.GetComponent<DamageEffect>();
            if (effect != null && effect.GetBotHighPriorityAvoid() == false)
            {
                return;
            }
            else if (effect == null)
            {
                StatusZone zone = obj.GetComponent<StatusZone>();
                if (zone != null && zone.GetBotHighPriorityAvoid() == false)
                {
                    return;
                }
            }
        }

        m_inDamageCollision = 2;

        Collider collider = obj.GetComponentInChildren<Collider>();

        Vector3 closestPoint = GetClosestPointOnCollider(collider, transform.position);
        Vector2 moveDirection = closestPoint - (Vector3)transform.position;
        float distance = Utils.NormalizeMag(ref moveDirection);

        if (Application.isEditor == true)
        {
            Debug.DrawLine(closestPoint - Vector3.left * 0.2f, closestPoint + Vector3.left * 0.2f, new Color(0.2f, 0.2f, 1f));
            Debug.DrawLine(closestPoint - Vector3.up * 0.2f, closestPoint + Vector3.up * 0.2f, new Color(0.2f, 0.2f, 1f));
        }

        if (distance < m_escapeDamageDist)
        {
            if(distance > 0f)
            {
                if (Vector2.Dot(moveDirection, ((Vector2)collider.bounds.center - (Vector2)transform.position)) > 0f)
                {
                    moveDirection = -moveDirection;
                }
            }
            else
            {
                moveDirection = ((Vector2)collider.bounds.center - (Vector2)transform.position).normalized;
            }

            m_escapeDamageDist = distance;
            m_escapeDamageDirection = moveDirection;
        }
    }

    /// <summary>
    /// A repeating damage effect is sent the register-stay message with this object, as status
    /// zones are in MsgEnterStatusZone; one-off hits are left alone.
    /// </summary>
    void OnDamaged(DamageInfo info)
    {
        if (enabled == false || info == null || info.m_source == null || info.m_source.m_source == null)
            return;

        DamageEffect damageEffect = info.m_source.m_source.GetComponent<DamageEffect>();
        if (damageEffect != null && damageEffect.GetRepeating() == true)
        {
            info.m_source.m_source.SendMessage(Constants.MSG_REGISTERSTAYCALLBACK, gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// True when something on the mask lies between the hero and the point and is not part of
    /// target; with a null target any hit counts.
    /// </summary>
    bool RayToTarget(Transform target, Vector2 targetPos, int mask)
    {
        Vector2 dir = targetPos - (Vector2)m_transform.position;
        float dist = Utils.NormalizeMag(ref dir);

        return RayToTarget(target, dir, dist, mask);
    }

    bool RayToTarget(Transform target, Vector2 direction, float distance, int mask)
    {
        RaycastHit[] raycastHits = Physics.RaycastAll((Vector2)transform.position, direction, distance, mask);
        for (int i = 0; i < raycastHits.Length; ++i)
        {
            if (target == null || raycastHits[i].collider.transform.IsChildOf(target) == false)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True while an attack is running but has not yet spawned its effect. Damage escape and the
    /// projectile checks then ignore low-priority damage, so the wind-up continues.
    /// </summary>
    bool ShouldIgnoreLowPriorityDamage()
    {
        return m_attacks.GetAttacking() == true && m_attacks.GetHasCurrAttackSpawnedEffect() == false;
    }

    void MsgEnterStatusZone(DamageSource source)
    {
        if (enabled == false || source == null || source.m_source == null)
            return;

        source.m_source.SendMessage(Constants.MSG_REGISTERSTAYCALLBACK, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
