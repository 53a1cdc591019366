/*
 * Drives a boss body that a player can inhabit through its PropFodder and that otherwise keeps a
 * set distance from the hero. GetShouldInhabit and GetInhabitPos tell callers when and where
 * inhabiting is offered. Each Update retargets the hero, stops within range or steers toward the
 * target around obstacles, then lets UpdateExit press Alt to leave. The inhabited state switches
 * GetInRange between two distances, which links movement to when leaving is allowed.
 */
using UnityEngine;

public class BotBossInhabitableBody : BotBoss
{
	/// <summary>
	/// Static, so one interval is shared by every instance and rerolled for all by Randomise.
	/// </summary>
	private static readonly MinMaxRange m_buttonPressTimer = new MinMaxRange( 0.125f, 0.3f );
	private static readonly float RETREAT_TIME_MAX = 1.0f;
	private static readonly float EXIT_DISABLED_TRAP_TIME_MAX = 2.0f;
	private static readonly float UNINHABIT_MIN_TIME = 4.0f;
	/// <summary>
	/// About 0.866; a dot product above it puts unit vectors within 30 degrees of each other.
	/// </summary>
	private static readonly float TRYATTACK_JOYSTICK_TOLERANCE_ANGLE = Mathf.Cos( 30.0f * Mathf.Deg2Rad );

	private float m_retreatTime;
	private PropFodder m_propFodder;
	private AnimStateMachine m_states;

	[HideInInspector]
	public string m_debugString;
	
	[SerializeField]
	private float m_distanceOutOfRange = 100.0f;
	[SerializeField]
	private float m_distanceCloseEnough = 70.0f;
	[SerializeField]
	private Vector2 m_botInhabitBodyOffset = Vector2.zero;
	private float m_retreatWallAvoidDistMin = 5.0f;
	private float m_retreatWallAvoidDistMax = 30.0f;
	
	private bool m_aggressive = true;

	public override bool GetShouldInhabit(PlayerData data)
	{
		// Without a hero object inhabiting is never offered.
		if(SystemLevel.GetHeroObject() != null)
		{
			float heroDistSqrMag = ((Vector2)SystemLevel.GetHeroObject().transform.position - (Vector2)transform.position).sqrMagnitude;
			// Squared distances avoid a square root. With the default 100, the hero must be more
			// than 100 units away, a squared distance above 10000, and the fodder must allow the
			// action.
			return heroDistSqrMag > (m_distanceOutOfRange * m_distanceOutOfRange) && m_propFodder.GetCanAction(data);
		}
		return false;
	}

	public override Vector2 GetInhabitPos()
	{
		// The offset is in world axes, not rotated with the body.
		return (Vector2)transform.position + m_botInhabitBodyOffset;
	}

	private bool GetInRange()
	{
		// Example: with defaults 70 and 100, a target 85 away is in range only while uninhabited.
		bool inhabited = m_propFodder != null && m_propFodder.GetInhabited();
		if(inhabited)
		{
			return GetTargetDist() <= m_distanceCloseEnough;
		}
		else
		{
			return GetTargetDist() <= m_distanceOutOfRange;
		}
	}

	private void UpdateExit()
	{
		//exit
		if(m_propFodder != null && m_propFodder.GetInhabited() && GetInRange() && m_propFodder.GetInhabitedTime() > UNINHABIT_MIN_TIME && Utils.GetTimeIncrementPassed(EXIT_DISABLED_TRAP_TIME_MAX) && !m_data.BotData.GetInputAlt())
		{
			m_data.BotData.PressInput(eInput.Alt);
		}
	}

	/// <summary>
	/// Zero when no next attack exists; the same fallback holds for the outer and retreat radii.
	/// </summary>
	public float GetAttackRadiusInner()
	{
		if(GetNextAttackData() != null)
		{
			return GetNextAttackData().m_rangeInner;
		}
		return 0.0f;
	}
	public float GetAttackRadiusOuter()
	{
		if(GetNextAttackData() != null)
		{
			return GetNextAttackData().m_rangeOuter;
		}
		return 0.0f;
	}
	public float GetAttackRadiusRetreat()
	{
		if(GetNextAttackData() != null)
		{
			return GetNextAttackData().m_rangeRetreat;
		}
		return 0.0f;
	}

