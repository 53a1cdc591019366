/*
 * Drives a boss bot that keeps a set distance from the hero and can leave the PropFodder it
 * inhabits. Each Update runs the base class, retargets the hero, then either eases the joystick to
 * zero when in range or steers toward the target around obstacles, and finally lets UpdateExit
 * decide whether to press Alt. Whether the fodder is inhabited changes the range, so one distance
 * check both stops movement and permits leaving.
 */
using UnityEngine;

public class BotBossHydra : BotBoss
{
	/// <summary>
	/// Static, so one range object is shared by every instance of this class, and Randomise in
	/// TryAttack rerolls the press interval for all of them.
	/// </summary>
	private static readonly MinMaxRange m_buttonPressTimer = new MinMaxRange( 0.125f, 0.3f );
	private static readonly float RETREAT_TIME_MAX = 1.0f;
	private static readonly float EXIT_DISABLED_TRAP_TIME_MAX = 2.0f;
	private static readonly float UNINHABIT_MIN_TIME = 4.0f;
	/// <summary>
	/// Cosine of 30 degrees, about 0.866; for unit vectors a dot product above it means the
	/// joystick points within 30 degrees of the target direction.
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
	private float m_retreatWallAvoidDistMin = 5.0f;
	private float m_retreatWallAvoidDistMax = 30.0f;
	
	private bool m_aggressive = true;
	
	/// <summary>
	/// Inhabited bots use the tighter close-enough distance: with defaults 70 and 100, a target 85
	/// away is in range only while uninhabited.
	/// </summary>
	private bool GetInRange()
	{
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
	/// Each radius getter returns zero when there is no attack component or no next attack.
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
	/// Beyond m_rangeOuter it advances along the last-seen direction, if allowed and a path exists.
	/// Inside the retreat radius, while m_retreatTime is at most one second, it backs away with
	/// wall avoidance. Otherwise it aims at the target and presses the button once aligned. Returns
	/// whether joystick input was set.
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

		// Nothing to do while the hero player data is missing or inactive.
		if(SystemLevel.GetHeroPlayerData() == null || !SystemLevel.GetHeroPlayerData().IsActive)
		{
			return;
		}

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
		// Passes whether the animation is in its Attack state; m_states is assigned in Start,
		// which must run first.
		AttackData attackData = m_attacks.GetNextAttackData(m_states.GetStateName() == "Attack");
		
		if(attackData == null)
		{
			return null;
		}
		
		return attackData.m_botData;
	}
}
