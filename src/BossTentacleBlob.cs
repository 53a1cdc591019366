/*
 * Runs a boss fight driven by a MenuStateMachine. While Idle it spawns bomber enemies at random
 * points on a timer, and a bomb object reaching the mouth switches it to Vulnerable. OnDamaged
 * routes damage: bomb explosions near the head, or any bomb explosion while vulnerable, are
 * redirected onto the weak point's Health with a fixed amount, and other hits feed a
 * PlayerStatusManager. Whether the boss counts as vulnerable comes from the weak point's own
 * animation state, not from the boss state machine. Start must run first, since it fetches the
 * state machines and Health that most handlers use.
 */
using UnityEngine;
using System;
using UnityEngine.Scripting;

public class BossTentacleBlob : Boss
{
	/// <summary>
	/// Name compared against a damage source to tell a boss bomb explosion from other damage.
	/// </summary>
	public static readonly String	STR_BOMB_EXPLOSION			= "Effect_BombExplosionBoss(Clone)";

    [SerializeField, Space(5.0f), Header("Kourok Data")]
    private Rect                    m_spawnBombZone             = new Rect(-50, 50.0f, 100.0f, 100.0f);
    [SerializeField]
    private GameObject              m_prefabBomber;
    [SerializeField]
    private MinMaxRange             m_spawnBombTime;
    [SerializeField]
    private TriggerCallback         m_mouthCollision;
    [SerializeField]
    private PropTrap                m_tentacleL;
    [SerializeField]
    private PropTrap                m_tentacleR;
    [SerializeField]
    private PropTrap                m_eye;
    [SerializeField]
    private PropHitable             m_weakPoint;
    [SerializeField]
    private Vector2                 m_weakPointColOffset        = Vector2.zero;
    [SerializeField]
    private Vector2                 m_weakPointColOffsetVulnerable = Vector2.zero;
	[SerializeField]
	private GameObject				m_headCollision;
    [SerializeField]
    private float					m_bombHitHeadRadius			= 25.0f;
    [SerializeField]
    private float					m_bombHitHeadDamage         = 1.0f;
    [SerializeField]
    private Animation[]				m_animateOnHeadHit;
    [SerializeField]
    private String					m_animateOnHeadHitName		= "AnimHitBounce";
    [SerializeField]
    private ColorTinter[]			m_flashOnHeadHit;
    [SerializeField]
    private Animation[]				m_animateOnBrainHit;
    [SerializeField]
    private String					m_animateOnBrainHitName		= "AnimHitBounce";
    [SerializeField]
    private ColorTinter[]			m_flashOnBrainHit;
    [SerializeField]
    private GameObject				m_brainKilledEffect;
	
    private MenuStateMachine		m_states;
    private float					m_spawnBombTimer;
    /// <summary>
    /// Indexed 0 eye, 1 left tentacle, 2 right tentacle, as filled in Start.
    /// </summary>
    private AnimStateMachine[]		m_stateTraps				= new AnimStateMachine[3];
    private PlayerStatusManager		m_statusManager				= new PlayerStatusManager();
    private Health                  m_weakPointHealth;
    private AnimStateMachine		m_weakPointState;
    /// <summary>
    /// Set only by OnWeakPointEnterState from the weak point's state name; damage routing, bot
    /// targeting and status-effect placement all read it.
    /// </summary>
    private bool					m_vulnerable;

    /// <summary>
    /// Invoked for every bomb reaching the mouth, whatever the boss state, and for every redirected
    /// bomb explosion.
    /// </summary>
    public Action					CallbackOnHitWithBomb;
    public Action					CallbackOnHitBrainWithBomb;