	private new void Start()
	{
		base.Start();

		m_propFodder = GetComponent<PropFodder>();
		m_states = GetComponent<AnimStateMachine>();
	}
	
	override protected bool GetAggressive()
	{
		return m_aggressive && !GetStatusShouldRunAway();
	}
	
	/// <summary>
	/// Beyond m_rangeOuter it advances only when allowed and a path exists. Inside the retreat
	/// radius it backs off while m_retreatTime is at most one second. Otherwise it aims at the
	/// target and presses the button when aligned. The result reports whether joystick input was
	/// set.
	/// </summary>
	private bool TryAttack(BotAttackData attackData, eInput attackButton, bool moveToUse)
	{
		bool doMovement = false;
		
		bool inRange = GetTargetDist() < attackData.m_rangeOuter;
		if(inRange)
		{
			bool inRetreatRange = GetTargetDist() <= attackData.m_rangeRetreat;
			if(!inRetreatRange || m_retreatTime > RETREAT_TIME_MAX)
			{
				doMovement = true;
				
				if(Vector2.Dot(m_data.BotData.GetInputJoystick(), GetTargetDirError()) > TRYATTACK_JOYSTICK_TOLERANCE_ANGLE)
				{
					m_data.BotData.SetInputJoystick(GetTargetDirError());
				
					if(m_data.BotData.PressInputWithFrequency(attackButton, m_buttonPressTimer))
					{
						m_debugString = "Attack Ready: StartedAttack";
						m_buttonPressTimer.Randomise();
					}
					else
					{
						m_debugString = "Attack Ready: PressingButton";
					}
				}
				else
				{
					m_data.BotData.SetInputJoystick(GetTargetDirError());
				}
			}
			else
			{
				if(moveToUse)
				{
					m_debugString = "Attack Ready: Retreat";
					
					doMovement = true;
					
					// Backs straight away from the target, bent by collision evaluation with
					// distances 5 to 30 and angles 30 and 120.
					m_data.BotData.SetInputJoystick(EvaluateDirectionCollision(-GetTargetDirError(), m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax, 30.0f, 120.0f));
				}
			}
		}
		else
		{
			if(moveToUse)
			{
				if(HasPathToTarget())
				{
					m_debugString = "Attack Ready: Advancing";
					m_data.BotData.SetInputJoystick(GetTargetLastSeenDir());
				
					doMovement = true;
				}
			}
		}
		
		return doMovement;
	}
	
	private void Update()
	{
		base.Update();

		if(!enabled)
		{
			return;
		}

		if(GetTarget() != SystemLevel.GetHeroObject() && SystemLevel.GetHeroPlayerData() != null)
		{
			SetTarget(SystemLevel.GetHeroObject());
		}

		// Nothing to do while the hero player data is absent or inactive.
		if(SystemLevel.GetHeroPlayerData() == null || !SystemLevel.GetHeroPlayerData().IsActive)
		{
			return;
		}

		// In range the joystick eases to zero so the body holds position instead of closing in.
		if(GetInRange())
		{
			m_data.BotData.AccelInputJoystick(Vector2.zero, 10.0f);			
		}
		else
		{
			m_data.BotData.AccelInputJoystick(EvaluateDirectionCollision(GetTargetDirError(), 40.0f, 80.0f, 15.0f, 90.0f), 10.0f);
		}
		
		UpdateExit();
		
		Debug.DrawLine(transform.position, (Vector2)transform.position + m_data.BotData.GetInputJoystick() * 5.0f, Color.cyan);
	}

	private BotAttackData GetCurrAttackData()
	{
		if(m_attacks == null)
		{
			return null;
		}
		AttackData attackData = m_attacks.GetCurrAttackData();
		
		if(attackData == null)
		{
			return null;
		}

		return attackData.m_botData;
	}
	
	private BotAttackData GetNextAttackData()
	{
		if(m_attacks == null)
		{
			return null;
		}
		// The chosen attack depends on whether the animation is in its Attack state, so Start must
		// have assigned m_states first.
		AttackData attackData = m_attacks.GetNextAttackData(m_states.GetStateName() == "Attack");
		
		if(attackData == null)
		{
			return null;
		}
		
		return attackData.m_botData;
	}
}
