/*
 * Runs one character (hero, monster or ghost) as a state machine on Unity callbacks. InitAsPlayer
 * or InitAsAI calls Init, which caches the sibling components, builds the base attack set, chooses
 * weapon attacks for heroes, sets up statuses and GUI bars, and then enters Spawn. Each Update
 * ticks attacks and statuses, runs OnUpdateState for the current state, and applies any state
 * queued by QueueState through SetState, which runs OnExitState for the old state and then
 * OnEnterState for the new one. Damage, kills, pickups, triggers and animation events arrive as
 * OnDamaged, OnKilled, Msg*, OnTrigger* and Anim* calls, which change state directly or queue a
 * new one. Human input is read through PlayerData, while AI instances take their attack choice
 * from PlayerAI and despawn when they stay outside the current room or when their spawner is
 * missing or is the hero.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class Player : MonoBehaviour, IAttacksOwner, IPickupCollector
{
    /// <summary>
    /// XP dropped when a non-hero is killed, passed through the killer's XPSpawned modifier and
    /// rounded in OnKilled; heroes drop a level-based amount instead.
    /// </summary>
    [SerializeField, Header("XP")] private MinMaxRange m_xpOnKill = new MinMaxRange(3.0f, 4.0f);
    /// <summary>
    /// Base evolve price, used by GetEvolveCost when no override entry matches the form being
    /// evolved from.
    /// </summary>
    [SerializeField, Header("Evolve")] private float m_evolveCost = 1.0f;
    [SerializeField] private bool m_allowRedShadow = true;
    /// <summary>
    /// Gates both the low-health bleeding status added in Update and the blood pools and smears
    /// spawned on death.
    /// </summary>
    [SerializeField] private bool m_bloodEffectsEnabled = true;

    /// <summary>
    /// Hero and ghost flags select branches throughout: heroes get weapons, colour swaps, the XP
    /// bar, the healthy status and hero modifiers, while ghosts use their own spawn path, skip the
    /// room check and despawn when their player data is reset.
    /// </summary>
    [SerializeField, Header("Type")] private bool m_isHero = false;
    [SerializeField] private bool m_isGhost = false;
    [SerializeField] private Player[] m_evolveTo = null;
    /// <summary>
    /// Pairs a source GameObject with a price; GetEvolveCost and GetIsEvolveCircular match entries
    /// by comparing m_evolveTo against the evolve-from object by reference.
    /// </summary>
    [Serializable]
    private class EvolveCostOverride
    {
        public GameObject m_evolveTo;
        public float price;
    }
    [SerializeField] private EvolveCostOverride[] m_evolveToCostOverride = null;

    /// <summary>
    /// The spawn clip is optional: without it a non-ghost plays the Unity spawn animation and goes
    /// straight to Idle, and a ghost is hidden until SystemLevel.GhostSpawnDelay has passed.
    /// </summary>
    [SerializeField, Header("Visuals")] private exSpriteAnimClip m_animationSpawn = null;
    /// <summary>
    /// Idle, run and dead clips are added to the sprite animation in Init without null checks,
    /// unlike the spawn and knockback clips.
    /// </summary>
    [SerializeField] private exSpriteAnimClip m_animationIdle = null;
    [SerializeField] private exSpriteAnimClip m_animationRun = null;
    [SerializeField] private exSpriteAnimClip m_animationDead = null;
    /// <summary>
    /// Optional; when null, entering Knockback queues Idle right away, and Knockback() never enters
    /// that state, falling back to a zero-length stun when attacking.
    /// </summary>
    [SerializeField] private exSpriteAnimClip m_animationKnockback = null;
    [SerializeField] private exSpriteAnimClip m_animationStatue = null;
    [SerializeField] private PlayerShadow m_shadowPrefab = null;
    /// <summary>
    /// Each entry is spawned through the active attack set on every hit with a positive amount;
    /// m_spawnOnDeath entries are spawned once on the first lethal hit.
    /// </summary>
    [SerializeField] private DamageEffectData[] m_spawnOnHit = null;
    [SerializeField] private DamageEffectData[] m_spawnOnDeath = null;
    [SerializeField] private bool m_delayGhostSpawnOnDeath = false;

    /// <summary>
    /// Local offset where attack effects start; GetAttackSpawnNode adds the current grab offset,
    /// and the debug special override mirrors its x when the character faces left.
    /// </summary>
    [SerializeField, Header("Attacks")] private Vector2 m_attackSpawnNode = Vector2.right;
    [SerializeField] private Attacks.eAttackOrderType m_attackOrderType = Attacks.eAttackOrderType.InOrder;
    [SerializeField] private float m_comboResetTime = 10.0f;
    [SerializeField] private bool m_showDirectionIndicator = false;
    /// <summary>
    /// Init appends the special attack to this list, so the special's id is the last index; the
    /// Attack state falls back to Idle when the list is empty.
    /// </summary>
    [SerializeField] private List<AttackData> m_attacks = new List<AttackData>(1);
    [SerializeField] private bool m_hasSpecialAttack = false;
    [SerializeField] private AttackData m_specialAttack = null;
    /// <summary>
    /// Charge time used when no weapon or powerup special applies; Init also seeds m_specialCharge
    /// with it, so with an unmodified charge time the special is ready after the first frame's
    /// Update.
    /// </summary>
    [SerializeField] private float m_specialAttackChargeTime = 5.0f;
    [SerializeField] private bool m_specialCancelsCooldown = true;
    [SerializeField] private Powerup m_attackPowerupPrefab = null;
    [SerializeField] private List<DamageEffectData> m_attackDamageEffects = new List<DamageEffectData>(1);
    /// <summary>
    /// Combined with the weapon's own hold-to-aim flag in GetHoldToAim; either one enables aiming
    /// while the action button is held.
    /// </summary>
    [SerializeField] private bool m_holdToAim = false;

    /// <summary>
    /// Knockback impulse is this speed times the hit's and the caller's multipliers, applied for
    /// m_knockbackTime seconds through PlayerMovement.Push.
    /// </summary>
    [SerializeField, Header("Knockback")] private float m_knockbackSpeed = 200.0f;
    [SerializeField] private float m_knockbackTime = 0.3f;
    /// <summary>
    /// When false, a damaging hit during Attack or AttackSpecial only pushes the character and does
    /// not change its state.
    /// </summary>
    [SerializeField] private bool m_knockbackCancelsAttack = false;

    [SerializeField, Header("Sound")] private AudioCue m_soundHit = null;
    [SerializeField] private AudioCue m_soundDie = null;

    [SerializeField, Header("Portrait")] private bool m_portraitEnabled = true;
    [SerializeField] private bool m_portraitFlipped = false;
    /// <summary>
    /// Subtracted from the sprite offset when a portrait is built; m_portraitOffsetEvolve replaces
    /// it in the evolve menu.
    /// </summary>
    [SerializeField] public Vector2 m_portraitOffset = Vector2.zero;
    [SerializeField] public Vector2 m_portraitOffsetEvolve = Vector2.zero;
    [SerializeField] private exSpriteAnimClip m_portraitAnim = null;

    /// <summary>
    /// Cached in Awake and used in place of the transform property.
    /// </summary>
    private Transform m_transform = null;
    /// <summary>
    /// Null for plain AI instances; input, modifiers, XP and analytics code all check it before
    /// use.
    /// </summary>
    private PlayerData m_playerData = null;
    /// <summary>
    /// Written only in debug builds, so GetCurrentStateName returns null in other builds.
    /// </summary>
    private string m_dbgStateName = null;
    /// <summary>
    /// Active attack set; for a hero with a weapon it is initialised from the weapon's data,
    /// otherwise Init makes it the same object as m_playerAttackBase, which Update then ticks only
    /// once.
    /// </summary>
    private Attacks m_playerAttacks = new Attacks();
    /// <summary>
    /// The character's own attack set, built in Init from the serialized attacks; AnimEffect and
    /// death blood effects always use it, even while a weapon set is active.
    /// </summary>
    private Attacks m_playerAttackBase = new Attacks();
    private ePlayerState m_state = ePlayerState.None;
    /// <summary>
    /// Queued state, applied by Update after OnUpdateState; None means nothing is queued, and
    /// SetState clears it.
    /// </summary>
    private ePlayerState m_stateNext = ePlayerState.None;
    /// <summary>
    /// Seconds spent in the current state; SetState resets it after OnEnterState, and OnUpdateState
    /// adds the frame time at its end.
    /// </summary>
    private float m_stateTime = 0.0f;
    private exSprite m_sprite = null;
    private exSpriteAnimation m_spriteAnimation = null;
    private Animation m_unityAnimation = null;
    private PlayerMovement m_playerMovement = null;
    private Health m_health = null;
    /// <summary>
    /// Update does nothing until Init has run, and SetSpawnAnimation and SetDeathAnimation only
    /// register clips once this is set.
    /// </summary>
    private bool m_initialised = false;
    private PlayerStatusManager m_statusManager = new PlayerStatusManager();
    /// <summary>
    /// Last shadow alpha applied, so AnimShadowAlpha can skip repeated calls with the same value.
    /// </summary>
    private float m_shadowAlpha = 1.0f;
    /// <summary>
    /// Set by the AnimRun animation event to let Attack and Knockback switch to Run or Stun before
    /// their clip ends; cleared when leaving attack, stun, knockback and cutscene states.
    /// </summary>
    private bool m_animRunOn = false;
    private bool m_hasEverPressedButton = false;
    private float m_indicatorEffectTimer = 0.0f;
    /// <summary>
    /// Captured lazily in OnAnimationSetChanged and put back when the status manager supplies no
    /// idle animation.
    /// </summary>
    private Material m_originalMaterial = null;
    /// <summary>
    /// Layer restored by AnimCollideOn at every state exit; OnKilled overwrites it so a dead
    /// character keeps its death layer.
    /// </summary>
    private int m_originalLayer = 0;

    /// <summary>
    /// True for AI-driven bodies; OnInhabitAI clears it and sets m_inhabitedAi instead, which
    /// Update uses to keep health statuses off bodies a player has taken over.
    /// </summary>
    private bool m_ai = false;
    private bool m_inhabitedAi = false;
    /// <summary>
    /// PlayerData of the character that spawned this AI; kills and attacks by the AI are credited
    /// to it through GetAttackSpawnerPlayer.
    /// </summary>
    private PlayerData m_spawner = null;
    private PlayerAI m_playerAI = null;

    /// <summary>
    /// Grows every frame and is zeroed on entering and leaving Knockback; Knockback() only
    /// re-enters that state after Constants' knockback stun cooldown has passed.
    /// </summary>
    private float m_timeSinceKnockback = 0.0f;
    private float m_specialCharge = 0.0f;
    /// <summary>
    /// Damage carried by the grabber's attack; AnimGrabDamage applies it during the grab, and
    /// AnimGrabDrop or the end of the grab animation clears it.
    /// </summary>
    private DamageInfo m_grabDamage = null;
    private GUIHealthBar m_healthbar = null;
    private GUIActionIndicator m_guiActionIndicator = null;
    private Prop m_actionableProp = null;

    /// <summary>
    /// Names of Unity Animation clips; PlayUnityAnimClip and StopUnityAnimClip never interrupt
    /// either one, and Init adds the spawn clip under its name.
    /// </summary>
    private static readonly string ANIM_HIT_NAME = "AnimHitBounce";
    private static readonly string ANIM_SPAWN_NAME = "AnimSpawn";

    private static readonly float INDICATOR_EFFECT_TIME = 0.0f;

    /// <summary>
    /// Status classes are looked up with GetHasStatusWithClass, while the source names let
    /// RemoveStatus take off exactly the statuses Update added.
    /// </summary>
    private static readonly string STATUS_CLASS_BLEEDING = "Bleeding";
    private static readonly string STATUS_SOURCE_LOWHEALTH = "LowHealth";
    private static readonly string STATUS_CLASS_HEALTHY = "Healthy";
    private static readonly string STATUS_SOURCE_HIGHHEALTH = "HighHealth";
    private static readonly string STATUS_CLASS_STUNNED = "Stun";
    /// <summary>
    /// Source name for the status a weapon grants its owner, so equipping a new weapon removes the
    /// previous weapon's status first.
    /// </summary>
    private static readonly string STR_WEAPONSTATUS = "WEP";

    /// <summary>
    /// States whose integer values are set in this mask allow the attack direction indicator;
    /// OnEnterState checks the new state against it after every transition.
    /// </summary>
    private static readonly BitMask STATES_CAN_ATTACK = new BitMask(new int[] { (int)ePlayerState.Idle, (int)ePlayerState.Run, (int)ePlayerState.Attack, (int)ePlayerState.AttackSpecial });

    private bool m_hasBleedingStatus = false;
    private bool m_hasHealthyStatus = false;
    /// <summary>
    /// Powerup collected from the character's or weapon's prefab; it is removed before being
    /// replaced and on death or destruction.
    /// </summary>
    private Powerup m_attackPowerup = null;
    /// <summary>
    /// Set by the AnimComboEnd event; the next normal attack entry then starts a fresh combo, and
    /// the flag is cleared right after.
    /// </summary>
    private bool m_cancelCombo = false;
    /// <summary>
    /// AnimLoopStart records the current clip and time; while the start time is positive, Update
    /// replays that clip from it whenever the sprite animation stops, and every state exit resets
    /// it to -1.
    /// </summary>
    private string m_animLoopAnimName = null;
    private float m_animLoopStartTime = -1.0f;

    private static readonly float TRAPENTER_INPUTOFFSET_MULTI = 0.0f;

    /// <summary>
    /// Set when an action press is used on a prop, so holding that press does not count as aiming;
    /// cleared once the action button is released.
    /// </summary>
    private bool m_holdToAimCanceled = false;
    /// <summary>
    /// Button that paused the current attack via AnimAim; releasing that button resumes the attack
    /// in the Attack state update.
    /// </summary>
    private eInput m_pauseAttackButton = eInput.Action;
    /// <summary>
    /// Ring buffer of the last ATTACKS_HIT_COUNT attack ids that scored a first hit on an enemy;
    /// the index advances before each write, so writes go to slots 1, 2, ... 9, 0, 1.
    /// </summary>
    private int m_attacksHitIndex = 0;
    private int[] m_attacksHit = new int[ATTACKS_HIT_COUNT];
    private static readonly int ATTACKS_HIT_COUNT = 10;

    /// <summary>
    /// Remembers that a cutscene turned the collider off, so only that cutscene's exit turns it
    /// back on.
    /// </summary>
    private bool m_cutsceneColliderOff = false;

    /// <summary>
    /// Offset applied by grab animation events; added to the attack spawn node, death effect
    /// positions and the health bar, and applied to the position when Grabbed ends.
    /// </summary>
    private Vector2 m_grabOffset = Vector2.zero;
    private Vector3 m_healthBarOffset = Vector3.zero;
    private Vector2 m_grabOriginalSpriteOffset = Vector2.zero;

    /// <summary>
    /// Remaining stun in seconds; Stun keeps the larger of the current and new times, and the Stun
    /// and Knockback states count it down.
    /// </summary>
    private float m_stunTime = -1;

    /// <summary>
    /// Props touched in the latest physics step; FixedUpdate clears it and the trigger callbacks
    /// refill it, so it never holds props that stopped overlapping.
    /// </summary>
    private List<Prop> m_props = new List<Prop>();
    /// <summary>
    /// Last floor zone touched; FixedUpdate resets it to Normal whenever speed exceeds 1 (squared
    /// speed above 1).
    /// </summary>
    private FloorZone.eType m_floorType = FloorZone.eType.Normal;

    /// <summary>
    /// Consecutive fixed steps an alive AI has spent outside the current room; FixedUpdate despawns
    /// it once this passes 2.
    /// </summary>
    private int m_fodderOutsideRoomFrames = 0;
    private IEnumerator m_coroutineCheckInsideRoom = null;

    /// <summary>
    /// Sources that block attacking; both input handlers require it to be empty, and its Update
    /// call each frame lets timed entries expire.
    /// </summary>
    private TimedList<string> m_dontAttackList = new TimedList<string>();
    public System.Action<Player, DamageInfo> CallbackOnDie = null;
    public System.Action<Player, Powerup> CallbackOnCollectPowerup = null;

    [SerializeField, Header("Bots"), Tooltip("If less than 1 then there'll be a chance that hero  won't prioritise this as a target above others, lower the value, less the chance")]
    private float m_botTargetChance = 1.0f;

    /// <summary>
    /// Level times of the last unused press; a press stays buffered while less than the queue time
    /// has passed, so a press at 3.00 s with a 0.2 s queue still triggers an attack at 3.15 s.
    /// Starting at -10 means nothing is buffered when a level begins.
    /// </summary>
    private float m_timePressedAttack = -10.0f;
    private float m_timePressedSpecial = -10.0f;

    /// <summary>
    /// Cleared at the start of each Update and filled by HandleActionInput when a prop can be
    /// actioned; the hero's action indicator shows it later in the same Update.
    /// </summary>
    private string m_actionText = string.Empty;

    /// <summary>
    /// Unbinds the player; a ghost body is despawned since it only exists for its player. Called on
    /// a body when its PlayerData moves to a different GameObject.
    /// </summary>
    public void ResetPlayerData()
    {
        m_playerData = null;
        if (m_isGhost)
        {
            this.gameObject.Despawn();
        }
    }

    /// <summary>
    /// Hands an existing AI body to a player: AI is switched off, the player's previous body is
    /// released, the PlayerData learns its new object, movement and bot control are rebound, and a
    /// short stun plus the spawn flash mark the change.
    /// </summary>
    public void OnInhabitAI(PlayerData playerData)
    {
        m_ai = false;
        if (m_playerAI != null)
        {
            m_playerAI.enabled = false;
        }

        m_playerData = playerData;

        if (m_playerData != null)
        {
            OnBotControlledChange();

            if (playerData.GameObject != null && playerData.GameObject != this.gameObject)
            {
                playerData.GameObject.GetComponent<Player>().ResetPlayerData();
            }
            // The third argument counts the body as alive only when it is not a ghost and not
            // already dead.
            m_playerData.OnGameObjectAssigned(this.gameObject, m_isHero, !m_isGhost && m_state != Player.ePlayerState.Dead, true);
            m_playerMovement.OnInhabitAI(playerData);

            m_inhabitedAi = true;
        }

        // Stun has no effect while the state is Spawn or Dead; otherwise it blocks input for 0.2
        // s.
        this.Stun(0.2f, false);
        this.ResetLocalScale();
        m_unityAnimation.Play(ANIM_SPAWN_NAME);
    }

    /// <summary>
    /// Returns the body to AI control: the player binding is dropped, PlayerAI is re-enabled and
    /// movement is switched back before the bot component is updated.
    /// </summary>
    public void OnUninhabitAI()
    {
        m_playerData = null;
        m_ai = true;

        m_inhabitedAi = false;

        if (m_playerAI != null)
        {
            m_playerAI.enabled = true;
        }

        m_playerMovement.OnUninhabitAI();
        OnBotControlledChange();
    }

    /// <summary>
    /// The Bot component runs only when the bound PlayerData is a bot; with no player data it is
    /// disabled.
    /// </summary>
    public void OnBotControlledChange()
    {
        Bot bot = this.GetComponent<Bot>();
        if (bot != null)
        {
            if (m_playerData != null && m_playerData.IsBot == true)
            {
                bot.enabled = true;
                bot.SetPlayerData(m_playerData);
            }
            else
            {
                bot.enabled = false;
            }
        }
    }

	public void OnEncounterEnded()
	{
		GetStatusManager().OnEncounterEnded();
	}
	
    /// <summary>
    /// Spawns the setup's indicator effect at a fixed depth and parented to this transform, then
    /// restarts the indicator timer.
    /// </summary>
    public void SpawnIndicatorEffect()
    {
        Vector3 spawnPos = m_transform.position;
        spawnPos.z = 5.0f;

        m_playerData.Setup.m_indicator.Spawn(spawnPos, Quaternion.identity, m_transform);

        m_indicatorEffectTimer = INDICATOR_EFFECT_TIME;
    }

    public string GetCurrentStateName()
    {
        return (m_dbgStateName);
    }

    public PlayerData GetPlayerData()
    {
        return m_playerData;
    }

    public bool GetIsHero()
    {
        return m_isHero;
    }

    public bool GetIsAI()
    {
        return m_ai;
    }

    public float GetBotTargetChance()
    {
        return m_botTargetChance;
    }

    public Attacks GetAttackComponent()
    {
        return m_playerAttacks;
    }

    public Powerup GetAttackPowerup()
    {
        return m_attackPowerup;
    }

    public Player[] GetEvolveTo()
    {
        return m_evolveTo;
    }

    public bool GetHasEvolveToCostOverride()
    {
        return m_evolveToCostOverride != null && m_evolveToCostOverride.Length > 0;
    }

    /// <summary>
    /// True when an override entry names evolveFrom, meaning this form lists the form it would
    /// evolve from.
    /// </summary>
    public bool GetIsEvolveCircular(GameObject evolveFrom)
    {
        if (m_evolveToCostOverride != null)
        {
            for (int i = 0; i < m_evolveToCostOverride.Length; i++)
            {
                if (m_evolveToCostOverride[i].m_evolveTo == evolveFrom)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Override price wins when one matches evolveFrom, otherwise the base cost is used; either is
    /// scaled by SystemBalance.VitaeMultiplier and floored, so a price of 3 with a multiplier of
    /// 1.5 gives 4.5 and then 4.
    /// </summary>
    public float GetEvolveCost(PlayerGameData gameData, GameObject evolveFrom)
    {
        if (m_evolveToCostOverride != null)
        {
            for (int i = 0; i < m_evolveToCostOverride.Length; i++)
            {
                if (m_evolveToCostOverride[i].m_evolveTo == evolveFrom)
                {
                    return (Mathf.Floor(m_evolveToCostOverride[i].price * SystemBalance.VitaeMultiplier));
                }
            }
        }

        return Mathf.Floor(m_evolveCost * SystemBalance.VitaeMultiplier);
    }

    public float GetStateTime()
    {
        return (m_stateTime);
    }

    /// <summary>
    /// Time spent idle, or 0 in any other state.
    /// </summary>
    public float GetIdleTime()
    {
        if (m_state == ePlayerState.Idle)
        {
            return m_stateTime;
        }

        return 0.0f;
    }

    public float GetFaceAngle()
    {
        return m_playerMovement.GetFaceAngle();
    }

    public bool GetStunned()
    {
        return (m_statusManager.GetHasStatusWithClass(STATUS_CLASS_STUNNED));
    }

    public FloorZone.eType GetFloorType()
    {
       return (m_floorType);
    }

    /// <summary>
    /// Fetches the Health component on first use, so it works before Init has run.
    /// </summary>
    public Health GetHealthComponent()
    {
        if (m_health == null)
        {
            m_health = this.GetComponent<Health>();
        }

        return m_health;
    }

    public GUIHealthBar GetGUIHealthBar()
    {
        return m_healthbar;
    }

    /// <summary>
    /// XP bar is hidden in cutscenes, when dead, and whenever the tutorial asks for it.
    /// </summary>
    public bool GetShouldHideXPBar()
    {
        return m_state == Player.ePlayerState.Cutscene
            || m_state == Player.ePlayerState.CutsceneInterruptible
            || m_state == Player.ePlayerState.Dead
            || SystemTutorial.GetShouldHideXPBar();
    }

    public bool GetRedShadowAllowed()
    {
        return m_allowRedShadow;
    }

    /// <summary>
    /// A hero's swappable powerup can supply a special even when the attack set has none; for
    /// everyone else only the attack set is checked.
    /// </summary>
    public bool HasSpecialOrPowerupAttack()
    {
        if (GetIsHero() && GetPlayerData() != null && GetPlayerData().GameData.GetPowerupSwappable() != null && GetPlayerData().GameData.GetPowerupSwappable().HasSpecialAttack())
        {
            return (true);
        }
        return (GetAttackComponent().HasSpecialAttack());
    }

    /// <summary>
    /// Passes whether an attack is already running, so the attack set can continue a combo, and
    /// whether AnimComboEnd asked to restart it.
    /// </summary>
    public AttackData GetNextAttackData()
    {
        return (GetAttackComponent().GetNextAttackData(GetInAttackState(), m_cancelCombo));
    }

    public bool GetInAttackState()
    {
        return (m_state == ePlayerState.Attack || m_state == ePlayerState.AttackSpecial);
    }

    public bool HasSpecialAttack()
    {
        return (GetAttackComponent().HasSpecialAttack());
    }

    /// <summary>
    /// Ready only with player data, a special to use, a living player and a charge strictly above
    /// the charge time, so with a 5 s charge time a timer of 5.0 is not ready and 5.01 is.
    /// </summary>
    public bool GetSpecialReady()
    {
        if (GetPlayerData() == null || HasSpecialOrPowerupAttack() == false)
        {
            return false;
        }
        if (GetPlayerData().IsAlive == false)
        {
            return false;
        }
        return (GetSpecialChargeTimer() > GetSpecialChargeTime());
    }

    public float GetSpecialChargeTimer()
    { 
        return m_specialCharge; 
    }

    /// <summary>
    /// Same test with the timer moved forward by leadInTime: with a 5 s charge time, a timer of 4.6
    /// and a lead-in of 0.5 give 5.1 and count as ready.
    /// </summary>
    public bool GetSpecialReady(float leadInTime)
    {
        if (GetPlayerData() == null || HasSpecialOrPowerupAttack() == false)
        {
            return false;
        }
        if (GetPlayerData().IsAlive == false)
        {
            return false;
        }
        return (GetSpecialChargeTimer() + leadInTime > GetSpecialChargeTime());
    }

    /// <summary>
    /// Charge progress clamped to 0..1, so 2.5 s of a 5 s charge gives 0.5 and anything past the
    /// charge time gives 1.
    /// </summary>
    public float GetSpecialChargeRatio()
    {
        return Mathf.Clamp(GetSpecialChargeTimer() / GetSpecialChargeTime(), 0.0f, 1.0f);
    }

    /// <summary>
    /// Heroes use, in order, the weapon special's charge time, the swappable powerup's, then their
    /// own, each through the HeroSpecialChargeTime modifier; monsters use their own time through
    /// MonsterSpecialChargeTime; without player data the raw serialized time is returned.
    /// </summary>
    public float GetSpecialChargeTime()
    {
        if (GetPlayerData() != null)
        {
            if (GetIsHero())
            {
                if (GetPlayerData().GameData.GetWeaponData() != null && GetPlayerData().GameData.GetWeaponData().m_specialAttack != null)
                {
                    return (GetPlayerData().GameData.Modify(PlayerModifier.eType.HeroSpecialChargeTime, GetPlayerData().GameData.GetWeaponData().m_specialAttack.m_chargeTime));
                }
                else if (GetPlayerData().GameData.GetPowerupSwappable() != null && GetPlayerData().GameData.GetPowerupSwappable().HasSpecialAttack())
                {
                    return (GetPlayerData().GameData.Modify(PlayerModifier.eType.HeroSpecialChargeTime, GetPlayerData().GameData.GetPowerupSwappable().GetSpecialChargeTime()));
                }
                else
                {
                    return (GetPlayerData().GameData.Modify(PlayerModifier.eType.HeroSpecialChargeTime, m_specialAttackChargeTime));
                }
            }
            else
            {
                return (GetPlayerData().GameData.Modify(PlayerModifier.eType.MonsterSpecialChargeTime, m_specialAttackChargeTime));
            }
        }
        return (m_specialAttackChargeTime);
    }
    
    public bool GetBleeding()
    { return (m_hasBleedingStatus); }

    public bool GetHealthy()
    { return (m_hasHealthyStatus); }

    public bool GetDelayGhostSpawnOnDeath()
    {
        return (m_delayGhostSpawnOnDeath);
    }

    /// <summary>
    /// Only a living character enters Stairs; the given clip is added and played, and the character
    /// is moved to the stairs plus the offset. Returns whether this happened.
    /// </summary>
    public bool GoDownStairs(GameObject stairs, exSpriteAnimClip heroAnim, Vector2 heroOffset)
    {
        if (m_health.IsAlive() == true)
        { 
            SetState(ePlayerState.Stairs);

            m_spriteAnimation.AddAnimation(heroAnim);
            m_spriteAnimation.Play(heroAnim.name);

            m_transform.position = (Vector2)stairs.transform.position + heroOffset;

            return true;
        }
        return false;
    }
    
    public ePlayerState GetState()
    { return m_state; }

    /// <summary>
    /// Entering InProp hides the character, turns off its collider and input and makes it
    /// invincible through OnEnterProp; the position is snapped to the prop both before and after
    /// movement is stopped.
    /// </summary>
    public void EnterProp(Vector2 position)
    {
        SetState(ePlayerState.InProp);
        m_transform.position = new Vector3(position.x, position.y, m_transform.position.z);

        m_playerMovement.Stop();

        m_transform.position = new Vector3(position.x, position.y, m_transform.position.z);
    }

    /// <summary>
    /// Leaving InProp for Idle restores collider, renderer, animation, input and vulnerability in
    /// OnExitState.
    /// </summary>
    public void ExitProp(Vector2 position)
    {
        m_transform.position = new Vector3(position.x, position.y, m_transform.position.z);
        SetState(ePlayerState.Idle);
    }

    public Prop GetActionableProp()
    {
        return m_actionableProp;
    }

    /// <summary>
    /// Removes the old weapon's colour swaps before equipping so they do not stack with the new
    /// ones; returns the previous weapon, or null without player data.
    /// </summary>
    public WeaponData ChangeWeapon(WeaponData weapon)
    {
        WeaponData previousWeapon = null;
        if (GetPlayerData() != null)
        {
            previousWeapon = GetPlayerData().GameData.GetWeaponData();
        }

        RemoveColorSwaps(previousWeapon);
        EquipWeapon(weapon, false);

        return (previousWeapon);
    }

    public bool IsInProp()
    {
        return m_state == ePlayerState.InProp;
    }

    public exSpriteAnimClip GetAnimationStatue()
    { return (m_animationStatue); }
    
    public void AttackOff(string source)
    { m_dontAttackList.Add(source); }

    /// <summary>
    /// Timed block that expires on its own through m_dontAttackList.Update; the untimed overload
    /// lasts until AttackOn removes the same source.
    /// </summary>
    public void AttackOff(string source, float time)
    { m_dontAttackList.Add(source, time); }

    public void AttackOn(string source)
    { m_dontAttackList.Remove(source); }

    public bool GetPortraitEnabled()
    { return (m_portraitEnabled); }
        
    /// <summary>
    /// Portrait offset is the sprite offset minus the configured offset, scaled by the portrait's
    /// scale and mirrored when the flip setting disagrees with the portrait; offset (0,10) minus
    /// (2,4) at scale 2 gives (-4,12), or (4,12) after a flip. Shows the first frame of the
    /// portrait clip, or of the idle clip.
    /// </summary>
    public void SetupPortrait(exSprite portraitSprite, bool evolveMenu = false)
    {
        if (m_sprite == null)
        {
            m_sprite = this.GetComponent<exSprite>();
        }

        var anim = m_portraitAnim != null ? m_portraitAnim : GetIdleAnim();

        var offset = m_sprite.offset - (evolveMenu ? m_portraitOffsetEvolve : m_portraitOffset);
        offset.Scale(portraitSprite.scale);

        if (m_portraitFlipped && !portraitSprite.isHFlipped)
        {
            offset.x = -offset.x;
            portraitSprite.HFlip();
        }
        else if (!m_portraitFlipped && portraitSprite.isHFlipped)
        {
            offset.x = -offset.x;
            portraitSprite.HFlip();
        }

        portraitSprite.offset = offset;
        portraitSprite.SetSprite(anim.frameInfos[0].atlas, anim.frameInfos[0].index);

        ApplyColorSwap(portraitSprite.gameObject);
    }

    /// <summary>
    /// Same offset and flip handling as SetupPortrait, but uses the run clip and replaces any clip
    /// of that name on the portrait's animation before playing it.
    /// </summary>
    public void SetupPortraitAnimRun(exSprite portraitSprite, exSpriteAnimation portraitSpriteAnim, bool evolveMenu = false)
    {
        if (m_sprite == null)
        {
            m_sprite = this.GetComponent<exSprite>();
        }

        var anim = GetRunAnim();

        var offset = m_sprite.offset - (evolveMenu ? m_portraitOffsetEvolve : m_portraitOffset);
        offset.Scale(portraitSprite.scale);

        if (m_portraitFlipped && !portraitSprite.isHFlipped)
        {
            offset.x = -offset.x;
            portraitSprite.HFlip();
        }
        else if (!m_portraitFlipped && portraitSprite.isHFlipped)
        {
            offset.x = -offset.x;
            portraitSprite.HFlip();
        }

        portraitSprite.offset = offset;
        portraitSprite.SetSprite(anim.frameInfos[0].atlas, anim.frameInfos[0].index);

        if (portraitSpriteAnim.GetAnimation(anim.name) != null)
        {
            portraitSpriteAnim.RemoveAnimation(portraitSpriteAnim.GetAnimation(anim.name).clip);
        }
        portraitSpriteAnim.AddAnimation(anim.name, anim);
        portraitSpriteAnim.Play(anim.name);
    }

    /// <summary>
    /// Before Init the clip is only stored, and Init adds it; after Init it is added to the sprite
    /// animation at once.
    /// </summary>
    public void SetSpawnAnimation(exSpriteAnimClip anim)
    {
        if (m_initialised && m_spriteAnimation != null)
        {
            m_spriteAnimation.AddAnimation(anim);
        }
        m_animationSpawn = anim;
    }

    public void SetDeathAnimation(exSpriteAnimClip anim)
    {
        if (m_initialised && m_spriteAnimation != null)
        {
            m_spriteAnimation.AddAnimation(anim);
        }
        m_animationDead = anim;
    }

    /// <summary>
    /// Queues Idle so the next Update ends the spawn delay.
    /// </summary>
    public void SkipGhostSpawnDelay()
    {
        if (m_state == ePlayerState.Spawn)
        {
            QueueState(ePlayerState.Idle);
        }
    }

    public GameObject SpawnEffect(DamageEffectData effectData)
    {
        return m_playerAttacks.SpawnEffect(effectData);
    }

    /// <summary>
    /// Animation.Play returns false when the clip is not on the component, so the clip is added
    /// under its own name and played again.
    /// </summary>
    public void PlayUnityAnimation(AnimationClip animClip)
    {
        if (m_unityAnimation != null && animClip != null)
        {
            this.ResetLocalScale();
            if (m_unityAnimation.Play(animClip.name) == false)
            {
                m_unityAnimation.AddClip(animClip, animClip.name);
                m_unityAnimation.Play(animClip.name);
            }
        }
    }

    /// <summary>
    /// Rewinding before stopping returns the animated properties to the clip's start; the scales
    /// are then reset to undo any scaling the clip left.
    /// </summary>
    public void StopUnityAnimation()
    {
        if (m_unityAnimation == null)
        {
            return;
        }

        if (m_unityAnimation.isPlaying == true)
        {
            m_unityAnimation.Rewind();
            m_unityAnimation.Stop();

            this.ResetLocalScale();
            m_sprite.scale = Vector2.one;
        }
    }

    /// <summary>
    /// Called by the status manager and on weapon change; living characters in movement or attack
    /// states re-enter Idle so the new idle and run clips take effect at once.
    /// </summary>
    public void OnAnimationSetChanged()
    {
        if (m_originalMaterial == null)
        {
            m_originalMaterial = GetComponent<Renderer>().material;
        }

        if (m_health.IsAlive() == true)
        {
            if (m_state == ePlayerState.Idle || 
                m_state == ePlayerState.Run ||
                m_state == ePlayerState.Knockback ||
                m_state == ePlayerState.Attack ||
                m_state == ePlayerState.AttackSpecial)
            {
                SetState(ePlayerState.Idle);
            }
        }
        
        if (m_statusManager.GetIdleAnim() == null)
        {
            GetComponent<Renderer>().material = m_originalMaterial;
        }
    }

    /// <summary>
    /// Callback from the status manager when its Unity animation stops; clears it unless the hit or
    /// spawn clip is playing.
    /// </summary>
    public void OnStatusUnityAnimationStopped()
    {
        if (m_unityAnimation != null)
        {
            this.StopUnityAnimClip();
        }
    }

    public PlayerStatusManager GetStatusManager()
    { return m_statusManager; }

    /// <summary>
    /// Statuses are only added to living characters; both overloads check the Health component.
    /// </summary>
    public void AddStatus(Status status, DamageSource damageSource, string sourceName)
    {
        if (this.GetHealthComponent().IsAlive() == true)
        {
            m_statusManager.AddStatus(status, damageSource, sourceName);
        }
    }
    public void AddStatus(Status status, string sourceName)
    { 
        if (this.GetHealthComponent().IsAlive() == true)
        {
            m_statusManager.AddStatus(status, null, sourceName); 
        }
    }

    public void RemoveStatus(string sourceName)
    { m_statusManager.RemoveStatus(sourceName); }

    /// <summary>
    /// Idle clip priority is the tutorial's hero clip, then the status manager's, then the equipped
    /// weapon's for heroes, then the serialized clip; the first two are registered with the sprite
    /// animation on demand because playback looks clips up by name.
    /// </summary>
    public exSpriteAnimClip GetIdleAnim()
    {
        if (SystemTutorial.GetActive() && m_isHero && SystemTutorial.GetHeroIdleAnim() != null)
        {
            if (m_spriteAnimation.GetAnimation(SystemTutorial.GetHeroIdleAnim().name) == null)
            {
                m_spriteAnimation.AddAnimation(SystemTutorial.GetHeroIdleAnim());
            }
            return SystemTutorial.GetHeroIdleAnim();
        }
        else if (m_statusManager != null && m_statusManager.GetIdleAnim() != null)
        {
            if (m_spriteAnimation.GetAnimation(m_statusManager.GetIdleAnim().name) == null)
            {
                m_spriteAnimation.AddAnimation(m_statusManager.GetIdleAnim());
            }
            return m_statusManager.GetIdleAnim();
        }
        else if (m_isHero && m_playerData != null && m_playerData.GameData.GetWeaponData() != null && m_playerData.GameData.GetWeaponData().GetAnimationIdle() != null)
        {
            return m_playerData.GameData.GetWeaponData().GetAnimationIdle();
        }
        else
        {
            return m_animationIdle;
        }
    }

    /// <summary>
    /// Same priority as GetIdleAnim for run clips; weapon clips need no registration here because
    /// EquipWeapon adds them.
    /// </summary>
    public exSpriteAnimClip GetRunAnim()
    {
        if (SystemTutorial.GetActive() && m_isHero && SystemTutorial.GetHeroRunAnim() != null)
        {
            if (m_spriteAnimation.GetAnimation(SystemTutorial.GetHeroRunAnim().name) == null)
            {
                m_spriteAnimation.AddAnimation(SystemTutorial.GetHeroRunAnim());
            }
            return SystemTutorial.GetHeroRunAnim();
        }
        else if (m_statusManager.GetRunAnim() != null)
        {
            if (m_spriteAnimation.GetAnimation(m_statusManager.GetRunAnim().name) == null)
            {
                m_spriteAnimation.AddAnimation(m_statusManager.GetRunAnim());
            }
            return m_statusManager.GetRunAnim();
        }
        else if (m_isHero && m_playerData != null && m_playerData.GameData.GetWeaponData() != null && m_playerData.GameData.GetWeaponData().GetAnimationRun() != null)
        {
            return m_playerData.GameData.GetWeaponData().GetAnimationRun();
        }
        else
        {
            return m_animationRun;
        }
    }

    /// <summary>
    /// Stun time takes the larger value, so a 0.2 s stun during a 0.5 s stun keeps 0.5. A call with
    /// 0 still enters Stun, and since the Stun update then counts below zero it returns to Idle on
    /// the next frame; Knockback uses this to interrupt attacks.
    /// </summary>
    public void Stun(float time, bool cancelAnim)
    {
        if (m_state != ePlayerState.Dead && m_state != ePlayerState.Spawn)
        {
            m_stunTime = Mathf.Max(m_stunTime, time);
            if (m_stunTime > 0.0f)
            {
                m_playerMovement.InputOff("Stun", m_stunTime);
            }

            // During Knockback only the timer and input block change; the Knockback update moves
            // to Stun once AnimRun fires while stun time remains.
            if (m_state != ePlayerState.Knockback)
            {
                if (cancelAnim || m_state == ePlayerState.Run)
                {
                    PlayIdleAnim();
                }

                if (m_state != ePlayerState.Stun)
                {
                    SetState(ePlayerState.Stun);
                }
            }
        }
    }

    /// <summary>
    /// Plays the given clip from timeOffset, or idle without one, then enters Cutscene, which turns
    /// off input and makes the character invincible.
    /// </summary>
    public void StartCutscene(exSpriteAnimClip animation, bool collisionOff = false, float timeOffset = 0.0f)
    {
        if (animation != null)
        {
            m_spriteAnimation.AddAnimation(animation);
            m_spriteAnimation.Play(animation.name, timeOffset);
        }
        else
        {
            PlayIdleAnim();
        }
        SetState(ePlayerState.Cutscene);

        // The collider is only turned off when it was on, and the flag records this so the
        // cutscene's exit turns it back on.
        if (collisionOff)
        {
            var col = GetComponent<Collider>();
            if (col != null && col.enabled)
            {
                m_cutsceneColliderOff = true;
                col.enabled = false;
            }
        }
    }

    /// <summary>
    /// Idle is also played when running, so the run cycle does not continue through the cutscene.
    /// </summary>
    public void StartCutscene(bool playIdleAnim = false, bool collisionOff = false)
    {
        if (playIdleAnim || GetState() == ePlayerState.Run)
        {
            PlayIdleAnim();
        }
        SetState(ePlayerState.Cutscene);

        if (collisionOff)
        {
            var col = GetComponent<Collider>();
            if (col != null && col.enabled)
            {
                m_cutsceneColliderOff = true;
                col.enabled = false;
            }
        }
    }

    public void EndCutscene()
    {
        SetState(ePlayerState.Idle);
    }

    /// <summary>
    /// CutsceneInterruptible is updated like Idle, so the next movement or input ends it; leaving
    /// Cutscene for it keeps a collider that the cutscene turned off still off until the
    /// interruptible state ends.
    /// </summary>
    public void EndCutsceneOnAction()
    {
        SetState(ePlayerState.CutsceneInterruptible);
    }

    /// <summary>
    /// A null clip leaves the state unchanged; otherwise StatusAnimation lasts until the clip stops
    /// and then queues Idle.
    /// </summary>
    public void StartStatusAnimation(exSpriteAnimClip animation)
    {
        if (animation == null)
        {
            return;
        }

        m_spriteAnimation.AddAnimation(animation);
        m_spriteAnimation.Play(animation.name);
        SetState(ePlayerState.StatusAnimation);
    }

    /// <summary>
    /// Pushes with the knockback speed times the multiplier, skipping the push when that product is
    /// about zero.
    /// </summary>
    public void KnockbackPush(Vector2 direction, float multiplier)
    {
        float speed = m_knockbackSpeed * multiplier;
        if (Mathf.Approximately(speed, 0.0f) == false)
        {
            Vector2 impulse = direction * m_knockbackSpeed * multiplier;
            m_playerMovement.Push(impulse, m_knockbackTime);
        }
    }

    /// <summary>
    /// Wires the character up once its player data is known. Order matters: the base attack set is
    /// built before a weapon can replace it, the status manager gets the attack set that is finally
    /// active, and the weapon is equipped before the swappable powerup adds its special to that
    /// set.
    /// </summary>
    private void Init()
    {
        m_originalLayer = gameObject.layer;

        m_transform.localRotation = Quaternion.identity;

        m_sprite = this.GetComponent<exSprite>();
        m_spriteAnimation = this.GetComponent<exSpriteAnimation>();
        m_unityAnimation = this.GetComponent<Animation>();
        m_playerMovement = this.GetComponent<PlayerMovement>();
        m_playerMovement.InitAsPlayer(m_playerData);
        if (m_health == null)
        {
            m_health = GetComponent<Health>();
        }

        // Spawn and knockback clips are optional; the idle, run and dead clips are assumed set.
        if (m_animationSpawn != null)
        {
            m_spriteAnimation.AddAnimation(m_animationSpawn);
        }
        m_spriteAnimation.AddAnimation(m_animationIdle);
        m_spriteAnimation.AddAnimation(m_animationRun);
        m_spriteAnimation.AddAnimation(m_animationDead);

        if (m_animationKnockback != null)
        {
            m_spriteAnimation.AddAnimation(m_animationKnockback);
        }

        m_playerAI = this.GetComponent<PlayerAI>();

        m_initialised = true;

        // Base attack data: the special, when enabled, is appended to the attack list and its id
        // is the last index, or -1 when there is none.
        Attacks.PlayerAttacksData data = new Attacks.PlayerAttacksData();
        if (m_hasSpecialAttack == true)
        {
            m_attacks.Add(m_specialAttack);
            data.m_specialAttackId = (m_attacks.Count - 1);
        }
        else
        {
            data.m_specialAttackId = -1;
        }

        data.m_attackOrderType = m_attackOrderType;
        data.m_attackSpeed = 1.0f;
        data.m_comboResetTime = m_comboResetTime;
        data.m_attacks = m_attacks;
        data.m_attackDamageEffects = m_attackDamageEffects;
        data.m_showDirectionIndicator = m_showDirectionIndicator;
        data.m_specialCancelsCooldown = m_specialCancelsCooldown;
        m_playerAttackBase.Initialise(this, data);

        //spawn animation
        GetComponent<Animation>().AddClip(SystemLevel.SpawnAnimation, ANIM_SPAWN_NAME);

        //Health bar
        m_healthBarOffset = new Vector3(0.0f, m_sprite.offset.y + m_sprite.height + (m_isHero ? 4 : 12), -20.0f);
        // The health bar offset puts the bar above the sprite's top edge with a larger margin for
        // non-heroes, at a depth in front of the sprite.
        var healthBarPosition = m_transform.position + m_healthBarOffset;

        var healthBarPrefab = (m_isHero ? Constants.Get.m_guiHealthBarHero : Constants.Get.m_guiHealthBar).gameObject;

        var healthBar = healthBarPrefab.Spawn(healthBarPosition, Quaternion.identity, m_transform);
        m_healthbar = healthBar.GetComponent<GUIHealthBar>();

        // Monsters register with SystemLevel here; Despawn and OnDestroy report them gone again.
        if (!m_isHero && !m_isGhost)
            SystemLevel.Get.OnMonsterSpawned(gameObject);

        // Max health and damage resistance take the hero or monster modifiers; MsgOnModifier
        // reapplies them when those modifiers change later.
        if (m_playerData != null)
        {
            if (m_isHero == true)
            {
                m_health.ModifyHealthMax(m_playerData.GameData.GetModifier(PlayerModifier.eType.HeroHealth));
                m_health.ModifyDamageResistance(m_playerData.GameData.GetModifier(PlayerModifier.eType.HeroDamageResistance));
            }
            else
            {
                m_health.ModifyHealthMax(m_playerData.GameData.GetModifier(PlayerModifier.eType.MonsterHealth));
                m_health.ModifyDamageResistance(m_playerData.GameData.GetModifier(PlayerModifier.eType.MonsterDamageResistance));
            }
        }

        //Override attacks if a weapon exists
        bool hasWeapon = m_playerData != null && m_isHero == true && m_playerData.GameData.GetWeaponData() != null;
        if (hasWeapon == true)
        {
            m_playerAttacks.Initialise(this, m_playerData.GameData.GetWeaponData().CreateWeaponAttackData());
        }
        else
        {
            m_playerAttacks = m_playerAttackBase;
        }

        m_statusManager.Initialise(this.gameObject, m_playerData, m_playerAttacks, m_playerMovement, m_health, OnAnimationSetChanged);
        m_statusManager.CallbackOnUnityAnimationStopped += OnStatusUnityAnimationStopped;

        // Any earlier attack powerup is removed before the character's own prefab is collected for
        // the current player data.
        if (m_attackPowerup)
        {
            m_attackPowerup.Remove();
        }
        m_attackPowerup = Powerup.Collect(m_attackPowerupPrefab, m_playerData);

        // With onInit true, EquipWeapon skips re-creating the attack data and the animation-set
        // refresh, since Init has just done both.
        if (hasWeapon == true)
        {
            this.EquipWeapon(m_playerData.GameData.GetWeaponData(), true);
        }

        if (m_playerData != null && m_isHero == true && m_playerData.GameData.GetPowerupSwappable() != null)
        {
            Powerup powerup = m_playerData.GameData.GetPowerupSwappable();
            powerup.AddSpecialAttackToPlayer(m_playerAttacks);
        }

        // Living heroes get an XP bar two units below the health bar, except in challenge mode;
        // ghosts get an ectoplasm bar in the same place.
        if (m_isHero == true && m_health.IsAlive() && SystemMenu.GetChallengeMode() == false)
        {
            GameObject xpBarPrefab = Constants.Get.m_guiXPBar.gameObject;
            Vector3 xpBarPosition = healthBarPosition + Vector3.down * 2.0f;

            xpBarPrefab.Spawn(xpBarPosition, Quaternion.identity, m_transform);
        }

        if (m_isGhost == true)
        {
            GameObject ectoplasmBarPrefab = Constants.Get.m_guiEctoplasmBar.gameObject;
            Vector3 ectoplasmBarPosition = healthBarPosition + Vector3.down * 2.0f;

            ectoplasmBarPrefab.Spawn(ectoplasmBarPosition, Quaternion.identity, m_transform);
        }

        // Starts fully charged so the special is available right after spawning.
        m_specialCharge = m_specialAttackChargeTime;

        // Spawn runs its own entry logic and, without a spawn clip, may move straight to Idle
        // inside this call.
        SetState(ePlayerState.Spawn);
    }

    /// <summary>
    /// Binds player data to this body: the player's previous body is released first, the PlayerData
    /// is told about this object, and Init runs with the data in place. With null data only the
    /// library entry is recorded.
    /// </summary>
    public void InitAsPlayer(PlayerData playerData)
    {
        m_playerData = playerData;

        if (m_playerData != null)
        {
            OnBotControlledChange();

            m_ai = false;

            if (playerData.GameObject != null && playerData.GameObject != this.gameObject)
            {
                playerData.GameObject.GetComponent<Player>().ResetPlayerData();
            }

            m_playerData.OnGameObjectAssigned(this.gameObject, m_isHero, !m_isGhost && m_state != Player.ePlayerState.Dead);
            Init();

            //backwards compat till all player prefabs have been updated with newest components
            if (m_playerMovement != null)
            {
                m_playerMovement.InitAsPlayer(m_playerData);
            }

            if (m_playerAI != null)
            {
                m_playerAI.enabled = false;
            }

            if (m_isHero == true)
            {
                this.gameObject.name = "Hero";
            }
            else if (m_isGhost == true)
            {
                this.gameObject.name = "Ghost";
            }

            // The spawn indicator is shown only for active, non-ghost players.
            if (m_playerData.IsActive == true && m_isGhost == false)
            {
                SpawnIndicatorEffect();
            }

            // Heroes switch to the setup's hero material and then reapply weapon colour swaps on
            // top of it.
            if (m_isHero == true && GetComponent<Renderer>() != null && GetComponent<Renderer>().material != null)
            {
                GetComponent<Renderer>().material = m_playerData.Setup.m_heroMaterial;
                ApplyColorSwap();
            }
        }

        SystemLibrary.OnEntryFound(playerData, this.gameObject);
    }

    /// <summary>
    /// Sets up an AI body; the spawner's PlayerData is kept for credit, and PlayerAI is enabled to
    /// choose attacks. A debug build logs when an already initialised AI is initialised again.
    /// </summary>
    public void InitAsAI(GameObject spawner)
    {
        if (Debug.isDebugBuild == true && m_initialised == true && m_ai == true)
        {
            Debug.LogError("Initialised as AI twice");
        }

        Init();

        m_ai = true;

        if (spawner)
        {
            m_spawner = spawner.GetComponent<Player>().GetPlayerData();
        }

        //backwards compat till all player prefabs have been updated with newest components
        m_playerMovement.InitAsAI(m_playerAI);
        if (m_playerAI != null)
        {
            m_playerAI.enabled = true;
        }
    }

    private void Awake()
    {
        // Cached before any other callback so Init and the state code can use the transform.
        m_transform = this.transform;
    }

    private void Start()
    {
        //move to the start to avoid conflicts with SystemLevel deciding which monster to make the shadow on
        m_transform.rotation = Quaternion.identity;
        m_transform.localScale = Vector3.one;
        // The shadow prefab attaches its own instance to this character; AnimShadowAlpha later
        // finds it among the children.
        if (m_shadowPrefab != null)
        {
            m_shadowPrefab.SpawnOnPlayer(this);
        }

        // A zero sleep threshold keeps the rigidbody from sleeping, so trigger stay callbacks keep
        // refilling m_props every physics step.
        if (this.GetComponent<Rigidbody>() != null)
        {
            this.GetComponent<Rigidbody>().sleepThreshold = 0.0f;
        }
    }

    /// <summary>
    /// Non-ghosts restart the room check each time they are enabled, and a character still in
    /// InProp is hidden again because enabling may have undone that.
    /// </summary>
    private void OnEnable()
    {
        if (m_isGhost == false)
        {
            m_coroutineCheckInsideRoom = CoroutineCheckInsideRoom();
            StartCoroutine(m_coroutineCheckInsideRoom);
        }

        if (m_state == ePlayerState.InProp)
        {
            OnEnterProp();
        }
    }

    /// <summary>
    /// Stops the room check started in OnEnable; StartCoroutine on the same field restarts it on
    /// the next enable.
    /// </summary>
    private void OnDisable()
    {
        if (m_coroutineCheckInsideRoom != null)
        {
            StopCoroutine(m_coroutineCheckInsideRoom);
        }
    }

    /// <summary>
    /// Removes the attack powerup, unregisters a living monster from SystemLevel, and lets the
    /// status manager and the active attack set release what they hold.
    /// </summary>
    private void OnDestroy()
    {
        if (m_attackPowerup)
        {
            m_attackPowerup.Remove();
        }

        if (m_isHero == false && m_health.IsAlive())
            SystemLevel.Get.OnMonsterDespawned(gameObject);

        if (m_statusManager != null)
        {
            m_statusManager.OnDestroy();
        }

        if (m_playerAttacks != null)
        {
            m_playerAttacks.OnOwnerDestroyed();
        }
    }

    /// <summary>
    /// Non-ghosts leave a despawn effect and are unregistered before the object itself is
    /// despawned.
    /// </summary>
    public void Despawn()
    {
        if (m_isGhost == false)
        {
            Constants.Get.m_prefabDespawnEffect.Spawn(m_transform.position);
            SystemLevel.Get.OnMonsterDespawned(gameObject);
        }

        this.gameObject.Despawn();
    }

    /// <summary>
    /// Clearing m_props first lets this step's trigger callbacks rebuild the list from scratch.
    /// </summary>
    private void FixedUpdate()
    {
        m_props.Clear();

        if (GetComponent<Rigidbody>().velocity.sqrMagnitude > 1.0f)
        {
            m_floorType = FloorZone.eType.Normal;
        }

        // An alive AI outside the current room is despawned on the third consecutive step out
        // (count 1, 2, then 3 which exceeds 2); any step inside, or while the tutorial runs,
        // resets the count.
        if (m_ai && m_health.IsAlive() && SystemLevel.GetInCurrentRoom((Vector2)m_transform.position) == false && !SystemTutorial.GetActive())
        {
            m_fodderOutsideRoomFrames += 1;
            if (m_fodderOutsideRoomFrames > 2)
            {
                Despawn();
            }
        }
        else
        {
            m_fodderOutsideRoomFrames = 0;
        }
    }

    /// <summary>
    /// Per-frame order: loop replay, attack-block timers, attack sets, statuses, current state
    /// update, queued state change, then indicators, AI despawn, charge timers, health statuses and
    /// the action prompt.
    /// </summary>
    private void Update()
    {
        if (m_initialised == false)
        {
            return;
        }

        m_actionText = string.Empty;
        m_actionableProp = null;

        // Restarts a looped clip from the time recorded by AnimLoopStart whenever the sprite
        // animation has stopped.
        if (m_animLoopStartTime > 0.0f && m_spriteAnimation.IsPlaying() == false)
        {
            m_spriteAnimation.Play(m_animLoopAnimName, m_animLoopStartTime);
        }

        m_dontAttackList.Update();
        m_playerAttacks.Update();

        if (m_playerAttackBase != null && m_playerAttackBase != m_playerAttacks)
        {
            m_playerAttackBase.Update();
        }

        m_statusManager.Update();

        OnUpdateState();
        // Queued states are applied once here, so a state queued during OnEnterState waits until
        // the next frame.
        if (m_stateNext != ePlayerState.None)
        {
            SetState(m_stateNext);
        }

        if (Debug.isDebugBuild)
        {
            m_dbgStateName = m_state.ToString();
        }

        // The spawn indicator timer only matters until the hero first presses action or moves.
        if (m_isHero == true && m_hasEverPressedButton == false && m_playerData != null)
        {
            if (m_playerData.GetInputDownAction() == true || IsMoving() == true)
            {
                m_hasEverPressedButton = true;
            }

            if (m_indicatorEffectTimer > 0.0f)
            {
                m_indicatorEffectTimer -= Time.deltaTime;
                if (m_indicatorEffectTimer <= 0.0f)
                {
                    SpawnIndicatorEffect();
                }
            }
        }

        // Outside boss encounters and the tutorial, a living AI whose spawner is missing or is the
        // hero is despawned at once.
        if (m_ai == true && m_health.IsAlive() == true && SystemLevel.GetBossEncounterActive() == false && SystemTutorial.GetActive() == false)
        {
            if (m_spawner == null || m_spawner.IsHero == true)
            {
                this.Despawn();
            }
        }

        // The special charge grows without limit; GetSpecialChargeRatio clamps it for display.
        m_specialCharge += Time.deltaTime;
        m_timeSinceKnockback += Time.deltaTime;

        m_hasBleedingStatus = m_statusManager.GetHasStatusWithClass(STATUS_CLASS_BLEEDING);
        bool lowHealth = GetLowHealth();
        // Low-health bleeding is added only to player bodies that are not AI or inhabited AI and
        // have blood effects on; it is removed by source once health recovers.
        if (m_hasBleedingStatus == false && lowHealth == true && m_ai == false && m_inhabitedAi == false && m_bloodEffectsEnabled == true)
        {
            GetStatusManager().AddStatus(Constants.Get.m_statusLowHealth, null, STATUS_SOURCE_LOWHEALTH);
        }
        else if (m_hasBleedingStatus == true && lowHealth == false)
        {
            GetStatusManager().RemoveStatus(STATUS_SOURCE_LOWHEALTH);
        }

        m_hasHealthyStatus = m_statusManager.GetHasStatusWithClass(STATUS_CLASS_HEALTHY);
        bool highHealth = GetHighHealth();
        // The healthy status follows the same rules for high health, with no blood effects check.
        if (m_hasHealthyStatus == false && highHealth == true && m_ai == false && m_inhabitedAi == false)
        {
            GetStatusManager().AddStatus(Constants.Get.m_statusHealthy, null, STATUS_SOURCE_HIGHHEALTH);
        }
        else if (m_hasHealthyStatus == true && highHealth == false)
        {
            GetStatusManager().RemoveStatus(STATUS_SOURCE_HIGHHEALTH);
        }

        // The action prompt is spawned once on demand, then shown, moved and relabelled while a
        // prop offers an action and hidden otherwise.
        if (m_isHero == true)
        {
            if (string.IsNullOrEmpty(m_actionText) == false)
            {
                if (m_guiActionIndicator == null && Constants.Get.m_guiActionIndicator != null)
                {
                    m_guiActionIndicator = Constants.Get.m_guiActionIndicator.gameObject.Spawn().GetComponent<GUIActionIndicator>();
                }
                if (m_guiActionIndicator != null)
                {
                    m_guiActionIndicator.gameObject.SetActive(true);
                    m_guiActionIndicator.SetText(m_actionText);
                    m_guiActionIndicator.transform.position = m_transform.position;
                }
            }
            else
            {
                if (m_guiActionIndicator != null)
                {
                    m_guiActionIndicator.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Runs after m_state already holds the new state. Some cases call SetState again, such as
    /// None, Spawn without a clip and Attack without attacks, which nests a second full transition
    /// inside this one.
    /// </summary>
    private void OnEnterState(ePlayerState oldState)
    {
        switch (m_state)
        {
            case ePlayerState.None:
                SetState(ePlayerState.Idle);
                break;
            case ePlayerState.Spawn:
                // A non-ghost with a spawn clip waits in Spawn with input off; without one it goes
                // to Idle at once and only plays the Unity spawn animation.
                if (m_isGhost == false)
                {
                    if (m_animationSpawn != null)
                    {
                        m_playerMovement.InputOff("Spawn");
                        m_spriteAnimation.Play(m_animationSpawn.name);
                    }
                    else
                    {
                        SetState(ePlayerState.Idle);

                        this.ResetLocalScale();
                        m_unityAnimation.Play(ANIM_SPAWN_NAME);
                    }
                }
                else
                {
                    // A ghost without a spawn clip stays hidden in Spawn until OnUpdateState sees
                    // the ghost spawn delay pass; leaving Spawn shows the renderer again.
                    m_playerMovement.InputOff("Spawn");

                    if (m_animationSpawn != null)
                    {
                        m_spriteAnimation.Play(m_animationSpawn.name);
                    }
                    else
                    {
                        this.GetComponent<Renderer>().enabled = false;
                        PlayIdleAnim();
                    }
                }
                break;
            case ePlayerState.Idle:
                this.PlayIdleAnim();
                this.PlayUnityAnimClip(m_statusManager.GetUnityIdleAnim());

                // With hold-to-aim and the action button held on entry, movement input is scaled
                // to zero so the character aims in place; the Idle update stops the scaling on
                // release.
                if (m_playerData != null && m_playerData.GetInputAction() && GetHoldToAim() == true)
                {
                    m_playerMovement.AnimInputMultiplyFreeFace(0.0f);
                }
                break;
            case ePlayerState.Run:
                {
                    string animName = this.GetRunAnim().name;

                    if (m_playerData != null)
                    {
                        // Run clip speed follows the hero or monster move animation speed
                        // modifier.
                        m_spriteAnimation.GetAnimation(animName).speed = m_playerData.GameData.Modify(m_isHero ? PlayerModifier.eType.HeroMoveAnimSpeed : PlayerModifier.eType.MonsterMoveAnimSpeed);
                    }

                    m_spriteAnimation.Play(animName);
                    this.PlayUnityAnimClip(m_statusManager.GetUnityRunAnim());
                    break;
                }
            case ePlayerState.Attack:
            case ePlayerState.AttackSpecial:
                {
                    if (m_attacks.Count <= 0)
                    {
                        SetState(ePlayerState.Idle);
                    }
                    else
                    {
                        // AI attacks use the index PlayerAI picked, and without PlayerAI nothing
                        // is started.
                        if (m_ai)
                        {
                            if (m_playerAI != null)
                            {
                                m_playerAttacks.OnEnterAttackState(m_playerAI.GetAttackToStart());
                                m_playerAI.OnAttack();
                            }
                        }
                        else
                        {
                            // A human special notifies the player data before starting the special
                            // attack.
                            if (m_state == ePlayerState.AttackSpecial)
                            {
                                m_playerData.OnSpecialAttack();
                                m_playerAttacks.OnEnterAttackStateSpecial();
                            }
                            else
                            {
                                Status status = null;
                                if (m_isHero == true && m_playerData != null && m_playerData.GameData.GetWeaponData() != null)
                                {
                                    WeaponData weapon = m_playerData.GameData.GetWeaponData();
                                    // The weapon's status rolls once per attack, so a chance of
                                    // 0.25 attaches it to about a quarter of attacks.
                                    if (weapon.m_status != null && UnityEngine.Random.value <= weapon.m_statusChance)
                                    {
                                        status = weapon.m_status;
                                    }
                                }
                                // The combo continues only when coming straight from another
                                // Attack and AnimComboEnd has not asked for a reset; the reset
                                // flag is then consumed.
                                m_playerAttacks.OnEnterAttackState(oldState == ePlayerState.Attack && m_cancelCombo == false, m_cancelCombo, status);
                                m_cancelCombo = false;
                            }
                        }

                        // Powerups receive OnAttack for normal attacks only, not for specials.
                        if (m_state == ePlayerState.Attack)
                        {
                            if (m_playerData != null)
                            {
                                m_playerData.GameData.MessagePowerups("OnAttack");
                            }
                        }
                        break;
                    }
                    break;
                }
            case ePlayerState.Stun:
                {
                    break;
                }
            case ePlayerState.Knockback:
                {
                    m_timeSinceKnockback = 0.0f;

                    // Without a knockback clip the state lasts just one frame before Idle.
                    if (m_animationKnockback == null)
                    {
                        QueueState(ePlayerState.Idle);
                    }
                    else
                    {
                        this.PlayKnockbackAnim();
                        m_playerMovement.AnimInputOff();
                        break;
                    }
                    break;
                }
            case ePlayerState.InProp:
                {
                    OnEnterProp();
                    break;
                }
            case ePlayerState.Grab:
                {
                    this.StopUnityAnimation();
                    break;
                }
            case ePlayerState.Grabbed:
                {
                    // A grabbed character is untouchable and unmovable; OnExitState for Grabbed
                    // restores collider, vulnerability, input and movement.
                    GetComponent<Collider>().enabled = false;
                    m_health.StartInvincibility("grab");
                    m_playerMovement.InputOff("grab");
                    this.StopUnityAnimation();
                    m_playerMovement.Stop();
                    break;
                }
            case ePlayerState.Stairs:
                {
                    m_playerMovement.InputOff("stairs");
                    m_playerMovement.Stop();
                    // Movement is disabled as well as stopped, and the Stairs update keeps the
                    // scale at one so no flip or squash shows.
                    m_playerMovement.enabled = false;
                    m_health.StartInvincibility("stairs");
                    m_transform.localScale = Vector3.one;
                    break;
                }
            case ePlayerState.Cutscene:
                {
                    m_playerMovement.InputOff("cut");
                    m_playerMovement.Stop();
                    m_health.StartInvincibility("cut");
                    break;
                }
            case ePlayerState.Dead:
                {
                    exSpriteAnimClip animDead = m_animationDead;

                    // A hero killed while grabbed uses the shared grab death clip when one exists
                    // and asks the grabber to let go after a delay; outside that, an active hero
                    // battle can supply its own death clip.
                    bool heroWasGrabbed = m_isHero == true && oldState == ePlayerState.Grabbed;
                    if (heroWasGrabbed == true && SystemTutorial.GetActive() == false)
                    {
                        if (Constants.Get.m_heroGrabDeathAnim != null)
                        {
                            animDead = Constants.Get.m_heroGrabDeathAnim;
                            m_spriteAnimation.AddAnimation(animDead);
                        }
                        StartCoroutine(CoroutineOnGrabbedDeath());
                     }
                    else if (SystemLevel.GetHeroBattleActive() == true && SystemLevel.GetHeroBattleManager().GetHeroDeathAnim() != null)
                    {
                        animDead = SystemLevel.GetHeroBattleManager().GetHeroDeathAnim();
                        m_spriteAnimation.AddAnimation(animDead);
                    }

                    m_spriteAnimation.Play(animDead.name);
                    break;
                }
            default:
                break;
        }

        // Direction indicator is allowed only in the states set in STATES_CAN_ATTACK.
        m_playerAttacks.SetAllowDirectionIndicator(STATES_CAN_ATTACK.IsSet((int)m_state));
    }

    /// <summary>
    /// Called with m_state still holding the old state. The common part undoes what animation
    /// events may have changed: layer, shadow, input blocks and scaling, loop replay, health tags,
    /// slow motion and the attack set's per-state data.
    /// </summary>
    private void OnExitState(ePlayerState newState)
    {
        this.AnimCollideOn();
        this.AnimShadowAlpha(1.0f);
        m_playerMovement.AnimInputOn();
        m_playerMovement.AnimMoveStop();
        m_playerMovement.AnimInputMultiplyStop();
        m_animLoopStartTime = -1.0f;
        if ((bool)m_health)
        {
            m_health.AnimClearTags();
        }

        // Facing is recomputed on every exit except from Knockback or into a grab, where the grab
        // code sets the direction itself.
        if (m_state != ePlayerState.Knockback && newState != ePlayerState.Grab && newState != ePlayerState.Grabbed)
        {
            m_playerMovement.ForceRotationUpdate();
        }

        m_playerMovement.SetAnimMoveEnabled(true);

        // Slow motion is keyed by this object's name, so any state change ends a slow motion
        // started by AnimSlowMo.
        SystemTime.SlowMoEnd(name);

        m_playerAttacks.OnExitState();

        switch (m_state)
        {
            case ePlayerState.Idle:
                this.StopUnityAnimClip();
                break;
            case ePlayerState.Run:
                this.StopUnityAnimClip();
                break;
            case ePlayerState.Spawn:
                // Only these spawn paths turned off input or hid the renderer, so only they undo
                // it.
                if (m_isGhost == true || m_animationSpawn != null)
                {
                    GetComponent<Renderer>().enabled = true;
                    m_playerMovement.InputOn("Spawn");
                }
                break;
            case ePlayerState.Attack:
            case ePlayerState.AttackSpecial:
                {
                    m_playerAttacks.OnExitAttackState();
                    m_animRunOn = false;

                    break;
                }
            case ePlayerState.Stun:
                {
                    m_animRunOn = false;
                    m_playerMovement.InputOn("Stun");
                    break;
                }
            case ePlayerState.Knockback:
                {
                    m_animRunOn = false;
                    m_timeSinceKnockback = 0.0f;
                    break;
                }
            case ePlayerState.InProp:
                {
                    m_health.StopInvincibility("Prop");
                    m_playerMovement.InputOn("Prop");
                    GetComponent<Collider>().enabled = true;
                    GetComponent<Renderer>().enabled = true;
                    m_spriteAnimation.enabled = true;

                    if (m_isGhost == true)
                    {
                        this.GetComponent<Ghost>().OnExitProp();
                    }
                    break;
                }
            case ePlayerState.Grab:
                {
                    break;
                }
            case ePlayerState.Grabbed:
                {
                    m_health.StopInvincibility("grab");
                    // The grab offset is applied to the position so the character stays where the
                    // grab animation left it, then offset and health bar return to their normal
                    // places.
                    m_transform.Translate(m_grabOffset, Space.World);
					m_sprite.offset = m_grabOriginalSpriteOffset;
                    m_healthbar.transform.Translate(-m_grabOffset, Space.World);
                    m_grabOffset = Vector2.zero;
                    m_healthbar.transform.position = m_transform.position + m_healthBarOffset + m_grabOffset.WithZ();
                    
                    // Unless the next state is Run, the character moves to the layer set by
                    // AnimCollideOff until the next state exit calls AnimCollideOn.
                    if (newState != ePlayerState.Run)
                    {
                        this.AnimCollideOff();
                    }
                    GetComponent<Collider>().enabled = true;
                    m_playerMovement.enabled = true;
                    m_playerMovement.InputOn("grab");
                    this.AnimDelayDeathEnd();
                    m_transform.rotation = Quaternion.identity;
                    break;
                }
            case ePlayerState.Dead:
                {
                    m_playerMovement.InputOff("Death");
                    break;
                }
            case ePlayerState.Cutscene:
                {
                    m_playerMovement.InputOn("cut");

                    m_health.StopInvincibility("cut");

                    // A collider turned off by the cutscene stays off when moving to
                    // CutsceneInterruptible, which turns it back on when it ends.
                    if (newState != ePlayerState.CutsceneInterruptible && m_cutsceneColliderOff == true)
                    {
                        m_cutsceneColliderOff = false;
                        var col = GetComponent<Collider>();
                        if (col != null)
                        {
                            col.enabled = true;
                        }
                    }
                    m_animRunOn = false;

                    break;
                }
            case ePlayerState.CutsceneInterruptible:
                {
                    if (m_cutsceneColliderOff == true)
                    {
                        m_cutsceneColliderOff = false;
                        var col = GetComponent<Collider>();
                        if (col != null)
                        {
                            col.enabled = true;
                        }
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Exit logic sees the old state and entry logic the new one; the queued state is cleared
    /// between them, and the state time is reset after entry, so a nested SetState inside entry is
    /// also timed from zero.
    /// </summary>
    private void SetState(ePlayerState state)
    {
        OnExitState(state);
        ePlayerState oldState = m_state;
        m_state = state;
        m_stateNext = ePlayerState.None;

        OnEnterState(oldState);
        m_stateTime = 0.0f;
    }

    /// <summary>
    /// The last call in a frame wins: if the Idle update queues Run and the action input then
    /// queues Attack, the character attacks.
    /// </summary>
    private void QueueState(ePlayerState state)
    {
        m_stateNext = state;
    }

    public void AttachEffect(GameObject effect)
    {
        m_playerAttacks.AttachEffect(effect, Vector2.zero);
    }

    /// <summary>
    /// Attack effects start from the character's origin while inside a prop, otherwise from the
    /// spawn node plus the grab offset.
    /// </summary>
    public Vector2 GetAttackSpawnNode(int forEffectId = -1)
    {
        if (m_state == ePlayerState.InProp)
        {
            return Vector2.zero;
        }

        return (m_attackSpawnNode + m_grabOffset);
    }

    public Quaternion GetFaceRotation(int forEffectId)
    {
        return (m_playerMovement.GetFaceRotation());
    }

    /// <summary>
    /// Facing left is stored as a negative x scale.
    /// </summary>
    public bool GetFlipped(int forEffectId)
    {
        return (m_transform.localScale.x < 0.0f);
    }

    public bool GetAllowEffectRotate(int forEffectId)
    {
        return (true);
    }

    public GameObject GetAttackSpawner(int forEffectId)
    { return gameObject; }

    /// <summary>
    /// Attacks by AI bodies are credited to the spawner's player data.
    /// </summary>
    public PlayerData GetAttackSpawnerPlayer()
    {
        return (m_ai ? m_spawner : m_playerData);
    }

    /// <summary>
    /// Heroes use the powerup damage modifier for specials and the hero damage modifier otherwise;
    /// monsters use the monster modifier either way, and no player data means no modifier.
    /// </summary>
    public ValueModifierStack GetDamageModifierStack(bool isSpecial)
    {
        if (m_playerData != null)
        {
            if (m_playerData.IsHero)
            {
                if (isSpecial)
                {
                    return m_playerData.GameData.GetModifier(PlayerModifier.eType.PowerupDamage);
                }
                else
                {
                    return m_playerData.GameData.GetModifier(PlayerModifier.eType.HeroDamage);
                }
            }
            else
            {
                return (m_playerData.GameData.GetModifier(PlayerModifier.eType.MonsterDamage));
            }
        }
        return (null);
    }

    public ValueModifierStack GetCooldownModifierStack(bool isSpecial)
    {
        if (m_playerData != null)
        {
            if (m_playerData.IsHero)
            {
                return (m_playerData.GameData.GetModifier(PlayerModifier.eType.HeroAttackCooldown));
            }
            else
            {
                return (m_playerData.GameData.GetModifier(PlayerModifier.eType.MonsterAttackCooldown));
            }
        }
        return (null);
    }

    public ValueModifierStack GetAttackSpeedModifierStack(bool isSpecial)
    {
        if (m_playerData != null)
        {
            if (m_playerData.IsHero)
            {
                return m_playerData.GameData.GetModifier(PlayerModifier.eType.HeroAttackAnimSpeed);
            }
            else
            {
                return m_playerData.GameData.GetModifier(PlayerModifier.eType.MonsterAttackAnimSpeed);
            }
        }
        return (null);
    }

    public bool GetSpawnCooldownEffect()
    {
        return (true);
    }
    
    /// <summary>
    /// A status-supplied knockback clip takes priority over the serialized one and is registered on
    /// first use.
    /// </summary>
    private void PlayKnockbackAnim()
    {
        if (m_statusManager.GetKnockbackAnim() != null)
        {
            if (m_spriteAnimation.GetAnimation(m_statusManager.GetKnockbackAnim().name) == null)
            {
                m_spriteAnimation.AddAnimation(m_statusManager.GetKnockbackAnim());
            }
            m_spriteAnimation.Play(m_statusManager.GetKnockbackAnim().name);
        }
        else
        {
            m_spriteAnimation.Play(m_animationKnockback.name);
        }
    }

    private void PlayIdleAnim()
    {
        m_spriteAnimation.Play(GetIdleAnim().name);
    }

    /// <summary>
    /// Dead is never low; 1 health or less always is; otherwise the health ratio is compared with
    /// the bleeding ratio, modified for player data, so 2 of 10 health against a 0.25 ratio gives
    /// 0.2 and counts as low.
    /// </summary>
    private bool GetLowHealth()
    {
        if (m_health.IsDead())
        {
            return (false);
        }
        else if (m_health.GetHealthCurrent() <= 1.0f)
        {
            return (true);
        }
        else
        {
            if (m_playerData != null)
            {
                PlayerModifier.eType type = m_isHero ? PlayerModifier.eType.HeroBleedRatio : PlayerModifier.eType.MonsterBleedRatio;
                return (m_health.GetHealthRatio() <= m_playerData.GameData.Modify(type, Constants.Get.m_bleedingHealthRatio));
            }
            else
            {
                return (m_health.GetHealthRatio() <= Constants.Get.m_bleedingHealthRatio);
            }
        }
    }

    /// <summary>
    /// Heroes only; full health always counts, otherwise the ratio must reach the healthy ratio,
    /// modified by HeroHealthyRatio when player data exists.
    /// </summary>
    private bool GetHighHealth()
    {
        if (!m_isHero || m_health.IsDead())
        {
            return (false);
        }
        else if (m_health.GetHealthCurrent() == m_health.GetHealthMax())
        {
            return (true);
        }
        else
        {
            if (m_playerData != null)
            {
                return (m_health.GetHealthRatio() >= m_playerData.GameData.Modify(PlayerModifier.eType.HeroHealthyRatio, Constants.Get.m_healthyHealthRatio));
            }
            else
            {
                return (m_health.GetHealthRatio() >= Constants.Get.m_healthyHealthRatio);
            }
        }
    }

    /// <summary>
    /// Shared by entering InProp and by re-enabling while still inside a prop; ghosts are told as
    /// well.
    /// </summary>
    private void OnEnterProp()
    {
        m_health.StartInvincibility("Prop");
        m_playerMovement.InputOff("Prop");

        GetComponent<Collider>().enabled = false;
        GetComponent<Renderer>().enabled = false;
        m_spriteAnimation.enabled = false;

        if (m_isGhost == true)
        {
            this.GetComponent<Ghost>().OnEnterProp();
        }
    }

    /// <summary>
    /// Sets the weapon's attack data unless called from Init, stores the weapon, re-adds the
    /// swappable powerup's special, records library entries, swaps the weapon status and clips,
    /// replaces the attack powerup and reapplies colour swaps.
    /// </summary>
    private void EquipWeapon(WeaponData weapon, bool onInit)
    {
        if (onInit == false)
        {
            m_playerAttacks.SetAttackData(weapon.CreateWeaponAttackData());
        }
        if (m_playerData != null)
        {
            m_playerData.GameData.SetWeaponData(weapon);
            if (m_isHero == true && m_playerData.GameData.GetPowerupSwappable() != null)
            {
                Powerup powerup = m_playerData.GameData.GetPowerupSwappable();
                powerup.AddSpecialAttackToPlayer(m_playerAttacks);
            }

            // The library entry includes the combo name when the weapon has a combo.
            if (weapon.m_weapon != null)
            {
                if (weapon.m_combo != null)
                {
                    SystemLibrary.OnEntryFound(m_playerData, weapon.m_weapon.gameObject, weapon.m_combo.m_name);
                }
                else
                {
                    SystemLibrary.OnEntryFound(m_playerData, weapon.m_weapon.gameObject);
                }
            }
        }

        RemoveStatus(STR_WEAPONSTATUS);
        if (weapon.m_ownerStatus != null)
        {
            AddStatus(weapon.m_ownerStatus, STR_WEAPONSTATUS);
        }
        // Weapon idle and run clips are registered ahead of time so GetIdleAnim and GetRunAnim can
        // play them by name.
        if (weapon.GetAnimationIdle() != null && m_spriteAnimation.GetAnimation(weapon.GetAnimationIdle().name) == null)
        {
            m_spriteAnimation.AddAnimation(weapon.GetAnimationIdle());
        }
        if (weapon.GetAnimationRun() != null && m_spriteAnimation.GetAnimation(weapon.GetAnimationRun().name) == null)
        {
            m_spriteAnimation.AddAnimation(weapon.GetAnimationRun());
        }

        // Outside Init, the refresh moves a living, moving or attacking character to Idle so the
        // new clips show at once.
        if (onInit == false)
        {
            OnAnimationSetChanged();
        }

        if (m_attackPowerup)
        {
            m_attackPowerup.Remove();
        }
        // The weapon's powerup prefab replaces the character's own, and the current one is removed
        // first.
        m_attackPowerup = Powerup.Collect(weapon.GetPowerupPrefab(), m_playerData);

        this.ApplyColorSwap();
    }

    /// <summary>
    /// Returns whether the action input was used. AI bodies queue an attack when PlayerAI has one
    /// picked; players action the nearest usable prop first, and otherwise a fresh or buffered
    /// press queues an attack when the attack set allows it.
    /// </summary>
    private bool HandleActionInput(bool allowActionProps)
    {
        bool result = false;

        if (m_ai)
        {
            if (m_playerAI != null && m_playerAI.GetAttackToStart() >= 0)
            {
                result = true;
                QueueState(ePlayerState.Attack);
            }
        }
        else
        {
            if (m_playerData != null && m_dontAttackList.Empty())
            {
                bool downAction = m_playerData.GetInputDownAction();
                bool pressedBuffered = Time.timeSinceLevelLoad - m_timePressedAttack < Constants.Get.m_buttonQueueTimer;

                if (m_playerData.GetInputAction() == false)
                {
                    m_holdToAimCanceled = false;
                }

                // Holding the button with hold-to-aim outside a combo counts as a buffered press,
                // so attacks repeat while it is held.
                if (m_playerData.GetInputAction() == true && GetHoldToAim() == true && m_playerAttacks.GetInCombo() == false)
                {
                    pressedBuffered = true;
                }

                if (allowActionProps == true)
                {
                    // Props destroyed since they were touched compare equal to null and are
                    // dropped before sorting by distance.
                    m_props.RemoveAll(delegate(Prop p) { return p == null; });
                    IComparer<Prop> comparer = new PropComparer((Vector2)m_transform.position + m_playerData.GetInputMove() * TRAPENTER_INPUTOFFSET_MULTI);
                    m_props.Sort(comparer);
                    // Only the nearest usable prop is considered; its prompt is shown even without
                    // a press, and a press actions it and counts as using the input.
                    foreach(Prop prop in m_props)
                    {
                        if (prop.OnPlayerCanAction(GetPlayerData()) == true)
                        {
                            if (downAction == true)
                            {
                                bool hasAnim = prop.OnAction(this);
                                result = true;
                                m_holdToAimCanceled = true;
                                // Props that animate and ask for a bounce briefly stun and stop
                                // the character and play the hit bounce.
                                if (hasAnim == true && prop.GetPlayScaleBounceOnAction() == true)
                                {
                                    this.Stun(0.35f, true);
                                    m_playerMovement.Stop();
                                    this.PlayHitAnim();
                                }
                            }

                            m_actionText = prop.GetActionText();
                            m_actionableProp = prop;

                            break;
                        }
                    }
                }

                // Even when a status prevents attacking, the press still counts as used, and only
                // the prevented-attack animation plays.
                if (downAction == true || pressedBuffered == true)
                {
                    if (result == false && m_playerAttacks.CanAttack(false) == true)
                    {
                        if (m_statusManager.GetPreventAttack() == false)
                        {
                            result = true;
                            QueueState(ePlayerState.Attack);
                        }
                        else if (Constants.Get.m_unityAnimAttackPrevented != null)
                        {
                            this.PlayUnityAnimClip(Constants.Get.m_unityAnimAttackPrevented);
                        }
                    }
                }

                // A used press clears the buffer; an unused new press is buffered from now.
                if (result == true)
                {
                    m_timePressedAttack = -1.0f;
                }
                else if (downAction == true)
                {
                    m_timePressedAttack = Time.timeSinceLevelLoad;
                }
            }
        }
        return (result);
    }

    /// <summary>
    /// Returns whether the alternate input was used, trying in order a prop's alternate action, a
    /// ghost's fodder spawn, then the special attack. AI bodies, unbound bodies and blocked attacks
    /// never use it.
    /// </summary>
    private bool HandleAlternateInput()
    {
        if (m_ai || m_playerData == null || m_dontAttackList.Empty() == false)
        {
            return false;
        }

        bool result = false;

        bool downAlt = m_playerData.GetInputDownBack();
        bool isBuffered = Time.timeSinceLevelLoad - m_timePressedSpecial < Constants.Get.m_buttonQueueTimerSpecial;

        // Only the first prop with an alternate action is tried, and it blocks later steps only
        // when a press or buffered press actions it.
        foreach (Prop prop in m_props)
        {
            if (prop.OnPlayerCanAction(GetPlayerData(), true) == true)
            {
                if (downAlt == true || isBuffered == true)
                {
                    prop.OnAction(this, true);
                    result = true;
                }
                break;
            }
        }

        // Ghost only
        if (downAlt == true && result == false && m_isGhost == true)
        {
            result = GetComponent<Ghost>().SpawnFodder();
        }

        if (downAlt == true || isBuffered == true)
        {
            if (result == false && m_playerAttacks.CanAttack(true) && HasSpecialOrPowerupAttack() == true)
            {
                if (GetSpecialReady() == true && m_statusManager.GetPreventAttack() == false)
                {
                    // The charge resets before the special fires, and powerups get OnSpecial even
                    // when the attack itself is replaced by the debug override effect.
                    m_specialCharge = 0.0f;
                    result = true;
                    m_playerData.GameData.MessagePowerups("OnSpecial");
                    if (HasSpecialAttack() == true)
                    {
                        if(Singleton<SystemDebug>.Get.m_specialAttackOverride == null)
                        {
                            QueueState(ePlayerState.AttackSpecial);
                        }
                        else
                        {
                            // Debug override path: the effect is spawned at the spawn node,
                            // mirrored for facing; without a DepthHandler the low effect depth is
                            // added to the offset, otherwise the position's depth is set to it.
                            const float defaultDepth = Constants.EFFECT_DEPTH_LOW;

                            Vector3 offset = m_attackSpawnNode;
                            if (m_transform.localScale.x < 0.0f)
                            {
                                offset.x = -offset.x;
                            }

                            Vector3 pos = m_transform.position;
                            if (Singleton<SystemDebug>.Get.m_specialAttackOverride.GetComponent<DepthHandler>() == null)
                            {
                                offset.z += Constants.EFFECT_DEPTH_LOW;
                            }
                            else
                            {
                                pos.z = defaultDepth;
                            }

                            pos += offset;

                            GameObject effect = Singleton<SystemDebug>.Get.m_specialAttackOverride.SpawnBegin(pos, GetFaceRotation(-1));

                            //Done incase the attacks require the effects to need to know their owner...
                            effect.SendMessage(Constants.MSG_SETSPAWNER, new DamageSource(effect, GetAttackSpawner(-1), GetAttackSpawnerPlayer()), SendMessageOptions.DontRequireReceiver);

                            effect.SpawnFinalize();
                        }
                    }
                }
                else if (Constants.Get.m_unityAnimAttackPrevented != null)
                {
                    this.PlayUnityAnimClip(Constants.Get.m_unityAnimAttackPrevented);
                }
            }
        }

        // This clears both the attack buffer and the special one. The special buffer is only
        // refreshed by a new unused alternate press.
        if (result == true)
        {
            m_timePressedAttack = -1.0f;
            m_timePressedSpecial = -1.0f;
        }
        else if (downAlt == true)
        {
            m_timePressedSpecial = Time.timeSinceLevelLoad;
        }
        return (result);
    }
    
    /// <summary>
    /// Hold-to-aim comes from the equipped weapon for heroes or from this character's setting,
    /// unless a prop press has cancelled it until release.
    /// </summary>
    private bool GetHoldToAim()
    {
        if (m_holdToAimCanceled == true)
        {
            return false;
        }
        return (m_isHero == true && m_playerData.GameData.GetWeaponData() != null && m_playerData.GameData.GetWeaponData().m_weapon.m_holdToAim == true) || m_holdToAim == true;
    }

    /// <summary>
    /// Per-frame logic for the current state; transitions are only queued here, and the state time
    /// grows at the end.
    /// </summary>
    private void OnUpdateState()
    {
        switch (m_state)
        {
            case ePlayerState.None:
                {
                    QueueState(ePlayerState.Idle);
                    break;
                }
            case ePlayerState.Spawn:
                {
                    bool hasFinished = false;
                    // Spawn ends when the spawn clip stops; a ghost without a clip waits out the
                    // ghost spawn delay, and a non-ghost without a clip has already left in
                    // OnEnterState.
                    if (m_isGhost == false)
                    {
                        if (m_animationSpawn != null)
                        {
                            hasFinished = m_spriteAnimation.IsPlaying() == false;
                        }
                    }
                    else
                    {
                        if (m_animationSpawn != null)
                        {
                            hasFinished = m_spriteAnimation.IsPlaying() == false;
                        }
                        else
                        {
                            hasFinished = m_stateTime > SystemLevel.GhostSpawnDelay;
                        }
                    }
                    if (hasFinished == true)
                    {
                        QueueState(ePlayerState.Idle);
                    }
                    break;
                }
            // Idle and the interruptible cutscene share logic, so moving or pressing a button ends
            // the cutscene. Alternate input goes first, and action input, props included, is read
            // only when it was not used.
            case ePlayerState.Idle:
            case ePlayerState.CutsceneInterruptible:
                {
                    if (IsMoving() == true)
                    {
                        QueueState(ePlayerState.Run);
                    }
                    if (HandleAlternateInput() == false)
                    {
                        HandleActionInput(true);
                    }

                    if (m_unityAnimation != null && m_statusManager.GetIdleAnim() != null && m_unityAnimation.isPlaying == false)
                    {
                        PlayUnityAnimClip(m_statusManager.GetUnityIdleAnim());
                    }

                    // Releasing the action button ends the zero input scaling that hold-to-aim
                    // began on entering Idle.
                    if (m_playerData != null && m_playerData.GetInputAction() == false && GetHoldToAim() == true)
                    {
                        m_playerMovement.AnimInputMultiplyStop();
                    }

                    break;
                }
            case ePlayerState.Run:
                {
                    // While running, holding action with hold-to-aim stops movement in place; the
                    // Run state has no matching stop, and the next state exit ends it.
                    if (m_playerData != null && m_playerData.GetInputAction() && GetHoldToAim() == true)
                    {
                        m_playerMovement.AnimInputMultiplyFreeFace(0.0f);
                    }

                    if (IsMoving() == false)
                    {
                        QueueState(ePlayerState.Idle);
                    }
                    if (HandleAlternateInput() == false)
                    {
                        HandleActionInput(true);
                    }

                    if (m_unityAnimation != null && m_statusManager.GetRunAnim() != null && m_unityAnimation.isPlaying == false)
                    {
                        PlayUnityAnimClip(m_statusManager.GetUnityRunAnim());
                    }
                    break;
                }
            case ePlayerState.Attack:
            case ePlayerState.AttackSpecial:
                {
                    // A paused attack resumes as soon as the button that paused it is released.
                    if (m_playerAttacks.GetAttackPaused() == true && m_playerData != null)
                    {
                        if ((m_pauseAttackButton == eInput.Action && !m_playerData.GetInputAction()) ||
                            (m_pauseAttackButton == eInput.Alt && !m_playerData.GetInputBack()))
                        {
                            m_playerAttacks.ResumeAttack();
                        }
                    }
                    // New presses during an attack can chain another one, props only for ghosts;
                    // with none, the attack ends on clip finish, or earlier into Run once AnimRun
                    // has fired and movement input exists.
                    if (HandleActionInput(m_isGhost) == false && HandleAlternateInput() == false)
                    {
                        bool hasFinished = m_spriteAnimation.IsPlaying() == false;
                        if (HasMovementInput() == true)
                        {
                            if (hasFinished == true || m_animRunOn == true)
                            {
                                QueueState(ePlayerState.Run);
                            }
                        }
                        else if (hasFinished == true)
                        {
                            QueueState(ePlayerState.Idle);
                        }
                    }
                    break;
                }
            case ePlayerState.Stun:
                {
                    // The idle clip is restarted if the stun outlasts whatever was playing.
                    if (m_spriteAnimation.IsPlaying() == false)
                    {
                        PlayIdleAnim();
                    }
                    m_stunTime -= Time.deltaTime;

                    if (m_stunTime < 0.0f)
                    {
                        QueueState(ePlayerState.Idle);
                    }
                    break;
                }
            case ePlayerState.Knockback:
                {
                    // Knockback ends with its clip; once AnimRun fires, remaining stun time leads
                    // to Stun and movement input leads to Run.
                    if (m_spriteAnimation.IsPlaying() == false)
                    {
                        QueueState(ePlayerState.Idle);
                    }
                    m_stunTime -= Time.deltaTime;

                    if (m_animRunOn == true)
                    {
                        if (m_stunTime > 0.0f)
                        {
                            QueueState(ePlayerState.Stun);
                        }
                        else if (HasMovementInput() == true)
                        {
                            QueueState(ePlayerState.Run);
                        }
                    }
                    
                    // Input is read again once stun time is spent, without prop actions.
                    if (m_stunTime <= 0.0f)
                    {
                        if (HandleAlternateInput() == false)
                        {
                            HandleActionInput(false);
                        }
                    }
                    break;
                }
            case ePlayerState.InProp:
                {
                    break;
                }
            case ePlayerState.Dead:
                {
                    break;
                }
            case ePlayerState.Stairs:
                {
                    m_transform.localScale = Vector3.one;

                    break;
                }
            case ePlayerState.Grab:
                {
                    if (m_spriteAnimation.IsPlaying() == false)
                    {
                        QueueState(ePlayerState.Idle);
                    }
                    break;
                }
            case ePlayerState.Grabbed:
                {
                    // While the grab clip plays, the victim follows the grabber's position and
                    // facing; with no grabber left it is stopped and movement is disabled instead.
                    if (m_spriteAnimation.IsPlaying() == false)
                    {
                        QueueState(ePlayerState.Idle);
                        m_grabDamage = null;
                    }
                    else if (m_grabDamage != null && m_grabDamage.m_source != null && m_grabDamage.m_source.m_sourceOwnerPlayer != null)
                    {
                        GameObject owner = m_grabDamage.m_source.m_sourceOwnerPlayer;
                        m_transform.position = owner.transform.position;
                        m_transform.localScale = owner.transform.localScale;
                    }
                    else
                    {
                        if (m_playerMovement.enabled == true)
                        {
                            m_playerMovement.Stop();
                            m_playerMovement.enabled = false;
                        }
                    }
                    break;
                }
            case ePlayerState.StatusAnimation:
                {
                    if (m_spriteAnimation.IsPlaying() == false)
                    {
                        QueueState(ePlayerState.Idle);
                    }
                    break;
                }
            default:
                break;
        }

        m_stateTime += Time.deltaTime;
    }

    /// <summary>
    /// Does nothing for a zero direction. Positive damage spawns the hit effects, ends an
    /// interruptible cutscene and applies the push; base speed 200 with a hit multiplier of 1 and a
    /// call multiplier of 0.25 gives 50.
    /// </summary>
    private void Knockback(DamageInfo info, float knockbackMultiplier)
    {
        if (info.m_direction == Vector2.zero)
        {
            return;
        }

        if (info.m_amount > 0.0f)
        {
            for (int effectIndex = 0; effectIndex < m_spawnOnHit.Length; effectIndex++)
            {
                DamageEffectData effectData = m_spawnOnHit[effectIndex];
                m_playerAttacks.SpawnEffect(effectData);
            }
        }

        if (m_state == ePlayerState.CutsceneInterruptible)
        {
            SetState(ePlayerState.Idle);
        }

        float speed = m_knockbackSpeed * info.m_knockbackMultiplier * knockbackMultiplier;
        if (m_playerData != null)
        {
            speed = m_playerData.GameData.Modify(PlayerModifier.eType.Knockback, speed);
        }
        if (Mathf.Approximately(speed, 0.0f) == false)
        {
            Vector2 impulse = info.m_direction * m_knockbackSpeed * info.m_knockbackMultiplier * knockbackMultiplier;
            m_playerMovement.Push(impulse, m_knockbackTime);
        }

        // A damaging hit on a living character enters Knockback when a clip exists and the
        // cooldown has passed; otherwise an attack is interrupted with a zero-length stun,
        // provided knockback may cancel attacks.
        if (info.m_amount > 0.0f && m_health.IsAlive() == true)
        {
            if (m_knockbackCancelsAttack == true || GetInAttackState() == false)
            {
                if (m_animationKnockback != null && m_timeSinceKnockback > Constants.Get.m_knockbackStunCooldown)
                {
                    SetState(ePlayerState.Knockback);
                }
                else if (GetInAttackState() == true)
                {
                    this.Stun(0.0f, true);
                }
            }
        }
    }

    private void OnDamaged(DamageInfo info)
    {
        // Hits from this player's own attacks, and for AI bodies from their spawner, are ignored
        // entirely.
        if (m_ai && m_spawner == info.m_source.m_sourcePlayer || (m_playerData != null && m_playerData == info.m_source.m_sourcePlayer))
        {
            return;
        }

        if (m_playerData != null && m_playerData.IsHuman == true)
        {
            SystemInput.PerformVibration("TakeDamage", m_playerData.ControllerId);
        }

        // During a hero battle any hit kills at once.
        if (SystemLevel.GetHeroBattleActive() && GetHealthComponent() != null)
        {
            GetHealthComponent().InstaKill(info);
            return;
        }

        // Analytics
        // Do happen earlier on since killing the player will prevent any other On Damaged from being called to any statuses
        Player attacker = null;
        if (info.m_source.m_sourceOwnerPlayer != null)
        {
            attacker = info.m_source.m_sourceOwnerPlayer.GetComponent<Player>();
        }

        if (attacker != null && attacker.m_playerData != null && SystemLevel.GetBossEncounterActive() == false)
        {
            attacker.m_playerData.OnDamagedPlayer(m_playerData, info.m_amount);
        }

        // A character in a grab takes no knockback, stun, hit sound or bounce, but its statuses
        // still see the damage.
        if (m_state != ePlayerState.Grab && m_state != ePlayerState.Grabbed)
        {
            Knockback(info, 1.0f);

            if (info.m_stunTime > 0.0f)
            {
                Stun(info.m_stunTime, false);
            }

            // A hit with no damage, status or stun plays no sound or bounce.
            if (info.m_amount != 0.0f || info.m_status != null || info.m_stunTime > 0.0f)
            {
                if (m_soundHit)
                {
                    SystemAudio.Play(m_soundHit, m_transform);
                }
                PlayHitAnim();
                    
                if (m_playerData != null && m_isHero == true)
                {
                    m_playerData.GameData.MessagePowerups("OnDamaged");
                }
            }
        }

        // needs to occur after showing the hit anim, because the power up's icon replaces the statuses icon
        m_statusManager.OnDamaged(info);
    }

    /// <summary>
    /// Handles a lethal hit and any hit after death; throws when the info or its source is missing.
    /// The first kill runs the callbacks, death effects, analytics and XP drop and enters Dead;
    /// later hits only push with a quarter multiplier and bounce.
    /// </summary>
    private void OnKilled(DamageInfo info)
    {
        if (info == null)
        {
            throw new System.Exception("OnKilled info is null for " + this.gameObject.name);
        }
        if (info.m_source == null)
        {
            throw new System.Exception("OnKilled info.m_source is null for " + this.gameObject.name);
        }
        Player attacker = null;
        if (info.m_source.m_sourceOwnerPlayer != null)
        {
            attacker = info.m_source.m_sourceOwnerPlayer.GetComponent<Player>();
        }

        if (m_state != ePlayerState.Dead)
        {
            if (CallbackOnDie != null)
            {
                CallbackOnDie.Invoke(this, info);
            }

            // A hero dying in a boss encounter enters Dead without knockback, death effects, XP,
            // sound or the death sequence.
            if (SystemLevel.GetBossEncounterActive() == true && m_isHero == true)
            {
                m_statusManager.OnKilled();
                SystemLevel.Instance.OnPlayerKilled(this, info);
                m_playerMovement.InputOff("Death");
                gameObject.layer = 18;
                m_originalLayer = gameObject.layer;
                SetState(ePlayerState.Dead);
                this.gameObject.name = "Dead " + this.gameObject.name;
            }
            else
            {
                Knockback(info, 1.0f);

                for (int effectIndex = 0; effectIndex < m_spawnOnDeath.Length; effectIndex++)
                {
                    DamageEffectData effectData = m_spawnOnDeath[effectIndex];
                    m_playerAttacks.SpawnEffect(effectData);
                }

                if (m_bloodEffectsEnabled == true)
                {
                    if (Constants.Get.m_prefabBloodPools != null)
                    {
                        // Blood pools and smears appear at the body's position plus any grab
                        // offset; smears are attached to the base attack set.
                        Constants.Get.m_prefabBloodPools.InstantiateObjects((Vector3)((Vector2)m_transform.position + m_grabOffset), m_transform.rotation);
                    }

                    if (Constants.Get.m_prefabBloodSmears != null)
                    {
                        var particles = Constants.Get.m_prefabBloodSmears.InstantiateObjects((Vector3)((Vector2)m_transform.position + m_grabOffset), m_transform.rotation);
                        if (particles != null)
                        {
                            foreach (var particle in particles)
                            {
                                m_playerAttackBase.AttachEffect(particle, Vector2.zero);
                            }
                        }
                    }
                }

                if (m_attackPowerup)
                {
                    m_attackPowerup.Remove();
                }

                m_statusManager.OnKilled();

                // Analytics
                if (attacker != null && attacker.m_playerData != null && SystemLevel.GetBossEncounterActive() == false)
                {
                    attacker.m_playerData.OnKilledPlayer(m_ai ? m_spawner : m_playerData, m_ai ? true : m_inhabitedAi);

                    // XP drops only for a killer other than this player, outside hero battles,
                    // challenge mode and the tutorial.
                    if (m_xpOnKill > 0 && attacker.m_playerData != m_playerData && Constants.Get.m_pickupXP != null && SystemLevel.GetHeroBattleActive() == false 
                        && SystemMenu.GetChallengeMode() == false && SystemTutorial.GetActive() == false)
                    {
                        // Heroes drop a level-based amount between the hero min and max, so with a
                        // min of 4 and a max of 13, level 4 gives t = 3/9 and 7; Lerp clamps t, so
                        // levels above 10 give the max. The killer's XPSpawned modifier applies
                        // and the result is rounded.
                        int xpToSpawn = Mathf.RoundToInt(attacker.m_playerData.GameData.Modify(PlayerModifier.eType.XPSpawned, (m_isHero ? Mathf.Lerp(Constants.Get.m_heroDropXPMin, Constants.Get.m_heroDropXPMax, (m_playerData.Level - 1.0f) / 9.0f) : m_xpOnKill)));
                        // One pickup per XP point, each with a random whole-degree rotation from 0
                        // to 359.
                        for (int xpIndex = xpToSpawn; xpIndex > 0; xpIndex--)
                        {
                            Constants.Get.m_pickupXP.Spawn((Vector3)((Vector2)m_transform.position + m_grabOffset), Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(0, 360)));
                        }

                        PlayerData heroPlayerData = SystemPlayers.GetHeroPlayerData();
                        if (heroPlayerData != null)
                        {
                            heroPlayerData.OnSpawnXP(xpToSpawn);
                        }
                    }
                }

                SystemLevel.Instance.OnPlayerKilled(this, info);
                m_playerMovement.InputOff("Death");
                gameObject.layer = 18;
                m_originalLayer = gameObject.layer;
                SetState(ePlayerState.Dead);

                if (m_soundDie)
                {
                    SystemAudio.Play(m_soundDie, m_transform);
                }
                this.gameObject.name = "Dead " + this.gameObject.name;

                PlayHitAnim();
                // Non-boss deaths run the fade sequence, which makes the body invincible and
                // despawns monsters.
                StartCoroutine(CoroutineDeathSequence());
            }
        }
        else
        {
            Knockback(info, 0.25f);
            PlayHitAnim();
        }

        // AI stops on every kill message, including hits after death.
        if (m_playerAI != null)
        {
            m_playerAI.enabled = false;
        }
    }

    /// <summary>
    /// Called by a victim's grab death coroutine to end this grabber's Grab state.
    /// </summary>
    private void CancelGrab()
    {
        SetState(ePlayerState.Idle);
    }

    /// <summary>
    /// Restarts the hit bounce if it is already playing, otherwise resets the scale first so the
    /// bounce starts from normal size.
    /// </summary>
    private void PlayHitAnim()
    {
        if (m_unityAnimation == null)
        {
            return;
        }

        if (m_unityAnimation.IsPlaying(ANIM_HIT_NAME) == true)
        {
            m_unityAnimation.Rewind(ANIM_HIT_NAME);
        }
        else
        {
            ResetLocalScale();
            m_unityAnimation.Play(ANIM_HIT_NAME);
        }
    }

    /// <summary>
    /// Status clips never cut into the hit or spawn clips; any other clip is rewound, sampled back
    /// to its first frame and stopped before the new one is added if needed and played.
    /// </summary>
    private void PlayUnityAnimClip(AnimationClip clip)
    {
        if (m_unityAnimation == null || clip == null)
        {
            return;
        }

        if (m_unityAnimation.IsPlaying(ANIM_HIT_NAME) == true || m_unityAnimation.IsPlaying(ANIM_SPAWN_NAME) == true)
        {
            return;
        }

        if (m_unityAnimation.isPlaying == true)
        {
            m_unityAnimation.Rewind();
            m_unityAnimation.Sample();
            m_unityAnimation.Stop();
        }

        if (m_unityAnimation.GetClip(clip.name) == null)
        {
            m_unityAnimation.AddClip(clip, clip.name);
        }

        ResetLocalScale();
        m_unityAnimation.Play(clip.name);
    }
    
    /// <summary>
    /// Keeps the facing sign but restores unit size, undoing scaling left by Unity animations.
    /// </summary>
    private void ResetLocalScale()
    {
        m_transform.localScale = (m_transform.localScale.x < 0.0f ? Constants.SCALE_FLIPPED : Vector3.one);
        if (m_sprite != null)
        {
            m_sprite.scale = (m_sprite.scale.x < 0.0f ? (Vector2)Constants.SCALE_FLIPPED : Vector2.one);
        }
    }

    private void StopUnityAnimClip()
    {
        if (m_unityAnimation == null)
        {
            return;
        }

        if (m_unityAnimation.IsPlaying(ANIM_HIT_NAME) == true || m_unityAnimation.IsPlaying(ANIM_SPAWN_NAME) == true)
        {
            return;
        }

        if (m_unityAnimation.isPlaying == true)
        {
            m_unityAnimation.Rewind();
            m_unityAnimation.Sample();
            m_unityAnimation.Stop();
        }

        ResetLocalScale();
    }

    /// <summary>
    /// Movement counts only when the status manager does not prevent it, so a status can keep the
    /// character idle while it slides.
    /// </summary>
    private bool IsMoving()
    {
        return (m_playerMovement.GetIsMoving() && m_statusManager.GetPreventMove() == false);
    }

    private bool HasMovementInput()
    {
        return (m_playerMovement.GetHasInput() && m_statusManager.GetPreventMove() == false);
    }

    /// <summary>
    /// Heroes only; weapon colour swaps go onto this object or, for portraits, onto the given one.
    /// </summary>
    private void ApplyColorSwap(GameObject toObj = null)
    {
        if (!m_isHero || m_playerData == null || m_playerData.GameData.GetWeaponData() == null)
        {
            return;
        }

        ColorSwapper swapper = new ColorSwapper(toObj == null ? gameObject : toObj);
        m_playerData.GameData.GetWeaponData().ApplyColorSwap(swapper);
        swapper.Apply();
    }

    private void RemoveColorSwaps(WeaponData oldWeapon)
    {
        if (!m_isHero || oldWeapon == null)
        {
            return;
        }

        ColorSwapper swapper = new ColorSwapper(gameObject);
        oldWeapon.RemoveColorSwap(swapper);
        swapper.Apply();
    }

    /// <summary>
    /// Runs on trigger enter and stay for bound characters. A living hero touching room bounds
    /// reports the room and stops there; otherwise a prop is recorded, a floor zone sets the floor
    /// type, and only when neither was found can a pickup be collected.
    /// </summary>
    private void OnTriggerColliding(Collider other)
    {
        if (m_playerData == null)
        {
            return;
        }

        bool handled = false;
        bool isProp = false;
        bool isFloor = false;

        if (other.transform.parent && m_playerData.IsHero && m_playerData.IsAlive && other.name == "RoomBounds")
        {
            Room r = other.transform.parent.GetComponent<Room>();
            if (r)
            {
                SystemLevel.Instance.OnHeroTouchedRoom(r);
                handled = true;
            }
        }

        if (!handled)
        {
            Prop prop = other.GetComponent<Prop>();
            // The prop may sit on the collider's parent instead of the collider itself.
            if (prop == null && other.transform.parent != null)
            {
                prop = other.transform.parent.transform.GetComponent<Prop>();
            }

            if (prop && m_playerData.IsActive == true)
            {
                m_props.Add(prop);
                isProp = true;
            }
        }

        if (!handled)
        {
            FloorZone floor = other.GetComponent<FloorZone>();
            if (floor != null)
            {
                m_floorType = floor.m_type;
                isFloor = true;
            }
        }

        if (!handled && !isProp && !isFloor)
        {
            // Boss-only bots never collect pickups, and inactive players collect nothing.
            if (m_playerData == null || m_playerData.IsBossOnlyBot == false)
            {
                Pickup coll = other.transform.GetComponent<Pickup>();
                if (coll && m_playerData.IsActive == true)
                {
                    if (coll.OnContactCanCollect(this.gameObject, this))
                    {
                        coll.Collect(this.gameObject, this);
                    }
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        OnTriggerColliding(other);
    }

    void OnTriggerStay(Collider other)
    {
        OnTriggerColliding(other);
    }

    /// <summary>
    /// Animation event; starts the given effect from the active attack set, while AnimEffect always
    /// uses the base set.
    /// </summary>
    private void AnimAttack(int effectId)
    {
        m_playerAttacks.StartAttack(effectId);
    }

    /// <summary>
    /// Animation event that pauses the attack while a button is held, remembering which so its
    /// release resumes it; alternate is checked before action.
    /// </summary>
    private void AnimAim()
    {
        if (m_playerData == null)
        {
            return;
        }
        if (m_playerData.GetInputBack() == true)
        {
            m_pauseAttackButton = eInput.Alt;
            m_playerAttacks.PauseAttack();
        }
        else if (m_playerData.GetInputAction() == true)
        {
            m_pauseAttackButton = eInput.Action;
            m_playerAttacks.PauseAttack();
        }
    }

    private void AnimEffect(int effectId)
    {
        m_playerAttackBase.StartAttack(effectId);
    }
    
    private void AnimRun()
    {
        m_animRunOn = true;
    }

    /// <summary>
    /// Collision layer used during some animations; AnimCollideOn, also called on every state exit,
    /// restores m_originalLayer.
    /// </summary>
    public void AnimCollideOff()
    { gameObject.layer = 15; }

    public void AnimCollideOn()
    { gameObject.layer = m_originalLayer; }

    /// <summary>
    /// Fades the shadow sprite and hides its effects below full alpha; the value is cached only
    /// when a shadow was found, so a later call retries.
    /// </summary>
    private void AnimShadowAlpha(float alpha)
    {
        if (m_shadowAlpha != alpha)
        {
            var shadow = m_transform.GetComponentInChildren<PlayerShadow>();

            if (shadow)
            {
                if (alpha < 1.0f)
                {
                    shadow.HideEffects();
                }
                else
                {
                    shadow.ShowEffects();
                }

                shadow.GetComponent<exSprite>().color = new Color(1.0f, 1.0f, 1.0f, alpha);
                m_shadowAlpha = alpha;
            }
        }
    }

    /// <summary>
    /// Animation events shaking the camera for the given time at increasing strengths.
    /// </summary>
    public void AnimShake1(float time)
    {
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Soft);
    }

    public void AnimShake2(float time)
    {
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Medium);
    }

    public void AnimShake3(float time)
    {
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Hard);
    }

    public void AnimShake4(float time)
    {
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Mega);
    }

    /// <summary>
    /// Slow motion is keyed by this object's name, matching the SlowMoEnd call made on every state
    /// exit.
    /// </summary>
    public void AnimSlowMo(float speed)
    {
        SystemTime.SlowMoBegin(name, speed);
    }

    public void AnimSlowMoEnd()
    {
        SystemTime.SlowMoEnd(name);
    }

    public void AnimSlowMoPause(float time)
    {
        SystemTime.SlowMoPause(name, time);
    }

    /// <summary>
    /// Restarts the current clip at the given frame value.
    /// </summary>
    public void AnimSetFrame(int frame)
    {
        m_spriteAnimation.Play(m_spriteAnimation.GetCurrentAnimation().name, frame);
    }

    private void AnimStopAnim()
    {
        this.StopUnityAnimation();
    }

    /// <summary>
    /// Animation event taking a generic object; anything that is not an AnimationClip becomes null
    /// and is ignored by PlayUnityAnimation.
    /// </summary>
    private void AnimPlayAnim(UnityEngine.Object animation)
    {
        AnimationClip clip = animation as AnimationClip;
        this.PlayUnityAnimation(clip);
    }

    /// <summary>
    /// Spawns the hero weapon's effect for the named magic tag when it has one.
    /// </summary>
    private void AnimMagic(string name)
    {
        if (m_isHero == true && GetPlayerData() != null)
        {
            DamageEffectData magicTag = GetPlayerData().GameData.GetWeaponData().GetMagicTagResult(name);
            if (magicTag != null)
            {
                m_playerAttacks.SpawnEffect(magicTag);
            }
        }
    }

    /// <summary>
    /// Invincibility is lifted just long enough for the grab damage to land; the contact animations
    /// are cleared first so this damage cannot start another grab.
    /// </summary>
    private void AnimGrabDamage()
    {
        if (m_state == ePlayerState.Grabbed && m_grabDamage != null)
        {
            m_grabDamage.m_animOnContact = null;
            m_grabDamage.m_animOnContactVictim = null;
            m_health.StopInvincibility("grab");
            m_health.Damage(m_grabDamage, false);
            m_health.StartInvincibility("grab");
        }
    }

    /// <summary>
    /// Mirrored when facing left so the grab offset follows the grabber's facing; the health bar is
    /// moved with the offset.
    /// </summary>
    private void AnimGrabPosX(float x)
    {
        if (m_transform.lossyScale.x <= 0.0f)
        {
            x = -x;
        }

        m_grabOffset.x = x;
        m_healthbar.transform.position = m_transform.position + m_healthBarOffset + m_grabOffset.WithZ();
    }

    private void AnimGrabPosY(float y)
    {
        m_grabOffset.y = y;
        m_healthbar.transform.position = m_transform.position + m_healthBarOffset + m_grabOffset.WithZ();
    }

    private void AnimGrabDrop()
    {
        m_grabDamage = null;
    }
    
    /// <summary>
    /// Animation events that hold off and then allow death during grab animations; the end event
    /// also lifts grab invincibility.
    /// </summary>
    private void AnimDelayDeath()
    {
        m_health.DelayDeath();
    }

    private void AnimDelayDeathEnd()
    {
        m_health.StopInvincibility("grab");
        m_health.DelayDeathEnd();
    }

    private void AnimAimShow()
    {
        GetAttackComponent().SetDirectionIndicatorEnabled(true);
    }

    private void AnimAimHide()
    {
        GetAttackComponent().SetDirectionIndicatorEnabled(false);
    }

    private void AnimComboEnd()
    {
        m_cancelCombo = true;
    }
        
    /// <summary>
    /// Records the current clip and time as the loop point that Update replays from.
    /// </summary>
    private void AnimLoopStart()
    {
        if (m_spriteAnimation.GetCurrentAnimation() != null)
        {
            m_animLoopStartTime = m_spriteAnimation.GetCurrentAnimation().time;
            m_animLoopAnimName = m_spriteAnimation.GetCurrentAnimation().name;
        }
    }

    /// <summary>
    /// Animation events vibrating the bound player's controller at small, medium or large strength.
    /// </summary>
    private void AnimPlayerControllerVibration1(float time)
    {
        if (m_playerData != null)
        {
            SystemInput.PerformVibrationWithDuration("AnimSmall", time, m_playerData.ControllerId);
        }
    }

    private void AnimPlayerControllerVibration2(float time)
    {
        if (m_playerData != null)
        {
            SystemInput.PerformVibrationWithDuration("AnimMedium", time, m_playerData.ControllerId);
        }
    }

    private void AnimPlayerControllerVibration3(float time)
    {
        if (m_playerData != null)
        {
            SystemInput.PerformVibrationWithDuration("AnimLarge", time, m_playerData.ControllerId);
        }
    }

    /// <summary>
    /// Reapplies a changed modifier: health and resistance go to the Health component, and move
    /// animation speed to the clip that is playing; changes for the other side's types are ignored.
    /// </summary>
    private void MsgOnModifier(PlayerModifier.eType type)
    {
        if (m_playerData == null)
        {
            return;
        }
        if (m_isHero && type == PlayerModifier.eType.HeroHealth || m_isHero == false && type == PlayerModifier.eType.MonsterHealth)
        {
            if (m_health != null)
            {
                m_health.ModifyHealthMax(m_playerData.GameData.GetModifier(type));
            }
        }
        else if (m_isHero && type == PlayerModifier.eType.HeroDamageResistance || !m_isHero && type == PlayerModifier.eType.MonsterDamageResistance)
        {
            if (m_health != null)
            {
                m_health.ModifyDamageResistance(m_playerData.GameData.GetModifier(type));
            }
        }
        else if (m_isHero && type == PlayerModifier.eType.HeroMoveAnimSpeed || !m_isHero && type == PlayerModifier.eType.MonsterMoveAnimSpeed)
        {
            if (m_spriteAnimation != null && m_spriteAnimation.GetCurrentAnimation() != null)
            {
                m_spriteAnimation.GetCurrentAnimation().speed = m_playerData.GameData.Modify(type);
            }
        }
    }

    /// <summary>
    /// Door suction moves the character only while running.
    /// </summary>
    private void MsgSuckToDoor(Vector2 amount)
    {
        if (m_state == ePlayerState.Run)
        {
            m_transform.Translate(amount, Space.World);
        }
    }

    /// <summary>
    /// Collects the sent powerup for this player and then notifies listeners.
    /// </summary>
    private void MsgCollectPowerup(MsgParams msgParams)
    {
        if (m_playerData != null && msgParams.m_object != null)
        {
            Powerup powerup = msgParams.m_object.GetComponent<Powerup>();
            Powerup.Collect(powerup, m_playerData);

            if (CallbackOnCollectPowerup != null)
            {
                CallbackOnCollectPowerup.Invoke(this, powerup);
            }
        }
    }

    /// <summary>
    /// Statuses sent by message are added under the source name "Msg", without the alive check
    /// AddStatus makes.
    /// </summary>
    private void MsgAddStatus(MsgParams msgParams)
    {
        if (msgParams.m_object != null)
        {
            m_statusManager.AddStatus(msgParams.m_object.GetComponent<Status>(), null, "Msg");
        }
    }
    
    private void MsgCollectXP(MsgParams msgParams)
    {
        if (m_playerData != null)
        {
            m_playerData.OnCollectXP(SystemBalance.XPPerPickup);
        }
    }

    private void MsgCollectGold(MsgParams msgParams)
    {
        if (m_playerData != null)
        {
            m_playerData.OnGoldCollected(msgParams.m_float);
        }
    }

    private void MsgCollectFavour(MsgParams msgParams)
    {
        if (m_playerData != null)
        {
            m_playerData.OnFavourCollected(msgParams.m_float);
        }
    }

    private void MsgCollectHealth(MsgParams msgParams)
    {
        if (m_health != null)
        {
            m_health.Heal(msgParams.m_float);
        }
    }

    /// <summary>
    /// A non-negative value is rounded and passed to WeaponData.Init, so 2.6 becomes 3; a negative
    /// value uses the default Init.
    /// </summary>
    private void MsgCollectWeapon(MsgParams msgParams)
    {
        if (msgParams.m_object != null)
        {
            Weapon weapon = msgParams.m_object.GetComponent<Weapon>();
            if (weapon != null)
            {
                WeaponData weaponData = new WeaponData();
                if (msgParams.m_float >= 0.0f)
                {
                    weaponData.Init(weapon, Mathf.RoundToInt(msgParams.m_float), false, false);
                }
                else
                {
                    weaponData.Init(weapon);
                }
                this.EquipWeapon(weaponData, false);
            }
        }
    }

    private void MsgOnWrathChange()
    {
        if (!SystemMenu.GetChallengeMode())
        {
            m_playerAttacks.SpawnEffect(Constants.Get.m_ghostWrathUpEffect);
        }
    }

    private void MsgEnterPortal()
    {
        this.SetState(ePlayerState.Cutscene);
    }

    private void MsgExitPortal()
    {
        this.SetState(ePlayerState.Idle);
    }

    /// <summary>
    /// Sent by the creating attack's source; becomes an AI body owned by that source's owner.
    /// </summary>
    private void MsgSetSpawner(DamageSource source)
    {
        if (source != null)
        {
            this.InitAsAI(source.m_sourceOwnerPlayer);
        }
    }

    private void MsgDespawn()
    {
        this.Despawn();
    }
    
    /// <summary>
    /// Handles contact by an attack. Enemy contact records a first hit per attack id and, when this
    /// object owns a contact animation, starts the grab; friendly contact by its own attack
    /// notifies powerups; the owner then forwards the contact to its attack set.
    /// </summary>
    private void MsgOnAttackContact(DamageInfo damage)
    {
        Player victim = null;
        PlayerData victimPlayer = null;
        if (damage.m_victim != null)
        {
            victim = damage.m_victim.GetComponent<Player>();
            if (victim)
            {
                victimPlayer = victim.GetPlayerData();
            }
        }

        // True when this object spawned the attack that made contact.
        bool hasSpawned = damage.m_source.m_sourceOwner == gameObject;
        if (m_playerData != null && victimPlayer != null && victimPlayer.IsAlive)
        {
            //if is enemy, do more stuff
            if (victimPlayer.IsHero != this.m_isHero)
            {
                bool hasHit = false;
                // Searches the ring buffer so an attack that hits several enemies reports
                // OnAttackFirstHit only once.
                for (int i = 0; i < ATTACKS_HIT_COUNT; ++i)
                {
                    if (m_attacksHit[i] == damage.m_source.m_sourceAttackUId)
                    {
                        hasHit = true;
                        break;
                    }
                }

                if (hasHit == false)
                {
                    m_attacksHitIndex += 1;
                    if (m_attacksHitIndex >= ATTACKS_HIT_COUNT)
                    {
                        m_attacksHitIndex = 0;
                    }

                    m_attacksHit[m_attacksHitIndex] = damage.m_source.m_sourceAttackUId;
                    m_playerData.OnAttackFirstHit(victimPlayer, damage);
                }

                //Grabs
                if (hasSpawned && damage.m_animOnContact)
                {
                    if (m_spriteAnimation.GetAnimation(damage.m_animOnContact.name) == null)
                    {
                        m_spriteAnimation.AddAnimation(damage.m_animOnContact);
                    }
                    m_spriteAnimation.Play(damage.m_animOnContact.name);
                    SetState(ePlayerState.Grab);
                }
            }

            else if (hasSpawned)
            {
                m_playerData.GameData.MessagePowerups("OnFriendlyFire");
            }
        }

        if (hasSpawned)
        {
            m_playerAttacks.OnAttackContact(damage);

            // Attached attacks from a human also vibrate that player's controller.
            if (damage.m_source.m_sourcePlayer != null && damage.m_source.m_sourcePlayer.IsHuman && damage.m_source.m_attached)
            {
                SystemInput.PerformVibration("DealDamage", damage.m_source.m_sourcePlayer.ControllerId);
            }
        }
    }

    /// <summary>
    /// Enters Grabbed when the hit carries a victim clip, plays it, takes the grabber's sprite
    /// offset and position, faces the grabber's direction and hides the shadow; the original sprite
    /// offset is kept for the exit.
    /// </summary>
    private void MsgContactAnim(DamageInfo info)
    {
        if (info.m_animOnContactVictim != null)
        {
            m_grabDamage = info;
            SetState(ePlayerState.Grabbed);

            if (m_spriteAnimation.GetAnimation(info.m_animOnContactVictim.name) == null)
            {
                m_spriteAnimation.AddAnimation(info.m_animOnContactVictim);
            }
            m_spriteAnimation.Play(info.m_animOnContactVictim.name);

            GameObject owner = info.m_source.m_sourceOwnerPlayer;
            exSprite ownerSprite = owner.GetComponent<exSprite>();
			m_grabOriginalSpriteOffset = m_sprite.offset;
            m_sprite.offset = ownerSprite.offset;
            m_transform.position = owner.transform.position;
            m_playerMovement.SetDirection(new Vector2(info.m_source.m_sourceOwnerPlayer.transform.localScale.x, 0.0f));
            m_playerMovement.ForceRotationUpdate();

            AnimShadowAlpha(0.0f);
        }
    }

    private void MsgShowHealth(bool snap)
    {
        if (m_healthbar != null)
        {
            m_healthbar.Show(snap);
        }
    }

    private void MsgSnapHealth()
    {
        if (m_healthbar != null)
        {
            m_healthbar.Snap();
        }
    }

    /// <summary>
    /// Waits 0.3 s and then tells the grabber to leave Grab, provided the grab damage still names
    /// its owner.
    /// </summary>
    private IEnumerator CoroutineOnGrabbedDeath()
    {
        yield return Wait.WaitForTime(this, 0.3f);
        if (m_grabDamage != null && m_grabDamage.m_source != null && m_grabDamage.m_source.m_sourceOwner != null)
        {
            m_grabDamage.m_source.m_sourceOwnerPlayer.GetComponent<Player>().CancelGrab();
        }
    }

    /// <summary>
    /// Makes the body invincible, then heroes are tinted half-transparent after 1.5 s and stay;
    /// monsters are tinted after 0.4 s and, one second later, blink ten times at 0.133 s intervals,
    /// even steps hidden and odd shown, before despawning.
    /// </summary>
    private IEnumerator CoroutineDeathSequence()
    {
        m_health.StartInvincibility("DEAD");

        ColorTinterBase tinter = this.GetComponent<ColorTinterBase>();

        if (m_isHero == true)
        {
            yield return Wait.WaitForTime(this, 1.5f);

            if (tinter != null)
            {
                tinter.AddTint(Colours.GetColour(eColour.DeadPlayer).WithAlpha(0.5f));
            }
        }
        else
        {
            yield return Wait.WaitForTime(this, m_isHero ? 2.0f : 0.4f);
            if (tinter != null)
            {
                tinter.AddTint(Colours.GetColour(eColour.DeadPlayer));
            }

            yield return Wait.WaitForTime(this, 1.0f);

            const int framesTotal = 10;
            const float delayPerBlink = 0.133f;
            for (int frameIndex = 0; frameIndex < framesTotal; ++frameIndex)
            {
                m_sprite.color = m_sprite.color.WithAlpha(frameIndex % 2);
                AnimShadowAlpha(frameIndex % 2);
                yield return Wait.WaitForTime(this, delayPerBlink);
            }
            gameObject.Despawn();
        }
    }

    /// <summary>
    /// About once a second, pulls a living non-ghost back into the current room; a hero running
    /// with doors unlocked is left alone so it can leave through a door.
    /// </summary>
    private IEnumerator CoroutineCheckInsideRoom()
    {
        while (true)
        {
            yield return Wait.WaitForTime(this, UnityEngine.Random.Range(1.0f, 1.1f));
            if (Singleton<SystemLevel>.HasInstance() == false)
            {
                continue;
            }
            if (m_isGhost == true)
            {
                continue;
            }
            if (m_health.IsAlive() == false)
            {
                continue;
            }
            if (m_isHero == true && m_state == ePlayerState.Run && SystemLevel.GetCurrentRoom().GetDoorsLocked() == false)
            {
                continue;
            }

            Vector2 pos = m_transform.position;
            float offset = 1.0f;
            // Each fixed step moves the position toward the room centre by a growing step, 1 unit,
            // then 2, up to 10, until inside the room or the exemption applies.
            while (SystemLevel.GetInCurrentRoom((Vector2)m_transform.position) == false && SystemLevel.GetCurrentRoom() != null
                && (!m_isHero || m_state != ePlayerState.Run || SystemLevel.GetCurrentRoom().GetDoorsLocked()))
            {
                Vector2 toRoomCenter = (Vector2)SystemLevel.GetCurrentRoom().transform.position - pos;
                pos = pos + toRoomCenter.normalized * offset;
                m_transform.position = pos.WithZ(transform.position.z);
                if (offset < 10.0f)
                {
                    offset += 1.0f;
                }
                yield return Wait.WaitForFixedUpdate(this);
            }
        }
    }
    
    /// <summary>
    /// Draws the controller's left and right vibration as spheres 3 units either side, with radius
    /// ten times each amount.
    /// </summary>
    private void OnDrawGizmos()
    {
        float vibrationLeft = 0.0f;
        float vibrationRight = 0.0f;
        if (m_playerData != null)
        {
            SystemInput.GetVibrationAmounts(m_playerData.ControllerId, ref vibrationLeft, ref vibrationRight);

            float max = 10.0f;
            float offset = 3.0f;
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(transform.position + Vector3.left * offset, vibrationLeft * max);
            Gizmos.DrawSphere(transform.position - Vector3.left * offset, vibrationRight * max);
        }
    }

    public bool DBG_BatchProcess()
    {
        return false;
    }

    /// <summary>
    /// Values are cast to int for the STATES_CAN_ATTACK bit mask, and None doubles as "nothing
    /// queued" for m_stateNext.
    /// </summary>
    public enum ePlayerState
    {
        None = 0,
        Spawn = 1,
        Idle = 2,
        Run = 3,
        Attack = 4,
        AttackSpecial = 5,
        Stun = 6,
        Knockback = 7,
        InProp = 8,
        Grab = 9,
        Grabbed = 10,
        Dead = 11,
        Stairs = 12,
        Cutscene = 13,
        CutsceneInterruptible = 14,
        StatusAnimation = 15,
    }
}
