/*
 * Makes a collectable or purchasable powerup that spawns a pooled token following its player,
 * applies modifiers and statuses to that player, and fires its own damage effects as an attack
 * owner. The static Collect runs on the prefab: it spawns and Initialises an instance, registers
 * it in the player's game data, applies modifiers, and sets or clears the special attack. Start
 * wires the AnimStateMachine delegates. It expects Idle, Ready, Activate and Active states and
 * builds the attack list. Each Update recomputes m_requirementsMet, which UpdateState reads to
 * move between Idle and Ready. The On* event hooks and the Time countdown move Ready to Activate,
 * and OnEnterState/OnExitState apply or remove modifiers and statuses keyed by the object's name.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Acts as an IAttacksOwner for its own effects: the effect id passed to each owner callback
/// indexes m_effects, because Start builds the attack data from that list in order.
/// </summary>
public class Powerup : MonoBehaviour, IAttacksOwner, IPurchasable
{
	public string m_displayName = string.Empty;
	public string m_displayNameHud = string.Empty;
	public string m_description = string.Empty;

	/// <summary>
	/// Chooses which event moves the state machine from Ready to Activate. Time uses the
	/// m_activateOnTime countdown in UpdateState. DontActivate matches none of the hooks in this
	/// class.
	/// </summary>
	public enum eActivateOn
	{
		DontActivate,
		Time,
		Attack,
		Special,
		HitEnemy,
		Damaged,
		Death,
		FriendlyFire,
	};

	/// <summary>
	/// Read per effect by GetFaceRotation and GetFlipped. A value those methods do not match gives
	/// identity rotation and no flip.
	/// </summary>
	public enum eEffectSpawnOrientation
	{
		eToken,
		ePlayer,
		eTokenToPlayer,
		ePlayerToToken,
		eFixedTODO,
	};

	/// <summary>
	/// Read per effect by GetAttackSpawnNode and GetAttackSpawner. ePlayerFeet counts as the player
	/// for the spawner object but not for the spawn node.
	/// </summary>
	public enum eEffectSpawnPosition
	{
		eToken,
		ePlayer,
		ePlayerFeet,
		eContactPointTODO,
	};

	/// <summary>
	/// NoStack is collected only if the player does not already own it. Stack is added again on
	/// each collect. Swap replaces the player's single swappable slot and also sets or clears the
	/// hero's special attack.
	/// </summary>
	public enum eStackType
	{
		NoStack,
		Stack,
		Swap
	};

	[System.Serializable]
	public class TokenMovementData
	{
		public bool m_tokenRotateWithPlayer = false;
		public bool m_enabled = true;
		/// <summary>
		/// With the drag applied in Update, speed settles where acceleration equals drag, which is
		/// m_tokenMaxSpeed. With 400 and 80, about 8% of velocity is removed per frame at 60 fps.
		/// </summary>
		public float m_tokenAcceleration = 400f;
		public float m_tokenMaxSpeed = 80f;
		/// <summary>
		/// Inside this distance the acceleration scales linearly with the distance to the target.
		/// At 10 of 20 units it gives 400 × 0.5 = 200. Zero disables the scaling.
		/// </summary>
		public float m_tokenDampeningDist = 20f;
		public bool m_tokenFlipWithPlayer = true;
		/// <summary>
		/// Horizontal speed in units per second past which the sprite flips to face its motion. 0
		/// turns flipping off, and then GetFlipped uses the velocity sign instead.
		/// </summary>
		public float m_faceMoveDirAtSpeed = 10f;
		/// <summary>
		/// The four sin ranges give the amplitude and rate of an oscillation added on top of the
		/// followed position. Y uses a π/2 phase, so at timer 0 it sits at full amplitude.
		/// </summary>
		public MinMaxRange m_tokenSinX = new MinMaxRange();
		public MinMaxRange m_tokenSinDeltaX = new MinMaxRange();
		public MinMaxRange m_tokenSinY = new MinMaxRange();
		public MinMaxRange m_tokenSinDeltaY = new MinMaxRange();
		/// <summary>
		/// Offsets from the player. They are cycled in order or picked at random, each held for a
		/// random time from m_tokenOffsetTime. If that range is 0 to 0, the first point is kept.
		/// </summary>
		public List<Vector2> m_tokenOffsetPoints = new List<Vector2>();
		public bool m_tokenOffsetOrdered = true;
		public MinMaxRange m_tokenOffsetTime = new MinMaxRange(0);
	}

	[Header("Purchasable Data")]
	[SerializeField, Space(5)] public ePurchasableType m_powerupType;
	[SerializeField] public float m_cost = 0;

	[Header("Ownership conditions")]
	[SerializeField] private bool m_heroOnly = true;
	/// <summary>
	/// Rolled again on every state entry, so a Time powerup counts down afresh each time it reaches
	/// Ready.
	/// </summary>
	[SerializeField] private MinMaxRange m_activateOnTime = new MinMaxRange(0);

	[Header("Requirements"), Space(5)]
	[SerializeField] private MinMaxRange m_requireHealth = new MinMaxRange(0);
	/// <summary>
	/// Only values above 0 are checked. -1 disables the idle requirement.
	/// </summary>
	[SerializeField] private float m_requiredIdleTime = -1;
	/// <summary>
	/// The enum's default value means no floor requirement.
	/// </summary>
	[SerializeField] private FloorZone.eType m_requireFloorType;
	[SerializeField] private bool m_requireFullHealth = false;
	[SerializeField] private bool m_requireNonFullHealth = false;
	[SerializeField] private bool m_requireBleeding = false;
	/// <summary>
	/// Maximum distance from token to player, compared squared in Update. 0 disables the check.
	/// </summary>
	[SerializeField] private float m_requiredDistance = 0;
	[SerializeField] private string m_requireStatusClass = string.Empty;
	/// <summary>
	/// Bounds on the life stat KillsMonster. Min applies when above 0, and Max only when m_hasMax
	/// is set and Max is above 0.
	/// </summary>
	[SerializeField] private MinMaxRange m_requireKillStreakRange = new MinMaxRange(0);

	[Header("Stacking"), Space(5)]
	[SerializeField] private eStackType m_stackType;

	[Header("Activation"), Space(5)]
	[SerializeField] private eActivateOn m_activateOn = eActivateOn.DontActivate;
	/// <summary>
	/// When set, entering Activate starts effect 0.
	/// </summary>
	[SerializeField] private bool m_effectSpawnOnActivate;



	[Header("Store/Gui Visuals"), Space(5)]
	[SerializeField, Tooltip("Shown in store GUI and library")] private exSpriteAnimClip m_animPurchasableBubble;
	[SerializeField] [Tooltip("Icon shown in hero hud")] private exSpriteAnimClip m_guiIcon;

	[Header("Passive Buffs"), Space(5)]
	[SerializeField] private bool m_monsterOnly = false;
	/// <summary>
	/// Together with m_heroOnly this drives GetRemoveOnEncounterEnd. Together with m_monsterOnly it
	/// drives GetRemoveOnBecomeHero.
	/// </summary>
	[SerializeField] private bool m_nextEncounterOnly = false;
	/// <summary>
	/// Schedules removal on the next Update after damage or a non-fodder death, and also makes
	/// GetRemoveOnDeath true.
	/// </summary>
	[SerializeField] private bool m_removeWhenDamaged = false;
	/// <summary>
	/// Toggles the player's attack cooldown override around activation, and makes OnDestroy call
	/// Remove.
	/// </summary>
	[SerializeField] private bool m_primaryAttackPowerup = false;

	/// <summary>
	/// If neither flag is set, modifiers go on at collection and statuses in Start. With Ready they
	/// are applied on entering Ready and removed on entering Idle. With Activate they last only
	/// while in Activate.
	/// </summary>
	[SerializeField] private bool m_modifiersRequireReady = false;
	[SerializeField] private bool m_modifiersRequireActivate = false;
	[SerializeField] private MsgParams m_messageParams;
	[SerializeField] private bool m_messageOnActivate = false;

	[Header("Effects")]
	[SerializeField, Space(5)] private List<DamageEffectDataPowerup> m_effects = new List<DamageEffectDataPowerup>();
	[SerializeField] private List<PlayerModifier> m_modifiers = new List<PlayerModifier>();
	[SerializeField] private List<HeroStatModifier> m_heroStatModifiers = new List<HeroStatModifier>();
	[SerializeField] private List<Status> m_statuses = new List<Status>();

	[Header("Message")]
	[SerializeField, Space(5)] private string m_message = string.Empty;

	[Header("Special Attack"), Space(5)]
	[SerializeField] private AttackData m_specialAttack;
	/// <summary>
	/// Overwritten in Start for Special-activated powerups with the sum of the Wait, Activate and
	/// WakeUp transition times.
	/// </summary>
	[SerializeField] private float m_specialAttackChargeTime = 0;
	[SerializeField] private List<DamageEffectData> m_specialAttackDamageEffects = new List<DamageEffectData>(0);

	[Header("Token Data")]
	[SerializeField, Space(5)] private TokenMovementData m_tokenMovement = new TokenMovementData();
	[SerializeField] private TokenMovementData m_tokenMovementAlt = new TokenMovementData();
	/// <summary>
	/// Switches to m_tokenMovementAlt while in Ready. The flag below does the same while in
	/// Activate or Active.
	/// </summary>
	[SerializeField] private bool m_tokenMoveAltWhenReady = false;
	[SerializeField] private bool m_tokenMoveAltWhenActive = false;

	[Header("Bot Data"), Space(5)]
	[SerializeField] private bool m_shouldBotPurchase = true;
	/// <summary>
	/// These bot settings are handed to the player's BotHero in Initialise.
	/// </summary>
	[SerializeField] private MinMaxRange m_botExtraCooldown = new MinMaxRange(0);
	[SerializeField] private bool m_botMoveToUse = false;
	[SerializeField] private bool m_botUseLikeSpecial = false;
	[SerializeField] private bool m_botUseDefensivly = false;
	[SerializeField] private bool m_botUseOnRetreat = false;
	[SerializeField] private bool m_botUseToGetToEnemy = false;
	[SerializeField] private bool m_botUseToDodgeThroughDamage = false;

	/// <summary>
	/// The prefab this instance came from. Remove needs it to be set.
	/// </summary>
	private Powerup m_prefab = null;
	private Player m_player = null;
	/// <summary>
	/// Filled only in Start from m_player, so it stays null until Start has run.
	/// </summary>
	private PlayerData m_playerData = null;
	private AnimStateMachine m_states;
	private exSprite m_sprite;

	/// <summary>
	/// Holds this powerup's own attacks, with this object as owner. It is initialised in Start and
	/// ticked each Update.
	/// </summary>
	private Attacks m_playerAttacks = new Attacks();

	/// <summary>
	/// m_targetPosition is where the token steers to. m_currPosition is the smoothed position
	/// before oscillation is added.
	/// </summary>
	private Vector2 m_targetPosition;
	private Vector2 m_currPosition;
	private Vector2 m_velocity;
	/// <summary>
	/// Countdown to the next offset point change. OnEnterState sets it to 0.001 so the next Update
	/// picks a new point.
	/// </summary>
	private float m_tokenOffsetTimer = 0f;
	private int m_tokenOffsetPoint = 0;

	/// <summary>
	/// Drives the oscillation. Start seeds it with a random 0–60, so separate tokens do not swing
	/// in step.
	/// </summary>
	private float m_timer = 0;
	private float m_activateTimer = 0;
	/// <summary>
	/// Recomputed at the start of each Update and read by UpdateState to move between Idle and
	/// Ready.
	/// </summary>
	private bool m_requirementsMet = false;
	/// <summary>
	/// Set by OnDamaged or OnDeath and acted on at the end of Update.
	/// </summary>
	private bool m_removePowerupOnUpdate = false;
	/// <summary>
	/// False when Start finds no sprite or a disabled one. The visibility syncing in Update is then
	/// skipped.
	/// </summary>
	private bool m_hasSprite = true;

	/// <summary>
	/// Looked up by state name in Start. They are compared against AnimStateMachine.GetState
	/// throughout.
	/// </summary>
	private int m_stateReady, m_stateIdle, m_stateActivate, m_stateActive;

	/// <summary>
	/// Collect calls this right after spawning. It sets the owner and prefab, moves the token onto
	/// the player, and hands the bot settings to a BotHero if present. m_playerData is cleared here
	/// and derived from m_player in Start.
	/// </summary>
	public void Initialise( GameObject player, Powerup prefab )
	{
		m_prefab = prefab;
		m_player = null;
		m_playerData = null;
		// With a null player the token is left unattached, and Update then keeps the requirements
		// unmet.
		if( player != null )
		{
			transform.position = player.transform.position;
			m_player = player.GetComponent<Player>();
			BotHero bot = player.GetComponent<BotHero>();
			if( bot )
			{
				bot.SetPowerupData( m_botExtraCooldown, m_botMoveToUse, m_botUseLikeSpecial, m_botUseDefensivly, m_botUseOnRetreat, m_botUseToGetToEnemy, m_botUseToDodgeThroughDamage );
			}
		}
	}

	public exSpriteAnimClip GetGUIIcon()
	{
		return m_guiIcon;
	}


	/// <summary>
	/// Called on a prefab. Returns the spawned instance, or null when nothing is spawned. The
	/// player data can still record the powerup and get its modifiers without an instance, for
	/// example when the player has no GameObject or fails the hero/monster check.
	/// </summary>
	public static Powerup Collect( Powerup powerupPrefab, PlayerData player, bool fromDeity = false, bool debug = false )
	{
		if( player == null || powerupPrefab == null )
		{
			return null;
		}

		Powerup powerupInstance = null;
		Powerup swapped = player.GameData.GetPowerupSwappablePrefab();

		if( !fromDeity )
			SystemLibrary.OnEntryFound( player, powerupPrefab.gameObject, null );

		// A NoStack prefab the player already owns adds nothing. The special attack block and
		// OnCollectPrefab below still run for it.
		bool isCollectablePowerup = powerupPrefab.m_stackType != eStackType.NoStack || !player.GameData.HasPowerup( powerupPrefab );

		if( isCollectablePowerup )
		{
			// The debug flag forces the swap path even for non-Swap prefabs.
			bool isSwappable = powerupPrefab.m_stackType == eStackType.Swap || debug;

			// spawn new powerup at position of actor
			if( player.GameObject != null && GetHeroMonsterRequirementsMet( powerupPrefab, player ) )
			{
				GameObject powerupObj = ExtentionsMethodsPool.Spawn( powerupPrefab.gameObject, (Vector2)player.GameObject.transform.position, Quaternion.identity );
				powerupInstance = powerupObj.GetComponent<Powerup>();
				if( powerupInstance != null )
				{
					powerupInstance.Initialise( player.GameObject, powerupPrefab );
					// The previously held swappable instance is despawned only after the new one
					// is spawned and initialised.
					if( isSwappable && player.GameData.GetPowerupSwappable() )
						ExtentionsMethodsPool.Despawn( player.GameData.GetPowerupSwappable().gameObject );
				}
			}

			// The old swappable's modifiers are removed by prefab name before the new prefab takes
			// the slot.
			if( isSwappable )
			{
				// remove previous so we can add new
				swapped = player.GameData.GetPowerupSwappablePrefab();
				if( swapped != null )
				{
					player.GameData.RemoveModifiers( swapped.name );
				}

				player.GameData.AddPowerupSwappable( powerupPrefab, powerupInstance );
			}
			else
			{
				player.GameData.AddPowerup( powerupPrefab, powerupInstance );
			}

			// add powerup stats/damage
			ApplyPowerupModifiers( powerupPrefab, player );
		}

		// Runs whether or not the prefab was collectable. A Swap prefab without a special
		// animation clears the hero's special attack.
		if( player.GameObject != null && powerupPrefab.m_stackType == eStackType.Swap && player.IsHero )
		{
			if( powerupPrefab.m_specialAttack.m_animationFront != null )
				player.GameObject.GetComponent<Player>().GetAttackComponent().SetSpecialAttack( powerupPrefab.m_specialAttack, powerupPrefab.m_specialAttackDamageEffects );
			else
				player.GameObject.GetComponent<Player>().GetAttackComponent().RemoveSpecialAttack();
		}

		// child class collect function
		powerupPrefab.OnCollectPrefab( player, powerupInstance != null ? powerupInstance.m_player : null, powerupInstance );

		return powerupInstance;
	}

	/// <summary>
	/// Delegates to the player's game data. Before Start has set m_playerData this only logs an
	/// error.
	/// </summary>
	public void Remove()
	{
		if( GetPrefab() != null && GetPlayerData() != null )
		{
			GetPlayerData().GameData.RemovePowerup( this );
		}
		else
		{
			Debug.LogError( "Failed to remove powerup- " + name );
		}
	}

	/// <summary>
	/// Hero-only needs a hero and monster-only needs a monster. For example, heroOnly on a monster
	/// player gives false.
	/// </summary>
	public static bool GetHeroMonsterRequirementsMet( Powerup powerupPrefab, bool isHero, bool isMonster )
	{
		return ( isHero || !powerupPrefab.m_heroOnly ) && ( isMonster || !powerupPrefab.m_monsterOnly );
	}

	/// <summary>
	/// Same test as the other overload, but the player must also be alive.
	/// </summary>
	public static bool GetHeroMonsterRequirementsMet( Powerup powerupPrefab, PlayerData player )
	{
		return ( player.IsHero || !powerupPrefab.m_heroOnly ) && ( player.IsMonster || !powerupPrefab.m_monsterOnly ) && player.IsAlive;
	}

	/// <summary>
	/// Only activates from Ready. For a primary attack powerup it sets the cooldown override here,
	/// and entering Activate sets it again.
	/// </summary>
	public void OnAttack()
	{
		if( m_activateOn == eActivateOn.Attack && m_states.GetState() == m_stateReady )
		{
			m_states.SetState( m_stateActivate );

			if( m_primaryAttackPowerup && m_player != null )
			{
				m_player.GetComponent<Player>().GetAttackComponent().SetAttackCooldownOverride( true );
			}
		}
	}

	public void OnSpecial()
	{
		if( m_activateOn == eActivateOn.Special && m_states.GetState() == m_stateReady )
			m_states.SetState( m_stateActivate );
	}

	public void OnHitEnemy()
	{
		if( m_activateOn == eActivateOn.HitEnemy && m_states.GetState() == m_stateReady )
			m_states.SetState( m_stateActivate );
	}

	/// <summary>
	/// Removal is deferred to Update instead of happening inside the damage callback.
	/// </summary>
	public void OnDamaged()
	{
		if( m_activateOn == eActivateOn.Damaged && m_states.GetState() == m_stateReady )
		{
			m_states.SetState( m_stateActivate );
		}

		if( m_removeWhenDamaged )
		{
			m_removePowerupOnUpdate = true;
		}
	}

	/// <summary>
	/// Fodder deaths are ignored entirely, both for removal and for activation.
	/// </summary>
	public void OnDeath( bool fodder )
	{
		if( fodder )
			return;

		if( m_removeWhenDamaged )
		{
			m_removePowerupOnUpdate = true;
		}

		if( m_activateOn == eActivateOn.Death && m_states.GetState() == m_stateReady )
		{
			m_states.SetState( m_stateActivate );
		}
	}

	public void OnFriendlyFire()
	{
		if( m_activateOn == eActivateOn.FriendlyFire && m_states.GetState() == m_stateReady )
			m_states.SetState( m_stateActivate );
	}

	public bool GetRemoveOnEncounterEnd()
	{
		return m_heroOnly && m_nextEncounterOnly;
	}

	public bool GetRemoveOnDeath()
	{
		return m_nextEncounterOnly || m_removeWhenDamaged;
	}

	public bool GetRemoveOnBecomeHero()
	{
		return m_monsterOnly && m_nextEncounterOnly;
	}

	public Powerup GetPrefab()
	{
		return m_prefab;
	}

	public PlayerData GetPlayerData()
	{
		return m_playerData;
	}

	/// <summary>
	/// True for primary attack powerups, and for any powerup flagged for removal but not yet
	/// removed by Update.
	/// </summary>
	public bool GetRemoveOnInstanceDestroyed()
	{
		return m_primaryAttackPowerup || m_removePowerupOnUpdate;
	}

	public bool HasSpecialAttack()
	{
		return m_activateOn == eActivateOn.Special || m_specialAttack.m_animationFront != null;
	}


	/// <summary>
	/// A Special powerup sitting in Ready reports a near-instant 0.1 charge. Otherwise it reports
	/// the time computed in Start or set in the inspector.
	/// </summary>
	public float GetSpecialChargeTime()
	{
		if( m_activateOn == eActivateOn.Special && m_states != null && m_states.GetState() == m_stateReady )
			return 0.1f;
		else
			return m_specialAttackChargeTime;
	}

	public bool GetAttackReady()
	{
		return m_activateOn == eActivateOn.Attack && m_states.GetState() == m_stateReady;
	}

	public bool GetSpecialReady()
	{
		return m_activateOn == eActivateOn.Special && m_states.GetState() == m_stateReady;
	}

	public void AddSpecialAttackToPlayer( Attacks attackComponent )
	{
		if( m_specialAttack.m_animationFront != null )
			attackComponent.SetSpecialAttack( m_specialAttack, m_specialAttackDamageEffects );
	}

	protected virtual void OnCollectPrefab( PlayerData playerData, Player player, Powerup instance ) { }

	/// <summary>
	/// A negative id gives identity. Non-negative ids must index m_effects. The player,
	/// token-to-player and player-to-token modes need a player, and without one they also fall to
	/// identity.
	/// </summary>
	public Quaternion GetFaceRotation( int forEffectId )
	{
		if( forEffectId >= 0 )
		{
			if( m_effects[ forEffectId ].m_effectSpawnOrientation == eEffectSpawnOrientation.ePlayer && m_player != null )
			{
				return m_player.GetFaceRotation( forEffectId );
			}
			else if( m_effects[ forEffectId ].m_effectSpawnOrientation == eEffectSpawnOrientation.eToken )
			{
				return Utils.GetDirectionRotation( m_velocity.normalized );
			}
			else if( m_effects[ forEffectId ].m_effectSpawnOrientation == eEffectSpawnOrientation.eTokenToPlayer && m_player != null )
			{
				return Utils.GetDirectionRotation( ( m_player.transform.position - transform.position ).normalized );
			}
			else if( m_effects[ forEffectId ].m_effectSpawnOrientation == eEffectSpawnOrientation.ePlayerToToken && m_player != null )
			{
				return Utils.GetDirectionRotation( ( transform.position - m_player.transform.position ).normalized );
			}
		}
		return Quaternion.identity;
	}

	/// <summary>
	/// eToken uses the sprite's current flip when facing is enabled, and otherwise whether the
	/// token moves left.
	/// </summary>
	public bool GetFlipped( int forEffectId )
	{
		if( forEffectId >= 0 )
		{
			if( m_effects[ forEffectId ].m_effectSpawnOrientation == eEffectSpawnOrientation.ePlayer && m_player != null )
			{
				return m_player.GetFlipped( forEffectId );
			}
			else if( m_effects[ forEffectId ].m_effectSpawnOrientation == eEffectSpawnOrientation.eToken )
			{
				if( GetMovementData().m_faceMoveDirAtSpeed > 0 && m_sprite != null )
					return m_sprite.isHFlipped;

				return m_velocity.x < 0;
			}
		}
		return false;
	}

	public bool GetHeroOnly()
	{
		return m_heroOnly;
	}

	public bool GetMonsterOnly()
	{
		return m_monsterOnly;
	}

	public bool GetAllowEffectRotate( int forEffectId )
	{
		return true;
	}


	/// <summary>
	/// Only ePlayer delegates to the player. Every other case, including ePlayerFeet, returns
	/// Vector2.zero.
	/// </summary>
	public Vector2 GetAttackSpawnNode( int forEffectId )
	{
		if( forEffectId >= 0 && m_effects[ forEffectId ].m_effectSpawnFrom == eEffectSpawnPosition.ePlayer && m_player != null )
		{
			return m_player.GetAttackSpawnNode( forEffectId );
		}
		return Vector2.zero;
	}

	/// <summary>
	/// Returns the player object for ePlayer and ePlayerFeet when a player exists, and otherwise
	/// the token's own object.
	/// </summary>
	public GameObject GetAttackSpawner( int forEffectId )
	{
		if( forEffectId >= 0 )
		{
			if( m_effects[ forEffectId ].m_effectSpawnFrom == eEffectSpawnPosition.ePlayer || m_effects[ forEffectId ].m_effectSpawnFrom == eEffectSpawnPosition.ePlayerFeet )
			{
				if( m_player != null )
				{
					return m_player.gameObject;
				}
			}
		}

		return gameObject;
	}

	public PlayerData GetAttackSpawnerPlayer()
	{
		return m_playerData;
	}

	/// <summary>
	/// Hero spells use the PowerupDamage stack and monsters use MonsterDamage. Anything else, or no
	/// player data, gets null.
	/// </summary>
	public ValueModifierStack GetDamageModifierStack( bool isSpecial )
	{
		if( m_playerData != null )
		{
			if ( m_playerData.IsHero && m_powerupType == ePurchasableType.Spell )
				return m_playerData.GameData.GetModifier( PlayerModifier.eType.PowerupDamage );
			else if ( m_playerData.IsMonster )
				return m_playerData.GameData.GetModifier( PlayerModifier.eType.MonsterDamage );
		}
		return null;
	}
	public ValueModifierStack GetCooldownModifierStack( bool isSpecial ) { return null; }
	public ValueModifierStack GetAttackSpeedModifierStack( bool isSpecial ) { return null; }
	public bool GetSpawnCooldownEffect() { return false; }

	public eStackType GetStackType() { return m_stackType; }

	/// <summary>
	/// Scaled by the global multiplier and rounded to a whole number. For example, 120 × 1.3 gives
	/// 156.
	/// </summary>
	public float GetBaseCost() { return Mathf.RoundToInt( m_cost * SystemBalance.PowerupCostMultiplier ); }

	public string GetDisplayName() { return m_displayName; }
	public string GetDescription() { return m_description; }
	public exSpriteAnimClip GetPurchasableAnim() { return m_animPurchasableBubble; }

	/// <summary>
	/// The soak test makes bots buy every powerup.
	/// </summary>
	public bool GetShouldBotsPurchase() { return m_shouldBotPurchase  || SystemDebug.GetSoakTest(); }
	public List<HeroStatModifier> GetHeroStatModifiers() { return m_heroStatModifiers; }

	public ePurchasableType GetPurchasableType() { return m_powerupType; }

	//
	// Unity Interface
	//

	void Start()
	{
		// Target and current position both start at the spawn point, so the token does not slide
		// in from elsewhere.
		m_targetPosition = transform.position;
		m_currPosition = transform.position;

		m_timer = UnityEngine.Random.value * 60;

		m_sprite = GetComponent<exSprite>();
		if( m_sprite )
		{
			m_hasSprite = m_sprite.enabled;
		}
		else
		{
			m_hasSprite = false;
		}
		// The state machine calls back into UpdateState, OnEnterState and OnExitState. The state
		// ids are looked up by name.
		m_states = GetComponent<AnimStateMachine>();
		if( m_states )
		{
			m_states.SetDelegateUpdateState( UpdateState );
			m_states.SetDelegateOnEnterState( OnEnterState );
			m_states.SetDelegateOnExitState( OnExitState );

			m_stateReady = m_states.GetStateId("Ready");
			m_stateIdle = m_states.GetStateId("Idle");
			m_stateActivate = m_states.GetStateId("Activate");
			m_stateActive = m_states.GetStateId("Active");
		}

		// No regular attacks are added. Each m_effects entry becomes a damage effect at the same
		// index, which keeps effect ids aligned with m_effects.
		Attacks.PlayerAttacksData attackData;
		attackData = new Attacks.PlayerAttacksData();
		attackData.m_attacks = new List<AttackData>();
		attackData.m_attackDamageEffects = new List<DamageEffectData>();
		foreach( var effectData in m_effects )
		{
			attackData.m_attackDamageEffects.Add( effectData );
		}
		m_playerAttacks.Initialise( this, attackData );

		if( m_player != null )
		{
			m_playerData = m_player.GetPlayerData();
			// When no state flag is set, Collect has already applied the modifiers, so only
			// statuses go on here. Removing first keeps them from doubling up under the same name.
			if( !m_modifiersRequireActivate && !m_modifiersRequireReady )
			{
				m_player.RemoveStatus( name );
				foreach( var status in m_statuses )
				{
					if( status != null )
					{
						m_player.AddStatus( status, name );
					}
				}
			}
		}

		// Update special attack charge time based on hero charge modifiers.
		if( m_states != null && m_activateOn == eActivateOn.Special )
		{
			// This is the only time we consider cooldown
			m_specialAttackChargeTime = m_states.GetStateTransitionTime("Wait") +
										m_states.GetStateTransitionTime("Activate") +
										m_states.GetStateTransitionTime("WakeUp");

			// Only the Wait transition absorbs the modifier's change. For a total of 3 s modified
			// to 2.4 s, the diff is -0.6, so Wait 1.0 becomes 0.4, and Wait 0.5 is clamped to
			// 0.01.
			if( m_playerData != null && m_playerData.IsHero && m_playerData.GameData.GetModifier( PlayerModifier.eType.HeroSpecialChargeTime ).Count() > 0 )
			{
				var diff = m_playerData.GameData.Modify( PlayerModifier.eType.HeroSpecialChargeTime, m_specialAttackChargeTime ) - m_specialAttackChargeTime;
				var cooldownState = m_states.GetStateTransitionTime("Wait");
				if( cooldownState != 0.0f)
				{
					// limit wait to 10ms since it should be at least the time of flash anim
					cooldownState = Mathf.Max( 0.01f, cooldownState + diff );
					m_states.SetStateTransitionTime( "Wait", cooldownState );
				}
			}
		}
	}

	/// <summary>
	/// Modifiers keyed by the instance name are removed only when one of the state flags was used.
	/// Statuses are always removed from the player.
	/// </summary>
	void OnDestroy()
	{
		if( m_primaryAttackPowerup )
		{
			Remove();
		}
		if( ( m_modifiersRequireActivate || m_modifiersRequireReady ) )
		{
			if( m_playerData != null )
			{
				m_playerData.GameData.RemoveModifiers( name );
			}
		}

		if( m_player != null )
		{
			m_player.RemoveStatus( name );
		}
	}

	/// <summary>
	/// Each frame it checks requirements, syncs visibility with the owner, moves the token, ticks
	/// attacks, and then handles deferred removal.
	/// </summary>
	void Update()
	{
		// Starts true and is ANDed with each configured check. It is false outright when there is
		// no player or player data.
		m_requirementsMet = true;
		if( m_player && m_playerData != null )
		{
			m_requirementsMet &= GetHeroMonsterRequirementsMet( this, m_playerData );

			if( !string.IsNullOrEmpty( m_requireStatusClass ) )
			{
				m_requirementsMet &= m_player.GetStatusManager().GetHasStatusWithClass( m_requireStatusClass );
			}

			// For Min 50 with Max 80 set, health 60 passes and 90 fails.
			if( m_requireHealth.Min > 0 || (m_requireHealth.m_hasMax && m_requireHealth.Max > 0 ))
			{
				Health health = m_player.GetComponent<Health>();
				m_requirementsMet &= health.GetHealthCurrent() >= m_requireHealth.Min;

				if( m_requireHealth.m_hasMax )
				{
					m_requirementsMet &= health.GetHealthCurrent() <= m_requireHealth.Max;
				}
			}

			if( m_requireFullHealth )
			{
				Health health = m_player.GetComponent<Health>();
				m_requirementsMet &= health.GetHealthCurrent() >= health.GetHealthMax();
			}

			if( m_requireNonFullHealth )
			{
				Health health = m_player.GetComponent<Health>();
				m_requirementsMet &= health.GetHealthCurrent() < health.GetHealthMax();
			}

			if( m_requireBleeding )
			{
				m_requirementsMet &= m_player.GetBleeding();
			}

			if( m_requiredDistance > 0 && m_player != null )
			{
				// Squared distances avoid a square root. A required distance of 30 compares
				// against 900.
				m_requirementsMet &= ( m_player.transform.position - transform.position ).sqrMagnitude < m_requiredDistance * m_requiredDistance;
			}

			if( m_requiredIdleTime > 0 )
			{
				m_requirementsMet &= m_player.GetIdleTime() > m_requiredIdleTime;
			}
			if( m_requireFloorType != default( FloorZone.eType ) )
			{
				m_requirementsMet &= m_player.GetFloorType() == m_requireFloorType;
			}
			if( m_requireKillStreakRange.Min > 0 )
			{
				m_requirementsMet &= m_playerData.StatsLife.GetStat( PlayerStats.eStat.KillsMonster ) >= m_requireKillStreakRange.Min;
			}
			if( m_requireKillStreakRange.Max > 0 && m_requireKillStreakRange.m_hasMax )
			{
				m_requirementsMet &= m_playerData.StatsLife.GetStat( PlayerStats.eStat.KillsMonster ) <= m_requireKillStreakRange.Max;
			}
		}
		else
		{
			m_requirementsMet = false;
		}

		// The token shows when the owner is a hero, or when it is not hero-only and the owner is
		// alive. The state machine, the animation and child renderers follow the sprite. While
		// disabled, the state machine stops all state updates.
		if( m_hasSprite && m_sprite != null && m_player != null  && m_playerData != null)
		{
			if( m_sprite.enabled != (( m_playerData.IsHero || ( !m_heroOnly && m_playerData.IsAlive ))) )
			{
				m_sprite.enabled = !m_sprite.enabled;
				m_states.enabled = m_sprite.enabled;

				exSpriteAnimation anim = GetComponent<exSpriteAnimation>();
				if( anim != null )
					anim.enabled = m_sprite.enabled;

				for( int i = 0; i < transform.childCount; i++ )
				{
					Transform child = transform.GetChild( i );
					if( child.GetComponent<Renderer>() != null )
					{
						child.GetComponent<Renderer>().enabled = m_sprite.enabled;
					}
				}
			}
		}

		if( m_tokenMovement.m_enabled || m_tokenMovementAlt.m_enabled )
		{
			// check for movement constraints
			m_timer += Time.smoothDeltaTime;
			TokenMovementData movementData = GetMovementData();

			if( movementData.m_tokenOffsetPoints.Count > 0 )
			{
				// Offset points change only when the time range is non-zero. A fresh random
				// duration is drawn after each change.
				if( movementData.m_tokenOffsetTime.Min > 0 || movementData.m_tokenOffsetTime.Max > 0 )
				{
					m_tokenOffsetTimer -= Time.deltaTime;
					if( m_tokenOffsetTimer <= 0 )
					{
						m_tokenOffsetTimer = movementData.m_tokenOffsetTime.GetRandom();
						if( movementData.m_tokenOffsetOrdered )
						{
							m_tokenOffsetPoint++;
							if( m_tokenOffsetPoint >= movementData.m_tokenOffsetPoints.Count )
								m_tokenOffsetPoint = 0;
						}
						else
						{
							m_tokenOffsetPoint = UnityEngine.Random.Range( 0, movementData.m_tokenOffsetPoints.Count );
						}
					}
				}
			}

			if( m_player != null )
			{
				// constrain to taget
				Vector2 prevTargetPosition = m_targetPosition;
				m_targetPosition = m_player.transform.position;
				if( movementData.m_tokenOffsetPoints.Count > 0 )
				{
					// The offset is rotated with the player's facing, or mirrored when the
					// player's x scale is negative and flipping is enabled.
					Vector2 tokenOffset = movementData.m_tokenOffsetPoints[ m_tokenOffsetPoint ];
					if( movementData.m_tokenRotateWithPlayer )
					{
						tokenOffset = m_player.GetFaceRotation( -1 ) * tokenOffset;
					}
					else if( m_player.transform.localScale.x < 0 && movementData.m_tokenFlipWithPlayer )
					{
						tokenOffset.x = -tokenOffset.x;
					}
					m_targetPosition += tokenOffset;
				}

				// discontinuity, move instantly
				if( ( prevTargetPosition - m_targetPosition ).sqrMagnitude > 10000 ) // 100 distance
				{
					// The position snaps to the new target but velocity is kept.
					m_currPosition = m_targetPosition;
				}
			}

			// move towards target
			Vector2 dir = m_targetPosition - m_currPosition;
			float mag = Utils.NormalizeMag( ref dir );

			// With a dampening distance of 20 and 5 units left, acceleration is 400 × 0.25 = 100,
			// so the token eases in near its target.
			float accel = movementData.m_tokenDampeningDist == 0
						? movementData.m_tokenAcceleration
						: Mathf.Lerp( 0.0f, movementData.m_tokenAcceleration, Mathf.Clamp01( mag / movementData.m_tokenDampeningDist ) );

			m_velocity += dir * ( accel * Time.smoothDeltaTime );
			// Drag is proportional to velocity and clamped so a frame never removes more than all
			// of it.
			m_velocity -= m_velocity * Mathf.Clamp01(movementData.m_tokenAcceleration / movementData.m_tokenMaxSpeed * Time.smoothDeltaTime);

            m_currPosition += m_velocity * Time.smoothDeltaTime;

            // Holds x before this frame's move for the facing check below.
            float prevPosition = transform.position.x;

			// apply oscillate
            if( (float)movementData.m_tokenSinX > 1e-5f || (float)movementData.m_tokenSinY > 1e-5f )
            {
                transform.position = (Vector3)m_currPosition
                                   + new Vector3((float)movementData.m_tokenSinX * Mathf.Sin((float)movementData.m_tokenSinDeltaX * m_timer),
                                            (float)movementData.m_tokenSinY * Mathf.Sin(Mathf.PI / 2.0f + ((float)movementData.m_tokenSinDeltaY * m_timer)),
                                                  transform.position.z);
            }
            else
            {
                transform.position = new Vector3( m_currPosition.x,
                                                  m_currPosition.y,
                                                  transform.position.z );
            }

			// face move direction
			if( movementData.m_faceMoveDirAtSpeed > 0 && m_sprite != null )
			{
				// Turns displacement into speed. Moving -0.2 units in 0.0167 s is about -12, which
				// passes a threshold of 10 and flips the sprite to face left.
				prevPosition = transform.position.x - prevPosition; // force of movement over update
				if( !m_sprite.isHFlipped && prevPosition / Time.smoothDeltaTime < -movementData.m_faceMoveDirAtSpeed )
				{
					m_sprite.HFlip();
				}
				else if( m_sprite.isHFlipped && prevPosition / Time.smoothDeltaTime > movementData.m_faceMoveDirAtSpeed )
				{
					m_sprite.HFlip();
				}
			}
		}
		else if( m_player != null )
		{
			// Without token movement the token sits exactly on the player.
			transform.position = m_player.transform.position;
		}

		m_playerAttacks.Update();

		// onDestroy with a remove won't work because Game.OnRoundEnd is cleared and we therefore miss the delete notification.
		if( m_removePowerupOnUpdate )
		{
			m_removePowerupOnUpdate = false;
			Remove();
		}
	}

	/// <summary>
	/// Both this and AnimEffect start the attack at the given index into m_effects.
	/// </summary>
	private void AnimAttack( int effectId )
	{
		m_playerAttacks.StartAttack( effectId );
	}

	private void AnimEffect( int effectId )
	{
		m_playerAttacks.StartAttack( effectId );
	}

	/// <summary>
	/// Uses SendMessage's default options, so a missing receiver is reported. The activation path
	/// passes DontRequireReceiver instead.
	/// </summary>
	private void AnimMessage()
	{
		if( m_player && !string.IsNullOrEmpty( m_message ) )
		{
			m_player.SendMessage( m_message, m_messageParams );
		}
	}

	/// <summary>
	/// If Play fails because the clip is not on the Animation component yet, the clip is added
	/// under its own name and played.
	/// </summary>
	private void AnimPlayAnim( Object animation )
	{
		Animation anim = GetComponent<Animation>();
		AnimationClip clip = animation as AnimationClip;
		if( anim != null && clip != null && !anim.Play( clip.name ) )
		{
			anim.AddClip( clip, clip.name );
			anim.Play( clip.name );
		}
	}

	/// <summary>
	/// Statuses added here are keyed by m_displayName, not by the object name used by the
	/// RemoveStatus calls in this class.
	/// </summary>
	private void AnimAddStatus( Object statusObj )
	{
		GameObject statusPrefab = statusObj as GameObject;
		if( statusPrefab == null || m_player == null )
			return;

		Status status = statusPrefab.GetComponent<Status>();
		if( status != null )
		{
			m_player.AddStatus( status, m_displayName );
		}
	}

	/// <summary>
	/// Uses QueueState rather than SetState for Idle and Ready moves driven by requirements and for
	/// the Time countdown. A Time powerup activates once the timer drops below zero while it stays
	/// in Ready.
	/// </summary>
	private void UpdateState( int stateId, string stateName )
	{
		if( stateId == m_stateIdle ) // idle
		{
			if( m_requirementsMet )
			{
				m_states.QueueState( m_stateReady );
			}
		}
		else if( stateId == m_stateReady ) // ready
		{
			if( !m_requirementsMet )
			{
				m_states.QueueState( m_stateIdle );
			}
			else if( m_activateOn == eActivateOn.Time )
			{
				m_activateTimer -= Time.deltaTime;
				if( m_activateTimer < 0 )
				{
					m_states.QueueState( m_stateActivate );
				}
			}
		}
	}

	/// <summary>
	/// The timer is rolled again on every call, but the rest runs only when the state actually
	/// changed.
	/// </summary>
	private void OnEnterState( int oldStateId, string oldStateName )
	{
		m_activateTimer = m_activateOnTime.GetRandom();

		if( m_states.GetState() != oldStateId )
		{
			if( m_modifiersRequireReady && m_player != null && m_playerData != null )
			{
				if( m_states.GetState() == m_stateReady ) // apply
				{
					m_playerData.GameData.RemoveModifiers( name );
					foreach( var modifier in m_modifiers )
					{
						if( modifier != null )
							m_playerData.GameData.AddSpecialModifier( name, modifier );
					}

					m_player.RemoveStatus( name );
					foreach( var status in m_statuses )
					{
						if( status != null )
						{
							m_player.AddStatus( status, name );
						}
					}
				}
				else if( m_states.GetState() == m_stateIdle ) // remove
				{
					m_playerData.GameData.RemoveModifiers( name );
					m_player.RemoveStatus( name );
				}
			}


			// Modifiers applied for Activate are taken off again in OnExitState.
			if( m_modifiersRequireActivate && m_player != null && m_playerData != null )
			{
				if( m_states.GetState() == m_stateActivate )
				{
					m_playerData.GameData.RemoveModifiers( name );		// remove any previous
					foreach( var modifier in m_modifiers )
					{
						if( modifier != null )
							m_playerData.GameData.AddSpecialModifier( name, modifier );
					}

					m_player.RemoveStatus( name ); 		// remove any previous
					foreach( var status in m_statuses )
					{
						if( status != null )
						{
							m_player.AddStatus( status, name );
						}
					}
				}
			}

			if( m_states.GetState() == m_stateActivate )
			{
				if( m_effectSpawnOnActivate )
				{
					m_playerAttacks.StartAttack( 0 );
				}
				if( m_messageOnActivate && m_player != null && !string.IsNullOrEmpty( m_message ) )
				{
					m_player.SendMessage( m_message, m_messageParams, SendMessageOptions.DontRequireReceiver );
				}
				if( m_primaryAttackPowerup && m_player != null )
				{
					m_player.GetComponent<Player>().GetAttackComponent().SetAttackCooldownOverride( true );
				}
			}

			// Leaving the override on until Ready keeps the primary attack cooldown overridden
			// through Activate and Active.
			if( m_states.GetState() == m_stateReady )
			{
				if( m_primaryAttackPowerup && m_player != null )
				{
					m_player.GetComponent<Player>().GetAttackComponent().SetAttackCooldownOverride( false );
				}
			}

			// check if we need to update characters style of movement
			if( ( m_tokenMoveAltWhenActive && ( m_states.GetState() == m_stateActivate ||
				( oldStateId == m_stateActivate && m_states.GetState() != m_stateActive ) ) ) || oldStateId == m_stateActive )
			{
				// simulate token tick being triggered to create offset correctly
				m_tokenOffsetTimer = 0.001f;
			}
			// Setting the timer just above zero makes the next Update pick an offset point from
			// the movement set now in use.
			if( m_tokenMoveAltWhenReady )
			{
				if( m_states.GetState() == m_stateReady || oldStateId == m_stateReady )
				{
					// simulate token tick being triggered to create offset correctly
					m_tokenOffsetTimer = 0.001f;
				}
			}
		}
	}

	/// <summary>
	/// Acts only when leaving Activate for a different state. It removes the modifiers and statuses
	/// that the Activate mode applied.
	/// </summary>
	private void OnExitState( int newStateId, string newStateName )
	{
		if( m_states.GetState() == m_stateActivate  && newStateId != m_stateActivate )
		{
			if( m_modifiersRequireActivate && m_player != null && m_playerData != null )
			{
				m_playerData.GameData.RemoveModifiers( name );
				m_player.RemoveStatus( name ); // remove any previous
			}
		}
	}

	/// <summary>
	/// Defaults to the main set. The alternate set is used in Ready or in Activate/Active,
	/// according to the two flags.
	/// </summary>
	private TokenMovementData GetMovementData()
	{
		TokenMovementData movementData = m_tokenMovement;
		if( m_tokenMoveAltWhenReady && m_states.GetState() == m_stateReady )
		{
			movementData = m_tokenMovementAlt;
		}
		if( m_tokenMoveAltWhenActive )
		{
			if( m_states.GetState() == m_stateActivate || m_states.GetState() == m_stateActive )
			{
				movementData = m_tokenMovementAlt;
			}
		}
		return movementData;
	}

	/// <summary>
	/// Keyed by the prefab's name. Special modifiers are skipped when a state flag will apply them
	/// later, but hero stat increments always happen.
	/// </summary>
	private static void ApplyPowerupModifiers( Powerup powerupPrefab, PlayerData player)
	{
		if( !powerupPrefab.m_modifiersRequireReady && !powerupPrefab.m_modifiersRequireActivate )
		{
			foreach( var modifier in powerupPrefab.m_modifiers )
			{
				if( modifier != null )
					player.GameData.AddSpecialModifier( powerupPrefab.name, modifier );
			}
		}
		foreach( var modifier in powerupPrefab.m_heroStatModifiers )
		{
			player.GameData.IncrementHeroStat( modifier.m_type, modifier.m_amount );
		}
	}

	/// <summary>
	/// Removes the modifiers keyed by the prefab's name, and does nothing if either argument is
	/// null.
	/// </summary>
	private static void RemovePowerupModifiers( Powerup powerupPrefab, PlayerData player )
	{
		if( powerupPrefab != null && player != null)
		{
			player.GameData.RemoveModifiers( powerupPrefab.name );
		}
	}
}
