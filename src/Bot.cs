/*
 * Drives per-frame targeting for an AI-controlled player. Each Update checks its data and health,
 * switches damage avoidance on and off on random timers, smooths a follow point toward the current
 * target, derives aim vectors from that point and traces a line-of-sight trail of stored
 * positions. The SetTarget overloads reset the follow state and recompute those vectors at once,
 * so the getters are valid right after a target change. EvaluateDirectionCollision steers a
 * movement direction away from obstacles or hostile damage areas, using timers that lock it to one
 * side. A coroutine started on enable polls level systems to report whether a ghost would have
 * anything to pursue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Bot : MonoBehaviour
{
	/// <summary>
	/// Mask for path tracing and for the default EvaluateDirectionCollision overload; it adds two
	/// more layers to the wall mask.
	/// </summary>
	public static readonly int DIRECTION_COLLISION_MASK = Constants.COL_MASK_WALLS | (1 << 22) | (1 << 4); 
	public static readonly int ROOM_COLLISION_MASK = Constants.COL_MASK_WALLS | (1 << 4); 
	
	protected static readonly float ACCEL_JOYSTICK_FAST = 20f;
		
	protected Player          m_player;
	protected PlayerData      m_data;
	protected PlayerBotData   m_botData;
	protected PlayerMovement  m_move;
	protected Health          m_health;
	protected Attacks         m_attacks;
	protected Room            m_currentRoom;
	protected Transform       m_transform;

	private bool 			  m_statusShouldRunAway;
	private float 			  m_targetErrorUpdateTimer;

	/// <summary>
	/// World point that aims are measured from: the bot position plus GetAttackPosOffset, refreshed
	/// in Update before UpdateTarget reads it.
	/// </summary>
	private Vector2           m_attackPos             = Vector2.zero;
	private Transform         m_target;
	private PlayerMovement    m_targetMovement;		
	/// <summary>
	/// Aim offset added to the base target position; (0, 5) is the default that ClearTarget
	/// restores.
	/// </summary>
	private Vector2           m_targetOffset          = new Vector2(0f, 5f);
	private Vector2           m_targetPos             = Vector2.zero;
	private Vector2           m_targetDir             = Vector2.right;
	private float 			  m_targetAngle;
	private float 			  m_targetDist;
	/// <summary>
	/// Signed aim error in degrees, re-rolled in Update and added to m_targetAngle to form
	/// m_targetAngleError.
	/// </summary>
	private float 			  m_targetAngleError;
	private Vector2           m_targetDirError        = Vector2.right;
	private float 			  m_targetAngleErrorOffset;
	private Vector2           m_targetBaseOffset      = Vector2.zero;
	private Vector2           m_targetPosBase         = Vector2.zero;
	private Vector2           m_targetDirBase         = Vector2.right;
	private float 			  m_targetDistBase;
	private float   		  m_followDist;
	/// <summary>
	/// Smoothed copy of the target position that trails it through m_followVelocity; the target
	/// vectors are derived from this point, not from the raw transform.
	/// </summary>
	private Vector2           m_followPosition        = Vector2.zero;
	private Vector2           m_followVelocity        = Vector2.zero;
	private Vector2           m_followDir             = Vector2.zero;

	private Vector2           m_targetLastSeen        = Vector2.zero;
	private Vector2           m_targetLastSeenDir     = Vector2.zero;
	private float             m_targetLastSeenDist;
	/// <summary>
	/// Trail of positions where the target was traced as visible; slot 0 feeds m_targetLastSeen,
	/// and the array length caps the search at 10 steps.
	/// </summary>
	private Vector2[]         m_pathToTarget          = new Vector2[10];
	private int               m_pathToTargetCount;
	private bool              m_hasPathToTarget;

	/// <summary>
	/// Seconds left during which direction evaluation keeps steering away from that side and will
	/// not switch to the other side.
	/// </summary>
	private float             m_avoidedTimerLeft;
	private float             m_avoidedTimerRight;

	private Vector2           m_attackPosOffset       = Vector2.zero;

	/// <summary>
	/// When false, damage areas are ignored by direction evaluation, but only for aggressive bots;
	/// Update flips this on random timers.
	/// </summary>
	protected bool 			  m_damageAvoidOn = true;
	private float 			  m_damageAvoidTimer = 0.0f;
	
	/// <summary>
	/// Recomputed by CoroutineUpdateGhostTarget every 0.1 to 0.2 seconds.
	/// </summary>
	private bool 			  m_ghostWouldHaveTarget = false;

	public Vector2 GetAttackPos()               { return m_attackPos; }
	/// <summary>
	/// Raises the aim origin by the attack spawn node height, scaled by how horizontal the target
	/// is. For example, node y 2 and base direction (0.6, 0.8) give 1.2, and a target straight
	/// above gives 0. Inside a prop only the fixed offset applies.
	/// </summary>
	public Vector2 GetAttackPosOffset()         
	{ 
		if(m_player == null || m_player.IsInProp())
		{
			return m_attackPosOffset;
		}

		return new Vector2(0, m_player.GetAttackSpawnNode(-1).y * Mathf.Abs(m_targetDirBase.x)) + m_attackPosOffset; 
	}
	public Transform   GetTarget()              { return m_target; }
	public Vector2     GetTargetPos()           { return m_targetPos; }
	public Vector2     GetTargetDir()           { return m_targetDir; }
	public Vector2     GetTargetDirError()      { return m_targetDirError; }
	public float       GetTargetAngle()         { return m_targetAngle; }
	public float       GetTargetDist()          { return m_targetDist; }
	public float       GetTargetAngleErrorOffset()   { return m_targetAngleErrorOffset; }
	public float       GetTargetAngleError()         { return m_targetAngleError; }
	public Vector2     GetTargetPosBase()       { return m_targetPosBase; }
	public Vector2     GetTargetDirBase()       { return m_targetDirBase; }
	public float       GetTargetDistBase()      { return m_targetDistBase; }
	public Vector2     GetTargetBaseOffset()    { return m_targetBaseOffset; }
	public Vector2     GetTargetOffset()        { return m_targetOffset; }
	public Vector2     GetTargetLastSeenPos()   { return m_targetLastSeen; }
	public Vector2     GetTargetLastSeenDir()   { return m_targetLastSeenDir; }
	public Vector2[]   GetPathToTarget()        { return m_pathToTarget; }
	public int         GetPathToTargetCount()   { return m_pathToTargetCount; }
	public bool        HasPathToTarget()        { return m_hasPathToTarget; }
	public Vector2     GetFollowDir()           { return m_followDir; }
	public float       GetFollowDist()          { return m_followDist; }
	
	/// <summary>
	/// Must be called before the bot can run, because Update disables the component while m_data or
	/// its BotData is null.
	/// </summary>
	public virtual void SetPlayerData(PlayerData data)
	{
		m_data = data;
		m_botData = m_data.BotData;
	}

	protected virtual bool GetAggressive() { return true; }

    protected bool GetGhostWouldHaveTarget()
    {
		return m_ghostWouldHaveTarget;
    }

	protected void SetAttackPositionOffset(Vector2 offset) { m_attackPosOffset = offset; }
	public bool GetStatusShouldRunAway() { return m_statusShouldRunAway; }

	public Vector2 GetFollowPosition()               { return m_followPosition; }

	private void Awake()
	{
		m_transform = transform;
	}

	/// <summary>
	/// m_attacks stays null when there is no Player component.
	/// </summary>
	protected void Start() 
	{
		m_player = GetComponent <Player>();
		if(m_player != null)
		{
			m_attacks = m_player.GetAttackComponent();
		}
		m_move   = GetComponent<PlayerMovement>();
		m_health = GetComponent<Health>();
	}
		
	/// <summary>
	/// The ghost poll runs only while the component is enabled; OnDisable stops it, including when
	/// Update disables the bot.
	/// </summary>
	protected void OnEnable()
	{
        StartCoroutine(CoroutineUpdateGhostTarget());
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	protected void Update() 
	{
		// Missing data or a dead player disables the component, which also stops the ghost
		// coroutine through OnDisable.
		if(m_data == null)
		{
			enabled = false;
			return;
		}
		
		m_botData = m_data.BotData;
		
		if(m_botData == null)
		{
			enabled = false;
			return;
		}

		if(m_player != null && 
		   m_player.GetHealthComponent(	) != null &&
		   m_player.GetHealthComponent(	).IsDead())
		{
			enabled = false;
			return;
		}

		// OnRoomChange runs while m_currentRoom still holds the old room.
		Room room = SystemLevel.GetCurrentRoom();
		if(room != m_currentRoom)
		{			
			OnRoomChange(room);
			m_currentRoom = room;
		}

		// Re-rolls the aim error: the magnitude comes from the curve at a random point, the sign
		// is flipped half the time, and the value is held for a random interval.
		m_targetErrorUpdateTimer -= Time.deltaTime;
		if(m_targetErrorUpdateTimer < 0.0f)
		{
			m_targetAngleErrorOffset = SystemBot.DataPVP.m_targetAngleErrorCurve.Evaluate(Random.value);
			if(Random.value < 0.5f)
			{
				m_targetAngleErrorOffset = -m_targetAngleErrorOffset;
			}
			m_targetErrorUpdateTimer = SystemBot.DataPVP.m_targetErrorUpdateFrequency.GetRandom();
		}

		// Alternates damage avoidance between on and off periods. Switching off needs a non-zero
		// off range and no boss encounter; if it stays on, the timer stays expired and the check
		// repeats every frame.
		m_damageAvoidTimer -= Time.deltaTime;
		if(m_damageAvoidTimer <= 0.0f)
		{
			if(m_damageAvoidOn && 
			   !SystemBot.Data.m_damageAvoidOffTime.IsZero() &&
			   !SystemLevel.GetBossEncounterActive())
			{
				m_damageAvoidOn = false;
				m_damageAvoidTimer = SystemBot.Data.m_damageAvoidOffTime.GetRandom();
			}
			else if(!m_damageAvoidOn &&
					!SystemBot.Data.m_damageAvoidOnTime.IsZero())
			{
				m_damageAvoidOn = true;
				m_damageAvoidTimer = SystemBot.Data.m_damageAvoidOnTime.GetRandom();
			}
		}
		
		// Must come before UpdateTarget, which measures m_targetDir from this point.
		m_attackPos = (Vector2)m_transform.position + GetAttackPosOffset();
		
		UpdateFollowPoint();
		UpdateTarget(false);
		
		m_statusShouldRunAway = m_player != null && m_player.GetStatusManager() != null && m_player.GetStatusManager().GetBotShouldRunAway();
	}
	
	protected virtual void OnRoomChange(Room newRoom) {}
	protected void ManuallyUpdateAttackPos()
	{
		m_attackPos = (Vector2)m_transform.position + GetAttackPosOffset();
	}
	
	protected void SetTarget(GameObject obj)
	{
		if(obj == null)
		{
			ClearTarget();
		}
		else
		{
			SetTarget(obj.transform);
		}
	}
	
	/// <summary>
	/// Drops the target but leaves the follow point and derived vectors as they were, so the
	/// getters keep returning the last values.
	/// </summary>
	protected void ClearTarget()
	{
		m_targetBaseOffset = Vector2.zero;
		m_target = null;
		m_targetMovement = null;
		m_targetOffset.Set(0f, 5f);
	}
	
	protected void SetTarget(Transform obj)
	{
		// Choosing the same target again only clears the base offset; the follow state and path
		// are kept.
		if(m_target == obj)
		{
			m_targetBaseOffset = Vector2.zero;
			return;
		}
		
		if(obj == null)
		{
			ClearTarget();
			return;
		}

		m_targetBaseOffset = Vector2.zero;
		m_target = obj;

		var player = obj.GetComponent<Player>();
		if(player != null)
		{
			m_targetOffset.x = 0f;
			m_targetOffset.y = player.GetAttackSpawnNode(-1).y * 0.8f;
		}
		else if(obj.GetComponent<Renderer>() != null)
		{
			m_targetOffset.x = 0f;
			m_targetOffset.y = (obj.GetComponent<Renderer>().bounds.center.y - (obj.transform.position.y + m_targetBaseOffset.y)) * 0.8f;
		}

		m_targetMovement = m_target.GetComponent<PlayerMovement>();
		// Snaps the follow point to the target and zeroes its velocity so smoothing starts fresh,
		// then computes the vectors and seeds last-seen from them.
		m_followPosition = m_target.position + (Vector3)m_targetBaseOffset;
		m_followVelocity = Vector2.zero;
		UpdateTarget(false);
		m_targetLastSeen = m_targetPosBase;
		m_targetLastSeenDir = m_targetDirBase;
	}

	/// <summary>
	/// Aims at a fixed point. With no target, UpdateFollowPoint leaves the point in place, force
	/// lets UpdateTarget run, and no path is traced.
	/// </summary>
	protected void SetTarget(Vector2 pos)
	{
		ClearTarget();
		m_followPosition = pos;
		m_followVelocity = Vector2.zero;
		UpdateTarget(true);
		m_targetLastSeen = m_targetPosBase;
		m_targetLastSeenDir = m_targetDirBase;
	}
	
	/// <summary>
	/// The offsets are applied even when the target is unchanged; a new target also resets the
	/// follow state the way SetTarget(Transform) does.
	/// </summary>
	protected void SetTarget(GameObject obj, Vector2 baseOffset, Vector2 targetOffset)
	{
		m_targetBaseOffset = baseOffset;
		m_targetOffset = targetOffset;
		if(m_target == (obj != null ? obj.transform : null))
		{
			return;
		}
		
		m_target = obj.transform;
		if(m_target != null)
		{
			m_targetOffset = targetOffset;
			m_targetMovement = m_target.GetComponent<PlayerMovement>();
			m_followPosition = m_target.position + (Vector3)m_targetBaseOffset;
			m_followVelocity = Vector2.zero;
			UpdateTarget(false);
			m_targetLastSeen = m_targetPosBase;
			m_targetLastSeenDir = m_targetDirBase;
		}
		else
		{
			m_targetMovement = null;
		}
	}
	
	/// <summary>
	/// Blends m_followVelocity toward the target's velocity, adds a pull proportional to the gap
	/// between the follow point and the target, then integrates the position. Each blend factor is
	/// clamped to 1 per frame. Targets without PlayerMovement are not followed, so the point stays
	/// where SetTarget put it.
	/// </summary>
	private void UpdateFollowPoint()
	{
		if(m_target == null)
		{
			return;
		}
		
		if(m_targetMovement == null)
		{
			return;
		}
		
		m_followVelocity += (m_targetMovement.GetVelocity() - m_followVelocity) * Mathf.Clamp01(SystemBot.DataPVP.m_followVelTightness * Time.deltaTime);
		m_followVelocity += (m_targetMovement.GetVelocity() - m_followVelocity) * Mathf.Clamp01(SystemBot.DataPVP.m_followVelTightness * Time.deltaTime);

		m_followVelocity += ((Vector2)m_target.position + m_targetBaseOffset - m_followPosition) * Mathf.Clamp01(SystemBot.DataPVP.m_followPosTightness * Time.deltaTime);
		m_followPosition += m_followVelocity * Time.deltaTime;
	}
	
	/// <summary>
	/// Builds two sets of aim values. The base set runs from the bot position to the follow point
	/// plus the target's leading offset. The other set adds m_targetOffset and runs from
	/// m_attackPos. The distance fields take the value NormalizeMag returns for the ref vector.
	/// </summary>
	private void UpdateTarget(bool force)
	{
		if(m_target == null && !force)
		{
			return;
		}
		
		m_targetPosBase = m_followPosition;
		
		if(m_targetMovement != null)
		{
			m_targetPosBase += m_targetMovement.GetBotLeadingOffset();
		}
		
		m_targetDirBase = m_targetPosBase - (Vector2)m_transform.position;
		m_targetDistBase = Utils.NormalizeMag(ref m_targetDirBase);
		
		m_targetPos = m_targetPosBase + m_targetOffset;
		m_targetDir = m_targetPos - m_attackPos;
		m_targetDist = Utils.NormalizeMag(ref m_targetDir);
		
		m_targetAngle = m_targetDir.GetDirectionRotation().eulerAngles.z;
		// The error angle is the true angle plus the current random offset, turned back into a
		// direction by rotating Vector2.right.
		m_targetAngleError = m_targetAngle + m_targetAngleErrorOffset;

		m_targetDirError = Quaternion.Euler(0, 0, m_targetAngleError) * Vector2.right;
		
		// Forced updates without a target skip path tracing, because tracing reads m_target.
		if(m_target != null)
		{
			UpdatePathToTarget();
		}
	}
	
	/// <summary>
	/// Traces from the bot toward the target and, when that is blocked, from each stored position
	/// in turn. It stops at the first clear segment and stores the target position there, trying at
	/// most m_pathToTargetCount + 2 segments within the 10 slots. If no segment is clear, the old
	/// positions stay and m_hasPathToTarget is false.
	/// </summary>
	private void UpdatePathToTarget()
	{
		// The side rays are spread wider, 5 instead of 1, once a path already exists.
		Vector2 tangent = m_targetDir.GetTangent() * (m_hasPathToTarget ? 5f : 1f);
		
		// Once the bot is within 5.1 of the first stored position, that position is dropped and
		// the rest shift down one slot.
		if(m_targetLastSeenDist < 5.1f)
		{
			for(int i = 0; i + 1 < m_pathToTarget.Length; ++i)
			{
				m_pathToTarget[i] = m_pathToTarget[i + 1];
			}
		}
		
		m_hasPathToTarget = false;
		Vector2 toTarget = (Vector2)m_target.position + m_targetBaseOffset;
		
		for(int i = 0; i <= m_pathToTargetCount + 1 && i < m_pathToTarget.Length; ++i)
		{
			Vector2 src = (i == 0) ? (Vector2)m_transform.position : m_pathToTarget[i - 1];
			Vector2 dir = toTarget - src;
			float dist = Utils.NormalizeMag(ref dir);
			bool obstructed = false;
			
			// A segment is clear only if three parallel rays, offset by plus and minus the tangent
			// and centred, hit nothing but the target's hierarchy; the offset rays skip hits at
			// distance zero.
			obstructed = RaycastWithException(src + tangent, dir, dist, DIRECTION_COLLISION_MASK, true, m_target);
			
			if(!obstructed)
			{
				obstructed = RaycastWithException(src - tangent, dir, dist, DIRECTION_COLLISION_MASK, true, m_target);
			}
			if(!obstructed)
			{
				obstructed = RaycastWithException(src, dir, dist, DIRECTION_COLLISION_MASK, false, m_target);
			}
			
			if(!obstructed)
			{
				m_pathToTarget[i] = toTarget;
				m_pathToTargetCount = i;
				m_hasPathToTarget = true;
				break;
			}
		}
		
		// Last seen is always the first stored position; with a direct line of sight it equals the
		// target position.
		m_targetLastSeen = m_pathToTarget[0];
		m_targetLastSeenDir = m_targetLastSeen - (Vector2)m_transform.position;
		m_targetLastSeenDist = Utils.NormalizeMag(ref m_targetLastSeenDir);
	}

	/// <summary>
	/// Default overload: uses the direction mask and two correction passes.
	/// </summary>
	public Vector2 EvaluateDirectionCollision(Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle)
	{
		return EvaluateDirectionCollisionInternal(m_transform.position, direction, radiusMin, radiusMax, rayAngle, correctionAngle, DIRECTION_COLLISION_MASK, 2);
	}
	
	/// <summary>
	/// Returns true if any hit along the ray is not part of exception's hierarchy; IsChildOf also
	/// matches exception itself.
	/// </summary>
	private static bool RaycastWithException(Vector2 origin, Vector2 direction, float dist, int layermask, 
	                                         bool ignoreStartingInside, Transform exception)
	{
		RaycastHit[] rayHits = Physics.RaycastAll(origin, direction, dist, layermask);
		for(int i = 0; i < rayHits.Length; ++i)
		{
			if(rayHits[i].distance > 0.0f || ignoreStartingInside == false)
			{
				if(rayHits[i].collider.transform.IsChildOf(exception) == false)
				{
					return true;
				}
			}
		}
		return false;
	}
	  
	/// <summary>
	/// A target out of range is rejected cheaply by squared distance; otherwise any wall hit that
	/// does not belong to the target blocks sight.
	/// </summary>
	protected bool CheckLineOfSight(GameObject target, float range)
	{
		Vector2 toTarget = target.transform.position - m_transform.position;
		if(toTarget.sqrMagnitude > (range * range))
		{
			return false;
		}
		
		float dist = Utils.NormalizeMag(ref toTarget);
		RaycastHit[] rayHits = Physics.RaycastAll(m_transform.position, toTarget, dist, Constants.COL_MASK_WALLS);
		for(int i = 0; i < rayHits.Length; ++i)
		{
			if(rayHits[i].collider.transform.IsChildOf(target.transform) == false)
			{
				return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Returns the distance to the nearest hit worth avoiding, or float.MaxValue if there is none.
	/// On layers 13 and 19, a visible DamageEffect or StatusZone with a source is skipped when that
	/// source is this bot's own player data; anything else counts, including effects without a
	/// source. Hits at distance zero are ignored.
	/// </summary>
	protected float RaycastForDamage(Vector3 pos, Vector3 dir, float dist, int mask)
	{
		RaycastHit[] rayHits = Physics.RaycastAll(pos, dir, dist, mask);
		int rayHitIndex = -1;
		for(int i = 0; i < rayHits.Length; ++i)
		{
			RaycastHit hit = rayHits[i];
			GameObject obj = hit.collider.gameObject;
			
			bool avoid = true;
			if(obj.layer == 13 || obj.layer == 19)
			{			
				DamageEffect de = obj.GetComponentInParents <DamageEffect>();
				if(de)
				{
					if(de.GetSource() != null && de.IsVisibleToBot())
					{
						avoid = de.GetSource().m_sourcePlayer != m_data;
					}
				}
				else
				{
					StatusZone sz = obj.GetComponentInParents <StatusZone>();
					if(sz && sz.IsVisibleToBot() && sz.GetSource() != null)
					{
						avoid = sz.GetSource().m_sourcePlayer != m_data;
					}
				}
			}

			if(avoid && hit.distance > 0.0f)
			{
				if(rayHitIndex < 0 || hit.distance < rayHits[rayHitIndex].distance)
				{
					rayHitIndex = i;
				}
			}
		}
		
		if(rayHitIndex >= 0)
		{
			return rayHits[rayHitIndex].distance;
		}
		
		return float.MaxValue;
	}
	  
	public Vector2 EvaluateDirectionCollision(Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle, int mask)
	{
		return EvaluateDirectionCollisionInternal(m_transform.position, direction, radiusMin, radiusMax, rayAngle, correctionAngle, mask, 1);
	}
	
	public Vector2 EvaluateDirectionCollision(Vector2 pos, Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle, int mask)
	{
		return EvaluateDirectionCollisionInternal(pos, direction, radiusMin, radiusMax, rayAngle, correctionAngle, mask, 1);
	}
	
	public Vector2 EvaluateDirectionCollision(Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle, int mask, int iterations)
	{
		return EvaluateDirectionCollisionInternal(m_transform.position, direction, radiusMin, radiusMax, rayAngle, correctionAngle, mask, iterations);
	}
	
	public Vector2 EvaluateDirectionCollision(Vector2 pos, Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle, int mask, int iterations)
	{
		return EvaluateDirectionCollisionInternal(pos, direction, radiusMin, radiusMax, rayAngle, correctionAngle, mask, iterations);
	}
	
	/// <summary>
	/// Casts two rays at plus and minus rayAngle around direction and rotates direction away from
	/// the side with the higher weight by a share of correctionAngle. It then repeats on the result
	/// while iterations remain. Only rotations are applied, so the input length is kept.
	/// </summary>
	private Vector2 EvaluateDirectionCollisionInternal(Vector2 pos, Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle, int mask, int iterations)
	{
		//if the direction is zero then we cant evaluate, just move on.
		if( direction.sqrMagnitude < 0.01f ) return direction;

		if(Application.isEditor)
		{
			Debug.DrawLine(m_transform.position, (Vector2)m_transform.position + direction * 10f, Color.blue.WithAlpha(0.4f));
		}
		
		Quaternion rotationLeft = Quaternion.Euler(0f, 0f, rayAngle);
		Quaternion rotationRight = Quaternion.Euler(0f, 0f, -rayAngle);
		
		float distLeft = float.MaxValue;
		float distRight = float.MaxValue;
		
		// Masks without layers 13 and 19 use a plain nearest-hit raycast. Masks with them use
		// damage filtering, but only when avoidance is on or the bot is not aggressive; otherwise
		// both sides stay clear.
		if((mask & (1 << 13)) == 0 &&
		   (mask & (1 << 19)) == 0)
		{
			RaycastHit hit;
			if(Physics.Raycast(pos, rotationLeft * direction, out hit, radiusMax, mask))
			{
				distLeft = hit.distance;
			}
			
			hit.distance = 0.0f;
			if(Physics.Raycast(pos, rotationRight * direction, out hit, radiusMax, mask))
			{
				distRight = hit.distance;
			}
		}
		else if(m_damageAvoidOn || !GetAggressive())
		{
			distLeft = RaycastForDamage(pos, rotationLeft * direction, radiusMax, mask);
			distRight = RaycastForDamage(pos, rotationRight * direction, radiusMax, mask);
		}
		
		// The weight is 1 at radiusMin or closer and falls linearly with distance. For example,
		// radiusMin 1, radiusMax 5 and a hit at 3 give 1 - 0.4 = 0.6; with correctionAngle 30 the
		// direction turns 18 degrees. No hit gives 0.
		float weightLeft = 1.0f - Mathf.Clamp01((distLeft - radiusMin) / (radiusMax));
		float weightRight = 1.0f - Mathf.Clamp01((distRight - radiusMin) / (radiusMax));
		
		// Side timers tick on every call. While one runs, correction keeps to that side and the
		// other side is blocked, so the steering does not flip between left and right.
		m_avoidedTimerRight -= Time.deltaTime;
		m_avoidedTimerLeft -= Time.deltaTime;
		
		bool corrected = false;
		if(weightLeft >= weightRight || m_avoidedTimerLeft > 0.0f)
		{
			if(weightLeft > 0.0f && m_avoidedTimerRight <= 0.0f)
			{
				if(Application.isEditor)
				{
					Debug.DrawLine(pos, pos + (Vector2)(rotationLeft * direction * radiusMax), Color.yellow);
				}
				
				if(m_avoidedTimerLeft <= 0.0f)
				{
					m_avoidedTimerLeft = Random.Range(0.2f, 0.8f);
				}
				
				// An obstacle on the positive-angle side turns the direction the negative way,
				// away from it.
				direction = Quaternion.Euler(0f, 0f, weightLeft * -correctionAngle) * direction;
				corrected = true;
			}
		}
		if(!corrected && (weightRight > weightLeft || m_avoidedTimerRight > 0.0f))
		{
			if(weightRight > 0.0f && m_avoidedTimerLeft <= 0.0f)
			{
				if(Application.isEditor)
				{
					Debug.DrawLine(pos, pos + (Vector2)(rotationRight * direction * radiusMax), Color.yellow);
				}
				
				if(m_avoidedTimerRight <= 0.0f)
				{
					m_avoidedTimerRight = Random.Range(0.2f, 0.8f);
				}
				
				direction = Quaternion.Euler(0f, 0f, weightRight * correctionAngle) * direction;
				corrected = true;
			}
		}
		// When no side corrected, the recursion ends early.
		if(!corrected)
		{
			return direction;
		}
		
		--iterations;
		if(iterations > 0)
		{
			return EvaluateDirectionCollisionInternal(pos, direction, radiusMin, radiusMax, rayAngle, correctionAngle, mask, iterations);
		}
		else
		{
			return direction;
		}
	}

	/// <summary>
	/// Checks whether the target lies within rangeMax degrees of angle and within tangentDistMax
	/// sideways of the line along angle. A rangeMax outside (0, 180), or a tangentDistMax below 0
	/// or above 500, turns off the matching test.
	/// </summary>
	protected bool GetTargetInAngleRange(float angle, float rangeMax, float tangentDistMax)
	{
		if (rangeMax <= 0f || rangeMax >= 180)
		{
			return true; // whole range anyway
		}

		if (Mathf.Abs(Utils.ClampAngle(angle - m_targetAngle, -rangeMax, rangeMax)) >= rangeMax)
		{
			return false;
		}
		
		//tangent dist is disabled
		if(tangentDistMax < 0f || tangentDistMax > 500f)  
		{
			return true;
		}	
		
		// Rotating by -angle lines the x axis up with angle, so y is the sideways distance. For
		// example, with angle 0, a target 3 units above and a limit of 2, the check fails.
		Vector2 toTargetRotated = (Quaternion.Euler(0f, 0f, -angle) * (m_targetPos - (Vector2)m_transform.position));
		if(toTargetRotated.y > tangentDistMax || toTargetRotated.y < -tangentDistMax)
		{
			return false;
		}
		
		return true;
	}

    /// <summary>
    /// Every 0.1 to 0.2 seconds, while m_data is set, recomputes whether a ghost has anything to
    /// pursue: more than three ghost pickups, any spawner or monster statue, a boss bot that should
    /// be inhabited during a boss encounter, fodder that can be spawned or acted on, or a trap that
    /// can be acted on. The checks stop at the first one that is true.
    /// </summary>
    private IEnumerator CoroutineUpdateGhostTarget()
    {
		m_ghostWouldHaveTarget = false;
		while (true) 
        {
			float waitTime = Random.Range(0.1f, 0.2f);
			yield return new WaitForSeconds(waitTime);

			if(m_data != null)
			{
				m_ghostWouldHaveTarget = false;

	            if(!m_ghostWouldHaveTarget)
					m_ghostWouldHaveTarget = SystemBot.GetGhostPickups().Count > 3;
	            if(!m_ghostWouldHaveTarget)
		            m_ghostWouldHaveTarget = SystemBot.GetSpawners() != null && SystemBot.GetSpawners().Length > 0;
	            if(!m_ghostWouldHaveTarget)
		            m_ghostWouldHaveTarget = SystemBot.GetMonsterStatues() != null && SystemBot.GetMonsterStatues().Length > 0;

    	        if(!m_ghostWouldHaveTarget && SystemLevel.GetBossEncounterActive())
    	        {
            		BotBoss[] list = SystemBot.GetBossBots();
					if(list != null)
					{
			            foreach(var bossbot in list)
            			{
			                if(bossbot != null && bossbot.GetShouldInhabit(m_data))
        			        {
								m_ghostWouldHaveTarget = true;
			                    break;
            			    }
            			}
			        }
        		}
 
            	if(!m_ghostWouldHaveTarget)
                	m_ghostWouldHaveTarget = m_data.CanSpawnFodder();

				if(!m_ghostWouldHaveTarget)
				{
					var fodders = SystemBot.GetFodders();
					if(fodders != null)
						m_ghostWouldHaveTarget = fodders.Exists(fodder => { return fodder != null && fodder.GetCanAction(m_data, false); } );
				}

				if(!m_ghostWouldHaveTarget && SystemBot.GetTraps() != null && System.Array.Exists(SystemBot.GetTraps(), 
							trap => {  return trap != null && trap.GetTrap().GetCanAction(m_data, false); } ))
				{
					m_ghostWouldHaveTarget = true;
				}
			}
        }
    }
}