    // overrides
    public override void OnEnterBossRoom()
    {
        // The base entry and intro sequence run only once the hero's data and object both exist;
        // otherwise entering the room changes nothing.
        if (SystemLevel.GetHeroPlayerData() != null && SystemLevel.GetHeroObject() != null)
        {
            base.OnEnterBossRoom();

            m_states.SetState("OnEnterRoom");
            StartCoroutine(CoroutineHeroEnterSequence());
        }
    }
    public override void OnExitBossRoom()
    {
        base.OnExitBossRoom();

        m_states.SetState("Wait");
    }
	public override void OnHeroKilled(Player killed, DamageInfo damage)
	{
		base.OnHeroKilled(killed, damage);

		if (m_weakPointHealth != null)
		{
			m_weakPointHealth.StartInvincibility("WON");
		}

		StopKillingBlowEffects(killed, damage);
	}
    public override bool GetAttackable()
    {
        // Attackable only while in the room with a living weak point; a missing Health counts as
        // not attackable.
        return m_inRoom && m_weakPointHealth != null && m_weakPointHealth.IsAlive();
    }
    public override bool GetVulnerable()
    {
        return m_vulnerable;
    }
    public override bool ShouldForceBotExitFodder(GameObject obj)
    {
        // Bots are told to leave fodder whenever the weak point is not vulnerable, whatever object
        // is passed.
        return m_vulnerable == false;
    }
    public override Vector2 GetNonVulnerableTargetPosition()
    {
        return (Vector2)transform.position + m_weakPointColOffset;
    }
    public override Vector2 GetVulnerableTargetPosition()
    {
        return (Vector2)transform.position + m_weakPointColOffsetVulnerable;
    }

	// Unity functions
    private void Start()
    {
        m_states = GetComponent<MenuStateMachine>();
        m_states.SetDelegateOnEnterState(OnEnterState);
        m_states.SetDelegateUpdateState(UpdateState);
        m_states.SetDelegateOnExitState(OnExitState);
        m_mouthCollision.SetDelegateOnCollisionEnter(OnMouthCollision);
        m_stateTraps[0] = m_eye.GetComponent<AnimStateMachine>();
        m_stateTraps[1] = m_tentacleL.GetComponent<AnimStateMachine>();
        m_stateTraps[2] = m_tentacleR.GetComponent<AnimStateMachine>();

        m_weakPointHealth = m_weakPoint.GetComponent<Health>();
        m_weakPointState = m_weakPoint.GetComponent<AnimStateMachine>();
        m_weakPointState.SetDelegateOnEnterState(OnWeakPointEnterState);

        ValueModifierStack hpMod = new ValueModifierStack();
        // Weak point resistance is scaled by the global boss multiplier, while the tentacles and
        // eye share one damage-output stack built below.
        hpMod.Add(new ValueModifier("BOSS", ValueModifier.eModifierType.Multiply, SystemBalance.BossResistanceMultiplier, 128.0f));
        m_weakPointHealth.ModifyDamageResistance(hpMod);
        ValueModifierStack dmgMod = new ValueModifierStack();
        dmgMod.Add(new ValueModifier("BOSS", ValueModifier.eModifierType.Multiply, SystemBalance.BossDamageMultiplier, 128.0f));
        m_tentacleL.SetDamageModifierStackOverride(dmgMod);
        m_tentacleR.SetDamageModifierStackOverride(dmgMod);
        m_eye.SetDamageModifierStackOverride(dmgMod);
        // Head-hit flash tints are also registered with the eye trap, skipping any on the eye's
        // own object.
        foreach (var tint in m_flashOnHeadHit)
        {
            if (tint.gameObject != m_eye.gameObject)
            {
                m_eye.AddColorTintElement(tint);
            }
        }

        // Status effects are tracked against the weak point, using its EffectSpawner attacks and
        // Health; the manager is updated in Update and torn down in OnDestroy.
        m_statusManager.Initialise(m_weakPoint.gameObject, null, m_weakPoint.GetComponent<EffectSpawner>().GetAttacks(), null, m_weakPointHealth, null);

        // Both ordinary and damage status effects are placed by the same callback, which offsets
        // them by vulnerability.
        m_statusManager.CallbackOnEffectSpawn += CallbackOnStatusEffectSpawn;
        m_statusManager.CallbackOnDamageEffectSpawn += CallbackOnStatusEffectSpawn;
    }
    private void OnDestroy()
    {
        m_statusManager.OnDestroy();
    }
    private void Update()
    {
        // While the boss sits at the hierarchy root it searches every frame for the object with
        // this exact name and reparents under it once found.
        if (this.transform == this.transform.root)
        {
            GameObject rr = GameObject.Find("Room (0, 0) RoomRoot");
            if (rr != null) { this.transform.parent = rr.transform; }
        }

        // Checking both Death and Dead makes the switch to Death and the OnBossKilled report
        // happen once, when Health first reads dead, not every frame after.
        if (m_weakPointHealth.IsDead() && m_states.GetStateName() != "Death" && m_states.GetStateName() != "Dead")
        {
            m_states.SetState("Death");
            Singleton<SystemLevel>.Get.OnBossKilled();
        }

        m_statusManager.Update();
    }

