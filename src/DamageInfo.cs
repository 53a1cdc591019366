using UnityEngine;

/// <summary>
/// This class represents where damage comes from. The object may be the owner of an attack, or the owner of a projectile, or the collider in the case of environmental damage.
/// </summary>
public class DamageSource
{
	/// <summary>
	/// The source of damage, quite commonly this is a projectile or a weapon.
	/// </summary>
	public GameObject	m_source;		// this may be a projectile etc
	
	/// <summary>
	/// The owner of the damage source, whether its a projectile or card or what-have-you.
	/// </summary>
	public GameObject	m_sourceOwner;	// this is the owner of the projectile
	
	/// <summary>
	/// If the owner of the damage source is, infact, a player, this is a handly cache for it.
	/// </summary>
	public GameObject	m_sourceOwnerPlayer;	// this is the player owner of the projectile
	
	/// <summary>
	/// The info regarding the player that owns this damage source.
	/// </summary>
	public PlayerData	m_sourcePlayer; // for the player source only..
	
	/// <summary>
	/// The attack index for each of the attacks this player has.
	/// </summary>
	public int			m_sourceAttack;	// the owner attack id
	/// <summary>
	/// The attack universal index for each of the player attacks since they'll all be numbered starting at 0 by default.
	/// </summary>
	public int			m_sourceAttackUId;	// the owner attack id
	
	/// <summary>
	/// The modifier that modifies damage sources that includes the strength of the weapon as well as player mods etc etc.
	/// </summary>
	public ValueModifierStack m_damageMod;
	
	/// <summary>
	/// Attached properties where this damage is attached to the player or the thing that caused the damage.
	/// </summary>
	public bool			m_attached;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="DamageSource"/> class.
	/// </summary>
	/// <param name='source'>
	/// The source of the damage.
	/// </param>
	/// <param name='sourceOwner'>
	/// The owner of the source of the damage.
	/// </param>
	/// <param name='sourcePlayer'>
	/// The player of the source of the damage.
	/// </param>
	public DamageSource(GameObject source, GameObject sourceOwner, PlayerData sourcePlayer)
	{
		m_source = source;
		m_sourceOwner = sourceOwner;
		m_sourcePlayer = sourcePlayer;
		// With a PlayerData, the owner-player is that player's object. Otherwise it is the owner
		// itself, which may not be a player.
		m_sourceOwnerPlayer = sourcePlayer != null? sourcePlayer.GameObject : sourceOwner;
		// -1 marks "no attack", and the damage modifier is left null.
		m_sourceAttack = -1;
		m_sourceAttackUId = -1;
		m_attached = false;
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="DamageSource"/> class.
	/// </summary>
	/// <param name='source'>
	/// The source of damage.
	/// </param>
	/// <param name='sourceOwner'>
	/// The owner of said source.
	/// </param>
	/// <param name='sourcePlayer'>
	/// If this is a player probably then this will be non-null.
	/// </param>
	/// <param name='sourceAttack'>
	/// The attack ID of said source (if its a player)
	/// </param>
	/// <param name='sourceAttackUId'>
	/// The attack UID of said source (if its a specific attack)
	/// </param>
	/// <param name='damageMod'>
	/// The damage modifier to the damage source.
	/// </param>
	/// <param name='attached'>
	/// Whether the damage source is attached to the object.
	/// </param>
	public DamageSource(GameObject source, GameObject sourceOwner, PlayerData sourcePlayer, int sourceAttack, int sourceAttackUId, ValueModifierStack damageMod, bool attached)
	{
		m_source = source;
		m_sourceOwner = sourceOwner;
		m_sourcePlayer = sourcePlayer;
		m_sourceOwnerPlayer = sourcePlayer != null? sourcePlayer.GameObject : sourceOwner;
		m_sourceAttack = sourceAttack;
		m_sourceAttackUId = sourceAttackUId;
		m_damageMod = damageMod;
		m_attached = attached;
	}
	
	/// <summary>
	/// Determines whether this instance is friendly the specified player.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is friendly the specified player; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='player'>
	/// Player ower to check on.
	/// </param>
	public bool IsFriendly(GameObject player) 
	{
		// A null target always counts as friendly. Otherwise damage is friendly only when neither
		// the source's owner-player nor the target is the hero. Any pairing involving the hero
		// counts as hostile.
		return player == null || (m_sourceOwnerPlayer != SystemPlayers.GetHeroPlayerData().GameObject && player != SystemPlayers.GetHeroPlayerData().GameObject);
	}
}

/// <summary>
/// Representation of damge meted out to something.
/// </summary>
public class DamageInfo
{
	/// <summary>
	/// The amount to damage the thing by.
	/// </summary>
	public float m_amount;
	
	/// <summary>
	/// The knockback multiplier of the attack.
	/// </summary>
	public float m_knockbackMultiplier = 1;
	
	/// <summary>
	/// The stun time of the attack.
	/// </summary>
	public float m_stunTime;
	/// <summary>
	/// Status and the victim are not set by the constructor. Callers fill them in after
	/// construction.
	/// </summary>
	public Status m_status;
	public DamageSource m_source;
	/// <summary>
	/// This is the direction of the source of the damage, as stated in the constructor's
	/// documentation.
	/// </summary>
	public Vector2 m_direction;
	public GameObject m_victim;
	
	public exSpriteAnimClip m_animOnContact;
	public exSpriteAnimClip m_animOnContactVictim;
	
	/// <summary>
	/// Set when the damage is produced by a status effect rather than a direct hit.
	/// </summary>
	public bool m_isDamageFromStatus = false;

	/// <summary>
	/// Initializes a new instance of the <see cref="DamageInfo"/> class.
	/// </summary>
	/// <param name='amount'>
	/// The amount to damage the thing by.
	/// </param>
	/// <param name='knockbackMultiplier'>
	/// The knockback multiplier for this attack.
	/// </param>
	/// <param name='stunTime'>
	/// The stun time for this attack.
	/// </param>
	/// <param name='direction'>
	/// The vector of the direction of the source of this damage.
	/// </param>
	/// <param name='source'>
	/// The source of the damage.
	/// </param>
	public DamageInfo(float amount, float knockbackMultiplier, float stunTime, Vector2 direction, DamageSource source)
	{
		m_amount = amount;
		m_knockbackMultiplier = knockbackMultiplier;
		m_stunTime = stunTime;
		m_source = source;
		m_direction = direction;
	}
}
