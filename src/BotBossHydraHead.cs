/*
 * Controls one head of a hydra boss, built on a PropTrap whose attack component becomes this bot's
 * attacks. Each Update picks a target, where a visible nearby switch wins over the hero, and
 * checks line of sight once. It then either paths the parent BossHydra toward plates, switches or
 * the target, or just aims, and fires the trap when the attack delay, range and line of sight
 * allow. Movement waits on an out-of-range timer that grows while UpdateMovement reports being out
 * of range. Contacts gathered by OnColliding steer path directions around walls and are cleared
 * each fixed step.
 */
using UnityEngine;
using System.Collections.Generic;

public class BotBossHydraHead : BotBoss
{
	/// <summary>
	/// Static, so every head shares this press interval and its Randomise calls.
	/// </summary>
	private static readonly MinMaxRange m_buttonPressTimer = new MinMaxRange( 0.125f, 0.3f );
	private static readonly float EXIT_DISABLED_TRAP_TIME_MAX = 2.0f;

	[SerializeField]
	private float m_rangeAttack = 1000.0f;
	[SerializeField]
	private bool m_hasMoveControl = false;
	[SerializeField]
	private MinMaxRange m_outOfRangeBeforeMoveTime = new MinMaxRange( 2.0f, 4.0f );
	[SerializeField]
	private float m_forceAttackSwithRadius = 0.0f;
	[SerializeField]
	private bool m_neverAttackSwitch = false;
	[SerializeField]
	private float m_rayToTargetStartOffset = 0.0f;

	private float m_attackDelayTimer;
	private PropTrap m_trap;
	private BossHydra m_boss;

	/// <summary>
	/// Filled by OnColliding only while m_avoidWalls is set, read by CalcDirectionToAvoidCollision
	/// and emptied in FixedUpdate.
	/// </summary>
	private System.Collections.Generic.List<ContactPoint[]> m_contactLists = new System.Collections.Generic.List<ContactPoint[]>();
	private Vector2 m_pathDirection = Vector2.zero;
	private Vector2 m_pathNextPoint = Vector2.zero;
	private bool m_avoidWalls = false;
	private bool m_outOfRange = false;
	private float m_outOfRangeTimer = 0.0f;
	private float m_seePropTime;
	private float m_seePropTimer;
	
	[HideInInspector]
	public string m_debugString;

	public override bool GetShouldInhabit(PlayerData data)
	{
		return m_trap.enabled && !m_trap.GetInhabited();
	}

	private bool GetInRange()
	{
		return GetTargetDist() <= m_rangeAttack;
	}

	private void UpdateExit()
	{
		// Presses Alt only for a trap inhabited without move control, while the target is beyond
		// m_rangeAttack, the time-increment check passes and Alt is not held.
		if(m_trap != null && m_trap.GetInhabited() && !m_hasMoveControl && GetGhostWouldHaveTarget() && GetTargetDist() > m_rangeAttack && Utils.GetTimeIncrementPassed(EXIT_DISABLED_TRAP_TIME_MAX) && !m_data.BotData.GetInputAlt())
		{
			m_data.BotData.PressInput(eInput.Alt);
		}
	}

	private new void Start()
	{
		base.Start();

		m_trap = GetComponent<PropTrap>();
		// The trap's attack component must exist before base logic reads m_attacks for attack
		// data.
		m_attacks = m_trap.GetAttackComponent();
		m_boss = gameObject.GetComponentInParents<BossHydra>();

		m_seePropTime = SystemBot.Data.m_bossHydraSeePropTime.GetRandom();

		SetAttackPositionOffset(m_trap.GetAttackSpawnNode(-1));
	}

