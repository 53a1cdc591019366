/*
 * Drives a bot that sits in a trap prop. Each frame it aims the stick at the hero, presses Action
 * when its delay has run out and the trap can hit, and presses Alt to leave when ShouldExitTrap
 * says so. It disables itself once the trap is no longer inhabited. Other code calls
 * ShouldEnterTrap to decide when a bot should get in, and subclasses change when to attack and
 * leave through the virtual members.
 */
using UnityEngine;

public class BotTrap : Bot
{
	[SerializeField] [Tooltip("Bots will enter trap, and stay in trap when hero is within this distance")]
	float m_rangeEnter = 1000.0f;

	[Tooltip("Bots attack with trap when hero's in this distance")]
	[SerializeField] float m_rangeAttack = 1000.0f;
	[Tooltip("Rough range of 'angle' of the trap projectile")]
	[SerializeField] float m_rangeAttackAngle = 1000.0f;	
	[SerializeField][Tooltip("Rough 'thickness' of the trap projectile")] float m_rangeAttackTangent = 1000.0f;	

	bool m_exitTrapAfterAttack = true;
	protected MinMaxRange m_exitTrapAfterAttackWait;
	protected MinMaxRange m_exitTrapWhenCooldown;
	protected MinMaxRange m_exitTrapWhenHeroOutOfRange;
	protected MinMaxRange m_buttonPressTimer;

	PropTrap m_trap;
	float m_heroOutOfRangeTime;
	BotTrap[] m_otherTraps;
	float m_attackDelayTimer;

	public float GetBotRangeEnter() { return m_rangeEnter; }
	static readonly float EXIT_DISABLED_TRAP_TIME_MAX = 3.0f; // How long bot should wait until forcing a turret layer exit (not applicable if player's not ghost disabled)
	
	public PropTrap GetTrap()
	{
		if(m_trap == null) { m_trap = GetComponent<PropTrap>(); }
		return m_trap;
	}

	public override void SetPlayerData(PlayerData data)
	{
		base.SetPlayerData(data);
		
		SetTarget(SystemLevel.GetHeroObject());
		m_heroOutOfRangeTime = 0.0f;
		m_attackDelayTimer = 0.0f;
		// Caches every BotTrap under the current room, inactive ones included. Update fills this
		// in later if the room was not set yet.
		if(m_currentRoom != null)
			m_otherTraps = m_currentRoom.transform.GetComponentsInChildren<BotTrap>(true);
		
	}

	void Start()
	{
		base.Start();

	   	m_trap = GetComponent<PropTrap>();
		m_exitTrapAfterAttack = true;
		m_exitTrapAfterAttackWait = new MinMaxRange(SystemBot.Data.m_exitTrapAfterAttackWait);
		m_exitTrapWhenCooldown = new MinMaxRange(SystemBot.Data.m_exitTrapWhenCooldown);
		m_exitTrapWhenHeroOutOfRange = new MinMaxRange(SystemBot.Data.m_exitTrapWhenHeroOutOfRange);
		m_buttonPressTimer = new MinMaxRange(SystemBot.Data.m_buttonPressTimer);	

		// Start needs a PropTrap on the same object, because the attack offset comes from its
		// spawn node.
		SetAttackPositionOffset(m_trap.GetAttackSpawnNode(-1));
	}

