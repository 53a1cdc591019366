/*
 * Drives a monster bot each frame by writing joystick and button input into its bot data instead
 * of moving it directly. Update tries three things in order: smashing a hitable prop in line of
 * sight, using an actionable prop within 200 units, and fighting the hero. The first that returns
 * true claims the frame. The hero fight flips between aggressive and defensive spells on random
 * timers, picks a special or normal attack through TryAttack, and otherwise retreats, heads for a
 * monster target zone or wanders. Retreat time, aggression and the idle direction carry across
 * frames in fields, and the prop fodder exit is checked every frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BotMonster : Bot
{
	/// <summary>
	/// The six radius getters return 0 when there is no attack data, so callers see a zero range
	/// rather than a null.
	/// </summary>
	public float GetAttackRadiusInner() { return GetNextAttackData() != null ? GetNextAttackData().m_rangeInner : 0.0f; }
	public float GetAttackRadiusOuter() { return GetNextAttackData() != null ? GetNextAttackData().m_rangeOuter : 0.0f; }
	public float GetAttackRadiusRetreat() { return GetNextAttackData() != null ? GetNextAttackData().m_rangeRetreat : 0.0f; }
	public float GetSpecialAttackRadiusInner() { return GetSpecialAttackData() != null ? GetSpecialAttackData().m_rangeInner : 0.0f; }
	public float GetSpecialAttackRadiusOuter() { return GetSpecialAttackData() != null ? GetSpecialAttackData().m_rangeOuter : 0.0f; }
	public float GetSpecialAttackRadiusRetreat() { return GetSpecialAttackData() != null ? GetSpecialAttackData().m_rangeRetreat : 0.0f; }		

	void Start()
	{
		base.Start();

		// The first spell gets a random length below the defensive maximum (0 to 1.5 s with the
		// default range), so each monster gets its own first flip time.
		m_agressionTimer = UnityEngine.Random.value * m_defensiveTime.Max;
		m_propFodder = GetComponent<PropFodder>();
	}

	protected override bool GetAggressive()
	{
		// A status that asks bots to run away overrides the aggression flag without changing it,
		// so the spell timer keeps running.
		return m_aggressive && !GetStatusShouldRunAway();
	}

	/// <summary>
	/// Steers toward, around or away from the target for one attack and returns true when it set
	/// the joystick; callers treat true as the frame being claimed. moveToUse allows the retreat
	/// and advance moves; with it false, only in-range aiming steers.
	/// </summary>
	bool TryAttack(BotAttackData attackData, eInput attackButton, bool moveToUse)
	{
		if(attackData == null)
		{
			if(Debug.isDebugBuild) { Debug.LogWarning("AttackData null"); }
			return false;
		}

	   	bool moveTowards = false;

	   	// In range means closer than the outer radius, with no wall or water between this bot and
	   	// the target's base position.
	   	bool inranges = GetTargetDist() < attackData.m_rangeOuter;
		if(GetTarget() != null && inranges && Physics.Raycast(m_transform.position, GetTargetDirBase(), GetTargetDistBase(), Constants.COL_MASK_WALLS_WATER )) 
		{
			inranges = false;
		}

        if(GetTarget() != null && inranges) 
		{
			// A hostile DamageNullifier on the line from the attack position to the target makes
			// the bot defensive for 0.5 s and skips the attack. The aggression timer then flips it
			// back to aggressive.
			var hits = Physics.RaycastAll(GetAttackPos(), GetTargetDir(), GetTargetDist(), LAYER_DAMAGABLE);
			foreach(var hit in hits)
			{
				DamageNullifier damageNullifier = hit.collider.transform.root.GetComponent<DamageNullifier>();
				if(damageNullifier != null && damageNullifier.CanNullify(m_data) && damageNullifier.GetSource() != null && !damageNullifier.GetSource().IsFriendly(gameObject)) 
				{
					m_aggressive = false;
					m_agressionTimer = 0.5f;
					inranges = false;
					break;
				}
			}
        }

		if(inranges)
		{
		   	// Inside the retreat radius the bot backs off, but once m_retreatTime passes
		   	// RETREAT_TIME_MAX (1 s) it attacks anyway. m_retreating feeds that counter in
		   	// UpdateEnemyEncounter.
		   	bool shouldRetreat = GetTargetDist() <= attackData.m_rangeRetreat;
		   	if(shouldRetreat) { m_retreating = true; }

			if(!shouldRetreat || m_retreatTime > RETREAT_TIME_MAX)
			{
				moveTowards = true;
				
				// Compares the dot product with cos 30°, about 0.866. For unit vectors the stick
				// must be within 30 degrees of the aim before the button is pressed; otherwise the
				// stick is only turned toward the aim this frame.
				if(Vector2.Dot(m_data.BotData.GetInputJoystick(), GetAttackTargetDirError(attackButton)) > TRYATTACK_JOYSTICK_TOLERANCE_ANGLE)
				{
					m_data.BotData.SetInputJoystick(GetAttackTargetDirError (attackButton));

					// A press lands at most once per interval drawn from m_buttonPressTimer, and
					// the interval is redrawn after each press.
					if(m_data.BotData.PressInputWithFrequency(attackButton, m_buttonPressTimer))
					{
						m_debugString = "Attack Ready: StartedAttack";
						m_buttonPressTimer.Randomise();

						if(attackButton == eInput.Action)
						{
						   	// After a normal attack the next one waits for a random multiple of
						   	// the cooldown; for example, a 2 s cooldown and a drawn multiplier of
						   	// 1.5 put 3 s on m_attackDelayTimer.
						   	m_attackDelayTimer = SystemBot.DataPVP.m_attackDelayMult.GetRandom() * m_attacks.GetCooldownTime();
						}
					}
					else
					{
						m_debugString = "Attack Ready: PressingButton";
					}
				}
				else
				{
					m_data.BotData.SetInputJoystick(GetAttackTargetDirError(attackButton));
				}
			}
			else if(moveToUse)
			{
				m_debugString = "Attack Ready: Retreat";
				moveTowards = true;
				// Backs straight away from the target with collision avoidance and still counts as
				// moving.
				m_data.BotData.SetInputJoystick(EvaluateDirectionCollision(-GetTargetDirError(), AVOID_DIST_MIN, AVOID_DIST_MAX, AVOID_RAY_ANGLE, AVOID_ANGLE_CORRECT));
			}
		}
		else if(moveToUse && HasPathToTarget())
		{
			m_debugString = "Attack Ready: Advancing";
			// Out of range, the bot heads for where the target was last seen, but only if a path
			// to it exists.
			m_data.BotData.SetInputJoystick(GetTargetLastSeenDir());
			moveTowards = true;
		}
		return moveTowards;
	}

	Vector2 GetAttackTargetDirError(eInput attackButton)
	{
		// With m_attackFromPowerup set and a powerup held, the normal attack aims from the
		// powerup's position instead of the bot's, then adds the usual angle error offset.
		// Rotating Vector2.right by that z angle gives a unit direction.
		if(m_attackFromPowerup && attackButton == eInput.Action && m_player.GetAttackPowerup() != null)
		{
			var powerup = m_player.GetAttackPowerup();
			Vector2 target = (((Vector2)GetTargetPos() - (Vector2)powerup.transform.position)).normalized;
			float zRotation = target.GetDirectionRotation().eulerAngles.z + GetTargetAngleErrorOffset();
	        return (Vector2)(Quaternion.Euler (0, 0, zRotation)*Vector2.right);
		}
		else
		{
			return GetTargetDirError();
		}
	}

	void Update()
	{
		base.Update();

		if(!enabled)
		{
			return;
		}

		// Prop smashing passes 1000 as its line-of-sight radius and actionable props pass 200.
		// Whichever check claims the frame first stops the later ones, but the fodder exit is
		// checked every frame.
		bool actionSet = UpdateAttackHitableProps(1000.0f);
		if(!actionSet)
		{
			actionSet = UpdateUseActionableProps(200.0f);
		}
		if(!actionSet)
		{
			actionSet = UpdateEnemyEncounter();
		}
		
		UpdatePropFodder();
		Debug.DrawLine(m_transform.position, (Vector2)m_transform.position + m_data.BotData.GetInputJoystick() * 5.0f, Color.cyan);
	}

	/// <summary>
	/// Returns data for the attack now in progress, whereas GetNextAttackData asks the player for
	/// the attack that would start next. Each returns null when any link is missing.
	/// </summary>
	BotAttackData GetCurrAttackData()
	{
		if(m_attacks == null) { return null; }
		var attackData = m_attacks.GetCurrAttackData();
		if(attackData == null) { return null; }
		return attackData.m_botData;
	}

	BotAttackData GetNextAttackData()
	{
		if(m_player == null) { return null; }
		var attackData = m_player.GetNextAttackData();
		if(attackData == null) { return null; }
		return attackData.m_botData;
	}

	BotAttackData GetSpecialAttackData()
	{
		if(m_attacks == null) { return null; }
		var attackData = m_attacks.GetSpecialAttackData();
		if(attackData == null) { return null; }
		return attackData.m_botData;
	}
	
	bool UpdateEnemyEncounter()
	{
		// Whenever hero player data exists, any target set by prop smashing is replaced with the
		// hero here.
		if(GetTarget() != SystemLevel.GetHeroObject() && SystemLevel.GetHeroPlayerData() != null)
		{
			SetTarget(SystemLevel.GetHeroObject());
		}

		// Hero data is checked for null here, as in the line above.
		if(SystemLevel.GetHeroPlayerData() == null || !SystemLevel.GetHeroPlayerData().IsActive)
		{
			return false;
		}

		Player debugTargetPlayer = null;
		if(GetTarget() != null)
		{
			debugTargetPlayer = GetTarget().GetComponent<Player>();
		}

		// Aggression flips each time the timer runs out; for example, with the default ranges and
		// multipliers of 1, an aggressive spell lasts 2 to 3 s and a defensive one 0.5 to 1.5 s.
		m_agressionTimer -= Time.deltaTime;
		if(m_agressionTimer <= 0.0f)
		{
			m_aggressive = !m_aggressive;
			m_agressionTimer = m_aggressive ? m_agressiveTime.GetRandom() * SystemBot.DataPVP.m_monsterAgressiveTimeMult : m_defensiveTime.GetRandom() * SystemBot.DataPVP.m_monsterDefensiveTimeMult;
		}
		// A stunned target cuts a defensive spell short and starts a fresh aggressive one.
		if(!m_aggressive && debugTargetPlayer != null && debugTargetPlayer.GetStunned())
		{
			m_aggressive = true;
			m_agressionTimer = m_agressiveTime.GetRandom() * SystemBot.DataPVP.m_monsterAgressiveTimeMult;
		}

		m_idleDirectionUpdateTimer -= Time.deltaTime;

		BotAttackData attackData = GetNextAttackData();
		if(attackData == null)
		{
			return false;
		}

		// The attack delay only counts down while no attack is running or while its cooldown has
		// gone negative.
		if(!m_attacks.GetAttacking() || m_attacks.GetCooldownTimeRemaining() < 0.0f)
		{
			m_attackDelayTimer -= Time.deltaTime;
		}

		bool attacking = false;
		if(GetAggressive())
		{
			// The special is tried only once the charge timer passes the charge time plus
			// m_specialWaitTime. While the special is not tried, a wait is drawn from
			// GetSpecialDelayTime if none is pending. Trying the special clears the wait, so the
			// next one is drawn fresh.
			if(m_player.GetSpecialReady() && m_attacks.HasSpecialAttack() && m_player.GetSpecialChargeTimer() > (m_player.GetSpecialChargeTime() + m_specialWaitTime))
			{
				if(m_player.GetSpecialChargeTimer() > (m_player.GetSpecialChargeTime() + m_specialWaitTime))
				{
					m_specialWaitTime = 0.0f;
					attacking = TryAttack(GetSpecialAttackData(), eInput.Alt, m_moveToUseSpecial);
					// On success attackData switches to the special, so the retreat check below
					// uses the special's radii.
					if(attacking) { attackData = GetSpecialAttackData(); }
				}
			}
			else
			{
				if(m_specialWaitTime <= 0.0f)
				{
					m_specialWaitTime = SystemBot.DataPVP.GetSpecialDelayTime(m_player.GetSpecialChargeTime());
				}
			}

			if(!attacking)
			{
				// A normal attack needs both this bot's own delay and the attack cooldown to have
				// run out.
				if(m_attackDelayTimer <= 0.0f && m_attacks.GetCooldownTimeRemaining() <= 0.0f)
				{
					attacking = TryAttack(attackData, eInput.Action, true);
				}
			}
		}

		if(!attacking)
		{
			// While an attack plays out, its movement rules take over from retreat and idle
			// steering.
			attacking = UpdateAttackMovement();
		}

		if(!attacking)
		{
			// The bot retreats when the target is within 40 units or inside the attack's inner or
			// retreat radius, and also within m_rangeRetreatMax. Otherwise it goes to the target
			// zone or wanders.
			if((GetTargetDist() < m_targetAttackRangeTemp || GetTargetDist() < attackData.m_rangeInner || GetTargetDist() < attackData.m_rangeRetreat) && GetTargetDist() < SystemBot.DataPVP.m_rangeRetreatMax)
			{
				// A stationary defense that faces the target holds the bot still instead of
				// retreating.
				if(!UpdateUseStationaryDefense())
				{
					m_debugString = "Retreat";
					// Retreat
					if(m_idleDirectionUpdateTimer <= 0.0f)
					{
						m_idleDirectionUpdateTimer = SystemBot.DataPVP.m_retreatTargetUpdateTime.GetRandom();
				        // The run direction points away from the aimed target angle, plus a random
				        // spread. For example, an angle error of 30 and a spread of ±20 give 190
				        // to 230 degrees. It is redrawn only when m_idleDirectionUpdateTimer
				        // expires.
				        m_idleAngle = 180.0f + GetTargetAngleError() + UnityEngine.Random.Range(-SystemBot.DataPVP.m_retreatRunAngleRange, SystemBot.DataPVP.m_retreatRunAngleRange);
						m_idleDirection = (Vector2)(Quaternion.Euler (0, 0, m_idleAngle)*Vector2.right);
					}

					m_data.BotData.AccelInputJoystick(EvaluateDirectionCollision(m_idleDirection, AVOID_DIST_MIN, AVOID_DIST_MAX, AVOID_RAY_ANGLE, AVOID_ANGLE_CORRECT), Bot.ACCEL_JOYSTICK_FAST);
				}
			}
			else
			{
				GameObject monsterRetreatZone = SystemBot.GetMonsterTargetZone();	
				if(monsterRetreatZone != null)
				{
					m_debugString = "Retreat to zone";
					var moveDir = (Vector2) monsterRetreatZone.transform.position - (Vector2)m_transform.position;
					float dist = Utils.NormalizeMag(ref moveDir);
					// Within 5 units of the zone, the joystick eases to zero with acceleration 20
					// so the bot settles there.
					if(dist < 5.0f)
					{
						m_data.BotData.AccelInputJoystick(Vector2.zero, 20.0f);
					}
					else
					{
						m_data.BotData.AccelInputJoystick(EvaluateDirectionCollision(moveDir, AVOID_DIST_MIN, AVOID_DIST_MAX, AVOID_RAY_ANGLE, AVOID_ANGLE_CORRECT), 10.0f);
					}
				}
				else if(!UpdateUseStationaryDefense())
				{
					m_debugString = "Idle";
					// Run Around Randomly
					if(m_idleDirectionUpdateTimer <= 0.0f)
					{
						m_idleDirectionUpdateTimer = SystemBot.DataPVP.m_idleTargetUpdateTime.GetRandom();
				        // Wandering picks a side at random (±90 degrees plus spread) and casts 40
				        // units along the idle direction still held from the previous pick. A room
				        // collision there turns the new angle round by 180.
				        m_idleAngle = (UnityEngine.Random.value > 0.5f ? -90.0f : 90.0f) + UnityEngine.Random.Range(-SystemBot.DataPVP.m_idleRunAngleRange, SystemBot.DataPVP.m_idleRunAngleRange);
						if(Physics.Raycast((Vector2)m_transform.position, m_idleDirection, 40.0f, Bot.ROOM_COLLISION_MASK) )
						{
							m_idleAngle += 180.0f;
						}

						m_idleDirection = (Vector2)(Quaternion.Euler (0, 0, m_idleAngle)*Vector2.right);
					}

					// Wandering runs at 0.9 of full stick.
					m_data.BotData.AccelInputJoystick(0.9f * EvaluateDirectionCollision(m_idleDirection, AVOID_DIST_MIN, AVOID_DIST_MAX, AVOID_RAY_ANGLE, AVOID_ANGLE_CORRECT), 10.0f);
				}
			}
		}

		// m_retreatTime grows while the bot was inside retreat range this frame and shrinks while
		// it is aggressive otherwise, clamped to 0 to 3 s. m_retreating is then cleared, so
		// TryAttack must set it again next frame.
		if(m_retreating)
		{
			m_retreatTime += Time.deltaTime;
		}
		else if(m_aggressive)
		{
			m_retreatTime -= Time.deltaTime;
		}
		m_retreatTime = Mathf.Clamp(m_retreatTime, 0.0f, RETREAT_TIME_MAX*3.0f);
		m_retreating = false;
		return true;
	}

	bool UpdateUseStationaryDefense()
	{
		// A zero or negative angle turns stationary defense off.
		if(m_stationaryDefenseAngle <= 0.0f)
		{
			return false;
		}

		bool returnValue = false;		
		float faceAngle = 0;
		if(m_stationaryDefenseFreeRotate)
		{
			faceAngle = m_player.GetFaceAngle();
		}
		else
		{
			// Without free rotation the facing is only left or right. For example, an angle of 45
			// while facing 180 accepts target angles from 135 to 225.
			faceAngle = m_player.GetFlipped(-1) ? 180 : 0;
		}

		returnValue = Utils.IsWithinAngle(GetTargetAngle(), faceAngle - m_stationaryDefenseAngle, faceAngle + m_stationaryDefenseAngle);
		if(returnValue)
		{
			m_debugString = "Stationary Defense";
			m_data.BotData.AccelInputJoystick(Vector2.zero, 20.0f);
		}
		return returnValue;
	}

	bool UpdateAttackMovement()
	{
		if(!m_attacks.GetAttacking())
		{
			return false;
		}
		BotAttackData attackData = GetCurrAttackData();
		if(attackData == null)
		{
			return false;
		}

		// Attacks flagged to retreat back away with avoidance. Other attacks close in while beyond
		// the inner radius and creep at 0.2 stick inside it.
		if(attackData.m_retreatWhileAttacking)
		{
			m_data.BotData.SetInputJoystick(EvaluateDirectionCollision(-GetTargetDirError(), AVOID_DIST_MIN, AVOID_DIST_MAX, AVOID_RAY_ANGLE, AVOID_ANGLE_CORRECT));
		}
		else if(GetTargetDist() > attackData.m_rangeInner )
		{
			m_debugString = "Attacking: Move";
			m_data.BotData.SetInputJoystick(GetTargetDirError());
		}
		else
		{
			m_debugString = "Attacking: Still";
			m_data.BotData.SetInputJoystick(GetTargetDirError() * 0.2f);
		}
		return true;
	}

	void UpdatePropFodder()
	{
		if(m_propFodder != null && m_propFodder.GetInhabited())
		{
			// A bot in prop fodder asks to leave only when it is defensive, has been inside for 8
			// s, the 5 s time increment has passed and a ghost would have a target. During a boss
			// encounter the boss can force an exit, but a forced stay is checked last, so it wins.
			bool attemptTrapExit = !m_aggressive && m_propFodder.GetInhabitedTime() > UNINHABIT_MIN_TIME && Utils.GetTimeIncrementPassed(EXIT_DISABLED_TRAP_TIME_MAX) && GetGhostWouldHaveTarget();
			if(SystemLevel.GetBossEncounterActive() && SystemBot.GetBoss() != null)
			{
				if(SystemBot.GetBoss().ShouldForceBotExitFodder(gameObject))
				{
					attemptTrapExit = true;
				}
				if(SystemBot.GetBoss().ShouldForceBotStayInFodder(gameObject))
				{
					attemptTrapExit = false;
				}
			}

			// Alt is pressed only when it is not already down.
			if(attemptTrapExit && !m_data.BotData.GetInputAlt())
			{
				m_data.BotData.PressInput(eInput.Alt);
			}
		}
	}	

	bool UpdateUseActionableProps(float inRadius)
	{
		List<PropActionable> usablePropList = SystemBot.GetActionablePropsMonster();
		foreach(PropActionable prop in usablePropList)
		{
			// A prop is skipped unless this bot id should action it and it can be actioned now.
			// The first prop within inRadius (compared squared, so 200 gives 40000) and in line of
			// sight is used.
			if(prop == null || !prop.GetShouldBotAction(m_data.Id) || !prop.GetCanAction(m_data, false))
			{
				continue;
			}
		
			Vector2 targetDir = (Vector2)prop.transform.position - (Vector2)m_transform.position;
			if(targetDir.sqrMagnitude > inRadius*inRadius)
			{
				continue;
			}
			if(!CheckLineOfSight(prop.gameObject, inRadius))
			{
				continue;
			}
			if(!UpdateUseActionableProp(prop))
			{
				continue;
			}

			m_debugString = "Actioning Prop";
			return true;
		}
		return false;
	}

	const float ACTION_RADIUS_ACTIONABLE = 15.0f; // Range of which bot should aim to be within.
	bool UpdateUseActionableProp(PropActionable prop)
	{
		// Measures from the prop collider's centre to the player. Within 15 units the bot pushes
		// straight in and presses Action every 0.3 s; farther out it steers with avoidance. The
		// method always returns true, so reaching it claims the frame.
		Vector2 targetDir = (Vector2)prop.GetComponent<Collider>().bounds.center - (Vector2)m_player.transform.position;
		float dist = Utils.NormalizeMag(ref targetDir);
		if(dist <= ACTION_RADIUS_ACTIONABLE)
		{
			m_data.BotData.AccelInputJoystick(targetDir, Bot.ACCEL_JOYSTICK_FAST);

			// Hold until we actually get the power
			m_botData.PressInputWithFrequency(eInput.Action, 0.30f);
		}
		else
		{
			m_data.BotData.AccelInputJoystick(EvaluateDirectionCollision(targetDir, AVOID_DIST_MIN, AVOID_DIST_MAX, AVOID_RAY_ANGLE, AVOID_ANGLE_CORRECT), Bot.ACCEL_JOYSTICK_FAST);
		}
		return true;
	}

	bool UpdateAttackHitableProps(float inRadius)
	{
		List<PropHitable> hitablePropList = SystemBot.GetHitablePropsMonster();
		foreach(PropHitable prop in hitablePropList)
		{
			if(prop != null)
			{
				// The first non-null prop in line of sight within inRadius whose smash attempt
				// steers the bot claims the frame.
				if(!CheckLineOfSight(prop.gameObject, inRadius))
				{
					continue;
				}
				if(!UpdateSmashSmashable(prop.gameObject))
				{
					continue;
				}
				m_debugString = "Hitting hittable prop";
				return true;
			}
		}
		return false;
	}

	bool UpdateSmashSmashable(GameObject prop)
	{
		// Retargets the bot to the prop, so the targeting helpers used by TryAttack now measure to
		// the prop.
		SetTarget(prop.gameObject);

		bool attacking = false;
		BotAttackData attackData = GetNextAttackData();
		if(attackData == null)
		{
			return false;
		}

		if(!attacking)
		{
			// Attacks when the cooldown is over, or during an attack that has not spawned its
			// effect yet.
			if(m_attacks.GetCooldownTimeRemaining() <= 0.0f || (m_attacks.GetAttacking() && !m_attacks.GetHasCurrAttackSpawnedEffect()))
			{
				attacking = TryAttack(attackData, eInput.Action, true);
			}
		}

		if(!attacking)
		{
			attacking = UpdateAttackMovement();
		}

		return attacking;
	}	
	
	[System.Serializable]
	public class Attack
	{
		public float m_rangeRetreat = 0.0f;
		public float m_rangeInner = 0.0f;
		public float m_rangeOuter = 0.0f;
		public bool m_retreatWhileAttacking = false;
	}
	
	/// <summary>
	/// Fixed retreat trigger distance used in UpdateEnemyEncounter alongside the attack's own
	/// radii.
	/// </summary>
	static readonly float m_targetAttackRangeTemp = 40.0f;
	[SerializeField] float m_stationaryDefenseAngle = 0.0f;
	[SerializeField] bool m_stationaryDefenseFreeRotate = false;

	[SerializeField] bool m_attackFromPowerup = false;
	[SerializeField] bool m_moveToUseSpecial = true;
	[SerializeField] MinMaxRange m_agressiveTime = new MinMaxRange(2.0f, 3.0f);
	[SerializeField] MinMaxRange m_defensiveTime = new MinMaxRange(0.5f, 1.5f);
	float m_agressionTimer = 0.0f;

	bool m_aggressive = true;
	
	const float AVOID_RAY_ANGLE = 30.0f;
	const float AVOID_ANGLE_CORRECT = 120.0f;
	const float AVOID_DIST_MIN = 5.0f;
	const float AVOID_DIST_MAX = 30.0f;

	static readonly float TRYATTACK_JOYSTICK_TOLERANCE_ANGLE = Mathf.Cos(30.0f * Mathf.Deg2Rad);

	bool m_retreating = false;
	float m_retreatTime = 0.0f;
	static readonly float RETREAT_TIME_MAX = 1.0f;

	float m_idleDirectionUpdateTimer = 0.0f;
	Vector2 m_idleDirection = Vector2.zero;
	float m_idleAngle = 0.0f;
	
	// Used to proper delay attack attempts
	float m_attackDelayTimer = 0.0f;
	/// <summary>
	/// This field is static, so every BotMonster shares the interval and each Randomise call
	/// redraws it for all of them.
	/// </summary>
	static readonly MinMaxRange m_buttonPressTimer = new MinMaxRange(0.125f, 0.3f);

	float m_specialWaitTime = 0.0f;
	PropFodder m_propFodder = null;
	static readonly float EXIT_DISABLED_TRAP_TIME_MAX = 5.0f; // How long bot should wait until forcing a turret layer exit (not applicable if player's not ghost disabled)
	static readonly float UNINHABIT_MIN_TIME = 8.0f; // How long bot should wait until before checking whether to forcing a turret trap exit (not applicable if player's not ghost disabled)

	[HideInInspector] public string m_debugString;

	/// <summary>
	/// Layer mask for the nullifier raycast in TryAttack.
	/// </summary>
	static readonly int LAYER_DAMAGABLE = (1 << 14) + (1 << 25);
}