	private void Update()
	{
		base.Update();

		if(!enabled)
		{
			return;
		}

		if(SystemLevel.GetHeroPlayerData() == null || !SystemLevel.GetHeroPlayerData().IsActive)
		{
			return;
		}

		GameObject targetPlate = FindTargetPlate();
		// Line of sight to a switch is only demanded when this head has no move control.
		GameObject targetSwitch = FindTargetSwitch(!m_hasMoveControl);

		//find and set target switch / hero
		if(targetSwitch != null)
		{
			if(GetTarget() != targetSwitch)
			{
				SetTarget(targetSwitch);
			}
		}
		else
		{
			if(GetTarget() != SystemLevel.GetHeroObject() && SystemLevel.GetHeroPlayerData() != null)
			{
				SetTarget(SystemLevel.GetHeroObject());
			}
		}

		// Computed once and shared by the movement and attack decisions below.
		bool hasLineOfSight = HasLineOfSight(GetTarget().transform, GetTargetDirError(), GetTargetDist());

		if(m_hasMoveControl)
		{
			UpdateMovement(targetPlate, targetSwitch, hasLineOfSight);
		}
		else
		{
			m_data.BotData.AccelInputJoystick(GetTargetDirError(), 20.0f);
		}

		//attack
		if(m_trap.GetAttackComponent().CanAttack())
		{
			// The delay counts down only while the trap can attack.
			m_attackDelayTimer -= Time.deltaTime;
			if(m_attackDelayTimer <= 0.0f && GetInRange() && hasLineOfSight && !m_data.BotData.GetInputAction())
			{
				m_outOfRange = false;

				if(m_botData.PressInputWithFrequency(eInput.Action, m_buttonPressTimer))
				{
					m_avoidWalls = false;

					m_data.BotData.SetInputJoystick(GetTargetDirError());

					m_buttonPressTimer.Randomise();

					// Example: with a cooldown of 2 s and a multiplier roll of 1.5, the next press
					// waits 3 s, plus up to 1 s more while a plate exists.
					m_attackDelayTimer = SystemBot.Data.m_attackDelayMult.GetRandom() * m_trap.GetAttackComponent().GetCooldownTime();
					if(targetPlate != null)
					{
						m_attackDelayTimer += UnityEngine.Random.value * 1.0f;
					}
				}
			}
		}

		UpdateExit();
		
		// The timer climbs toward the current threshold while out of range, is clamped there, then
		// drains; reaching zero rerolls the threshold for the next approach.
		if(m_outOfRange)
		{
			m_outOfRangeTimer += Time.deltaTime;
			if(m_outOfRangeTimer > m_outOfRangeBeforeMoveTime.Value)
			{
				m_outOfRangeTimer = m_outOfRangeBeforeMoveTime.Value;
			}
		}
		else
		{
			if(m_outOfRangeTimer > 0.0f)
			{
				m_outOfRangeTimer -= Time.deltaTime;
				if(m_outOfRangeTimer <= 0.0f)
				{
					m_outOfRangeBeforeMoveTime.Randomise();
				}
			}
		}

		Debug.DrawLine(transform.position, (Vector2)transform.position + m_data.BotData.GetInputJoystick() * 10.0f, Color.cyan);
	}

	private void FixedUpdate()
	{
		// Drops the previous step's contacts so stale wall normals no longer bend the path.
		m_contactLists.Clear();
	}

