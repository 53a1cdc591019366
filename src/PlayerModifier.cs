/*
 * Serializable record of one player modifier: the quantity it changes, how the value is combined
 * through ValueModifier, the value itself and a float priority.
 */
using UnityEngine;

[System.Serializable]
public class PlayerModifier
{
	/// <summary>
	/// Only the first two members have explicit values and the rest count up from 1, so Count
	/// equals the number of members before it.
	/// </summary>
	public enum eType
	{
		HeroHealth = 0,
		MonsterHealth = 1,
		HeroSpeed,
		MonsterSpeed,
		HeroAccel,
		MonsterAccel,
		HeroDecel,
		MonsterDecel,
		HeroDamage,
		MonsterDamage,
		HeroAttackCooldown,
		MonsterAttackCooldown,
		Knockback,
		AttackMovement,
		HeroMoveAnimSpeed,
		MonsterMoveAnimSpeed,
		HeroAttackAnimSpeed,
		MonsterAttackAnimSpeed,
		TrapDamage,
		PowerupDamage,
		EctoplasmMax,
		PurchasableCost,
		XPSpawned,
		VitaePerLevel,
		HeroDamageResistance,
		MonsterDamageResistance,
		HeroBleedRatio,
		MonsterBleedRatio,
		HeroSpecialChargeTime,
		MonsterSpecialChargeTime,
		HeroHealthyRatio,
		MonsterHealthyRatio,
		EctoplasmPerPickup,
		Count
	};
	
	public eType							m_modify;
	public ValueModifier.eModifierType		m_type;
	public float							m_value;
	public float							m_priority;
}
