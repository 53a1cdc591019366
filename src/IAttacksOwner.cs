/*
 * Contract for whatever spawns attacks: per-effect spawn position, facing, flip and spawner, the
 * owning player, and modifier stacks for damage, cooldown and attack speed.
 */
using UnityEngine;

public interface IAttacksOwner
{
	Vector2		GetAttackSpawnNode(int forEffectId);
	Quaternion	GetFaceRotation(int forEffectId);
	bool		GetFlipped(int forEffectId);
	bool		GetAllowEffectRotate(int forEffectId);
	GameObject	GetAttackSpawner(int forEffectId);
	PlayerData	GetAttackSpawnerPlayer();
	ValueModifierStack GetDamageModifierStack( bool isSpecial );
	ValueModifierStack GetCooldownModifierStack( bool isSpecial );
	ValueModifierStack GetAttackSpeedModifierStack( bool isSpecial );
	bool GetSpawnCooldownEffect();
}