    // events from state machine
    private void OnEnterState(int oldStateId, String oldStateName)
    {
        switch (m_states.GetStateName())
        {
            default: break;
            case "OnEnterRoom": break;

            case "Idle":
                // Each entry to Idle rolls a fresh countdown, so after vulnerability the next
                // bomber waits a full new interval.
                m_spawnBombTimer = m_spawnBombTime.GetRandom();
                break;

            case "Vulnerable":
                // Vulnerable stops the traps from releasing the player and deactivates any
                // inhabited tentacle; the eye is left as it is until VulnerableOut ends.
                m_eye.DisableActionLeavePlayer();
                m_tentacleL.DisableActionLeavePlayer();
                m_tentacleR.DisableActionLeavePlayer();
                if (m_tentacleL.GetInhabited()) { m_stateTraps[1].SetState("Deactivate"); }
                if (m_tentacleR.GetInhabited()) { m_stateTraps[2].SetState("Deactivate"); }
                break;
            case "VulnerableOut":
                m_tentacleL.EnableAction();
                m_tentacleR.EnableAction();
                // The eye is restored in OnExitState when VulnerableOut is left, not here.
                if (m_tentacleL.GetInhabited()) { m_stateTraps[1].SetState("Activate"); }
                if (m_tentacleR.GetInhabited()) { m_stateTraps[2].SetState("Activate"); }
                break;
            case "Dead": break;
            case "Win":
                // Win disables the three trap components; UpdateState then drives the eye into its
                // won states.
                m_tentacleL.enabled = false;
                m_tentacleR.enabled = false;
                m_eye.enabled = false;
                break;
        }
    }
    private void OnWeakPointEnterState(int oldStateId, String oldStateName)
    {
        // Any of these five weak point states counts as vulnerable; every other state clears the
        // flag and restores the non-vulnerable hit offset.
        if (m_weakPointState.GetStateName() == "VulnerableLoop" || m_weakPointState.GetStateName() == "VulnDmgOn" || m_weakPointState.GetStateName() == "Damage1" || m_weakPointState.GetStateName() == "Damage2" || m_weakPointState.GetStateName() == "Damage3")
        {
            m_vulnerable = true;
            m_weakPoint.SetSpawnOnHitOffset(m_weakPointColOffsetVulnerable);
            m_weakPointHealth.AnimVulnerableOn();
            m_weakPointHealth.GetComponent<Animation>().enabled = false;
        }
        else
        {
            m_vulnerable = false;
            m_weakPoint.SetSpawnOnHitOffset(m_weakPointColOffset);
            m_weakPointHealth.AnimVulnerableOff();
            m_weakPointHealth.GetComponent<Animation>().enabled = true;
        }
    }
    private void UpdateState(int stateId, String stateName)
    {
        switch (stateName)
        {
            default: break;
            case "Idle":
				// The base class won flag takes priority over bomb spawning: Win is queued
				// instead.
				if (m_won) { m_states.QueueState("Win"); }
				else
				{ 
					// Countdown example: a rolled timer of 3 seconds at 60 frames per second lasts
					// about 180 frames before a bomber spawns and the timer is rerolled.
					m_spawnBombTimer -= Time.deltaTime;
					if (m_spawnBombTimer <= 0.0f)
					{
						m_spawnBombTimer = m_spawnBombTime.GetRandom();
		                // Spawn point is the boss position plus a random offset inside
		                // m_spawnBombZone; the eye is then sent the point through
		                // MsgOnBlobSpawned.
		                Vector2 p = (Vector2)transform.position + new Vector2(UnityEngine.Random.Range(m_spawnBombZone.xMin, m_spawnBombZone.xMax), UnityEngine.Random.Range(m_spawnBombZone.yMin, m_spawnBombZone.yMax));
		                ExtentionsMethodsPool.Spawn(m_prefabBomber.gameObject, p, Quaternion.identity);
						m_eye.gameObject.SendMessage("MsgOnBlobSpawned", p);
					}
				}
                break;
            case "Win":
                // Each Win update moves the eye trap from Inactive or Active into its matching won
                // state; other eye states are left alone.
                if (m_stateTraps[0].GetStateName() == "Inactive") { m_stateTraps[0].QueueState("ActivateWon"); }
                if (m_stateTraps[0].GetStateName() == "Active") { m_stateTraps[0].QueueState("ActiveWon"); }
                break;
        }
    }
    private void OnExitState(int newStateId, String newStateName)
    {
        // The cases match the state being left, read from the machine rather than from
        // newStateName.
        switch (m_states.GetStateName())
        {
            case "Spawn": OnSpawnComplete(); break;
            case "VulnerableOut":
                m_eye.EnableAction();
                // The eye returns to Activate if something inhabits it, otherwise to Inactive.
                m_eye.gameObject.SendMessage(AnimStateMachine.STR_MSGSETSTATE, m_eye.GetInhabited() ? "Activate" : "Inactive");
                break;
        }
    }

