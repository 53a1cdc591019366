/*
 * Serializable weapon templates. SpecialAttackData and Combo are plain data held inside a Weapon
 * component. Weapon also holds the base attack list, the chances and ranges that WeaponData.Init
 * rolls against, and the pools of magic and statuses to pick from. Nothing here rolls or changes
 * state; WeaponData reads these fields to build one concrete weapon.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpecialAttackData
{
    public string m_name;

    public float m_chargeTime;

    /// <summary>
    /// Appended after the combo-filtered attacks by WeaponData.CreateWeaponAttackData, which
    /// records its index as the special attack id.
    /// </summary>
    public AttackData m_attackData;

	public float m_cost = 10;

}


[System.Serializable]
public class Combo
{
    /// <summary>
    /// Each member is a single bit, 0 through 15, and bit i stands for entry i of Weapon.m_attacks,
    /// so the named members cover the first sixteen attacks.
    /// </summary>
    [System.Flags]
    public enum eComboIds
    {
        Anim_A = (1 << 0),
        Anim_B = (1 << 1),
        Anim_C = (1 << 2),
        Anim_D = (1 << 3),
        Anim_E = (1 << 4),
        Anim_F = (1 << 5),
        Anim_G = (1 << 6),
        Anim_H = (1 << 7),
        Anim_I = (1 << 8),
        Anim_J = (1 << 9),
        Anim_K = (1 << 10),
        Anim_L = (1 << 11),
        Anim_M = (1 << 12),
        Anim_N = (1 << 13),
        Anim_O = (1 << 14),
        Anim_P = (1 << 15),
    }

    public string m_name;

    public string m_description = string.Empty;

    /// <summary>
    /// Multiplied into Weapon.m_cost in GetBaseCost, before the keyword adjustment.
    /// </summary>
    public float m_costMultiplier = 1f;

    public exSpriteAnimClip m_animationIdle;

    public exSpriteAnimClip m_animationRun;

    public int m_relativeDamage;

    public int m_relativeSpeed;

    public int m_relativeRange;

    public float m_comboCooldown = 0.7f;

    /// <summary>
    /// Multiplied into the rolled keyword multiplier at the end of Init; the Low/High checks
    /// compare against it, so a combo's own scaling is not read as a keyword.
    /// </summary>
    public float m_damageMult = 1f;

    public float m_speedMult = 1f;

    public Powerup m_powerup;

    // color
    public ColorSwap[] m_playerColorSwap;
    
    /// <summary>
    /// Default -1 sets every bit, so all of the weapon's attacks are kept; e.g. 5 (Anim_A | Anim_C)
    /// keeps only attacks 0 and 2.
    /// </summary>
    [BitMask(typeof(eComboIds))]
    public int m_attacks = -1;
}

public class Weapon : MonoBehaviour
{
    #region data

    public string m_weaponName;

    public string m_weaponDescription;

    public int m_cost;

    public bool m_shouldBotPurchase;

    #endregion
    #region graphics
    
    public exSpriteAnimClip m_animationPurchasableBubble;

    public exSpriteAnimClip m_animationIdle;

    public exSpriteAnimClip m_animationRun;

    public exSpriteAnimClip m_animationIdleMagic;

    public exSpriteAnimClip m_animationRunMagic;

    #endregion
    #region attacks

    public Vector2 m_attackSpawnNode;

    public Attacks.eAttackOrderType m_attackOrderType;

    public float m_attackSpeed;

    public float m_comboResetTime;

    public bool m_showDirectionIndicator;

	public bool m_specialCancelsCooldown;

    public List<Combo> m_combos;

    /// <summary>
    /// Order matters: the index of each entry is the bit tested against Combo.m_attacks.
    /// </summary>
    public List<AttackData> m_attacks;

    public List<DamageEffectData> m_attackDamageEffects;

    #endregion
    #region modifier : magic

    /// <summary>
    /// Level is rounded to an int in Init; magic is only picked when both the rolled level and the
    /// rolled chance are above zero.
    /// </summary>
    public MinMaxRange m_magicLevelRange;

    public MinMaxRange m_magicChanceRange;

    public List<WeaponMagic> m_magic;

    public List<SpecialAttackData> m_specialAttacks;

    #endregion
    #region modifier: speed/damage

    public MinMaxRange m_damageMultRange;

    public MinMaxRange m_speedMultRange;

    /// <summary>
    /// Low is rolled first and high only when low misses, so one roll never gives both the weak and
    /// the strong keyword.
    /// </summary>
    public float m_chanceOfDamageLow;

    public float m_chanceOfDamageHigh;

    public float m_chanceOfSpeedLow;

    public float m_chanceOfSpeedHigh;

    #endregion
    #region modifier: status

    public float m_chanceOfOwnerStatus;

    public List<Status> m_ownerStatus;

    public float m_chanceOfStatus;

    public List<Status> m_status;

    /// <summary>
    /// Scaled by the chosen status's crit multiplier and clamped to 0..1 before the status chance
    /// is rolled.
    /// </summary>
    public MinMaxRange m_critChanceRange;

    #endregion
    #region modifiers

    public List<PlayerModifier> m_modifiers;

    #endregion
    #region relational

    public int m_relativeDamage;

    public int m_relativeSpeed;

    public int m_relativeRange;

    #endregion
    #region misc

    public bool m_holdToAim = false;

    #endregion

    /// <summary>
    /// Starts with one default Combo whose all-ones mask keeps every attack, so a weapon built in
    /// code still has a combo at index 0.
    /// </summary>
    public Weapon()
    {
        m_weaponName = string.Empty;
        m_weaponDescription = string.Empty;
        m_cost = 20;
        m_shouldBotPurchase = true;
        m_attackSpawnNode = Vector2.right;
        m_attackSpeed = 1;
		m_specialCancelsCooldown = true;
        List<Combo> list = new List<Combo>();
        list.Add(new Combo());
        m_combos = list;
        m_attacks = new List<AttackData>(1);
        m_attackDamageEffects = new List<DamageEffectData>(1);
        m_magic = new List<WeaponMagic>();
        m_specialAttacks = new List<SpecialAttackData>();
        m_chanceOfDamageLow = 0.1f;
        m_chanceOfDamageHigh = 0.1f;
        m_chanceOfSpeedLow = 0.1f;
        m_chanceOfSpeedHigh = 0.1f;
        m_ownerStatus = new List<Status>();
        m_status = new List<Status>();
        m_critChanceRange = new MinMaxRange(0.1f, 0.5f );
        m_modifiers = new List<PlayerModifier>();
    }
}

/// <summary>
/// A damage effect keyed by m_name, returned by GetMagicTagResult only when the weapon's magic
/// level is strictly above m_magicLevelRequired.
/// </summary>
[System.Serializable]
public class WeaponMagicEffectData : DamageEffectData
{
    public string m_name;

    public int m_magicLevelRequired;
}

public class WeaponMagic : MonoBehaviour
{
    [SerializeField]
    private int m_magicLevelRequired;

    [SerializeField]
    private GameObject m_prefabContactEffect;

    [SerializeField]
    private exSpriteAnimClip m_runAnim;

    [SerializeField]
    private exSpriteAnimClip m_idleAnim;

    [SerializeField]
    private ColorSwap[] m_playerColourSwap;

    [SerializeField]
    private string m_displayName = string.Empty;

    [SerializeField]
    private float m_weaponCostPerLevel = 20f;

    [SerializeField]
    private Color m_swipeTint = Color.white;

    [SerializeField]
    private List<WeaponMagicEffectData> m_effects = new List<WeaponMagicEffectData>();

    /// <summary>
    /// Linear search returning the first effect whose name matches exactly, or null when none does.
    /// </summary>
    public WeaponMagicEffectData GetEffect(string name)
    {
        foreach (WeaponMagicEffectData current in this.m_effects)
        {
            if (current.m_name == name)
            {
                return current;
            }
        }
        return null;
    }

    public string GetDisplayName()
    {
        return this.m_displayName;
    }

    public float GetWeaponCostPerLevel()
    {
        return this.m_weaponCostPerLevel;
    }

    public List<WeaponMagicEffectData> GetEffects()
    {
        return this.m_effects;
    }

    public int GetLevelRequired()
    {
        return this.m_magicLevelRequired;
    }

    public GameObject GetContactEffect()
    {
        return this.m_prefabContactEffect;
    }

    public Color GetColor()
    {
        return this.m_swipeTint;
    }

    public exSpriteAnimClip GetIdleAnim()
    {
        return this.m_idleAnim;
    }

    public exSpriteAnimClip GetRunAnim()
    {
        return this.m_runAnim;
    }

    public ColorSwap[] GetColorSwap()
    {
        return this.m_playerColourSwap;
    }
}