	private void UpdateMovement(GameObject targetPlate, GameObject targetSwitch, bool hasLineOfSight)
	{
		bool moved = false;
		m_avoidWalls = false;
		// Starts as out of range; only an active attack or standing near a switch clears it.
		m_outOfRange = true;

		//attacking
		if(m_trap.GetAttacking())
		{
			m_data.BotData.AccelInputJoystick(GetTargetDirError(), 20.0f);
			m_avoidWalls = false;
			moved = true;
			m_outOfRange = false;
		}

		//move to plates
		if(!moved && targetPlate != null)
		{
			UpdatePath(m_boss.transform.position, targetPlate.transform.position);
			m_data.BotData.AccelInputJoystick(CalcDirectionToAvoidCollision(m_pathDirection, m_pathNextPoint), 10.0f);
			m_avoidWalls = true;
			moved = true;
		}

		//move to switch
		if(!moved && targetSwitch && m_currentRoom != null)
		{
			Vector2 switchPosition = m_boss.GetSwitchBotPosition(targetSwitch) + (Vector2)m_currentRoom.transform.position;
			Vector2 switchDirection = switchPosition - ((Vector2)m_boss.transform.position);
			float switchDist = Utils.NormalizeMag(ref switchDirection);

			// Within 20 units of the switch's bot position the boss stops and counts as in range.
			if(switchDist > 20.0f)
			{
				UpdatePath(m_boss.transform.position, switchPosition);
				m_data.BotData.AccelInputJoystick(CalcDirectionToAvoidCollision(m_pathDirection, m_pathNextPoint), 10.0f);
				m_avoidWalls = true;
				moved = true;
			}
			else
			{
				m_outOfRange = false;
				m_data.BotData.AccelInputJoystick(Vector2.zero, 20.0f);
				m_avoidWalls = false;
				moved = true;
			}
		}

		//close enough or no raytrace, move in
		if(!moved)
		{
			if(!GetInRange() || !hasLineOfSight)
			{
				UpdatePath(m_boss.transform.position, GetTargetPosBase());
				m_data.BotData.AccelInputJoystick(CalcDirectionToAvoidCollision(m_pathDirection, m_pathNextPoint), 10.0f);
				m_avoidWalls = true;
				moved = true;
			}
		}
		
		//wait... not to attack
		if(!moved || m_outOfRangeTimer < m_outOfRangeBeforeMoveTime.Value)
		{
			m_data.BotData.AccelInputJoystick(Vector2.zero, 40.0f);
			m_avoidWalls = false;
			moved = true;
		}
	}

	private GameObject FindTargetPlate()
	{
		if(m_currentRoom == null)
		{
			return null;
		}
		GameObject ret = null;

		float sqrMag = float.MaxValue;
		// Picks the plate nearest the boss by squared distance, or null when the room has none.
		BossHydraPropPlate[] plates = m_currentRoom.gameObject.GetComponentsInChildren<BossHydraPropPlate>();
		foreach(BossHydraPropPlate plate in plates)
		{
			Vector2 dir = (Vector2)(plate.transform.position - m_boss.transform.position);
			float platMag = dir.sqrMagnitude;
			if(platMag < sqrMag)
			{
				sqrMag = platMag;
				ret = plate.gameObject;
			}
		}

		return ret;
	}

	private GameObject FindTargetSwitch(bool requireRaycast)
	{
		if(m_neverAttackSwitch)
		{
			return null;
		}

		//hero
		Vector2 heroDirection = (Vector2)SystemLevel.GetHeroObject().transform.position - (Vector2)m_boss.transform.position;
		float heroSqrMag = heroDirection.sqrMagnitude;

		//antipipsqueek
		float minDistance = Mathf.Min(m_rangeAttack * m_rangeAttack, heroSqrMag); //to make sure switches don't accidently attack the hero

		//force switch attack
		minDistance = Mathf.Max(minDistance, m_forceAttackSwithRadius * m_forceAttackSwithRadius);

		GameObject ret = null;
		List<GameObject> switches = m_boss.GetActiveSwitches();
		foreach(GameObject sw in switches)
		{
			Vector2 direction = (Vector2)(sw.transform.position - m_boss.transform.position);
			float mag = direction.sqrMagnitude;

			//Closer to the switch than anything else,
			//and we can see it?
			if(mag < minDistance)
			{
				bool blocked = false;
				if(requireRaycast)
				{
					blocked = !HasLineOfSight(sw.transform, direction.normalized, Mathf.Sqrt(mag));
				}
				if(!blocked)
				{
					// Shrinking the limit to each accepted switch leaves the nearest unblocked
					// one.
					minDistance = mag;
					ret = sw;
				}
			}
		}

		// A newly seen switch is withheld until m_seePropTimer runs out. Losing sight refills it
		// from m_seePropTime, and crossing zero rolls a new time for the next sighting.
		if(ret != null)
		{
			float oldTimer = m_seePropTimer;
			m_seePropTimer -= Time.deltaTime;
			if(m_seePropTimer > 0.0f)
			{
				ret = null;
			}
			if(oldTimer > 0.0f && m_seePropTimer <= 0.0f)
			{
				// We've waited the appropriate amount of time. Reset timer.
				m_seePropTime = SystemBot.Data.m_bossHydraSeePropTime.GetRandom();
			}
		}
		else
		{
			m_seePropTimer = m_seePropTime;
		}

		return ret;
	}

