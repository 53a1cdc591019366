/*
 * Runs a trap prop that a player whose IsAlive is false can enter and fire. Entering pins that
 * player to the trap, hands any bot control to the trap and flashes a tint; ReleasePlayer undoes
 * all of this. An AnimStateMachine moves the trap through the eStates cycle using the UpdateState,
 * OnEnterState and OnExitState delegates hooked in Start. Start must run before any state lookup,
 * because state ids are cached there. Each UpdateState reads the occupant's input to aim, places
 * the direction indicator and queues Action. The owned Attacks object performs the attacks and
 * reads its aim and damage back through the IAttacksOwner shim methods.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using eBoxData = eMapData.eBoxData;
using eBoxType = eMapData.eBoxType;

public class PropTrap : Prop, IAttacksOwner
{
	//----------------------------------------------
	//					Inspector Variables
	//----------------------------------------------

	[Header("Aiming")]

	[SerializeField]
	private bool m_directional;

	/// <summary>
	/// Fixed angle, in degrees, used when the trap is not directional. It is also the anchor that
	/// snapping is measured from and the rotation set in Start.
	/// </summary>
	[SerializeField] 
	[Range(0, 360)]
	private float m_attackAngleInitial;

	/// <summary>
	/// Snap step in degrees for directional aiming; 0 turns snapping off.
	/// </summary>
	[Range(0, 180)]
	[SerializeField]
	private float m_attackAngleSnap;

	[SerializeField]
	private bool m_canAimMidCombo = true;

	[SerializeField]
	[Tooltip("If set, the other angle things are ignored")]
	private float[] m_attackAnglesList;

	/// <summary>
	/// Clamp range for directional aim. It is ignored when IsZero reports true or when
	/// m_attackAnglesList has entries.
	/// </summary>
	[SerializeField]
	private MinMaxRange m_attackAngleRange = new MinMaxRange();

	[Header("Attack Data")]

	[SerializeField]
	private Vector2 m_attackSpawnNode = Vector2.right;

    [SerializeField]
    private Attacks.eAttackOrderType m_attackOrderType;

	[SerializeField]
	private float m_comboResetTime;

    [SerializeField]
    List<AttackData> m_attacks = new List<AttackData>(1);

    [SerializeField]
    List<DamageEffectData> m_attackDamageEffects = new List<DamageEffectData>(1);

	/// <summary>
	/// Angle ranges indexed by attack id. The first range that contains the current aim picks that
	/// attack as the next attack override.
	/// </summary>
	[SerializeField]
	private MinMaxRange[] m_directionAttackOverride;

	/// <summary>
	/// Indicator prefabs indexed by attack id. Entry 0 replaces the shared indicator in Start, and
	/// UpdateState swaps in the entry for the next attack.
	/// </summary>
	[SerializeField]
	private GameObject[] m_directionIndicatorOverride;

	[SerializeField]
	private PropTrapData m_sharedData;

	[Header("Indicators")]

	[SerializeField]
	private bool m_showIndicator = true;

	[SerializeField]
	private bool m_showInhabitingEffect = true;

	[SerializeField]
	private float m_actionableIndicatorOffset = 2;

	/// <summary>
	/// Lets an occupant enter while action is disabled. OnAction then skips activating the trap, so
	/// the occupant sits inside without it becoming active.
	/// </summary>
	[SerializeField]
	private bool m_allowEnterWhileDisabled;

	[Header("Misc data")]

	[SerializeField]
	private float m_difficulty = 1;

	/// <summary>
	/// Offset from the trap's position where the occupant is held and placed on enter and exit. It
	/// also gives the action center point.
	/// </summary>
	[SerializeField]
	private Vector2 m_exitOffset = Vector2.zero;
    
    //----------------------------------------------
    //					Member Variables
    //----------------------------------------------

    private enum eStates
	{
		/// <summary>
		/// Member names must match the state names in the AnimStateMachine, because Start looks ids
		/// up by ToString(). Count sizes the id cache and is also the "not one of these" result of
		/// FromStateId.
		/// </summary>
		Spawn = 0,
		Inactive,
		Activate,
		Active,
		Action,
		Deactivate,
		Despawn,
		Count,
	}

	AnimStateMachine m_states;

	/// <summary>
	/// Set by OnPlayerCanAction and cleared at the end of every UpdateState. The actionable
	/// indicator therefore stays visible only while some player keeps qualifying between updates.
	/// </summary>
	bool m_actionPossible;
	bool m_actionerInside;
	Player m_actioner;
	PlayerData m_actionerData;
    Attacks m_playerAttacks = new Attacks();
	
	Vector2 m_actionCenterPoint = Vector2.zero;
	Vector2 m_attackDir;
	Vector2 m_attackDirPrev;
	Quaternion m_attackRot;

	GameObject m_directionIndicator;
	GameObject m_actionableIndicator;
	Health m_health;

	GameObject m_ghostInhabitingEffect;
	GameObject m_extraDamageEffect;

	bool m_actionDisabled;
	int m_currDirectionIndicatorId;

	float m_timeSinceTrapExit;
	float m_timeSinceAttack;

	ValueModifierStack m_damageModifierStackOverride;

	ColorTinterBase m_tintComponent;
	List<ColorTinter> m_extraTintComponents;

	//-----------------------------------------------------------
	// Aim keyboard input smoothing
	static readonly float KEYBOARD_INTERP_MIN_ANGLE_COS = Mathf.Cos(50.0f * Mathf.Deg2Rad);
	/// <summary>
	/// Fraction of pi radians turned per second while smoothing: 0.7 * 180 gives 126 degrees per
	/// second.
	/// </summary>
	static readonly float KEYBOARD_INTERP_SPEED = 0.7f;
	/// <summary>
	/// Seconds of steady small-angle input needed before smoothing starts.
	/// </summary>
	static readonly float KEYBOARD_INTERP_DELAY = 0.1f;
	float m_keyboardRotationTimer;
    //-----------------------------------------------------------

    //----------------------------------------------
    //				Member Functions
    //----------------------------------------------

	public bool GetAttacking()
	{
		return m_playerAttacks.GetAttacking();
	}

	public float GetAttackCooldownRemaining()
	{
		return m_playerAttacks.GetCooldownTimeRemaining();
	}

	public float GetTimeSinceTrapExit()
	{
		return m_timeSinceTrapExit;
	}

	public float GetTimeSinceAttack()
	{
		return m_timeSinceAttack;
	}

	public float GetDifficulty()
	{
		return m_difficulty;
	}

	public Player GetActioner()
	{
		return m_actioner;
	}

	public bool GetActionDisabled()
	{
		return m_actionDisabled;
	}

	/// <summary>
	/// Also removes any current occupant. DisableActionLeavePlayer below keeps the occupant inside.
	/// </summary>
	public void DisableAction()
	{
		m_actionDisabled = true;
		ReleasePlayer();
	}

	public void DisableActionLeavePlayer()
    {
        m_actionDisabled = true;
    }

	public void EnableAction()
	{
		m_actionDisabled = false;
	}

	public void SetDamageModifierStackOverride(ValueModifierStack modifierStack)
	{
		m_damageModifierStackOverride = modifierStack;
	}

	/// <summary>
	/// Switches to the "Disabled" state by name and then stops the state machine component.
	/// UpdateState therefore no longer runs to move the trap back to Inactive.
	/// </summary>
	public void ForceDisabledState()
	{
		DisableAction();
		m_states.SetState("Disabled");
		m_states.enabled = false;
	}

	/// <summary>
	/// Looked up separately in Start because Disabled is not an eStates member. It stays -1 until
	/// Start runs.
	/// </summary>
	int m_stateIdDisabled = -1;
	int[] m_stateIds = new int[(int)eStates.Count];

	public override Vector2 GetActionCenterPoint()
	{
		return m_actionCenterPoint;
	}

	public override bool GetPlayScaleBounceOnAction()
    {
        return false;
    }

    public override bool GetCanAction( PlayerData actioner, bool altButton = false )
    {
        if (altButton)
            return false;

        if (!gameObject.activeInHierarchy)
            return false;

		// Only actioners whose IsAlive is false may enter.
		if (actioner.IsAlive)
			return false;

		if (m_actionDisabled && !m_allowEnterWhileDisabled)
			return false;

		// An occupied trap can be taken over only when the new actioner is not a bot, the current
		// occupant is a bot, and a boss encounter is active. OnAction then releases the bot first.
		if (m_actionerInside)
		{
			if (actioner.IsBot || !m_actionerData.IsBot || !SystemLevel.GetBossEncounterActive())
				return false;
		}

		if (m_health && m_health.IsDead())
			return false;

        // Must be in the current room (not been put into a pool)
        if (!IsCurrentRoom())
            return false;

		// Uses 10 as the on-screen argument here. UpdateState releases the occupant with 0, so the
		// two checks differ.
		if (!SystemLevel.GetCamera().GetOnScreen(transform.position, 10))
			return false;

		if (m_states != null)
		{
			// No entry while the trap is in its Disabled or Spawn state.
			if (m_states.GetState() == m_stateIdDisabled || m_states.GetState() == ToStateId(eStates.Spawn))
				return false;
		}

        return true;
    }

    public override bool OnPlayerCanAction( PlayerData actioner, bool altButton )
    {
        // Records that entry is possible so UpdateState can show the actionable indicator.
        if (GetCanAction(actioner, altButton))
        {
            m_actionPossible = true;
            return true;
        }
        else
        {
            return false;
        }
    }

    public override bool OnAction( Player actioner, bool altButton )
    {
        if (OnPlayerCanAction(actioner.GetPlayerData(), altButton))
        {
			SystemLibrary.OnEntryFound(actioner.GetPlayerData(), gameObject, null);
			if (m_actionerInside)
				ReleasePlayer();
            
            m_actioner = actioner;
			// The occupant is placed at the exit offset. Update keeps it pinned there every frame
			// while inside.
			m_actioner.EnterProp(transform.position + (Vector3)m_exitOffset);
			m_actionerInside = true;
			m_actionerData = m_actioner.GetPlayerData();

			if (m_showInhabitingEffect)
			{
				Vector2 effectSpawnPoint = (Vector2)this.gameObject.transform.position + m_attackSpawnNode;

				m_ghostInhabitingEffect = ExtentionsMethodsPool.Spawn(m_actioner.GetPlayerData().Setup.m_ghostInhabitingEffect, effectSpawnPoint);
				m_ghostInhabitingEffect.SetActive(true);

				// Shows the extra damage marker when the damage stack scales a base of 1 above 1.
				// For example, a stack giving 1.5 shows it and one giving 1 does not.
				if (GetDamageModifierStack(false).Modify(1) > 1)
				{
					m_extraDamageEffect = ExtentionsMethodsPool.Spawn(Singleton<Constants>.Get.m_prefabTrapExtraDamageIndicator, (Vector2)this.gameObject.transform.position);
					m_extraDamageEffect.SetActive(true);
				}
			}

			if (!m_actionDisabled)
			{
				// Only a resting or deactivating trap is pushed into Activate. A trap already in
				// Activate, Active or Action keeps its state.
				if (m_states.GetState() == ToStateId(eStates.Inactive) || m_states.GetState() == ToStateId(eStates.Deactivate))
				{
					m_states.SetState(ToStateId(eStates.Activate));
				}
			}

			// Bot occupants hand control to the trap: the trap's own Bot takes the player's data,
			// and the player's Bot is switched off until ReleasePlayer reverses this.
			if (m_actioner != null && m_actioner.GetPlayerData() != null && m_actioner.GetPlayerData().IsBot)
			{
				Bot bot = GetComponent<Bot>();
				if (bot != null)
				{
					bot.enabled = true;
					bot.SetPlayerData(m_actioner.GetPlayerData());
				}

				bot = m_actioner.GetComponent<Bot>();
				if (bot != null)
				{
					bot.enabled = false;
				}
			}

			// Tint colour effect
			if (m_tintComponent == null)
				m_tintComponent = GetComponent<ColorTinterBase>();

			// Adds a tinter when none exists, so the flash always has a component to run on.
			if (m_tintComponent == null)
				m_tintComponent = gameObject.AddComponent<ColorTinterBase>();

			if (m_tintComponent != null)
			{
				ColorTinterBase.FlashTintData tintData = new ColorTinterBase.FlashTintData();
				// The flash uses the occupant's shadow colour at 0.8 alpha for 0.3 with rate 0.15.
				// The same data is sent to every extra tinter.
				tintData.m_colour = actioner.GetPlayerData().Setup.m_colorSpecialShadowEffect.WithAlpha(0.8f);
				tintData.m_duration = 0.3f;
				tintData.m_rate = 0.15f;

				m_tintComponent.StartFlash(tintData);

				if (m_extraTintComponents != null)
				{
					for (int i = 0; i < m_extraTintComponents.Count; ++i)
						m_extraTintComponents[i].StartFlash(tintData);
				}
			}

			return true;
        }
        else
        {
            return false;
        }
	}

	public bool GetInhabited()
	{
		return m_actionerInside;
	}

	public PlayerData GetInhabitingPlayerData()
	{
		return m_actionerInside ? m_actionerData : null;
	}

	public float GetCooldown()
	{
		// Adds the remaining time of the Action state to the attack cooldown. For example, 0.5 of
		// cooldown plus 0.2 left in Action reports 0.7.
		float cooldown = m_playerAttacks.GetCooldownTimeRemaining();
		if (m_states != null && m_states.GetStateName() == "Action")
			cooldown += m_states.GetStateTimeRemaining();

		return cooldown;
	}

	public void AddColorTintElement(ColorTinter tinter)
	{
		if (m_extraTintComponents == null)
			m_extraTintComponents = new List<ColorTinter>();

		m_extraTintComponents.Add(tinter);
	}

	public GameObject GetDirectionIndicator()
	{
		return m_directionIndicator;
	}

	// Attacks shim:
	public Vector2 GetAttackSpawnNode(int forEffectId)
	{
		return m_attackSpawnNode;
	}
	public Quaternion GetFaceRotation(int forEffectId)
	{
		return m_attackRot;
	}
	public bool GetFlipped(int forEffectId)
	{
		return false;
	}
	public bool GetAllowEffectRotate(int forEffectId)
	{
		bool canRotate = false;
		// Effects may rotate only while occupied and in Action, and only when stick input has
		// squared magnitude above 0.2, which means a length above about 0.45.
		if (m_actioner != null && m_actionerData != null && m_actionerInside && m_states.GetStateName() == "Action")
			canRotate = m_actionerData.GetInputMove().sqrMagnitude > 0.2f;

		return canRotate;
	}
	public GameObject GetAttackSpawner(int forEffectId)
	{
		return gameObject;
	}
	public PlayerData GetAttackSpawnerPlayer()
	{
		return m_actionerData;
	}
	/// <summary>
	/// Checks sources in order: the externally set override, then the occupant's TrapDamage
	/// modifier, and otherwise null.
	/// </summary>
	public ValueModifierStack GetDamageModifierStack(bool isSpecial)
	{
		if (m_damageModifierStackOverride != null)
			return m_damageModifierStackOverride;

		if (m_actioner != null && m_actioner.GetPlayerData() != null)
			return m_actioner.GetPlayerData().GameData.GetModifier(PlayerModifier.eType.TrapDamage);

		return null;
	}
	public ValueModifierStack GetCooldownModifierStack(bool isSpecial)
	{
		return null;
	}
	public ValueModifierStack GetAttackSpeedModifierStack(bool isSpecial)
	{
		return null;
	}
	public bool GetSpawnCooldownEffect()
	{
		return false;
	}

	// Angle evaluating functions, so we can do it custom for rotating traps
	public virtual float EvaluateAngle(float angle)
	{
		// Takes an angle in degrees and returns the aim the trap allows. The result stays at the
		// initial angle for non-directional traps and otherwise comes from the angle list or the
		// clamp-and-snap path.
		float newAngle = angle;
		if (!m_directional)
		{
			newAngle = m_attackAngleInitial;
		}
		else if (m_attackAnglesList != null && m_attackAnglesList.Length > 0)
		{
			float smallestDelta = float.MaxValue;
			for (int i = 0; i < m_attackAnglesList.Length; ++i)
			{
				float attackAngle = m_attackAnglesList[i];
				float dist = Mathf.Abs(Mathf.DeltaAngle(angle, attackAngle));
				// Uses <=, so on a tie the later list entry wins. With the list {0, 90, 180},
				// input 100 gives 90, and input 45 (45 away from both 0 and 90) also gives 90.
				if (dist <= smallestDelta)
				{
					newAngle = attackAngle;
					smallestDelta = dist;
				}
			}
		}
		else
		{
			if (!m_attackAngleRange.IsZero())
				newAngle = Utils.ClampAngle(newAngle, m_attackAngleRange.Min, m_attackAngleRange.Max);
			
			if (m_attackAngleSnap != 0)
			{
				// What this should be doing is calculating the delta angle from the initialAngle.
				// Snap that, then re-add the initial angle.
				// Simply mod-ing the angle by the snap amount is no good if the angle is wrapping around it's 360-0 barrier.
				// Causes problems with the initialAngle being snapped to 0, instead of being constant.
				newAngle -= m_attackAngleInitial;
				newAngle = Utils.Snap(newAngle, m_attackAngleSnap);
				newAngle += m_attackAngleInitial;
			}
		}

		return newAngle;
	}

	public Attacks GetAttackComponent()
    {
        return m_playerAttacks;
    }

    void Start()
	{
        // Ids for every eStates name are cached here. ToStateId and FromStateId are only valid
        // after this loop.
        m_states = GetComponent<AnimStateMachine>();
        m_states.SetDelegateUpdateState(UpdateState);
	    m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateOnExitState(OnExitState);

		for (int i = 0; i < (int)eStates.Count; ++i)
		{
			m_stateIds[i] = m_states.GetStateId(((eStates)i).ToString());
		}

        Attacks.PlayerAttacksData attackData = new Attacks.PlayerAttacksData();
		attackData.m_attackOrderType = m_attackOrderType;
		// Trap attacks have no special attack (-1) and run at speed 1. Combo order and reset time
		// come from the inspector.
		attackData.m_specialAttackId = -1;
		attackData.m_attackSpeed = 1;
		attackData.m_comboResetTime = m_comboResetTime;
        attackData.m_attacks = m_attacks;
        attackData.m_attackDamageEffects = m_attackDamageEffects;
		
        m_playerAttacks.Initialise(this, attackData);

		m_attackRot.eulerAngles = new Vector3(0, 0, m_attackAngleInitial);

		// The indicator is spawned hidden and parented to the trap. UpdateState shows it only
		// while the trap is active.
		if (m_showIndicator)
		{
			GameObject directionIndicator = m_sharedData.m_directionIndicator;
			if (m_directionIndicatorOverride.Length > 0)
				directionIndicator = m_directionIndicatorOverride[0];

			if (directionIndicator != null)
			{
				m_directionIndicator = ExtentionsMethodsPool.Spawn(directionIndicator, GetIndicatorPosition(), Quaternion.identity);
				m_directionIndicator.transform.parent = transform;
				m_directionIndicator.SetActive(false);
			}
		}

		if (m_sharedData.m_actionableIndicator != null)
		{
			m_actionableIndicator = ExtentionsMethodsPool.Spawn(m_sharedData.m_actionableIndicator);
			m_actionableIndicator.transform.parent = transform;
			// Places the actionable indicator m_actionableIndicatorOffset units above the trap,
			// dropping z through the Vector2 cast.
			m_actionableIndicator.transform.position = (Vector2)(transform.position + Vector3.up*m_actionableIndicatorOffset);
			m_actionableIndicator.SetActive(false);
		}

		m_health = GetComponent<Health>();

		m_stateIdDisabled = m_states.GetStateId("Disabled");
	}

    void Update()
	{
		m_playerAttacks.Update();

		// An occupant destroyed while inside is cleared without ExitProp. Only the
		// OnPlayerReleased hook runs.
		if (m_actionerInside && m_actioner == null)
		{
			m_actionerInside = false;
			OnPlayerReleased();
		}
		
		// Move inhabiting player to exit point
		if (m_actionerInside)
		{
			if (m_actioner != null)
			{
				// Holds the occupant at the exit point and keeps its own z.
				m_actioner.transform.position = ((Vector2)transform.position + m_exitOffset).WithZ(m_actioner.transform.position.z);
			}

			if (m_health && m_health.IsDead())
			{
				ReleasePlayer();
			}
		}

		// Timers, positions
		if (!m_actionerInside)
		{
			m_timeSinceTrapExit += Time.deltaTime;

			if (m_ghostInhabitingEffect != null)
			{
				m_ghostInhabitingEffect.SetActive(false);
				ExtentionsMethodsPool.Despawn(m_ghostInhabitingEffect);
				m_ghostInhabitingEffect = null;
			}

			if (m_extraDamageEffect != null)
			{
				m_extraDamageEffect.SetActive(false);
				ExtentionsMethodsPool.Despawn(m_extraDamageEffect);
				m_extraDamageEffect = null;
			}
		}
		else
		{
			// Reset every frame while occupied, so GetTimeSinceTrapExit counts from the moment the
			// last occupant left.
			m_timeSinceTrapExit = 0;

			if (m_ghostInhabitingEffect != null)
				m_ghostInhabitingEffect.transform.position = ((Vector2)gameObject.transform.position + m_attackSpawnNode).WithZ(m_ghostInhabitingEffect.transform.position.z);

			if (m_extraDamageEffect != null)
				m_extraDamageEffect.transform.position = ((Vector2)gameObject.transform.position).WithZ(m_extraDamageEffect.transform.position.z);
		}

		// Refreshed every frame, so GetActionCenterPoint returns zero until the first Update.
		m_actionCenterPoint = (Vector2)transform.position + m_exitOffset;

		m_timeSinceAttack += Time.deltaTime;
    }

	void OnDisable()
	{
		// Skips release during a deload. While time is paused, a disable also leaves the occupant
		// inside.
		if (SystemMain.GetDeloadInProgress())
			return;

		if (m_actionerInside && !SystemTime.Paused)
			ReleasePlayer();
	}

	void OnDestroy()
	{
		OnDisable();
	}

	void UpdateIndicatorPosition()
    {
        m_directionIndicator.transform.localRotation = m_attackRot;
        m_directionIndicator.transform.position = GetIndicatorPosition();
    }

    protected void SetAttackSpawnNode(Vector2 position)
    {
        m_attackSpawnNode = position;
    }

    /// <summary>
    /// Scales the local offset by the trap's scale before adding the position. For example, node
    /// (1,0), rotation 90, offset 0.5 and scale 2 give (1,0.5) and then (2,1) from the trap. The z
    /// is forced to the shared depth.
    /// </summary>
    protected virtual Vector3 GetIndicatorPosition()
    {
        Vector3 position = (Vector3)m_attackSpawnNode + m_attackRot * Vector3.right * m_sharedData.m_directionIndicatorOffset;
        position.Scale(transform.localScale);
		position += transform.position;
		position.z = m_sharedData.m_directionIndicatorDepth;
        return position;
    }

    /// <summary>
    /// Safe to call when empty: each effect is despawned only if present, and ExitProp is called only
    /// on a live actioner still inside, not on one that has since left for another prop.
    /// </summary>
    void ReleasePlayer()
	{
		// The flag is cleared before the effects are removed and before ExitProp is called.
		// wasInside keeps the earlier value so the exit step can decide whether to run.
		bool wasInside = m_actionerInside;
		m_actionerInside = false;

		if (m_ghostInhabitingEffect != null)
		{
			m_ghostInhabitingEffect.SetActive(false);
			ExtentionsMethodsPool.Despawn(m_ghostInhabitingEffect);
			m_ghostInhabitingEffect = null;
		}

		if (m_extraDamageEffect != null)
		{
			m_extraDamageEffect.SetActive(false);
			ExtentionsMethodsPool.Despawn(m_extraDamageEffect);
			m_extraDamageEffect = null;
		}

		if (m_actioner && wasInside)
		{
			m_actioner.ExitProp(transform.position + (Vector3)m_exitOffset);

			if (m_actioner.GetPlayerData() != null && m_actioner.GetPlayerData().IsBot)
			{
				var bot = GetComponent<Bot>();
				if (bot != null)
				{
					bot.enabled = false;
				}

				bot = m_actioner.GetComponent<Bot>();
				if (bot != null)
				{
					bot.enabled = true;
				}
			}
		}

		// Runs even when nothing was inside. Subclasses get this hook on every release path,
		// including the destroyed-actioner path in Update.
		OnPlayerReleased();
	}

	protected virtual void OnPlayerReleased()
	{

	}

	int ToStateId(eStates state)
	{
		return m_stateIds[(int)state];
	}

	eStates FromStateId(int stateId)
	{
		for (int i = 0; i < m_stateIds.Length; ++i)
		{
			if (m_stateIds[i] == stateId)
				return (eStates)i;
		}

		// Ids that match no cached member, such as the Disabled state, map to Count and fall
		// through every case of OnEnterState.
		return eStates.Count;
	}

	protected virtual void UpdatePlayerAim()
	{
		if (m_directional)
		{
			if (m_canAimMidCombo || !m_playerAttacks.IsComboing())
			{
				// Player input control
				Vector2 inputDir = m_actionerData.GetInputMove();

				Vector2 inputDirNorm = inputDir;
				// Clamps the stick to unit length and keeps the normalized direction. Input at or
				// below 0.1 leaves the current aim unchanged.
				float inputMag = Utils.NormalizeMag(ref inputDirNorm);
				if (inputMag > 1.0f)
				{
					inputDir = inputDirNorm;
					inputMag = 1.0f;
				}

				if (inputMag > 0.1f)
				{
					m_attackDir = inputDirNorm;
					m_attackRot = Utils.GetDirectionRotation(m_attackDir);
				}

				// Keyboard input smoothing
				if (inputMag > 0.1f && SystemInput.GetAngleSmoothingEnabled(m_actionerData.ControllerId))
				{
					if (m_attackDirPrev != Vector2.zero)
					{
						float dot = Vector2.Dot(m_attackDirPrev, m_attackDir);
						if (dot > KEYBOARD_INTERP_MIN_ANGLE_COS)
						{
							m_keyboardRotationTimer += Time.deltaTime;
							if (m_keyboardRotationTimer > KEYBOARD_INTERP_DELAY)
							{
								m_attackDir = Vector3.RotateTowards(m_attackDirPrev, m_attackDir, Mathf.PI * KEYBOARD_INTERP_SPEED * Time.deltaTime, 1.0f);
								m_attackRot = Utils.GetDirectionRotation(m_attackDir);
							}
						}
					}
					else
					{
						m_keyboardRotationTimer = 0.0f;
					}

					m_attackDirPrev = m_attackDir;
				}
				else
				{
					// Releasing the stick, or having smoothing off, clears the previous direction
					// so the next press starts unsmoothed.
					m_attackDirPrev = Vector2.zero;
					m_keyboardRotationTimer = 0.0f;
				}

				// Every aim update passes through EvaluateAngle, even without input, so the clamp,
				// snap or list always applies to the stored rotation.
				float newAngle = EvaluateAngle(m_attackRot.eulerAngles.z);
				
				m_attackRot.eulerAngles = new Vector3(0, 0, newAngle);
			}
		}
	}

	//---------------------------------------------------------------------------
	void UpdateState(int stateId, string stateName)
	{
		bool inhabited = m_actioner != null && m_actionerData != null && m_actionerInside;
		bool stateIsActive = false;

		// While the room still has unspawned enemies, the trap is held in Disabled. Once none
		// remain, it returns to Inactive.
		if (GetRoom() != null && GetRoom().GetNumUnspawnedEnemies() > 0)
		{
			if (stateId != m_stateIdDisabled)
			{
				m_states.QueueState(m_stateIdDisabled);
			}
		}
		else
		{
			if (stateId == m_stateIdDisabled)
				m_states.QueueState(ToStateId(eStates.Inactive));
		}

		// Activate counts as active after 0.2 seconds in the state. An active trap with no
		// occupant winds down through Deactivate.
		if (stateId == ToStateId(eStates.Active) || (stateId == ToStateId(eStates.Activate) && m_states.GetStateTime() > 0.2f))
		{
			stateIsActive = true;

			if (!inhabited)
				m_states.QueueState(ToStateId(eStates.Deactivate));
		}
		else if (m_showIndicator && m_directionIndicator != null)
		{
			m_directionIndicator.SetActive(false);
		}

		// Aiming and firing also need an occupant and an attack ready. During Action, aim still
		// updates if the current attack is rotatable.
		stateIsActive &= m_playerAttacks.CanAttack();
		stateIsActive &= inhabited;

		bool rotatableAttack = inhabited && m_playerAttacks.GetRotatableAttackActive() && stateName == "Action";

		if (stateIsActive || rotatableAttack)
		{
			UpdatePlayerAim();
		}

		if (stateIsActive)
		{
			if (m_showIndicator && m_directionIndicator != null)
			{
				UpdateDirectionAttackOverride();

				int nextAttackId = m_playerAttacks.GetNextAttackId(true);
				// m_currDirectionIndicatorId starts at 0, which matches the override[0] prefab
				// spawned in Start. The prefab is swapped only when the next attack id has an
				// entry in the override array.
				if (m_currDirectionIndicatorId != nextAttackId)
				{
					if (nextAttackId >= 0 && nextAttackId < m_directionIndicatorOverride.Length)
					{
						m_currDirectionIndicatorId = nextAttackId;
						ExtentionsMethodsPool.Despawn(m_directionIndicator);

						m_directionIndicator = ExtentionsMethodsPool.Spawn(m_directionIndicatorOverride[nextAttackId], GetIndicatorPosition(), Quaternion.identity);
						m_directionIndicator.transform.parent = transform;
					}
				}

				m_directionIndicator.SetActive(true);
				UpdateIndicatorPosition();
			}

			// The action button queues Action. OnEnterState then starts the attack.
			if (m_actionerData.GetInputDownAction())
			{
				m_states.QueueState(ToStateId(eStates.Action));
			}
		}

		if (m_actionerInside && m_actionerData != null)
		{
			// The occupant is released when the trap is no longer in the current room, has left
			// the screen, or the back button is pressed.
			if (!IsCurrentRoom())
			{
				ReleasePlayer();
			}
			else if (!SystemLevel.GetCamera().GetOnScreen(transform.position, 0))
			{
				ReleasePlayer();
			}
			else if (m_actionerData.GetInputUpBack())
			{
				ReleasePlayer();
			}
		}

		// m_actionableIndicator is created only when shared data provides one, so a trap without
		// one skips this.
		if (m_actionableIndicator != null && m_actionPossible && !m_actionableIndicator.activeSelf)
		{
			m_actionableIndicator.SetActive(true);
		}
		else if (m_actionableIndicator != null && !m_actionPossible && m_actionableIndicator.activeSelf)
		{
			m_actionableIndicator.SetActive(false);
		}

		m_actionPossible = false;
	}

	private void UpdateDirectionAttackOverride()
	{
		// Brings the angle into a non-negative range before the IsWithinAngle tests. The index of
		// the first matching range becomes the next attack override, and none is set if no range
		// matches.
		float currAngle = m_attackRot.eulerAngles.z;
		while (currAngle < 0)
			currAngle += 360;

		for (int i = 0; i < m_directionAttackOverride.Length; ++i)
		{
			if (Utils.IsWithinAngle(currAngle, m_directionAttackOverride[i].Min, m_directionAttackOverride[i].Max))
			{
				m_playerAttacks.SetNextAttackOverride(i);
				break;
			}
		}
	}

	void OnEnterState(int oldStateId, string oldStateName)
	{
		switch (FromStateId(m_states.GetState()))
		{
			case eStates.Inactive:
				// An occupied, enabled trap does not stay in Inactive: it moves straight to
				// Activate.
				if (m_actionerInside && !m_actionDisabled)
					m_states.SetState(ToStateId(eStates.Activate));
				break;

			case eStates.Action:
				m_timeSinceAttack = 0;

				UpdateDirectionAttackOverride();

				// The first argument tells the attacks whether this Action follows another Action,
				// as in a chained combo.
				m_playerAttacks.OnEnterAttackState(oldStateId == ToStateId(eStates.Action), false, null);
				break;

			case eStates.Despawn:
				// The occupant is released before the trap itself goes back to the pool.
				ReleasePlayer();
				ExtentionsMethodsPool.Despawn(gameObject);
				break;
		}
	}

	void OnExitState(int newStateId, string newStateName)
	{
		// Ends the attack when GetState still reports Action at exit time.
		if (m_states.GetState() == ToStateId(eStates.Action))
		{
			m_playerAttacks.OnExitAttackState();
		}
	}

	void AnimReleasePlayer()
	{
		ReleasePlayer();
	}

	void AnimCollideOff()
    {
		// Turns off collision detection on the Rigidbody and disables every collider on this
		// object and its children. AnimCollideOn reverses both steps.
		if (GetComponent<Rigidbody>() != null)
			GetComponent<Rigidbody>().detectCollisions = false;

		Collider[] colliders = GetComponentsInChildren<Collider>();
		foreach(Collider c in colliders)
		{
			c.enabled = false;
		}
    }

	void AnimCollideOn()
	{
		if (GetComponent<Rigidbody>() != null)
			GetComponent<Rigidbody>().detectCollisions = true;

		Collider[] colliders = GetComponentsInChildren<Collider>();
		foreach(Collider c in colliders)
		{
			c.enabled = true;
		}
	}

	void AnimAttack(int effectId)
	{
		// AnimAttack and AnimEffect both start the attack for the given effect id through the
		// owned Attacks object.
		m_playerAttacks.StartAttack(effectId);
	}

	void AnimEffect(int effectId)
	{
		m_playerAttacks.StartAttack(effectId);
	}
}