    // events from children
    private void OnMouthCollision(Collision collision)
    {
        // Matches the hit effect that BossTentacleBlobBomb spawns and renames to STR_BOMB.
        if (collision.gameObject.name == BossTentacleBlobBomb.STR_BOMB)
        {
            // Only in Idle does a bomb open the weak point and get destroyed; in other states the
            // bomb stays, but CallbackOnHitWithBomb still fires.
            if (m_states.GetStateName() == "Idle")
            {
                m_states.SetState("Vulnerable");
                Destroy(collision.gameObject);
            }
            if (CallbackOnHitWithBomb != null)
            {
                CallbackOnHitWithBomb();
            }
        }
    }

    private void OnDamaged(DamageInfo info)
    {
        if (info.m_victim == m_headCollision)
        {
            if (info.m_source.m_source != null &&  info.m_source.m_source.name == STR_BOMB_EXPLOSION)
            {
                // Squared distances avoid a square root. With radius 25 the limit is 625: an
                // explosion offset of (15, 20) gives 225 + 400 = 625, which is not less, so a hit
                // exactly on the radius does not count.
                if (((Vector2)info.m_source.m_source.transform.position - (Vector2)transform.position).sqrMagnitude < m_bombHitHeadRadius * m_bombHitHeadRadius)
                {
                    // The damage is rewritten to land on the weak point, credited to the hero,
                    // with the fixed head-hit amount, before the weak point Health takes it.
                    info.m_victim = m_weakPoint.gameObject;
                    info.m_source.m_sourceOwnerPlayer = SystemLevel.GetHeroObject();
                    info.m_amount = m_bombHitHeadDamage;

                    foreach (var anim in m_animateOnHeadHit)
                    {
                        // An animation already playing is rewound rather than restarted by name.
                        if (anim.isPlaying) { anim.Rewind(); }
                        else { anim.Play(m_animateOnHeadHitName); }
                    }
                    foreach (var f in m_flashOnHeadHit)
                    {
                        f.AddTint(Singleton<Constants>.Get.m_healthFlashColor, Singleton<Constants>.Get.m_healthFlashTime);
                    }
                    m_weakPointHealth.Damage(info, true);

                    if (CallbackOnHitWithBomb != null)
                    {
                        CallbackOnHitWithBomb();
                    }
                }
            }
        }
        else if (m_vulnerable)
        {
            // While vulnerable, a bomb explosion anywhere reaches the weak point without the
            // radius check and fires both bomb callbacks.
            if (info.m_source.m_source != null && info.m_source.m_source.name == STR_BOMB_EXPLOSION)
            {
                info.m_victim = m_weakPoint.gameObject;
                info.m_source.m_source = SystemLevel.GetHeroObject();
                info.m_source.m_sourceOwnerPlayer = SystemLevel.GetHeroObject();
                info.m_amount = m_bombHitHeadDamage;
                m_weakPointHealth.Damage(info, true);

                if (CallbackOnHitWithBomb != null)
                {
                    CallbackOnHitWithBomb();
                }
                if (CallbackOnHitBrainWithBomb != null)
                {
                    CallbackOnHitBrainWithBomb();
                }
            }
            else
            {
                // Non-bomb hits go to the status manager first; damage from a status effect skips
                // the hit states and bounce animation but still flashes.
                m_statusManager.OnDamaged(info);

				if (info.m_isDamageFromStatus == false)
				{
	                m_weakPointState.SetState("VulnerableLoop");
	                // The integer overload excludes the upper bound, so this picks Damage1,
	                // Damage2 or Damage3, all in the vulnerable list, so m_vulnerable stays set.
	                m_weakPointState.SetState("Damage" + UnityEngine.Random.Range(1, 4));

	                foreach (var anim in m_animateOnBrainHit)
	                {
	                    if (anim.isPlaying) { anim.Rewind(); }
	                    else { anim.Play(m_animateOnBrainHitName); }
	                }
				}

                foreach (var f in m_flashOnBrainHit)
                {
                    f.AddTint(Singleton<Constants>.Get.m_healthFlashColor, Singleton<Constants>.Get.m_healthFlashTime);
                }
            }
        }
        else
        {
            // Outside vulnerability, non-head damage only feeds the status manager and deals no
            // weak point damage here.
            m_statusManager.OnDamaged(info);
        }
    }
    private void OnKilled(DamageInfo info)
    {
        // The brain effect spawns only if death comes while the boss state is still Vulnerable.
        if (m_brainKilledEffect != null && m_states.GetStateName() == "Vulnerable")
        {
            ExtentionsMethodsPool.Spawn(m_brainKilledEffect, (Vector2)transform.position, Quaternion.identity);
        }
        m_states.SetState("Death");
		Singleton<SystemLevel>.Get.OnBossKilled();
        m_statusManager.OnKilled();
    }