	private bool HasLineOfSight(Transform target, Vector2 direction, float distance)
	{
		// At or inside the start offset no ray is cast and sight is assumed.
		if(distance > m_rayToTargetStartOffset)
		{
			// The start is moved along direction by the offset, which equals that many units only
			// for a unit direction; any wall hit outside the target's own hierarchy blocks sight.
			RaycastHit[] hits = Physics.RaycastAll(GetAttackPos() + direction * m_rayToTargetStartOffset, direction, distance - m_rayToTargetStartOffset, Constants.COL_MASK_WALLS);
			for(int iIter = 0; iIter < hits.Length; iIter++)
			{
				if(hits[iIter].collider.transform.IsChildOf(target) == false)
				{
					return false;
				}
			}
		}
		return true;
	}

	//pathfind
	private void UpdatePath(Vector2 currPosition, Vector2 target)
	{
		// Throttled by the time-increment check; between passes the previous path point and
		// direction are reused, and they also persist when there is no room.
		if(!Utils.GetTimeIncrementPassed(0.153f))
		{
			return;
		}
		
		Room room = m_currentRoom;
		if(room)
		{
			//init
			if(room.GetPathfinder() == null)
			{
				// The room's pathfinder is created lazily on first use.
				room.InitPathfinder();
			}
			
			//do actual pathfinding
			m_pathNextPoint = room.GetPathfinder().FindNextPoint(currPosition, target);
			m_pathDirection = m_pathNextPoint - currPosition;
			float dist = Utils.NormalizeMag(ref m_pathDirection);

			// Under one unit from the next point the direction becomes zero, so
			// CalcDirectionToAvoidCollision returns zero unless it finds an opposing contact.
			if(dist < 1.0f)
			{
				m_pathDirection = Vector2.zero;
			}

			if(Application.isEditor)
			{
				Debug.DrawLine(target - Vector2.up, target + Vector2.up, Color.red, .25f);
				Debug.DrawLine(target - Vector2.right, target + Vector2.right, Color.red, .25f);
				Debug.DrawLine(m_pathNextPoint - Vector2.up, m_pathNextPoint + Vector2.up, Color.yellow, .25f);
				Debug.DrawLine(m_pathNextPoint - Vector2.right, m_pathNextPoint + Vector2.right, Color.yellow, .25f);
			}
		}		
	}

	private void OnColliding(Collision collisionInfo)
	{
		if(!enabled || !m_hasMoveControl)
		{
			return;
		}
		
		if(collisionInfo.gameObject.layer == 9 || collisionInfo.gameObject.layer == 24)
		{
			if(m_avoidWalls)
			{
				m_contactLists.Add(collisionInfo.contacts);
			}
		}
	}

	private Vector2 CalcDirectionToAvoidCollision(Vector2 direction, Vector2 targetPos)
	{
		foreach(ContactPoint[] contactPoints in m_contactLists)
		{
			foreach(ContactPoint contactPoint in contactPoints)
			{
				// Only contacts on this body's MagnetTop or Default collider count.
				if(contactPoint.thisCollider.gameObject.layer == Layer.MagnetTop || contactPoint.thisCollider.gameObject.layer == Layer.Default)
				{
					// A dot below -0.5 means, for unit vectors, the normal is more than 120
					// degrees from the move direction, so the boss is pushing into that surface.
					if(Vector2.Dot(contactPoint.normal, direction) < -0.5f)
					{
						Vector2 diff = targetPos - (Vector2)contactPoint.point;
						Vector2 tangent = ((Vector2)contactPoint.normal).GetTangent();
						
						// Slides along the surface toward the side facing the path point; the
						// first matching contact decides, otherwise the direction is returned
						// unchanged.
						return Vector2.Dot(tangent, diff) > 0.0f ? tangent : -tangent;
					}
				}
			}
		}

		return direction;
	}
}
