/*
 * A spring pulls a simulated head point toward the parent plus a base offset, and the head
 * transform is rotated around that target and stretched by the resulting offset. AnimStateMachine
 * callbacks pick idle, angled or cooldown clips from the trap's player input, queue EndCooldown
 * when the attack cooldown drops under the end clip's length, and turn springs off while a head is
 * being lost. LoseHead sets a flag that MsgHeadMonsterCreated clears once the spawned monster
 * takes over the trap's actioner.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossHydraHead : MonoBehaviour {
	[SerializeField] private exSpriteAnimClip m_defaultActiveAnim;
	[SerializeField] private exSpriteAnimClip m_defaultActiveAnimFlipped;
	[SerializeField] private exSpriteAnimClip m_defaultCooldownAnim;
	[SerializeField] private exSpriteAnimClip m_defaultCooldownAnimFlipped;
	[SerializeField] private exSpriteAnimClip m_endCooldownAnim;
	[SerializeField] private exSpriteAnimClip m_endCooldownAnimFlipped;
	[SerializeField] private List<HeadAngleAnim> m_angleAnims;
	[SerializeField] private GameObject m_loseHeadEffectPrefab;
	[SerializeField] private float m_loseHeadEffectAngle;

	[SerializeField] private float m_springForce = 10f;
	[SerializeField] private float m_springDampening = 1f;
	[SerializeField] private Vector2 m_springOffset = Vector2.zero;
	[SerializeField] private Vector2 m_springBaseOffset = Vector2.zero;
	[SerializeField] private Vector2 m_loseHeadEffectOffset = Vector2.zero;

	private Vector2 m_headPos = Vector2.zero;
	private Vector2 m_headVel = Vector2.zero;
	private AnimStateMachine m_states;
	private PropTrap m_trap;
	private exSpriteAnimation m_spriteAnim;
	/// <summary>
	/// Last non-idle input angle, kept so idle and EndCooldown clips face the same side.
	/// </summary>
	private float m_angleCached = 0f;
	/// <summary>
	/// Cooldown remaining at the previous UpdateState, used to detect the frame it crosses the
	/// end-cooldown clip length.
	/// </summary>
	private float m_cooldownCached = 0f;
	private float m_springAngleInitial = 0f;
	private float m_springDistInitial = 0f;
	/// <summary>
	/// Rotation already applied through RotateAround; Update applies only the difference each
	/// frame.
	/// </summary>
	private float m_springAnglePrev = 0f;
	private bool m_springEnabled = true;
	private bool m_headSpawnQueued = false;
	private bool m_snapNextTick = false;

	/// <summary>
	/// Spring and damping steps use a fixed 1/60 step, while position integrates with
	/// Time.deltaTime.
	/// </summary>
	private static readonly float CONST_DELTA_60 = 1f / 60f;

	void AnimSpawnHead() {
		// Spawns at the grandparent's position plus the offset, rotated by m_loseHeadEffectAngle
		// about z.
		ExtentionsMethodsPool.Spawn(m_loseHeadEffectPrefab,
				(Vector3)((Vector2)transform.parent.parent.position + m_loseHeadEffectOffset),
				Quaternion.Euler(0f, 0f, m_loseHeadEffectAngle));
	}

	void MsgHeadMonsterCreated(GameObject headMonster) {
		m_headSpawnQueued = false;
		// Read before DisableAction so that the player using the trap can be handed to the new
		// head through PropFodder.OnAction.
		Player oldPlayer = m_trap.GetActioner();
		headMonster.GetComponent<Player>().InitAsAI(null);
		m_trap.DisableAction();
		if (oldPlayer) {
			headMonster.GetComponent<PropFodder>().OnAction(oldPlayer, false);
		}
		m_trap.enabled = false;
	}

	public void LoseHead(bool finalHead) {
		m_headSpawnQueued = true;
		if (finalHead) {
			m_states.SetState("LoseHeadDead");
		} else {
			m_states.SetState("LoseHeadThis");
		}
	}

	public void LoseOtherHead() {
		if (!enabled) {
			return;
		}
		// Heads that are lost or already losing a head keep their state.
		if (m_states.GetStateName() != "Lost" &&
				m_states.GetStateName() != "LoseHeadThis" &&
				m_states.GetStateName() != "LoseHeadOther" &&
				m_states.GetStateName() != "LoseHeadDead") {
			m_states.SetState("LoseHeadOther");
		}
	}

	public void Roar() {
		if (!enabled) {
			return;
		}
		if (m_states.GetStateName() != "Lost" &&
				m_states.GetStateName() != "LoseHeadThis" &&
				m_states.GetStateName() != "LoseHeadOther" &&
				m_states.GetStateName() != "LoseHeadDead") {
			m_states.SetState("Roar");
		}
	}

	public void SnapPos() {
		// Puts the spring at rest on its target so the next frame causes no jump.
		m_headPos = (Vector2)transform.parent.position + m_springBaseOffset;
		m_headVel = Vector2.zero;
	}

	void OnEnable() {
		m_snapNextTick = true;
	}

	// Use this for initialization
	void Start () {
		m_states = GetComponent<AnimStateMachine>();
		m_states.SetDelegateUpdateState(UpdateState);
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateOnExitState(OnExitState);
		m_trap = GetComponent<PropTrap>();
		m_spriteAnim = GetComponent<exSpriteAnimation>();
		m_spriteAnim.AddAnimation(m_defaultActiveAnim);
		m_spriteAnim.AddAnimation(m_defaultActiveAnimFlipped);
		m_spriteAnim.AddAnimation(m_defaultCooldownAnim);
		m_spriteAnim.AddAnimation(m_defaultCooldownAnimFlipped);
		m_spriteAnim.AddAnimation(m_endCooldownAnim);
		m_spriteAnim.AddAnimation(m_endCooldownAnimFlipped);
		foreach (HeadAngleAnim headAngleAnim in m_angleAnims) {
			m_spriteAnim.AddAnimation(headAngleAnim.m_activeAnim);
			m_spriteAnim.AddAnimation(headAngleAnim.m_cooldownAnim);
		}
		SnapPos();
		// From here on m_springOffset is relative to the base offset. Its length becomes the unit
		// for stretch, so it must differ from m_springBaseOffset.
		m_springOffset -= m_springBaseOffset;
		m_springAngleInitial = m_springOffset.GetDirectionAngle();
		m_springDistInitial = m_springOffset.magnitude;
	}

	// Update is called once per frame
	void Update () {
		if (m_springEnabled && m_springForce > 0f) {
			// Moves the trap's direction indicator off the head so it does not inherit the head's
			// rotation and scale.
			if (m_trap.GetDirectionIndicator() &&
					m_trap.GetDirectionIndicator().transform.parent == transform) {
				m_trap.GetDirectionIndicator().transform.parent = transform.parent;
			}

			if (m_snapNextTick) {
				SnapPos();
				m_snapNextTick = false;
			}
			Vector2 targetPos = (Vector2)transform.parent.position + m_springBaseOffset;
			// Example: force 10 and a 1-unit gap add about 0.167 to velocity per frame. Damping 1
			// then removes 1/60 of velocity, capped at all of it.
			m_headVel += (targetPos - m_headPos) * m_springForce * CONST_DELTA_60;
			m_headVel -= m_headVel * Mathf.Min(1f, m_springDampening * CONST_DELTA_60);
			m_headPos += m_headVel * Time.deltaTime;
			Vector2 headPosMinusBase = m_headPos - targetPos;
			Vector2 headOffset = m_springOffset + headPosMinusBase;
			float headAngle = headOffset.GetDirectionAngle() - m_springAngleInitial;
			// Ratio of current to initial offset length. Scale (1/r, r) stretches y and squeezes
			// x; for example, r 1.2 gives (0.833, 1.2).
			float headDistClamped = headOffset.magnitude / m_springDistInitial;
			transform.RotateAround(targetPos, Vector3.forward, headAngle - m_springAnglePrev);
			m_springAnglePrev = headAngle;
			transform.localScale = new Vector3(1f / headDistClamped, headDistClamped, 1f);
		}
	}

	void EnableSprings() {
		m_springEnabled = true;
		m_snapNextTick = true;
	}

	void DisableSprings() {
		m_springEnabled = false;
		// Restores the untransformed pose and zeroes m_springAnglePrev so incremental rotation
		// restarts from zero when springs resume.
		m_headPos = (Vector2)transform.parent.position;
		m_headVel = Vector2.zero;
		transform.localScale = Vector3.one;
		transform.rotation = Quaternion.identity;
		m_springAnglePrev = 0f;
		transform.position = transform.parent.position;
	}

	void UpdateAnim(bool onStateChange) {
		PlayerData playerData = m_trap.GetInhabitingPlayerData();
		if (playerData != null) {
			float headAngle = playerData.GetInputMove().GetDirectionAngle();
			bool onCooldown = m_trap.GetAttackCooldownRemaining() > 0f;
			string animToPlay = null;
			// A stick length under about 0.32 counts as idle. The default clip plays, mirrored
			// when the cached angle lies outside -90..90.
			if (playerData.GetInputMove().sqrMagnitude < 0.1f) {
				bool angleFlipped = !m_angleCached.IsWithinAngle(-90f, 90f);
				if (onCooldown) {
					animToPlay = angleFlipped ?
							m_defaultCooldownAnimFlipped.name :
							m_defaultCooldownAnim.name;
				} else {
					animToPlay = angleFlipped ?
							m_defaultActiveAnimFlipped.name :
							m_defaultActiveAnim.name;
				}
			} else {
				m_angleCached = headAngle;
				int headAngledIndex = 0;
				// If no range contains the angle, animToPlay stays null and the current clip keeps
				// playing.
				foreach (HeadAngleAnim headAngleAnim in m_angleAnims) {
					if (headAngle.IsWithinAngle(
							headAngleAnim.m_angle.Min,
							headAngleAnim.m_angle.Max)) {
						animToPlay = onCooldown ?
								headAngleAnim.m_cooldownAnim.name :
								headAngleAnim.m_activeAnim.name;
						break;
					}
					++headAngledIndex;
				}
			}
			if (!string.IsNullOrEmpty(animToPlay)) {
				// Play is skipped when the clip is already current, so it is not restarted every
				// frame.
				if (m_spriteAnim.GetCurrentAnimation() == null ||
						animToPlay != m_spriteAnim.GetCurrentAnimation().name) {
					m_spriteAnim.Play(animToPlay);
				}
			}
		}
	}

	void OnEnterState(int oldStateId, string oldStateName) {
		string newState = m_states.GetStateName();
		switch(newState) {
		case "Active":
			UpdateAnim(true);
			break;
		case "EndCooldown":
			bool angleFlipped = !m_angleCached.IsWithinAngle(-90f, 90f);
			m_spriteAnim.Play(angleFlipped ?
					m_endCooldownAnimFlipped.name :
					m_endCooldownAnim.name);
			break;
		case "Activate":
			m_states.QueueState("EndCooldown");
			break;
		case "LoseHeadThis":
		case "LoseHeadOther":
		case "LoseHeadDead":
			DisableSprings();
			// Places the head at the parent's position, keeping its own z, minus the sprite
			// offset.
			transform.position = transform.parent.position.WithZ(transform.position.z) -
					(Vector3)GetComponent<exSprite>().offset;
			break;
		case "Lost":
			DisableSprings();
			m_trap.DisableActionLeavePlayer();
			GetComponent<Collider>().enabled = false;
			break;
		default:
			break;
		}
	}

	void OnExitState(int newStateId, string newStateName) {
		string oldState = m_states.GetStateName();
		switch(oldState) {
		case "Active":
			UpdateAnim(false);
			// Example: with a clip length of 0.5, a cached 0.55 and a current 0.48 queue
			// EndCooldown, unless the head is moving into a lose-head state.
			if (m_cooldownCached > m_endCooldownAnim.length &&
					m_trap.GetAttackCooldownRemaining() <= m_endCooldownAnim.length &&
					newStateName != "LoseHeadThis" &&
					newStateName != "LoseHeadDead" &&
					newStateName != "LoseHeadOther") {
				m_states.QueueState("EndCooldown");
			}
			break;
		case "LoseHeadThis":
		case "LoseHeadDead":
			// A flag that is still set means MsgHeadMonsterCreated has not run yet, so the same
			// state is queued again.
			if (m_headSpawnQueued) {
				Debug.LogWarning("Hydra head changed state before spawning head");
				m_states.QueueState(m_states.GetStateName());
			}
			// Entering Lost keeps springs off; any other next state restores the local position
			// and restarts springs with a snap.
			if (newStateName != "Lost") {
				transform.localPosition = Vector2.zero.WithZ(transform.localPosition.z);
				EnableSprings();
			}
			break;
		case "LoseHeadOther":
			if (newStateName != "Lost") {
				transform.localPosition = Vector2.zero.WithZ(transform.localPosition.z);
				EnableSprings();
			}
			break;
		default:
			break;
		}
	}

	void UpdateState(int stateId, string stateName) {
		switch (stateName) {
		case "Active":
			UpdateAnim(false);
			if (m_cooldownCached > m_endCooldownAnim.length &&
					m_trap.GetAttackCooldownRemaining() <=
					m_endCooldownAnim.length) {
				m_states.QueueState("EndCooldown");
			}
			break;
		default:
			break;
		}
		// Cached on every tick, in any state, so the crossing test compares against the previous
		// frame.
		m_cooldownCached = m_trap.GetAttackCooldownRemaining();
	}

	[System.Serializable]
	private class HeadAngleAnim {
		public MinMaxRange m_angle;
		public exSpriteAnimClip m_activeAnim;
		public exSpriteAnimClip m_cooldownAnim;
	}
}
