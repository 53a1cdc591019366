/*
 * Drives a Rigidbody character's planar velocity from player input, an AI or a fixed override,
 * plus animation-timed lunges and knockback. Each FixedUpdate reads the body's velocity and adds
 * the impulse queued since the last step. It then calls UpdateDirection to pick the input, the
 * modifier-adjusted rates and the facing, flipping the x scale to match. Next it accelerates,
 * applies friction minus the shares that sustain animation and knockback speed, keeps a dead
 * player's ghost on screen, slides along walls and writes the velocity back. Animation events and
 * Push only queue impulse or set flags for the next step.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
	/// <summary>
	/// Input at or below this length counts as none: it neither moves nor turns the character.
	/// </summary>
	private static readonly float			MOVE_THRESHOLD						                = 0.05f;
	/// <summary>
	/// FLIP_ANGLE and NO_FLIP_ANGLE form a 2-degree band around straight up and down. The sprite
	/// mirrors to face left only past ±91 degrees and turns back only inside ±89, so facing near
	/// vertical doesn't flip it every step.
	/// </summary>
	private static readonly float			FLIP_ANGLE							                = 91.0f;
	private static readonly float			NO_FLIP_ANGLE						                = 89.0f;
	/// <summary>
	/// Knockback stick-cancel tuning for UpdateDirection. The TIME and MAG pairs go to
	/// Utils.Interpolate with the push magnitude, and the clamped result is the leading fraction of
	/// the push during which opposing stick input gets up to 0.8 of the push direction added back.
	/// ANGLEPOWER of 1 keeps that share linear in the cosine.
	/// </summary>
	private static readonly float			KNOCKBACK_STICK_CANCEL_ANGLEPOWER	                = 1.0f;
	private static readonly float			KNOCKBACK_STICK_CANCEL_MAX			                = 0.8f;
	private static readonly float			KNOCKBACK_STICK_CANCEL_MAG_MIN		                = 0.0f;
	private static readonly float			KNOCKBACK_STICK_CANCEL_MAG_MAX		                = 100.0f;
	private static readonly float			KNOCKBACK_STICK_CANCEL_TIME_MIN		                = 0.2f;
	private static readonly float			KNOCKBACK_STICK_CANCEL_TIME_MAX		                = 0.6f;
	/// <summary>
	/// Ghost viewport tuning for ConstrainVelocityToViewport. HORIZ, TOP and BOTTOM mark the band
	/// the ghost is pushed back into: x from 0.05 to 0.95 and y from 0.09 to 0.82. CONSTRAINT_SPEED
	/// is the return speed per viewport unit beyond that band.
	/// </summary>
	private static readonly float			GHOST_DAMPENING						                = 10.0f;
	private static readonly float			GHOST_CONSTRAINT_SPEED				                = 1500.0f;
	public static readonly float			GHOST_CONSTRAINT_HORIZ				                = 0.95f;
	public static readonly float			GHOST_CONSTRAINT_TOP				                = 0.82f;
	public static readonly float			GHOST_CONSTRAINT_BOTTOM				                = 0.91f;
	
	// Exposed variables
	[SerializeField] private float			m_acceleration						                = 2000.0f;
	/// <summary>
	/// Used instead of m_acceleration in proportion to how directly input opposes the current
	/// velocity. Unlike the other rates it gets no modifier and no per-step cap.
	/// </summary>
	[SerializeField] private float			m_accelerationReverse				                = 2000.0f;
	[SerializeField] private float			m_deceleration						                = 2000.0f;
	/// <summary>
	/// Friction across the facing direction; friction along it comes from the acceleration or
	/// deceleration rate.
	/// </summary>
	[SerializeField] private float			m_friction							                = 2000.0f;
	[SerializeField] private float			m_speedMax							                = 110.0f;
	/// <summary>
	/// Projected distance along the facing, scaled by current speed over max speed; see
	/// GetBotLeadingOffset.
	/// </summary>
	[SerializeField][Tooltip("When bot is moving, it's position to the bots will be projected infront this much (for dash attack guys like the rat)")]
	private float							m_botLeadingDist					                = 0.0f;
	/// <summary>
	/// When false the x scale is never flipped, though the near-vertical angle nudges in
	/// UpdateDirection still apply.
	/// </summary>
	[SerializeField] private bool			m_allowFlip							                = true;
	
	// Private variables
	private PlayerData						m_playerData;
	/// <summary>
	/// Working velocity for one fixed step. It is reassigned from the body at the start of each
	/// FixedUpdate, changed, then written back.
	/// </summary>
	private Vector2							m_velocity							                = Vector2.zero;
	/// <summary>
	/// Velocity changes queued by animation events, pushes and AddImpulse. FixedUpdate adds them
	/// once and then clears them.
	/// </summary>
	private Vector2							m_impulse							                = Vector2.zero;
	/// <summary>
	/// Facing as a vector, with m_faceAngle holding its atan2 angle in degrees (right is 0, up is
	/// 90); every setter updates both together.
	/// </summary>
	private Vector2							m_faceDirection						                = Vector2.right;
	private float							m_faceAngle							                = 0.0f;
	private float							m_inputAngle						                = 0.0f;
	private bool							m_isMoving							                = false;
	private bool							m_hasInput							                = false;
	private float							m_dampening							                = 0.0f;
	private Vector2							m_pushVelocity						                = Vector2.zero;
	/// <summary>
	/// Animation input multiplier, where negative means off. UpdateDirection applies it from 0
	/// upward, while GetInputMultiplier reports 1 unless it is above 0.
	/// </summary>
	private float							m_inputMultiplier					                = -1.0f;
	/// <summary>
	/// Forward speed the current animation move holds. FixedUpdate removes this much from forward
	/// friction, and a new move adds impulse only when its speed exceeds it.
	/// </summary>
	private float							m_animTagVelocity					                = 0.0f;
	/// <summary>
	/// m_pushMag is the impulse a Push actually added and can be zero or negative. m_pushTime is
	/// the push duration and m_pushTimer the time left.
	/// </summary>
	private float							m_pushMag							                = 0.0f;
	private float							m_pushTimer							                = 0.0f;
	private float							m_pushTime							                = 0.0f;
	/// <summary>
	/// Multiplies the max speed when above 0; -1 means off.
	/// </summary>
	private float							m_speedMultiplier					                = -1.0f;
	/// <summary>
	/// Set by AnimMoveStick so that both the lunge impulse and its friction cancel scale with
	/// forward stick input.
	/// </summary>
	private bool							m_animMoveStickMove					                = false;
	private bool							m_animMoveEnabled					                = true;
	/// <summary>
	/// Range that CalcAnimMoveStickMultiplier maps forward input onto; with both at 1, stick input
	/// changes nothing.
	/// </summary>
	private float							m_animMoveInputRatioMin				                = 1.0f;
	private float							m_animMoveInputRatioMax				                = 1.0f;
	/// <summary>
	/// While a multiplier is active, free mode scales input in any direction instead of keeping
	/// only its forward part.
	/// </summary>
	private bool							m_animMoveFree						                = false;
	/// <summary>
	/// Freezes the facing that is reported and used for animation moves at m_animMoveFreeDirection,
	/// and stops sprite flipping.
	/// </summary>
	private bool							m_animMoveLockFacing				                = false;
	private Vector2							m_animMoveFreeDirection				                = Vector2.zero;
	/// <summary>
	/// Input along the facing, taken before InputOff sources zero the input, so stick-scaled lunges
	/// still see the stick.
	/// </summary>
	private float							m_forwardInput						                = 0.0f;
	private Rigidbody						m_body								                = null;
	/// <summary>
	/// AI input is used only while this is set, m_playerAI exists and no override is active;
	/// inhabiting the body clears it.
	/// </summary>
	private bool							m_ai								                = false;
	private PlayerAI						m_playerAI							                = null;
	/// <summary>
	/// Per-step rates after modifiers, the speed multiplier and the one-step cap. On steps where no
	/// input source applies, they start from the last step's values.
	/// </summary>
	private float							m_accelerationFinal					                = 0.0f;
	private float							m_decelerationFinal					                = 0.0f;
	private float							m_speedMaxFinal						                = 0.0f;
	private float							m_frictionFinal						                = 0.0f;
	/// <summary>
	/// Speed written to the body in the last fixed step.
	/// </summary>
	private float							m_speedCached						                = 0.0f;
	/// <summary>
	/// Named sources that block movement; any entry zeroes input and stops turning from input.
	/// </summary>
	private TimedList<string>				m_dontMoveList						                = new TimedList<string>();
	private Vector2							m_inputOverride						                = Vector2.zero;
	private bool							m_inputOverrideEnabled				                = false;
	/// <summary>
	/// One-shot bias toward the direction a room was entered from, cleared after the next
	/// UpdateDirection.
	/// </summary>
	private Vector2							m_enterRoomDirection				                = Vector2.zero;
	
	// Functions
	public void								Stop()
	{
		// Queued m_impulse is kept, so it still applies on the next fixed step.
		m_velocity					                                                    = Vector2.zero;
		if(m_body != null)
		{
			m_body.velocity			                                                    = Vector2.zero;
		}
	}
	
	/// <summary>
	/// The override outranks AI and player input, and it uses the unmodified base rates while
	/// enabled.
	/// </summary>
	public void								SetInputOverride(Vector2 value)
	{
		m_inputOverride				                                                    = value;
		m_inputOverrideEnabled		                                                    = true;
	}
	
	public void								ResetInputOverride()
	{
		m_inputOverrideEnabled		                                                    = false;
	}
	
	public void								AnimInputOff()
	{
		InputOff("anim");
	}
	
	public void								AnimInputOn()
	{
		InputOn("anim");
	}
	
	public void								AnimInputOff(float overTime)
	{
		InputOff("anim");
	}
	
	public void								AnimInputOn(float overTime)
	{
		InputOn("anim");
	}
	
	/// <summary>
	/// Outside free mode, input shrinks to its forward share times the multiplier and facing stops
	/// following input. For example, facing (1,0) with input (0.6,0.8) and multiplier 0.5 gives
	/// input (0.3,0), and backward input gives none.
	/// </summary>
	public void								AnimInputMultiply(float multiplier)
	{
		m_inputMultiplier			                                                    = multiplier;
	}
	
	/// <summary>
	/// Free mode with facing frozen at the current direction, so the character can drift while
	/// still facing and lunging the same way.
	/// </summary>
	public void								AnimInputMultiplyFree(float multiplier)
	{
		m_inputMultiplier			                                                    = multiplier;
		m_animMoveFree				                                                    = true;
		m_animMoveLockFacing		                                                    = true;
		m_animMoveFreeDirection		                                                    = m_faceDirection;
	}
	
	/// <summary>
	/// Free mode with facing left unlocked, so input still turns the character.
	/// </summary>
	public void								AnimInputMultiplyFreeFace(float multiplier)
	{
		m_inputMultiplier			                                                    = multiplier;
		m_animMoveFree				                                                    = true;
	}
	
	/// <summary>
	/// Returns to normal input; -1 is the off value tested in UpdateDirection.
	/// </summary>
	public void								AnimInputMultiplyStop()
	{
		m_inputMultiplier			                                                    = -1.0f;
		m_animMoveFree				                                                    = false;
		m_animMoveLockFacing		                                                    = false;
	}
	
	/// <summary>
	/// Adds the full modified speed as impulse along the facing, or along the frozen free
	/// direction, but only when it exceeds the speed of the move already running. Where modifiers
	/// leave speed unchanged, AnimMove(100) from rest adds 100, a repeat adds nothing, and
	/// AnimMoveStop lets the next call add again.
	/// </summary>
	public void								AnimMove(float speed)
	{
		// Turned off by SetAnimMoveEnabled(false), which StopOnAttackContact calls.
		if(!m_animMoveEnabled)
		{
			return;
		}
		
		if(m_playerData != null)
		{
			speed					                                                    = m_playerData.GameData.Modify(PlayerModifier.eType.AttackMovement, speed);
		}
		
		if(speed > m_animTagVelocity)
		{
			Vector2	direction		                                                    = m_animMoveLockFacing ? m_animMoveFreeDirection : m_faceDirection;
			float	speedFinal		                                                    = m_playerData != null ? m_playerData.GameData.Modify(PlayerModifier.eType.AttackMovement, speed) : speed;
			m_impulse				                                                   += direction * speedFinal;
		}
		
		m_animTagVelocity			                                                    = speed;
		// A plain move ends stick scaling, so the friction cancel goes back to the full tag speed.
		m_animMoveStickMove			                                                    = false;
	}
	
	/// <summary>
	/// Like AnimMove, but the impulse is scaled by CalcAnimMoveStickMultiplier. Stick mode stays
	/// on, so FixedUpdate scales the sustained speed the same way.
	/// </summary>
	public void								AnimMoveStick(float speed)
	{
		if(!m_animMoveEnabled)
		{
			return;
		}
		
		m_animMoveStickMove			                                                    = true;
		
		if(m_playerData != null)
		{
			speed					                                                    = m_playerData.GameData.Modify(PlayerModifier.eType.AttackMovement, speed);
		}
		
		if(speed > m_animTagVelocity)
		{
			Vector2	direction		                                                    = m_animMoveLockFacing ? m_animMoveFreeDirection : m_faceDirection;
			float	speedFinal		                                                    = m_playerData != null ? m_playerData.GameData.Modify(PlayerModifier.eType.AttackMovement, speed) : speed;
			m_impulse				                                                   += direction * speedFinal * CalcAnimMoveStickMultiplier();
		}
		
		m_animTagVelocity			                                                    = speed;
	}
	
	/// <summary>
	/// Strips backward parts, against the facing, from the queued impulse, and cancels backward
	/// velocity from the last step with an opposing impulse. For example, facing (1,0) and velocity
	/// (-30,5) queue +30 on x. Clearing the push timer also ends knockback's friction cancel.
	/// </summary>
	public void								AnimCancelKnockback()
	{
		if(Vector2.Dot(m_impulse, m_faceDirection) < 0.0f)
		{
			m_impulse				                                                   -= m_faceDirection * Vector2.Dot(m_faceDirection, m_impulse);
		}
		if(Vector2.Dot(m_velocity, m_faceDirection) < 0.0f)
		{
			m_impulse				                                                   -= m_faceDirection * Vector2.Dot(m_faceDirection, m_velocity);
		}
		
		m_pushTimer					                                                    = 0.0f;
	}
	
	/// <summary>
	/// Rays start half a unit either side of the facing line and are cast along the velocity as far
	/// as it travels in one step, with the second ray 2 units further. Each hit removes the
	/// velocity's component along the hit normal, so the body slides along the surface. A second
	/// pass runs after any hit, since the slid velocity may meet another surface.
	/// </summary>
	private void							VelocityRaycastCheck()
	{
		// Skipped for dead characters and for those without player data.
		if(m_playerData == null || !m_playerData.IsAlive)
		{
			return;
		}
		float mag = m_velocity.magnitude * Time.fixedDeltaTime;
		RaycastHit hit								          = new RaycastHit();
		Vector3 tangent								          = Utils.GetVector2Tangent(m_faceDirection) * 0.5f;
		bool doAnotherPass							          = true;
		for (int i = 0; i < 2 && doAnotherPass; i++)
		{
			doAnotherPass							          = false;
			if (Physics.Raycast(transform.position + tangent, m_velocity, out hit, mag, Constants.COL_MASK_WALLS | 16))
			{
				doAnotherPass						          = true;
				m_velocity							         -= (Vector2)hit.normal * Vector2.Dot(m_velocity, (Vector2)hit.normal);
			}
			if (Physics.Raycast(transform.position - tangent, m_velocity, out hit, mag + 2.0f, Constants.COL_MASK_WALLS | 16))
			{				
				doAnotherPass						          = true;
				m_velocity							         -= (Vector2)hit.normal * Vector2.Dot(m_velocity, (Vector2)hit.normal);
			}
		}
	}
	
	/// <summary>
	/// Ends the current animation move, so friction no longer holds its speed and the next move
	/// adds impulse again.
	/// </summary>
	public void								AnimMoveStop()
	{
		m_animTagVelocity			                                                    = 0.0f;
		m_animMoveStickMove			                                                    = false;
	}
	
	/// <summary>
	/// dir is stored as given, and the angle is atan2 in degrees; for example, (0,1) gives 90.
	/// </summary>
	public void								SetDirection(Vector2 dir)
	{
		m_faceDirection				                                                    = dir;
		m_faceAngle					                                                    = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
	}
	
	public void								InputOff(string source)
	{
		m_dontMoveList.Add(source);
	}
	
	/// <summary>
	/// Timed variant; the list is ticked from Update.
	/// </summary>
	public void								InputOff(string source, float time)
	{
		m_dontMoveList.Add(source, time);
	}
	
	/// <summary>
	/// Removes only this source; any other source still blocks.
	/// </summary>
	public void								InputOn(string source)
	{
		m_dontMoveList.Remove(source);
	}

	/// <summary>
	/// Ignored while the component is disabled or animation moves are off, unlike AddImpulse.
	/// </summary>
	public void 							AddImpulseForwards(float amount)
	{
		if(!enabled)
		{
			return;
		}
		
		if(!m_animMoveEnabled)
		{
			return;
		}
		
		m_impulse += m_faceDirection * amount;
	}
	
	public void								AddImpulse(Vector2 impulse)
	{
		m_impulse					                                                   += impulse;
	}
	
	/// <summary>
	/// Adds only the part of the push the character isn't already moving with. The magnitude drops
	/// by the current velocity plus queued impulse along the push direction, but never rises above
	/// the push itself. Push (200,0) gives 150 when moving (50,0), 200 when moving (-50,0) and
	/// nothing when moving (300,0). The timer is set either way, and with no impulse m_pushVelocity
	/// keeps the previous push.
	/// </summary>
	public void								Push(Vector2 pushVelocity, float time)
	{
		if(!enabled)
		{
			return;
		}
		
		float impulseMag			                                                    = Utils.NormalizeMag(ref pushVelocity);
		impulseMag					                                                    = Mathf.Min(impulseMag - Vector2.Dot(pushVelocity, m_velocity + m_impulse), impulseMag);
		if(impulseMag > 0.0f)
		{
			m_pushVelocity			                                                    = pushVelocity * impulseMag;
			m_impulse				                                                   += m_pushVelocity;
		}
		m_pushMag					                                                    = impulseMag;
		m_pushTime					                                                    = time;
		m_pushTimer					                                                    = time;
	}
	
	public bool								GetIsMoving()
	{
		return m_isMoving;
	}
	
	public bool								GetHasInput()
	{
		return m_hasInput;
	}
	
	public float							GetSpeedMax()
	{
		return m_speedMax;
	}
	
	/// <summary>
	/// Includes impulse queued for the next fixed step.
	/// </summary>
	public Vector2							GetVelocity()
	{
		return m_velocity + m_impulse;
	}
	
	public float							GetInputMultiplier()
	{
		return m_inputMultiplier > 0.0f ? m_inputMultiplier : 1.0f;
	}
	
	/// <summary>
	/// Scales the leading distance by speed over max speed, clamped to 0..1; distance 20 at speed
	/// 55 of 110 gives 10 along the facing. Returns zero when no distance is set or max speed isn't
	/// positive.
	/// </summary>
	public Vector2							GetBotLeadingOffset()
	{
		if(m_botLeadingDist == 0.0f || m_speedMaxFinal <= 0.0f)
		{
			return Vector2.zero;
		}
		return m_faceDirection * (m_botLeadingDist * Mathf.Clamp01(m_speedCached / m_speedMaxFinal));
	}
	
	public void								SetSpeedMultiplier(float multiplier)
	{
		m_speedMultiplier			                                                    = multiplier;
	}
	
	public void								ResetSpeedMultiplier()
	{
		m_speedMultiplier			                                                    = -1.0f;
	}
	
	public void								InitAsPlayer(PlayerData playerData)
	{
		m_playerData				                                                    = playerData;
	}
	
	public void								InitAsAI(PlayerAI playerAI)
	{
		m_ai						                                                    = true;
		m_playerAI					                                                    = playerAI;
		if(m_playerAI != null)
		{
			// The AI gets the base m_speedMax, before any modifiers or the speed multiplier.
			m_playerAI.SetMaxSpeed(m_speedMax);
		}
	}
	
	/// <summary>
	/// A player taking over an AI-driven body; player input replaces the AI until OnUninhabitAI.
	/// </summary>
	public void								OnInhabitAI(PlayerData playerData)
	{
		m_playerData				                                                    = playerData;
		m_ai						                                                    = false;
	}
	
	/// <summary>
	/// AI control resumes only if InitAsAI supplied an AI. Player data is dropped either way, so
	/// its input and modifiers stop applying.
	/// </summary>
	public void								OnUninhabitAI()
	{
		if(m_playerAI != null)
		{
			m_ai					                                                    = true;
		}
		m_playerData								            = null;
	}

	public float							GetFaceAngle()
	{
		return m_faceAngle;
	}
	
	public Vector2							GetFaceDirection()
	{
		// Returns the frozen free direction while an animation has locked facing.
		return m_animMoveLockFacing ? m_animMoveFreeDirection : m_faceDirection;
	}
	
	public Quaternion						GetFaceRotation()
	{
		return Utils.GetDirectionRotation(GetFaceDirection());
	}
	
	public Quaternion						GetFaceRotationNoFlip()
	{
		Vector3 direction = GetFaceDirection();
		// When the sprite is mirrored by a negative x scale, the direction is turned 180 degrees
		// so the rotation offsets the mirror.
		if(transform.localScale.x < 0.0f)
		{
			direction.x = -direction.x;
			direction.y = -direction.y;
		}
		return Utils.GetDirectionRotation((Vector2)direction);
	}
	
	public float							GetInputAngle()
	{
		return m_inputAngle;
	}

	/// <summary>
	/// Runs UpdateDirection with the skip flag, so InputOff sources and the animation multiplier
	/// are ignored and facing can snap to current input at once. It also recomputes the rates and
	/// uses up any room-entry bias.
	/// </summary>
	public void								ForceRotationUpdate()
	{
		Vector2 input = Vector2.zero, inputDirection = Vector2.zero;
		float inputMagnitude = 0.0f;
		UpdateDirection(ref input, ref inputDirection, ref inputMagnitude, true);
	}
	
	public void								SetAnimMoveEnabled(bool enabled)
	{
		m_animMoveEnabled			                                                    = enabled;
		// Disabling also ends the current animation move, so its speed is no longer held.
		if(!enabled)
		{
			AnimMoveStop(); 
		}
	}
	
	public void								SetAnimMoveInputRatios(float min, float max)
	{
		m_animMoveInputRatioMin		                                                    = min;
		m_animMoveInputRatioMax		                                                    = max;
	}
	
	/// <summary>
	/// Takes the animation move's forward speed, scaled as for stick moves, off m_velocity, and
	/// disables further animation moves until they are re-enabled.
	/// </summary>
	public void								StopOnAttackContact()
	{
		m_velocity					                                                   -= m_faceDirection * m_animTagVelocity * CalcAnimMoveStickMultiplier();
		SetAnimMoveEnabled(false);
	}
	
	// MonoBehaviour
	void 									Start()
	{
		// FixedUpdate uses m_body without a null check, so this object needs a Rigidbody.
		m_body						                                                    = GetComponent<Rigidbody>();
		
		// Default the modifier values
		m_accelerationFinal			                                                    = m_acceleration;
		// Sets defaults so reads such as GetBotLeadingOffset work before the first fixed step.
		m_decelerationFinal			                                                    = m_deceleration;
		m_speedMaxFinal				                                                    = m_speedMax;
		m_frictionFinal				                                                    = m_friction;
	}
	
	/// <summary>
	/// Picks this step's input and rates, writes the input direction and length to the ref
	/// arguments, and updates facing and sprite flip. The skip flag, passed true only by
	/// ForceRotationUpdate, bypasses the animation multiplier and InputOff sources.
	/// </summary>
	private void							UpdateDirection(ref Vector2 input, ref Vector2 inputDirection, ref float inputMagnitude, bool skipTagStuffForAFrame)
	{
		// Get our desired move direction 
		if(m_inputOverrideEnabled)
		{
			// Sources are tried in order: override, then AI, then player data. With none, input
			// stays as passed in.
			input						                                                = m_inputOverride;
			m_accelerationFinal			                                                = m_acceleration;
			m_decelerationFinal			                                                = m_deceleration;
			m_frictionFinal				                                                = m_friction;
			m_speedMaxFinal				                                                = m_speedMax;
		}
		else if(m_ai && m_playerAI != null)
		{
			input						                                                = m_playerAI.GetFaceDirection() * m_playerAI.GetMoveRatio();
			// The AI's facing is copied directly only in free multiplier mode or on a forced
			// update; otherwise facing follows input as for any other source.
			if((m_inputMultiplier > 0.0f && m_animMoveFree) || skipTagStuffForAFrame)
			{
				m_faceDirection			                                                = m_playerAI.GetFaceDirection();
				m_faceAngle				                                                = Mathf.Atan2(m_faceDirection.y, m_faceDirection.x) * Mathf.Rad2Deg;
			}
			
			m_accelerationFinal			                                                = m_acceleration;
			m_decelerationFinal			                                                = m_deceleration;
			m_frictionFinal				                                                = m_friction;
			m_speedMaxFinal				                                                = m_speedMax;
		}
		else if(m_playerData != null)
		{
			input						                                                = m_playerData.GetInputMove();
			
			if(m_playerData.IsHero)
			{
				m_accelerationFinal		                                                = m_playerData.GameData.Modify(PlayerModifier.eType.HeroAccel, m_acceleration);
				m_decelerationFinal		                                                = m_playerData.GameData.Modify(PlayerModifier.eType.HeroDecel, m_deceleration);
				// Friction uses the deceleration modifier, for heroes here and for monsters below.
				m_frictionFinal			                                                = m_playerData.GameData.Modify(PlayerModifier.eType.HeroDecel, m_friction);
				m_speedMaxFinal			                                                = m_playerData.GameData.Modify(PlayerModifier.eType.HeroSpeed, m_speedMax);
			}
			else if(m_playerData.IsAlive)
			{
				m_accelerationFinal		                                                = m_playerData.GameData.Modify(PlayerModifier.eType.MonsterAccel, m_acceleration);
				m_decelerationFinal		                                                = m_playerData.GameData.Modify(PlayerModifier.eType.MonsterDecel, m_deceleration);
				m_frictionFinal			                                                = m_playerData.GameData.Modify(PlayerModifier.eType.MonsterDecel, m_friction);
				m_speedMaxFinal			                                                = m_playerData.GameData.Modify(PlayerModifier.eType.MonsterSpeed, m_speedMax);
			}
			else
			{
				// A non-hero that isn't alive moves on base rates.
				m_accelerationFinal		                                                = m_acceleration;
				m_decelerationFinal		                                                = m_deceleration;
				m_frictionFinal			                                                = m_friction;
				m_speedMaxFinal			                                                = m_speedMax;
			}
		}
		
		// Applied after modifiers, so it scales the modified max speed.
		if(m_speedMultiplier > 0.0f)
		{
			m_speedMaxFinal				                                                *= m_speedMultiplier;
		}
		
		// If we have just entered a room in a certain direction, bias the input towards that direction for one update
		if(m_enterRoomDirection != Vector2.zero)
		{
			// If input's dot product with the entry direction is under 0.5, the shortfall times
			// that direction is added and the result normalized. Input (0,1) with direction (1,0)
			// becomes about (0.45,0.89), and no input becomes full movement along the entry
			// direction.
			float dot								                                    = Vector2.Dot(input, m_enterRoomDirection);
			if(dot < 0.5f)
			{
				input								                                   += m_enterRoomDirection * (0.5f - dot);
				input.Normalize();
			}
			m_enterRoomDirection					                                    = Vector2.zero;
		}
		
		// Never ever exceed max speed in a single frame 
		float maximum								                                    = m_speedMaxFinal / Time.fixedDeltaTime;
		// Caps each rate so one step's change is at most the max speed; max 110 at a 0.02 step
		// gives a cap of 5500.
		m_accelerationFinal			                                                    = Mathf.Min(m_accelerationFinal, maximum);
		m_decelerationFinal			                                                    = Mathf.Min(m_decelerationFinal, maximum);
		m_frictionFinal				                                                    = Mathf.Min(m_frictionFinal, maximum);
		
		// Set the input direction for the caller
		inputDirection				                                                    = input;
		// The unit direction goes to inputDirection and the length to inputMagnitude.
		inputMagnitude				                                                    = Utils.NormalizeMag(ref inputDirection);
		
		// Clamp the input to unit length
		if(inputMagnitude > 1.0f)
		{
			input					                                                    = inputDirection;
			inputMagnitude			                                                    = 1.0f;
		}
		
		// Actual move ratio is zero if below threshold
		m_hasInput					                                                    = inputMagnitude > MOVE_THRESHOLD;
		if(m_hasInput)
		{
			// Keeps the angle of the last real input when there is none.
			m_inputAngle			                                                    = Mathf.Atan2(input.y, input.x) * Mathf.Rad2Deg;
		}
		else
		{
			input					                                                    = Vector2.zero;
			inputMagnitude			                                                    = 0.0f;
			// Falls back to the facing so callers always get a usable direction.
			inputDirection			                                                    = m_faceDirection;
		}
		
		// Separate copy used to decide the facing direction
		float faceOverrideMagnitude	                                                    = inputMagnitude;
		Vector2	faceOverrideDirection								                    = inputDirection;
		if(m_inputMultiplier >= 0.0f && !skipTagStuffForAFrame)
		{
			if(!m_animMoveFree)
			{
				input					                                                = m_faceDirection * Mathf.Max(0.0f, Vector2.Dot(input, m_faceDirection) * m_inputMultiplier);
				faceOverrideMagnitude	                                                = 0.0f;
				faceOverrideDirection	                                                = m_faceDirection;
			}
			else
			{
				// Free mode keeps input's direction and scales only its length, and facing still
				// follows the raw input through the override copy.
				input					                                                = input * m_inputMultiplier;
			}
			inputDirection				                                                = input;
			inputMagnitude				                                                = Utils.NormalizeMag(ref inputDirection);
		}
		
		// Cancel out the player's knockback input for stuns/pushes
		if(m_pushTimer > 0.0f)
		{	
			// The clamped result is the leading fraction of the push in which the cancel applies;
			// m_pushTimer counts down from m_pushTime.
			float time					                                                = Utils.Interpolate(KNOCKBACK_STICK_CANCEL_TIME_MIN, KNOCKBACK_STICK_CANCEL_TIME_MAX, KNOCKBACK_STICK_CANCEL_MAG_MIN, KNOCKBACK_STICK_CANCEL_MAG_MAX, m_pushMag);
			if(m_pushTimer > m_pushTime - m_pushTime * Mathf.Clamp01(time))
			{
				Vector2 impulseDirection	                                            = m_pushVelocity.normalized;
				// Only input opposing the push counts. Push direction (1,0) with input (-1,0)
				// gives 1 and input becomes (-0.2,0), while sideways input is unchanged.
				// inputMagnitude and inputDirection keep their earlier values.
				float cosAngle				                                            = Mathf.Clamp01(-Vector2.Dot(impulseDirection, input));
				if(cosAngle > 0.0f)
				{
					input					                                            = input + impulseDirection * (Mathf.Pow(cosAngle, KNOCKBACK_STICK_CANCEL_ANGLEPOWER) * KNOCKBACK_STICK_CANCEL_MAX);
				}
			}
		}
		
		m_forwardInput				                                                    = Vector2.Dot(input, m_faceDirection);
		
		// Any blocking source stops movement input and turning for this step.
		if(!m_dontMoveList.Empty() && !skipTagStuffForAFrame)
		{
			input					                                                    = Vector2.zero;
			inputMagnitude			                                                    = 0.0f;
			inputDirection			                                                    = m_faceDirection;
			faceOverrideMagnitude	                                                    = 0.0f;
			faceOverrideDirection	                                                    = m_faceDirection;
		}
		
		// Only update face direction if we have real input
		if(faceOverrideMagnitude > MOVE_THRESHOLD)
		{
			m_faceDirection			                                                    = faceOverrideDirection;
			m_faceAngle				                                                    = Mathf.Atan2(faceOverrideDirection.y, faceOverrideDirection.x) * Mathf.Rad2Deg;
		}
		
		// Flip animation if allowed
		if(m_allowFlip && !m_animMoveLockFacing)
		{
			// For example, facing 120 degrees with a positive scale flips to negative, and at 90.5
			// degrees it stays negative until the angle is under 89.
			bool flip				                                                    = (m_faceAngle < NO_FLIP_ANGLE && m_faceAngle > -NO_FLIP_ANGLE && transform.localScale.x < 0.0f)
														                               || ((m_faceAngle > FLIP_ANGLE || m_faceAngle < -FLIP_ANGLE) && transform.localScale.x > 0.0f);
			if(flip)
			{
				transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
			}
		}
		
		// Make sure that our angles are always sensible
		if(transform.localScale.x > 0.0f)
		{
			// Angles inside the flip band are pushed to the side the sprite faces: 90 to 91
			// degrees becomes 89.999 here, and with a negative scale 89 to 90 becomes 90.001. The
			// facing vector is rebuilt from the angle.
			if(m_faceAngle >= 90.0f && m_faceAngle <= FLIP_ANGLE)
			{
				m_faceAngle				                                                = 90.0f - 0.001f;
				m_faceDirection			                                                = Quaternion.Euler(0.0f, 0.0f, m_faceAngle) * Vector2.right;
			}
			else if(m_faceAngle <= -90.0f && m_faceAngle >= -FLIP_ANGLE)
			{
				m_faceAngle				                                                = -90.0f + 0.001f;
				m_faceDirection			                                                = Quaternion.Euler(0.0f, 0.0f, m_faceAngle) * Vector2.right;
			}
		}
		else if(transform.localScale.x < 0.0f)
		{
			if(m_faceAngle <= 90.0f && m_faceAngle >= NO_FLIP_ANGLE)
			{
				m_faceAngle				                                                = 90.0f + 0.001f;
				m_faceDirection			                                                = Quaternion.Euler(0.0f, 0.0f, m_faceAngle) * Vector2.right;
			}
			else if(m_faceAngle >= -90.0f && m_faceAngle <= -NO_FLIP_ANGLE)
			{
				m_faceAngle				                                                = -90.0f - 0.001f;
				m_faceDirection			                                                = Quaternion.Euler(0.0f, 0.0f, m_faceAngle) * Vector2.right;
			}
		}
	}
	
	void Update()
	{
		// Ticks the blocking list once per frame; timed InputOff entries rely on this.
		m_dontMoveList.Update();
	}
	
	void FixedUpdate()
	{
		// Cache the current velocity
		m_velocity					                                                    = m_body.velocity;
		
		// Add any external impulse given to the actor
		m_velocity					                                                   += m_impulse;
		// Cleared after use, so each queued impulse applies once.
		m_impulse					                                                    = Vector2.zero;
		
		// Generate the update's input vector based on player data
		Vector2 input				                                                    = Vector2.zero;
		float inputMagnitude		                                                    = 0.0f;
		Vector2 inputDirection		                                                    = Vector2.zero;
		UpdateDirection(ref input, ref inputDirection, ref inputMagnitude, false);
		
		// Update movement variables on top of what we always have for AI
		m_isMoving					                                                    = inputMagnitude > MOVE_THRESHOLD;
		// Forward friction per unit of speed per second: acceleration over max speed while
		// accelerating, deceleration over max speed otherwise.
		m_dampening					                                                    = 0.0f;
		
		float forwardVelocity		                                                    = Vector2.Dot(m_velocity, m_faceDirection);
		Vector2 tangent				                                                    = Utils.GetVector2Tangent(m_faceDirection);
		float lateralVelocity		                                                    = Vector2.Dot(m_velocity, tangent);
		// During an animation move, input accelerates only while forward speed is at or below
		// input length times max speed, so it can't stack on a faster lunge.
		if(inputMagnitude > 0.0f && (m_animTagVelocity == 0.0f || forwardVelocity <= inputMagnitude * m_speedMaxFinal))
		{
			Vector2 velocityNormalized	                                                = m_velocity.normalized;
			// Share of input opposing the current velocity: 1 for a straight reversal and 0 for
			// sideways or forward. It blends in m_accelerationReverse.
			float reverse			                                                    = Mathf.Max(0.0f, Vector2.Dot(-velocityNormalized, input));
			m_velocity				                                                   += input * (m_accelerationFinal * (1.0f - reverse) + m_accelerationReverse * reverse) * Time.fixedDeltaTime;
			// With this dampening, forward friction balances acceleration exactly at input length
			// times max speed. With acceleration 2000, max 110 and full input, each gives 40 per
			// 0.02 step at speed 110.
			m_dampening				                                                    = m_accelerationFinal / m_speedMaxFinal;
		}
		else
		{
			m_dampening				                                                    = m_decelerationFinal / m_speedMaxFinal;
		}
		
		// Friction
		Vector2 friction			                                                    = forwardVelocity * m_faceDirection * m_dampening * Time.fixedDeltaTime;
		// Sideways drift decays at m_frictionFinal over max speed per second, independent of
		// input.
		friction				                                                   += lateralVelocity * tangent * (m_frictionFinal / m_speedMaxFinal) * Time.fixedDeltaTime;
		
		// Cancel out animation impulse
		{
			float inputMultiplier	                                                    = 1.0f;
			if(m_animMoveStickMove)
			{
				float multiplierRange								                    = m_animMoveInputRatioMax - m_animMoveInputRatioMin;
				// Same mapping as CalcAnimMoveStickMultiplier.
				inputMultiplier 									                    = m_animMoveInputRatioMin + m_forwardInput * multiplierRange;
			}
			Vector2 faceDirection	                                                    = m_animMoveLockFacing ? m_animMoveFreeDirection : m_faceDirection;
			// Subtracting the tag speed's share makes friction zero at that forward speed, so the
			// lunge speed holds until AnimMoveStop. With stick ratios 0.5 and 1 and forward input
			// 0.5, 75 percent is held.
			friction							                                       -= m_animTagVelocity * inputMultiplier * faceDirection * m_dampening * Time.fixedDeltaTime;
		}
		
		// Cancel out knockback impulse
		if(m_pushTimer > 0.0f)
		{
			m_pushTimer				                                                   -= Time.fixedDeltaTime;
			// Curve input runs from 0 at the start of the push to 1 at its end, and the result
			// scales how much of the push speed friction leaves alone.
			float pushMultiplier	                                                    = SystemLevel.GetKnockbackCurve().Evaluate(1.0f - m_pushTimer / m_pushTime);
			float forwardMagnitude	                                                    = Vector2.Dot(m_pushVelocity, m_faceDirection);
			friction			                                                       -= m_faceDirection * forwardMagnitude * m_dampening * Time.fixedDeltaTime * pushMultiplier;
			float lateralMagnitude	                                                    = Vector2.Dot(m_pushVelocity, tangent);
			friction			                                                       -= tangent * lateralMagnitude * (m_frictionFinal / m_speedMaxFinal) * Time.fixedDeltaTime * pushMultiplier;
		}

		// Apply friction
		if(Vector2.Dot(friction, m_velocity) < 0.0f)
		{
			// Friction that would add speed once the cancel terms are taken out is dropped instead
			// of applied.
			friction				                                                    = Vector2.zero;
		}
		else
		{
			// Friction would negate ourselves completely
			if(friction.sqrMagnitude < m_velocity.sqrMagnitude)
			{
				// Compares whole vectors, so when friction is at least as large, velocity is
				// zeroed rather than reversed.
				m_velocity			                                                   -= friction;
			}
			else 
			{
				m_velocity			                                                    = Vector2.zero;
			}
		}

		// Sneaky moves to keep the ghost on camera all the time
		if(m_playerData != null && !m_playerData.IsAlive && m_playerData.GameObject == gameObject)
		{
			// Applies only to a dead player whose own object this is.
			ConstrainVelocityToViewport(transform.position, ref m_velocity, Time.fixedDeltaTime);
		}
		
		// Runs after the ghost constraint so wall sliding has the last say.
		VelocityRaycastCheck();
		m_body.velocity					                                                = m_velocity;
		// Feeds GetBotLeadingOffset.
		m_speedCached					                                                = m_velocity.magnitude;
	}
	
	/// <summary>
	/// Maps forward input onto the stick ratio range: ratios 0.5 and 1.5 give 1.5 at full forward
	/// input, 0.5 at none and less when pulling back. Returns 1 outside stick moves.
	/// </summary>
	private float							CalcAnimMoveStickMultiplier()
	{
		if(m_animMoveStickMove)
		{
			return m_animMoveInputRatioMin + m_forwardInput * (m_animMoveInputRatioMax - m_animMoveInputRatioMin);
		}
		return 1.0f;
	}
	
	private void							MsgEnterRoom(Vector2 direction)
	{
		// Only stores the direction; UpdateDirection applies it on its next run and clears it.
		m_enterRoomDirection			                                                = direction;
	}
	
	// STATICS
	public static void						ConstrainVelocityToViewport(Vector2 position, ref Vector2 velocity, float delta)
	{
		// While the camera is zoomed, the ghost is held still.
		if(!SystemLevel.GetCamera().GetZoomed())
		{
			Vector3 viewport				                                            = SystemLevel.GetCamera().GetComponent<Camera>().WorldToViewportPoint(position); 
			Vector2 constraintVelocity		                                            = velocity;
			if(viewport.x < 1.0f - GHOST_CONSTRAINT_HORIZ)
			{
				// Past an edge, velocity on that axis rises to at least a return speed
				// proportional to the overshoot; viewport x of 0.02 gives at least 45 rightward.
				constraintVelocity.x		                                            = Mathf.Max(velocity.x, GHOST_CONSTRAINT_SPEED * (1.0f - GHOST_CONSTRAINT_HORIZ - viewport.x));
			}
			if(viewport.x > GHOST_CONSTRAINT_HORIZ)
			{
				constraintVelocity.x		                                            = Mathf.Min(velocity.x, -GHOST_CONSTRAINT_SPEED * (viewport.x - GHOST_CONSTRAINT_HORIZ));
			}
			if(viewport.y < 1.0f - GHOST_CONSTRAINT_BOTTOM)
			{
				constraintVelocity.y		                                            = Mathf.Max(velocity.y, GHOST_CONSTRAINT_SPEED * (1.0f - GHOST_CONSTRAINT_BOTTOM - viewport.y));
			}
			// The top band is narrower than the bottom: the ghost is pushed down above 0.82 but
			// pushed up only below 0.09.
			if(viewport.y > GHOST_CONSTRAINT_TOP)
			{
				constraintVelocity.y		                                            = Mathf.Min(velocity.y, -GHOST_CONSTRAINT_SPEED * (viewport.y - GHOST_CONSTRAINT_TOP));
			}
			
			// Moves toward the constrained velocity by GHOST_DAMPENING times delta of the gap,
			// capped at the whole gap; a delta of 0.02 closes 20 percent per call.
			velocity					                                               += (constraintVelocity - velocity) * Mathf.Min(1.0f, GHOST_DAMPENING * delta);
		}
		else
		{
			velocity					                                                = Vector2.zero;
		}
	}
}