	protected void Update()
	{
		base.Update();

		if(m_otherTraps == null && m_currentRoom != null)
		{
			m_otherTraps = m_currentRoom.transform.GetComponentsInChildren<BotTrap>(true);
		}

		if(!enabled)
		{
			return;
		}
		// Once the trap is no longer inhabited, this component switches itself off.
		if(m_trap != null && !m_trap.GetInhabited())
		{
			enabled = false;
			return;
		}

	   	UpdateTarget();
	    m_data.BotData.AccelInputJoystick(GetTargetDirError(), 8.0f);
		
		// Use attack cooldown instead
		if(m_trap.GetAttackComponent().CanAttack(false))
		{
			m_attackDelayTimer -= Time.deltaTime;
		}

		if(m_attackDelayTimer <= 0 && GetShouldTryAttacking() && !m_data.BotData.GetInputAction() && m_data.BotData.PressInputWithFrequency(eInput.Action, m_buttonPressTimer))
		{
			m_buttonPressTimer.Randomise();
			m_attackDelayTimer = Mathf.Min(SystemBot.Data.m_trapDelayMax, SystemBot.Data.m_trapDelayMult.GetRandom() * m_trap.GetAttackComponent().GetCooldownTime());
			m_exitTrapAfterAttack = GetShouldExitAfterAttack();
		}

		// Counts the time the hero has spent out of the trap's hit range, and resets as soon as
		// the trap can hit again.
		if(!CanTrapHitHero())
		{
			m_heroOutOfRangeTime += Time.deltaTime;
		}
		else
		{
			m_heroOutOfRangeTime = 0.0f;
		}

		if(ShouldExitTrap() && !m_data.BotData.GetInputAlt())
		{
			m_data.BotData.PressInput(eInput.Alt);
		}
	}

	protected virtual void UpdateTarget()
	{
		if(SystemLevel.GetHeroPlayerData() == null || SystemLevel.GetHeroObject() == null)
		{
			return;
		}
		// While disabled, the target is a fixed point at the hero's position, refreshed only when
		// the hero has moved.
		if(!enabled)
		{
			var heroPos = (Vector2)SystemLevel.GetHeroObject().transform.position;
			if(heroPos != GetFollowPosition())
			{
				ManuallyUpdateAttackPos();
				SetTarget(heroPos);
			}
		}
		else if(GetTarget() != SystemLevel.GetHeroObject().transform) 
		{
			SetTarget(SystemLevel.GetHeroObject());
		}
	}

	public virtual bool CanTrapHitHero()
	{
		UpdateTarget();
		if(GetTargetDist() > m_rangeAttack) 
		{
			return false;
		}
		// After the distance check, hit range is tested as an angle spread and thickness around
		// the trap's evaluated angle.
		return GetTargetInAngleRange(m_trap.EvaluateAngle(GetTargetAngle()), m_rangeAttackAngle, m_rangeAttackTangent);
	}

	public bool ShouldEnterTrap()
	{
		// Entry needs an enabled, usable trap off cooldown, more than 2 s since the last exit, and
		// the hero within m_rangeEnter.
		if(m_trap != null && m_trap.enabled && !m_trap.GetActionDisabled() && m_trap.GetCooldown() <= 0.0f && m_trap.GetTimeSinceTrapExit() > 2.0f)
		{
			UpdateTarget();
			return GetTargetDist() < m_rangeEnter;
		}
		return false; 
	}

	public virtual bool ShouldExitTrap()
	{
		if(m_trap.GetActionDisabled() && Utils.GetTimeIncrementPassed(EXIT_DISABLED_TRAP_TIME_MAX) && GetGhostWouldHaveTarget())
		{
			return true;
		}
		
		// Leaving for range needs the hero out of hit range longer than the drawn wait and
		// m_rangeEnter below 500, so the default of 1000 never triggers it. Leaving after an
		// attack needs the GetShouldExitAfterAttack flag, enough cooldown and enough time since
		// the attack. All three thresholds are redrawn whenever an exit is approved.
		bool shouldExit = m_heroOutOfRangeTime > m_exitTrapWhenHeroOutOfRange && (m_rangeEnter < 500 && GetTargetDist() > m_rangeEnter);
		if(!shouldExit && m_trap != null) 
		{
			shouldExit = m_exitTrapAfterAttack && m_trap.GetCooldown() > m_exitTrapWhenCooldown && m_trap.GetTimeSinceAttack() > m_exitTrapAfterAttackWait;
		}
		if (shouldExit && GetGhostWouldHaveTarget())
		{
			m_exitTrapWhenCooldown.Randomise();
			m_exitTrapAfterAttackWait.Randomise();
			m_exitTrapWhenHeroOutOfRange.Randomise();
			
			return true;
		}
		return false;
	}

	protected virtual bool GetShouldTryAttacking() 
	{ 
		return CanTrapHitHero(); 
	}

	protected virtual bool GetShouldExitAfterAttack()
	{
		return UnityEngine.Random.value < SystemBot.Data.m_exitTrapAfterAttackChance;
	}
}
