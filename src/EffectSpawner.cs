/*
 * Lets a non-player object spawn damage effects through an Attacks instance. Awake builds attack
 * data with an empty attack list and the serialized effect list, then registers this object as the
 * IAttacksOwner. Update ticks Attacks every frame. SpawnEffect and both event handlers start an
 * attack by effect index. The owner callbacks ignore the effect id: they report this transform's
 * node, rotation and flip, and no player, modifiers or cooldown effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectSpawner : MonoBehaviour, IAttacksOwner
{
    //VARIABLES
    [SerializeField] Vector2 m_spawnNode = Vector2.zero;
    [SerializeField] List<DamageEffectData> m_effects = new List<DamageEffectData>(1);
    
    private Transform m_transform = null;
    private Attacks m_attacks = new Attacks();
    
    //FUNCTIONS
    public Attacks GetAttacks()
    {
        return m_attacks;
    }

    // Effect Spawner functions
    public void SpawnEffect(int effectId)
    {
        m_attacks.StartAttack(effectId);
    }

    // IAttacksOwnerFunctions
    public Vector2 GetAttackSpawnNode(int forEffectId)
    {
        return m_spawnNode;
    }

    public Quaternion GetFaceRotation(int forEffectId)
    {
        // A negative world x scale counts as flipped, and the z angle is then mirrored. Example:
        // 30° becomes 150°.
        if (GetFlipped(-1))
        {
            // Flip Quaternion
            return Quaternion.Euler(0f, 0f, 180f - m_transform.eulerAngles.z);
        }
        else
        {
            // Keep Quaternion
            return m_transform.rotation;
        }
    }

    public bool GetFlipped(int forEffectId)
    {
        return m_transform.lossyScale.x < 0f;
    }

    public bool GetAllowEffectRotate(int forEffectId)
    {
        return true;
    }

    public GameObject GetAttackSpawner(int forEffectId)
    {
        return gameObject;
    }

    public PlayerData GetAttackSpawnerPlayer()
    {
        return null;
    }

    public ValueModifierStack GetDamageModifierStack(bool isSpecial)
    {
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
	
	//UNITY FUNCTIONS
	void Awake()
	{
        // Cached first, because the owner callbacks that Attacks may call read m_transform.
        m_transform = transform;

        Attacks.PlayerAttacksData data;
        data = new Attacks.PlayerAttacksData();
        data.m_attacks = new List<AttackData>();
        data.m_attackDamageEffects = m_effects;

        m_attacks.Initialise(this, data);
	}

    void Update()
    {
        m_attacks.Update();
    }
	
	//EVENT FUNCTIONS
    void AnimAttack(int effectId)
    {
		m_attacks.StartAttack(effectId);
    }

    void AnimEffect(int effectId)
    {
        m_attacks.StartAttack(effectId);
    }
}
