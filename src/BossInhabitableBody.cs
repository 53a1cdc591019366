/*
 * A boss body that can be inhabited through a PlayerData and that reuses player-style attacks,
 * status effects and movement, while switch objects spawned in the room open timed windows in
 * which it is vulnerable. Start runs Init, which gathers the movement, health and animation
 * components and initialises the attacks and status manager, and only then hooks the
 * AnimStateMachine's enter, update and exit delegates. Update does nothing until Init has run or
 * outside the boss room. Otherwise it ticks timers, pins parts to animation nodes, slows movement
 * while parts attack, and either counts down vulnerability or spawns switches. MsgOnSwitch feeds
 * the switch count back, input queues Attack states through HandleActionInput, and OnDamaged
 * applies knockback, hit feedback and status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ex2D;

public class BossInhabitableBody : Boss, IAttacksOwner
{
    [SerializeField]
    private MinMaxRange   m_switchSpawnRate                 = new MinMaxRange(5, 10);

    [SerializeField]
    private GameObject    m_switchPrefab                 = null;

    [SerializeField]
    private int           m_switchNumBeforeVulnerable    = 3;

    [SerializeField]
    private int           m_switchMaxActive              = 3;

    [SerializeField]
    private MinMaxRange   m_switchVulnerableTime         = new MinMaxRange(10);

    [SerializeField]
    private Color         m_switchVulnerableFlashColour  = Color.blue;

    [SerializeField]
    private List<PropTrap>  m_parts                         = null;

    /// <summary>
    /// Movement is slowed by this factor while a part attacks. A value of zero or less, or exactly
    /// 1, switches the slowdown off, so speed is reset every frame.
    /// </summary>
    [SerializeField]
    private float           m_attackingMoveSpeedMult        = 0.25f;
    [SerializeField]
    private float           m_attackingMoveSpeedEndTime     = 2.0f;

    [SerializeField]
    private GameObject    m_spawnOnHit                     = null;

    /// <summary>
    /// Stays null while nothing inhabits the body. Input reading, bot control and self-hit
    /// filtering all depend on it.
    /// </summary>
    private PlayerData m_playerData;
    private AnimStateMachine m_states;
    private exSpriteAnimation m_spriteAnimation;
    private Animation m_unityAnimation;
    private PlayerMovement m_playerMovement;
    private Health m_health;
    private AnimNodes m_animNodes;

    [SerializeField]
    private float           m_knockbackSpeed                = 200.0f;
    [SerializeField]
    private float           m_knockbackTime                 = 0.3f;

    [SerializeField]
    private Attacks.eAttackOrderType m_attackOrderType         = Attacks.eAttackOrderType.Combo;
    [SerializeField]
    private float                    m_comboResetTime          = 1.5f;

    /// <summary>
    /// Offset from the body position. Knockback mirrors its x when the hitting source has a
    /// negative x scale.
    /// </summary>
    [SerializeField]
    private Vector2                  m_attackSpawnNode         = Vector2.right;
    [SerializeField]
    private List<AttackData>         m_attacks                 = new List<AttackData>( 1 );
    [SerializeField]
    private List<DamageEffectData>   m_attackDamageEffects     = new List<DamageEffectData>( 1 );
    [SerializeField]
    private bool                     m_showDirectionIndicator  = false;
    [SerializeField]
    private AudioCue                 m_soundHit                = null;

    private Attacks m_playerAttacks = new Attacks();
    private PlayerStatusManager m_statusManager = new PlayerStatusManager();
    /// <summary>
    /// While this list holds any source, HandleActionInput reads no input at all. AttackOff adds
    /// sources, with an optional time, AttackOn removes them, and Update ticks the list.
    /// </summary>
    private TimedList<string> m_dontAttackList = new TimedList<string>();
    private bool m_initialised = false;
    /// <summary>
    /// Set by the AnimRun animation event. It lets movement input leave the Attack state before the
    /// animation ends, and it is cleared when Attack is exited.
    /// </summary>
    private bool m_animRunOn = false;
    /// <summary>
    /// Time of an attack press that has not been used yet. A press younger than Constants' button
    /// queue timer still counts as pressed, and the value is set to -1 once an attack is queued so
    /// the same press is not reused.
    /// </summary>
    private float m_timePressedAttack = -10.0f;
    /// <summary>
    /// Set by AnimComboEnd, passed to the attacks on the next entry into Attack, then cleared.
    /// </summary>
    private bool m_cancelCombo = false;

    private static readonly string  ANIM_HIT_NAME = "AnimHitBounce";
    private int m_originalLayer = 0;

    /// <summary>
    /// Triggers counted toward m_switchNumBeforeVulnerable.
    /// </summary>
    private int m_switchesTriggered = 0;
    /// <summary>
    /// Raised on each spawn in Update and lowered only by MsgOnSwitch.
    /// </summary>
    private int m_activeSwitches = 0;

    /// <summary>
    /// Positive while vulnerable. Switch spawning is suspended for that time.
    /// </summary>
    private float m_vulnerableTimer = 0.0f;
    private float m_switchSpawnTimer = 0.0f;

    private ColorTinterBase m_tinter = null;

    // ----------------------------------------------------------- PUBLIC METHODS

    public override void OnEnterBossRoom()
    {
        // Entering the room restarts the countdown, so the first switch appears after a fresh
        // random delay.
        m_switchSpawnTimer = m_switchSpawnRate.GetRandom();
    }

    public override void OnExitBossRoom()
    {
    }

    public override bool GetAttackable()
    {
        return true;
    }

    /// <summary>
    /// A null argument clears the stored data but skips the bot, player reset and movement steps.
    /// </summary>
    public void OnInhabitAI( PlayerData playerData )
    {
        m_playerData = playerData;

        if ( m_playerData != null )
        {
            OnBotControlledChange();

            // Reload the playardata.
            if ( playerData.GameObject != null && playerData.GameObject != gameObject )
                playerData.GameObject.GetComponent <Player>().ResetPlayerData();

            // m_playerMovement is only assigned in Init, so this relies on Start having run.
            m_playerMovement.OnInhabitAI( playerData );
        }
    }

    public void OnUninhabitAI()
    {
        m_playerData = null;
        m_playerMovement.OnUninhabitAI();
    }

    /// <summary>
    /// Enables the Bot component and hands it the data when the inhabiting player is a bot, and
    /// disables it otherwise. With no player data or no Bot component, nothing changes.
    /// </summary>
    public void OnBotControlledChange()
    {
        if ( m_playerData != null )
        {
            // Enable or disable Bot.
            Bot bot = GetComponent<Bot>();
            if ( bot != null )
            {
                if ( m_playerData.IsBot )
                {
                    bot.enabled = true;
                    bot.SetPlayerData( m_playerData );
                }
                else
                {
                    bot.enabled = false;
                }
            }
        }
    }

    public void ResetPlayerData()
    {
        m_playerData = null;
    }

    // ----------------------------------------------------------- PUBLIC METHODS

    public void AttackOff( string source )
    {
        m_dontAttackList.Add( source );
    }

    public void AttackOff( string source, float time )
    {
        m_dontAttackList.Add( source, time );
    }

    public void AttackOn( string source )
    {
        m_dontAttackList.Remove( source );
    }

    public void SetupPortrait( exSprite portraitSprite )
    {
    }

    public void AttachEffect( GameObject effect )
    {
        m_playerAttacks.AttachEffect( effect, Vector2.zero );
    }

    /// <summary>
    /// The IAttacksOwner queries below ignore the effect id and answer for the body as a whole.
    /// </summary>
    public Vector2 GetAttackSpawnNode( int forEffectId )
    {
        return m_attackSpawnNode;
    }

    public Quaternion GetFaceRotation( int forEffectId )
    {
        return m_playerMovement.GetFaceRotation();
    }

    public bool GetFlipped( int forEffectId )
    {
        // The body counts as flipped when its x scale is negative.
        return transform.localScale.x < 0.0f;
    }

    public bool GetAllowEffectRotate( int forEffectId )
    {
        return true;
    }

    public GameObject GetAttackSpawner( int forEffectId )
    {
        return gameObject;
    }

    public PlayerData GetAttackSpawnerPlayer()
    {
        return m_playerData;
    }

    /// <summary>
    /// The body supplies no damage, cooldown or attack-speed modifier stack for either attack kind.
    /// </summary>
    public ValueModifierStack GetDamageModifierStack( bool isSpecial )
    {
        return null;
    }

    public ValueModifierStack GetCooldownModifierStack( bool isSpecial )
    {
        return null;
    }

    public ValueModifierStack GetAttackSpeedModifierStack( bool isSpecial )
    {
        return null;
    }

    public bool GetSpawnCooldownEffect()
    {
        return false;
    }

    public PlayerStatusManager GetStatusManager()
    {
        return m_statusManager;
    }

    public void AddStatus( Status status, DamageSource damageSource, string sourceName )
    {
        // Statuses are ignored once health reports the body dead.
        if ( m_health.IsAlive() )
            m_statusManager.AddStatus( status, damageSource, sourceName );
    }

    public void AddStatus( Status status, string sourceName )
    {
        if ( m_health.IsAlive() )
            m_statusManager.AddStatus( status, null, sourceName );
    }

    public void RemoveStatus( string sourceName )
    {
        m_statusManager.RemoveStatus( sourceName );
    }

    /// <summary>
    /// The attack and effect animation events both start the same attack by id.
    /// </summary>
    void AnimAttack( int effectId )
    {
        m_playerAttacks.StartAttack( effectId );
    }

    void AnimEffect( int effectId )
    {
        m_playerAttacks.StartAttack( effectId );
    }

    void AnimRun()
    {
        m_animRunOn = true;
    }

    public void AnimCollideOff()
    {
        // Collision is turned off by moving the object to a fixed layer. AnimCollideOn restores
        // the layer saved in Init, and OnExitState calls it on every exit so a state change cannot
        // leave collision off.
        gameObject.layer = 15;
    }

    public void AnimCollideOn()
    {
        gameObject.layer = m_originalLayer;
    }

    public void AnimShake1( float time )
    {
        SystemLevel.GetCamera().Shake( time, CameraMain.eShake.Soft );
    }
    public void AnimShake2( float time )
    {
        SystemLevel.GetCamera().Shake( time, CameraMain.eShake.Medium );
    }
    public void AnimShake3( float time )
    {
        SystemLevel.GetCamera().Shake( time, CameraMain.eShake.Hard );
    }
    public void AnimShake4( float time )
    {
        SystemLevel.GetCamera().Shake( time, CameraMain.eShake.Mega );
    }

    public void AnimSlowMo( float speed )
    {
        // Slow motion is keyed by the object name. OnExitState ends it on every state exit.
        SystemTime.SlowMoBegin( name, speed );
    }

    public void AnimSlowMoEnd()
    {
        SystemTime.SlowMoEnd( name );
    }

    public void AnimSlowMoPause( float time )
    {
        SystemTime.SlowMoPause( name, time );
    }

    void AnimPlayAnim( UnityEngine.Object animation )
    {
        Animation animationComp = GetComponent<Animation>();
        AnimationClip clip = (animation as AnimationClip);
        if ( (animationComp != null) && (clip != null) )
        {
            // If the clip is not registered on the Animation component, Play fails, so the clip is
            // added and played again.
            bool playSuccess = animationComp.Play( clip.name );
            if ( playSuccess == false )
            {
                animationComp.AddClip( clip, clip.name );
                animationComp.Play(clip.name);
            }
        }
    }

    // This makes sure you don't continually carry on with the same attack combo if you spam the button.
    void AnimComboEnd()
    {
        m_cancelCombo = true;
    }

    private void Init()
    {
        // The layer is saved here so AnimCollideOn has something to restore.
        m_originalLayer = gameObject.layer;

        m_spriteAnimation = GetComponent <exSpriteAnimation>();
        m_unityAnimation = GetComponent <Animation>();
        m_playerMovement = GetComponent <PlayerMovement>();
        // Movement receives m_playerData as it stands at Start, which may still be null.
        m_playerMovement.InitAsPlayer( m_playerData );
        m_health = GetComponent <Health>();
        m_animNodes = GetComponent <AnimNodes>();

        m_initialised = true;

        Attacks.PlayerAttacksData attacksData;
        attacksData = new Attacks.PlayerAttacksData();
        attacksData.m_specialAttackId = -1;  // Not using the special attack.
        attacksData.m_attackOrderType = m_attackOrderType;
        attacksData.m_attackSpeed = 1.0f;
        attacksData.m_comboResetTime = m_comboResetTime;
        attacksData.m_attacks = m_attacks;
        attacksData.m_attackDamageEffects = m_attackDamageEffects;
        attacksData.m_showDirectionIndicator = m_showDirectionIndicator;
        attacksData.m_specialCancelsCooldown = true;

        // This body is passed as the owner, so the attacks send their spawn, facing and modifier
        // queries back here.
        m_playerAttacks.Initialise( this, attacksData );
        m_statusManager.Initialise( gameObject, m_playerData, m_playerAttacks, m_playerMovement, m_health, null );
    }

    private void Start()
    {
        // Init must come before the delegates are hooked, because the state callbacks use
        // movement, health and attacks.
        Init();
        m_states = GetComponent <AnimStateMachine>();
        m_states.SetDelegateUpdateState( OnUpdateState );
        m_states.SetDelegateOnEnterState( OnEnterState );
        m_states.SetDelegateOnExitState( OnExitState );

        m_tinter = GetComponent<ColorTinterBase>();
    }

    private void OnDestroy()
    {
        if ( m_statusManager != null )
            m_statusManager.OnDestroy();

        // The status manager is always cleaned up, but the attacks are told about the owner's
        // destruction only outside a deload.
        if ( SystemMain.GetDeloadInProgress() )
            return;

        if ( m_playerAttacks != null )
            m_playerAttacks.OnOwnerDestroyed();
    }

    private void Update()
    {
        if ( m_initialised == false )
            return;

        // Outside the boss room nothing ticks, so the vulnerability and spawn timers are frozen.
        if ( Singleton<SystemLevel>.Get.GetInBossRoom() == false )
            return;

        m_dontAttackList.Update();
        m_playerAttacks.Update();
        m_statusManager.Update();

        if (m_animNodes != null)
        {
            for (int i = 0; i < m_parts.Count && i < m_animNodes.GetNumNodes(); i++)
                m_parts[i].transform.position = m_animNodes.GetPosition(i);
        }

        // Check whether any parts are attack and slow down movement speed accordingly
        if( m_attackingMoveSpeedMult > 0.0f && m_attackingMoveSpeedMult != 1.0f
            && m_parts.Exists((part) => part.GetAttacking() && part.GetTimeSinceAttack() < m_attackingMoveSpeedEndTime) )
        {
            // This is applied again each frame and reset in the else branch, so the slowdown lasts
            // only while the condition holds.
            m_playerMovement.SetSpeedMultiplier( m_attackingMoveSpeedMult );
        }
        else
        {
            m_playerMovement.ResetSpeedMultiplier();
        }

        // Vulnerability and spawning exclude each other. While vulnerable, the spawn countdown
        // keeps its leftover value until the window ends.
        if( m_vulnerableTimer > 0 )
        {
            m_vulnerableTimer -= Time.deltaTime;
            if (m_vulnerableTimer <= 0)
            {
                m_health.AnimVulnerableOff();
            }
        }
        else if ( (m_activeSwitches < m_switchMaxActive) && (m_switchPrefab != null) )
        {
            m_switchSpawnTimer -= Time.deltaTime;
            if( m_switchSpawnTimer <= 0 )
            {
                // A fresh random delay starts before the switch is spawned.
                m_switchSpawnTimer = m_switchSpawnRate.GetRandom();

                // The count rises before the spawn, and only MsgOnSwitch brings it back down.
                ++m_activeSwitches;
                SystemLevel.GetCurrentRoom().SpawnInRoom( m_switchPrefab );
            }
        }
    }

    private void MsgOnSwitch()
    {
        // Example with 3 triggers needed: the third call resets the count to 0, draws a window of,
        // say, 10 seconds, flashes for those same 10 seconds and turns vulnerability on. Update
        // turns it off once the timer reaches zero.
        --m_activeSwitches;
        ++m_switchesTriggered;
        if ( m_switchesTriggered >= m_switchNumBeforeVulnerable )
        {
            m_switchesTriggered = 0;
            m_vulnerableTimer = m_switchVulnerableTime.GetRandom();
            // m_tinter comes from Start. The flash alternates at a 0.15 rate for the length of the
            // window.
            m_tinter.StartFlash( new ColorTinterBase.FlashTintData() { m_colour = m_switchVulnerableFlashColour, m_duration = m_vulnerableTimer, m_rate = 0.15f } );
            m_health.AnimVulnerableOn();
        }
    }

    private void OnEnterState( int oldStateId, string oldState )
    {
        switch ( m_states.GetStateName() )
        {
            case "Idle":
                PlayUnityAnimClip( m_statusManager.GetUnityIdleAnim() );
                break;

            case "Run":
                PlayUnityAnimClip( m_statusManager.GetUnityRunAnim() );
                break;

            case "Attack":
                // With no attacks configured, Attack falls straight back to Idle.
                if (m_attacks.Count == 0)
                {
                    m_states.QueueState("Idle");
                    break;
                }
                Status cooldownRemovalStatus = null;
                // Tells the attacks whether this entry continues from an earlier Attack, for the
                // combo, and whether AnimComboEnd asked to cancel it.
                m_playerAttacks.OnEnterAttackState(oldState == "Attack", m_cancelCombo, cooldownRemovalStatus);
                m_cancelCombo = false;
                break;

            case "Cutscene":
                m_playerMovement.InputOff( "cut" );
                m_playerMovement.Stop();
                m_health.StartInvincibility( "cut" );
                break;
        }
    }

    private void OnExitState( int newStateId, string newState )
    {
        // Every animation-driven override is undone on each exit, whichever state is left.
        AnimCollideOn();
        m_playerMovement.AnimInputOn();
        m_playerMovement.AnimMoveStop();
        m_playerMovement.AnimInputMultiplyStop();
        if( m_health )
        {
            m_health.AnimClearTags();
        }
        m_playerMovement.ForceRotationUpdate();
        m_playerMovement.SetAnimMoveEnabled( true );

        SystemTime.SlowMoEnd( name );

        switch ( m_states.GetStateName() )
        {
            case "Idle":
                StopUnityAnimClip();
                break;

            case "Run":
                StopUnityAnimClip();
                break;

            case "Attack":
                m_playerAttacks.OnExitAttackState();
                m_animRunOn = false;
                break;

            case "Dead":
                m_playerMovement.InputOff( "Death" );
                break;

            case "Cutscene":
                m_playerMovement.InputOn( "cut" );
                m_health.StopInvincibility( "cut" );
                break;
        }
    }

    private bool HandleActionInput()
    {
        bool requestedAttack = false;

        // With no player data, or any attack-off source active, no input is read and false is
        // returned.
        if ( m_playerData != null && m_dontAttackList.Empty() )
        {
            // Get Input.
            bool actionButtonDown = m_playerData.GetInputDownAction();
            // Example: with a press at 5.0 seconds and a queue timer of 0.2, the press still
            // counts until 5.2 seconds.
            bool queuedActionButtonDown = Time.timeSinceLevelLoad - m_timePressedAttack < Singleton<Constants>.Get.m_buttonQueueTimer;
            if ( actionButtonDown || queuedActionButtonDown )
            {
                // See if we can start an action.
                if ( requestedAttack == false && m_playerAttacks.CanAttack(false) )
                {
                    // When a status prevents attacking, the prevented animation from Constants
                    // plays instead, if one is set.
                    if ( m_statusManager.GetPreventAttack() == false )
                    {
                        requestedAttack = true;
                        m_states.QueueState( "Attack" );
                    }
                    else
                    {
                        if (Singleton<Constants>.Get.m_unityAnimAttackPrevented != null)
                            PlayUnityAnimClip(Singleton<Constants>.Get.m_unityAnimAttackPrevented);
                    }
                }
            }

            // Queuing an attack uses up the press. Otherwise a fresh press is stored for
            // buffering, and an older stored press is left to expire.
            if ( requestedAttack )
                m_timePressedAttack = -1.0f;
            else if (actionButtonDown)
                m_timePressedAttack = Time.timeSinceLevelLoad;
        }

        return requestedAttack;
    }

    private void OnUpdateState( int stateId, string state )
    {
        switch ( state )
        {
            case "Idle":
                // IsMoving also honours status move prevention, so a rooted body stays in Idle.
                if ( IsMoving() == true )
                    m_states.QueueState( "Run" );

                HandleActionInput();

                // Play idle animation if not already playing an animation.
                if (m_unityAnimation != null && m_statusManager.GetIdleAnim() != null && !m_unityAnimation.isPlaying)
                    PlayUnityAnimClip(m_statusManager.GetUnityIdleAnim());
                break;

            case "Run":
                if ( IsMoving() == false )
                    m_states.QueueState( "Idle" );

                HandleActionInput();

                // Play run animation if not already playing an animation.
                if (m_unityAnimation != null && m_statusManager.GetRunAnim() != null && !m_unityAnimation.isPlaying)
                    PlayUnityAnimClip(m_statusManager.GetUnityRunAnim());
                break;

            case "Attack":
                // A new attack request keeps the body in Attack for the combo. Without one, it
                // leaves once the sprite animation has ended, or earlier for Run if AnimRun has
                // fired and movement is held.
                if ( HandleActionInput() == false )
                {
                    // IsPlaying with null reports whether any sprite animation is playing.
                    bool attackAnimFinished = m_spriteAnimation.IsPlaying( null ) == false;
                    if ( HasMovementInput() )
                    {
                        if ( attackAnimFinished || m_animRunOn )
                            m_states.QueueState( "Run" );
                    }
                    else
                    {
                        if ( attackAnimFinished )
                            m_states.QueueState( "Idle" );
                    }
                }
                break;
        }
    }

    public void KnockbackPush( Vector2 direction, float multiplier )
    {
        // Example: speed 200 with multiplier 0.5 pushes along the direction at 100 for the
        // knockback time. A product near zero pushes nothing.
        float speed = m_knockbackSpeed * multiplier;
        if (Mathf.Approximately(speed, 0f))
            return;

        Vector2 knockback = direction * m_knockbackSpeed * multiplier;
        m_playerMovement.Push( knockback, m_knockbackTime );
    }

    private void Knockback( DamageInfo info, float knockbackMultiplier )
    {
        // A hit with no direction skips both the spawned effect and the push.
        if (info.m_direction == Vector2.zero)
            return;

        if ( m_spawnOnHit && info.m_amount > 0.0f )
        {
            Vector2 spawnNode = m_attackSpawnNode;

            if (info.m_source != null && info.m_source.m_source != null)
            {
                if (info.m_source.m_source.transform.localScale.x < 0.0f)
                    spawnNode.x = -spawnNode.x;
            }

            ExtentionsMethodsPool.Spawn( m_spawnOnHit, (Vector2)transform.position + spawnNode, Utils.GetDirectionRotation(info.m_direction) );
        }

        // Three factors multiply together. For example, 200 × 1.5 from the hit × 1 gives 300.
        float speed = m_knockbackSpeed * info.m_knockbackMultiplier * knockbackMultiplier;
        if (Mathf.Approximately(speed, 0f))
            return;

        Vector2 knockback = info.m_direction * m_knockbackSpeed * info.m_knockbackMultiplier * knockbackMultiplier;
        m_playerMovement.Push( knockback, m_knockbackTime );
    }

    private void OnDamaged( DamageInfo info )
    {
        // A hit from the inhabiting player's own attacks is ignored entirely: no knockback,
        // feedback or status.
        if ( m_playerData != null && info.m_source != null && m_playerData == info.m_source.m_sourcePlayer )
            return;

        Knockback( info, 1.0f );

        // Sound and hit animation play only when the hit carries damage, a status or stun.
        if ( info.m_amount != 0.0f || info.m_status != null || info.m_stunTime > 0.0f )
        {
            if( m_soundHit )
            {
                SystemAudio.Play( m_soundHit, transform );
            }

            PlayHitAnim();
        }

        m_statusManager.OnDamaged( info );
    }

    private void OnKilled( DamageInfo info )
    {
        if ( m_states.GetStateName() != "Dead" )
        {
        }
    }

    private void PlayUnityAnimClip( AnimationClip clip )
    {
        if ( m_unityAnimation == null || clip == null )
            return;

        // A playing hit animation is never interrupted by idle or run clips.
        if ( m_unityAnimation.IsPlaying( ANIM_HIT_NAME ) )
            return;

        if ( m_unityAnimation.isPlaying )
        {
            // Rewind, Sample and then Stop put the pose back to the current clip's first frame
            // before switching clips.
            m_unityAnimation.Rewind();
            m_unityAnimation.Sample();
            m_unityAnimation.Stop();
        }

        // The clip is registered on first use, so clips from the status manager need no setup
        // beforehand.
        if ( m_unityAnimation.GetClip( clip.name ) == null )
            m_unityAnimation.AddClip( clip, clip.name );

        m_unityAnimation.Play( clip.name );
    }

    private void StopUnityAnimClip()
    {
        if ( m_unityAnimation == null )
            return;

        if ( m_unityAnimation.IsPlaying( ANIM_HIT_NAME ) )
            return;

        if ( m_unityAnimation.isPlaying )
        {
            m_unityAnimation.Rewind();
            m_unityAnimation.Sample();
            m_unityAnimation.Stop();
        }
    }

    private void PlayHitAnim()
    {
        // A repeated hit restarts the hit animation from the start instead of queueing it.
        if ( m_unityAnimation.IsPlaying( ANIM_HIT_NAME ) )
            m_unityAnimation.Rewind( ANIM_HIT_NAME );
        else
            m_unityAnimation.Play( ANIM_HIT_NAME );
    }

    private void MsgOnAttackContact( DamageInfo damage )
    {
        // Only contacts from attacks this body owns are forwarded to its attacks.
        bool contactFromSelf = damage.m_source.m_sourceOwner == gameObject;
        if ( contactFromSelf )
            m_playerAttacks.OnAttackContact( damage );
    }

    bool IsMoving()
    {
        // A status can veto movement even when the movement component reports motion.
        return m_playerMovement.GetIsMoving() && m_statusManager.GetPreventMove() == false;
    }

    bool HasMovementInput()
    {
        return m_playerMovement.GetHasInput() && m_statusManager.GetPreventMove() == false;
    }
}