	private void CallbackOnStatusEffectSpawn(GameObject obj)
	{
		if (m_vulnerable)
		{
			// Vulnerable shifts the effect down 33 units; otherwise it is raised 10 units with a
			// depth override of -30.
			obj.transform.Translate(new Vector2(0.0f, -33.0f));
		}
		else
		{
			obj.SendMessage("MsgAddDepthOverride", -30, SendMessageOptions.DontRequireReceiver);
			obj.transform.Translate(new Vector2(0.0f, 10.0f));
		}

		ParticleMotion motion = obj.GetComponent<ParticleMotion>();
		if (motion != null)
		{
			// Particles the effect spawns later are placed through
			// CallbackOnStatusEffectSpawnParticle.
			motion.CallbackOnSpawnParticle = CallbackOnStatusEffectSpawnParticle;
		}
	}
	private void CallbackOnStatusEffectSpawnParticle(GameObject obj)
	{
		// The integer overload gives a whole x offset from -10 to 9; y is -28 when vulnerable,
		// else 10 with a depth override of -40.
		Vector2 v = new Vector2(UnityEngine.Random.Range(-10, 10), m_vulnerable ? -28.0f : 10.0f);
		obj.transform.Translate(v);
		if (!m_vulnerable)
		{
			obj.SendMessage("MsgAddDepthOverride", -40, SendMessageOptions.DontRequireReceiver);
		}
	}
}
