/*
 * Turns a Weapon template into one rolled, purchasable weapon instance. Init picks a combo and
 * randomly rolls the damage and speed keywords, a special attack, magic and statuses; the other
 * methods only read those rolled fields. Cost, display name and description are computed on first
 * request and cached in private fields, so they must be asked for after Init.
 * CreateWeaponAttackData gives the combat side the combo-filtered attack list, and the Compare
 * methods rank two instances against each other.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponData : IPurchasable
{
    #region indicates weapon type etc

    public Weapon m_weapon;
    private string m_name;
    private string m_namePrefix;
    private string m_namePostfix;
    private string m_description;

    #endregion
    #region randomised

    public float m_damageMult;

    public float m_speedMult;

    public SpecialAttackData m_specialAttack;

    public WeaponMagic m_magic;

    public int m_magicLevel;

    public float m_magicChance;

    public Status m_ownerStatus;

    public Status m_status;

    public float m_statusChance;

    #endregion
    #region combo

    public Combo m_combo;

    #endregion
    #region deterministic

    /// <summary>
    /// -1 marks the cost as not yet computed; GetBaseCost fills it once and returns it on later
    /// calls.
    /// </summary>
    private float m_cost = -1;

    #endregion

    #region construction

    /// <summary>
    /// Picks a random unlocked combo. When every combo is locked, it logs an error and falls back
    /// to index 0 rather than leaving the weapon without one.
    /// </summary>
    public void Init(Weapon weapon)
    {
        // if no combos, use base (ie. Fists/Staff)
        if (weapon.m_combos.Count == 0)
        {
            Init(weapon, combo: 0);
        }
        else
        {
            // find all combos that are unlocked
            List<int> indexList = new List<int>();
            for (int i = 0; i < weapon.m_combos.Count; i++)
            {
                if (SystemUnlocks.GetLocked(weapon.gameObject, weapon.m_combos[i].m_name))
                {
                    continue;
                }
                indexList.Add(i);
            }
            // secondary protection against errors...
            if (indexList.Count == 0)
            {
                if (SystemDebug.ErrorsEnabled)
                {
                    Debug.LogError("Unlocked weapon that shoud be locked: " + weapon.m_weaponName);
                }
                Init(weapon, 0);
                return;
            }
            Init(weapon, indexList[Random.Range(0, indexList.Count)]);
        }
    }

    public void Init(Weapon weapon, string comboName, bool noModifiers = false)
    {
        // FindIndex yields -1 for a missing name; Init is still called with it, and the combo is
        // only assigned if IsIndexValid accepts that index.
        int combo = weapon.m_combos.FindIndex(item => item.m_name == comboName);
        if (combo < 0)
        {
            if (SystemDebug.ErrorsEnabled)
            {
                Debug.LogError("Init weapon- Combo Not Found: " + comboName + " for weapon " + weapon.m_weaponName);
            }
        }
        Init(weapon, combo, noModifiers);
    }

    /// <summary>
    /// Rolls in a fixed order: keywords on a base multiplier of 1, then the special attack, then
    /// magic and statuses, and last the combo multipliers are folded in. noModifiers skips the
    /// keyword and normal status rolls. debugModifiers disables the random keyword rolls, so only
    /// the SystemDebug flags apply, and takes the statuses from SystemDebug.
    /// </summary>
    public void Init(Weapon weapon, int combo, bool noModifiers = false, bool debugModifiers = false)
    {
        #region base

        m_weapon = weapon;

        // assign base values
        m_speedMult = 1;
        m_damageMult = 1;

        #endregion
        #region keywords

        // Low and high are separate rolls: with both chances at 0.1, high lands about 9% of the
        // time, since the low roll must miss first (0.9 × 0.1).
        if (!noModifiers)
        {
            // keyword - damage/speed
            if ((Random.value < m_weapon.m_chanceOfDamageLow && !debugModifiers) || Singleton<SystemDebug>.Get.m_weaponWeak)
            {
                m_damageMult = m_weapon.m_damageMultRange.Min;
            }
            else if ((Random.value < m_weapon.m_chanceOfDamageHigh && !debugModifiers) || Singleton<SystemDebug>.Get.m_weaponStrong)
            {
                m_damageMult = m_weapon.m_damageMultRange.Max;
            }

            if ((Random.value < m_weapon.m_chanceOfSpeedLow && !debugModifiers) || Singleton<SystemDebug>.Get.m_weaponSlow)
            {
                m_speedMult = m_weapon.m_speedMultRange.Min;
            }
            else if ((Random.value < m_weapon.m_chanceOfSpeedHigh && !debugModifiers) || Singleton<SystemDebug>.Get.m_weaponFast)
            {
                m_speedMult = m_weapon.m_speedMultRange.Max;
            }
        }

        #endregion
        #region special

        // note, special attacks available for all weapons
        m_specialAttack = null;
        if (m_weapon.m_specialAttacks.Count > 0)
        {
            m_specialAttack = m_weapon.m_specialAttacks[Random.Range(0, m_weapon.m_specialAttacks.Count)];
        }

        #endregion
        #region modifiers

        // Level and chance are rolled even when the magic list is empty.
        m_magicLevel = Mathf.RoundToInt(m_weapon.m_magicLevelRange.GetRandom());
        m_magicChance = m_weapon.m_magicChanceRange.GetRandom();
        if (m_magicLevel > 0 && m_magicChance > 0 && m_weapon.m_magic.Count > 0)
        {
            m_magic = m_weapon.m_magic[Random.Range(0, m_weapon.m_magic.Count)];
        }

        if (debugModifiers)
        {
            m_ownerStatus = Singleton<SystemDebug>.Get.m_weaponSelfStatus;
            m_status = Singleton<SystemDebug>.Get.m_weaponStatus;
            // A positive debug crit chance overrides the roll; otherwise the same clamped range
            // rule as the normal path applies.
            if (Singleton<SystemDebug>.Get.m_weaponStatusCritChance > 0)
            {
                m_statusChance = Singleton<SystemDebug>.Get.m_weaponStatusCritChance;
            }
            else if (m_status != null)
            {
                m_statusChance = Random.Range(Mathf.Clamp01(m_weapon.m_critChanceRange.Min * m_status.m_weaponCritChanceMultiplier), Mathf.Clamp01(m_weapon.m_critChanceRange.Max * m_status.m_weaponCritChanceMultiplier));
            }
            else
            {
                m_statusChance = m_weapon.m_critChanceRange.GetRandom();
            }
        }
        else if( !noModifiers )
        {
            // A locked pick is set to null instead of rerolled.
            if(Random.value <= m_weapon.m_chanceOfOwnerStatus && m_weapon.m_ownerStatus.Count > 0)
            {
                m_ownerStatus = m_weapon.m_ownerStatus[Random.Range( 0, m_weapon.m_ownerStatus.Count )];
                if(SystemUnlocks.GetLocked( m_ownerStatus.gameObject ))
                {
                    m_ownerStatus = null;
                }
            }
            if (Random.value <= m_weapon.m_chanceOfStatus && m_weapon.m_status.Count > 0)
            {
                m_status = m_weapon.m_status[Random.Range(0, m_weapon.m_status.Count)];
                if (SystemUnlocks.GetLocked(m_status.gameObject))
                {
                    m_status = null;
                }
            }
            if (m_status != null)
            {
                // Scales both ends of the crit range by the status's multiplier and clamps each to
                // 0..1; e.g. range 0.1–0.5 with multiplier 1.5 gives a chance between 0.15 and
                // 0.75.
                m_statusChance = Random.Range(Mathf.Clamp01(m_weapon.m_critChanceRange.Min * m_status.m_weaponCritChanceMultiplier), Mathf.Clamp01(m_weapon.m_critChanceRange.Max * m_status.m_weaponCritChanceMultiplier));
            }
            else
            {
                // Without a status the chance is still rolled, but cost and description only use
                // it when a status exists.
                m_statusChance = m_weapon.m_critChanceRange.GetRandom();
            }
        }

        #endregion
        #region combo index

        // Applied after the keyword roll: e.g. a strong roll of 1.5 on a combo with damage
        // multiplier 1.2 ends at 1.8, which GetHighDamage then compares against 1.2.
        if (weapon.m_combos.IsIndexValid(combo))
        {
            m_combo = m_weapon.m_combos[combo];
            m_speedMult *= m_combo.m_speedMult;
            m_damageMult *= m_combo.m_damageMult;
        }

        #endregion
    }

    #endregion
    #region attacks

    /// <summary>
    /// Copies the weapon's timing settings and builds a new attack list, so filtering never alters
    /// Weapon.m_attacks; the damage effects list is passed by reference, not copied.
    /// </summary>
    public Attacks.PlayerAttacksData CreateWeaponAttackData()
    {
        Attacks.PlayerAttacksData data;
        data = new Attacks.PlayerAttacksData();
        data.m_attackOrderType = m_weapon.m_attackOrderType;
        data.m_attackSpeed = m_weapon.m_attackSpeed;
        data.m_comboResetTime = m_weapon.m_comboResetTime;
        data.m_comboCooldown = m_combo != null ? m_combo.m_comboCooldown : 0f;
        data.m_showDirectionIndicator = m_weapon.m_showDirectionIndicator;
        data.m_specialCancelsCooldown = m_weapon.m_specialCancelsCooldown;
        // filter out attacks that are not available in this combo
        data.m_attacks = new List<AttackData>();
        for (int i = 0; i < m_weapon.m_attacks.Count; i++)
        {
            bool addAttack = true;
            // Without a combo every attack is kept; otherwise bit i of the mask selects attack i.
            if (m_combo != null)
            {
                addAttack = ((1 << i) & m_combo.m_attacks) != 0;
            }
            if (addAttack)
            {
                data.m_attacks.Add(m_weapon.m_attacks[i]);
            }
        }
        if (m_specialAttack != null)
        {
            // The special attack always goes last, so its id is the final index; e.g. three
            // filtered attacks put it at id 3.
            data.m_attacks.Add(m_specialAttack.m_attackData);
            data.m_specialAttackId = data.m_attacks.Count - 1;
        }
        else
        {
            data.m_specialAttackId = -1;
        }
        data.m_attackDamageEffects = m_weapon.m_attackDamageEffects;
        return data;
    }

    #endregion
    #region effects

    /// <summary>
    /// Applies a &gt;= level check on the magic, matching IsMagic, and a strictly-greater check on
    /// the effect, and rolls the proc chance on every call.
    /// </summary>
    public DamageEffectData GetMagicTagResult(string tag)
    {
        // magic
        if (m_magic && m_magicLevel >= m_magic.GetLevelRequired() && m_magicChance >= Random.value)
        {
            // Reached only after the proc roll succeeded; a tag the magic lacks yields null, as
            // does a level merely equal to the effect's requirement.
            WeaponMagicEffectData data = m_magic.GetEffect(tag);
            if (data != null && m_magicLevel > data.m_magicLevelRequired)
            {
                // ok, we've passed the tests!
                return data;
            }
        }
        return null;
    }

    #endregion
    #region graphics

    public Powerup GetPowerupPrefab()
    {
        return m_combo != null ? m_combo.m_powerup : null;
    }

    /// <summary>
    /// Priority runs as follows: the weapon's magic idle clip when a hit status or magic is
    /// present, then the magic's own clip, then the combo's clip, then the plain weapon clip. A
    /// null clip at any step falls through to the next.
    /// </summary>
    public exSpriteAnimClip GetAnimationIdle()
    {
        if (m_status != null || m_magic != null)
        {
            if (m_weapon.m_animationIdleMagic != null)
            {
                return m_weapon.m_animationIdleMagic;
            }
        }
        if( m_magic != null && m_magic.GetIdleAnim() != null )
        {
            return m_magic.GetIdleAnim();
        }
        if (m_combo != null && m_combo.m_animationIdle != null)
        {
            return m_combo.m_animationIdle;
        }
        return m_weapon.m_animationIdle;
    }

    /// <summary>
    /// Same fallback order as GetAnimationIdle, using the run clips.
    /// </summary>
    public exSpriteAnimClip GetAnimationRun()
    {
        if (m_status != null || m_magic != null)
        {
            if (m_weapon.m_animationRunMagic != null)
            {
                return m_weapon.m_animationRunMagic;
            }
        }
        if( m_magic != null && m_magic.GetRunAnim() != null )
        {
            return m_magic.GetRunAnim();
        }
        if (m_combo != null && m_combo.m_animationRun != null)
        {
            return m_combo.m_animationRun;
        }
        return m_weapon.m_animationRun;
    }


    #endregion
    #region data

    /// <summary>
    /// Starts from the weapon cost times the combo multiplier. Each keyword moves a shared modifier
    /// by half the distance between 1 and the cost bound in Constants. Magic, owner status and
    /// status then add flat amounts, weighted by their chances. E.g. cost 20, combo multiplier 1.5
    /// and a strong keyword with max bound 1.4 give 30 × 1.2 = 36; magic cost 20 × chance 0.5 then
    /// brings it to 46.
    /// </summary>
    public float GetBaseCost()
    {
        if (m_cost >= 0)
        {
            return m_cost;
        }
        // NOTE: assumes single combo (lamely)

        // base cost
        m_cost = m_weapon.m_cost;
        // combo
        if (m_combo != null)
        {
            m_cost *= m_combo.m_costMultiplier;
        }

        // damage/speed
        float mod = 0;
        // Weak and slow subtract while strong and fast add, so e.g. weak plus fast with bounds 0.6
        // and 1.4 cancel to a modifier of 0.
        if (GetLowDamage())
        {
            mod -= (1f - Singleton<Constants>.Get.m_weaponCostMultMin) * 0.5f;
        }
        if( GetHighDamage() )
        {
            mod += (Singleton<Constants>.Get.m_weaponCostMultMax - 1f) * 0.5f;
        }
        if( GetLowSpeed() )
        {
            mod -= (1f - Singleton<Constants>.Get.m_weaponCostMultMin) * 0.5f;
        }
        if( GetHighSpeed() )
        {
            mod += (Singleton<Constants>.Get.m_weaponCostMultMax - 1f) * 0.5f;
        }
        m_cost *= 1f + mod;

        // magic
        if( m_magic != null )
        {
            m_cost += m_magic.GetWeaponCostPerLevel() * m_magicChance;
        }

        // owner status
        if (m_ownerStatus != null)
        {
            m_cost += m_ownerStatus.m_weaponCost;
        }

        // status
        if (m_status != null)
        {
            m_cost += m_status.m_weaponCost * m_statusChance;
        }

        // balance
        m_cost = Mathf.Max(0, Mathf.RoundToInt(m_cost * SystemBalance.PowerupCostMultiplier));
        // The balance multiplier has already scaled and rounded the total. Above the start
        // threshold only the excess is scaled again: e.g. 46 with start 40 and multiplier 2
        // becomes 46 + 6 × 1 = 52.
        if (m_cost > Singleton<Constants>.Get.m_weaponCostMultiplierStart)
            m_cost = Mathf.Max(0, Mathf.RoundToInt(m_cost + ((m_cost - Singleton<Constants>.Get.m_weaponCostMultiplierStart) * (Singleton<Constants>.Get.m_weaponCostMultiplier - 1f))));
        return m_cost;
    }

    /// <summary>
    /// This uses &gt;=, matching the magic level check in GetMagicTagResult.
    /// </summary>
    public bool IsMagic()
    {
        if (m_magic == null)
        {
            return false;
        }
        // Rolls nothing, so it reports whether the magic can proc at all, not whether it procs.
        return ((m_magicLevel >= m_magic.GetLevelRequired()) && (m_magicChance > 0));
    }

    public string GetDisplayNamePrefix()
    {
        // Triggers name generation, which sets the prefix only when a keyword name was chosen; if
        // the name is already cached, the call returns at once and the prefix stays as it is.
        if(string.IsNullOrEmpty(m_namePrefix))
        {
            GetDisplayName();
        }
        return m_namePrefix;
    }

    public string GetDisplayNamePostfix()
    {
        if(string.IsNullOrEmpty(m_namePostfix))
        {
            GetDisplayName();
        }
        return m_namePostfix;
    }

    /// <summary>
    /// Generated once and cached. One random name, taken from the statuses or failing those from
    /// the speed and damage keywords, becomes the prefix. The combo name, or the weapon name
    /// without a combo, becomes the postfix, joined by a space.
    /// </summary>
    public string GetDisplayName()
    {
        if (!string.IsNullOrEmpty(m_name))
        {
            return m_name;
        }
        if (m_weapon == null)
        {
            return string.Empty;
        }

        List<string> possibleNames = new List<string>();
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        // status
        if (m_ownerStatus != null && m_ownerStatus.m_weaponNames.Length > 0)
        {
            possibleNames.Add(m_ownerStatus.m_weaponNames[Random.Range(0, m_ownerStatus.m_weaponNames.Length)]);
        }
        if (m_status != null && m_status.m_weaponNames.Length > 0)
        {
            possibleNames.Add(m_status.m_weaponNames[Random.Range(0, m_status.m_weaponNames.Length)]);
        }

        // if no status postfix, check for highs/lows/magic
        if (possibleNames.Count <= 0)
        {
            // Keyword names are collected only when no status offered one; at most one speed and
            // one damage name are added before one is picked.
            if (GetLowSpeed() && Singleton<Constants>.Get.m_weaponNamesSlow.Length > 0)
            {
                possibleNames.Add(Singleton<Constants>.Get.m_weaponNamesSlow[Random.Range(0, Singleton<Constants>.Get.m_weaponNamesSlow.Length)]);
            }
            else if (GetHighSpeed() && Singleton<Constants>.Get.m_weaponNamesFast.Length > 0)
            {
                possibleNames.Add(Singleton<Constants>.Get.m_weaponNamesFast[Random.Range(0, Singleton<Constants>.Get.m_weaponNamesFast.Length)]);
            }

            if (GetLowDamage() && Singleton<Constants>.Get.m_weaponNamesWeak.Length > 0)
            {
                possibleNames.Add(Singleton<Constants>.Get.m_weaponNamesWeak[Random.Range(0, Singleton<Constants>.Get.m_weaponNamesWeak.Length)]);
            }
            else if (GetHighDamage() && Singleton<Constants>.Get.m_weaponNamesStrong.Length > 0)
            {
                possibleNames.Add(Singleton<Constants>.Get.m_weaponNamesStrong[Random.Range(0, Singleton<Constants>.Get.m_weaponNamesStrong.Length)]);
            }
        }

        if (possibleNames.Count > 0)
        {
            sb.Append(possibleNames[Random.Range(0, possibleNames.Count)]);
            m_namePrefix = sb.ToString();
            sb.Append(' ');
        }

        // Set on every generation, so a name without a prefix is just the postfix.
        m_namePostfix = m_combo != null ? m_combo.m_name : m_weapon.m_weaponName;
        sb.Append(m_namePostfix);

        m_name = sb.ToString();
        return m_name;
    }

    /// <summary>
    /// Built once and cached in m_description.
    /// </summary>
    public string GetDescription()
    {
        if (!string.IsNullOrEmpty(m_description))
        {
            return m_description;
        }
        if (m_weapon == null)
        {
            return string.Empty;
        }

        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        // combo/weapon describes itself
        if (m_combo != null && !string.IsNullOrEmpty(m_combo.m_description))
        {
            sb.Append(m_combo.m_description);
            sb.Append('.');
        }
        else if (!string.IsNullOrEmpty(m_weapon.m_weaponDescription))
        {
            sb.Append(m_weapon.m_weaponDescription);
            sb.Append('.');
        }

        // magic
        if (IsMagic())
        {
            // Uses a random template from Constants with the coloured magic name as its {0}
            // argument.
            string colorText = string.Format("<color=#28bbcc>{0}</color>", m_magic.GetDisplayName());
            sb.Append('\n');
            sb.AppendFormat(Singleton<Constants>.Get.m_weaponMagicDescription[Random.Range(0,Singleton<Constants>.Get.m_weaponMagicDescription.Length)], colorText);
        }

        // owner status
        if (m_ownerStatus != null)
        {
            sb.AppendFormat("\n<color=#774789>{0}.</color>", m_ownerStatus.m_description);
        }

        string cmbName = m_combo != null ? m_combo.m_name : m_weapon.m_weaponName;
        // Tracks whether a keyword clause was written, so the first opens with "Has" and later
        // ones join with " with "; e.g. fast and strong give "Has an unusually fast attack speed
        // with abnormally high damage for a" plus the combo name.
        bool first = true;

        // fast
        if (GetHighSpeed())
        {
            if (first)
            {
                sb.Append("\nHas ");
            }
            else
            {
                sb.Append(" with ");
            }
            sb.Append("an unusually <color=#a19473>fast attack speed</color>");
            first = false;
        }

        // strong
        if (GetHighDamage())
        {
            if (first)
            {
                sb.Append("\nHas ");
            }
            else
            {
                sb.Append(" with ");
            }
            sb.Append("abnormally <color=#a19473>high damage</color>");
            first = false;
        }

        // slow
        if (GetLowSpeed())
        {
            if (first)
            {
                sb.Append("\nHas ");
            }
            else
            {
                sb.Append(" with ");
            }
            sb.Append("an unusually <color=#a19473>low attack speed</color>");
            first = false;
        }

        // weak
        if (GetLowDamage())
        {
            if (first)
            {
                sb.Append("\nHas ");
            }
            else
            {
                sb.Append(" with ");
            }
            sb.Append("abnormally <color=#a19473>poor damage</color>");
            first = false;
        }

        // The "for a" tail is added only when at least one keyword clause was written.
        if (!first)
        {
            sb.AppendFormat(" for a {0}", cmbName);
            sb.Append(".");
        }

        // status
        if (m_status != null)
        {
            // The chance is shown as a rounded percentage, e.g. 0.256 shows as 26%.
            sb.AppendFormat("\n<color=#b78f2d>{0}% chance of {1}.</color>", Mathf.RoundToInt(m_statusChance * 100), m_status.m_description);
        }

        m_description = sb.ToString();

        return m_description;
    }


    public exSpriteAnimClip GetPurchasableAnim()
    {
        return m_weapon != null ? m_weapon.m_animationPurchasableBubble : null;
    }
    public bool GetShouldBotsPurchase()
    {
        return m_weapon != null ? m_weapon.m_shouldBotPurchase : false;
    }

    public List<HeroStatModifier> GetHeroStatModifiers()
    {
        return null;
    }

    public ePurchasableType GetPurchasableType()
    {
        return ePurchasableType.Weapon;
    }

    #endregion
    #region comparison

    /// <summary>
    /// Cost difference divided by a constant step and rounded: e.g. costs 50 and 30 with a step of
    /// 10 give 2. A positive result means this weapon costs more; both costs get computed and
    /// cached here if they were not already.
    /// </summary>
    public int CompareWeaponValue(WeaponData other)
    {
        float val = GetBaseCost() - other.GetBaseCost();
        // relatively speaking..
        val /= Singleton<Constants>.Get.m_weaponValueCompareAmount;
        return Mathf.RoundToInt(val);
    }

    public int CompareWeaponDamage(WeaponData other)
    {
        // Positive when this weapon's relative damage is higher. On a tie, only this weapon's own
        // weak or strong keyword moves the result by one; the other weapon's keywords are not
        // considered.
        int dmga = other.m_combo == null ? other.m_weapon.m_relativeDamage : other.m_combo.m_relativeDamage;
        int dmgb = m_combo == null ? m_weapon.m_relativeDamage : m_combo.m_relativeDamage;
        int val = dmgb - dmga;
        // +/- 1 based from perks...
        if (val == 0 && GetLowDamage())
        {
            val--;
        }
        if (val == 0 && GetHighDamage())
        {
            val++;
        }
        return val;
    }

    public int CompareWeaponSpeed(WeaponData other)
    {
        // Same rule as CompareWeaponDamage, using relative speed and the slow or fast keyword.
        int spda = other.m_combo == null ? other.m_weapon.m_relativeSpeed : other.m_combo.m_relativeSpeed;
        int spdb = m_combo == null ? m_weapon.m_relativeSpeed : m_combo.m_relativeSpeed;
        int val = spdb - spda;
        // +/- 1 based from perks...
        if (val == 0 && GetLowSpeed())
        {
            val--;
        }
        if (val == 0 && GetHighSpeed())
        {
            val++;
        }
        return val;
    }

    public int CompareWeaponRange(WeaponData other)
    {
        // Range has no keyword, so ties stay at 0.
        int rnga = other.m_combo == null ? other.m_weapon.m_relativeRange : other.m_combo.m_relativeRange;
        int rngb = m_combo == null ? m_weapon.m_relativeRange : m_combo.m_relativeRange;
        int val = rngb - rnga;
        return val;
    }
    #endregion
    #region helpers

    /// <summary>
    /// Layers the combo, then magic, then status swaps; RemoveColorSwap undoes them in the reverse
    /// order.
    /// </summary>
    public void ApplyColorSwap(ColorSwapper swapper)
    {
        if (m_combo != null)
            swapper.Swap( m_combo.m_playerColorSwap);
        if( m_magic != null )
            swapper.Swap( m_magic.GetColorSwap());
        if( m_status != null )
            swapper.Swap( m_status.m_weaponColorSwap);
    }

    public void RemoveColorSwap(ColorSwapper swapper)
    {
        if (m_status != null)
            swapper.UnSwap(m_status.m_weaponColorSwap);
        if (m_magic != null)
            swapper.UnSwap(m_magic.GetColorSwap());
        if (m_combo != null)
            swapper.UnSwap( m_combo.m_playerColorSwap);
    }

    /// <summary>
    /// The 0.001 margin around the combo's multiplier keeps float rounding from the multiplication
    /// in Init from reading as a keyword; without a combo the baseline is exactly 1.
    /// </summary>
    private bool GetLowDamage()
    {
        return m_damageMult < (m_combo == null ? 1f : m_combo.m_damageMult - 0.001f);
    }

    private bool GetHighDamage()
    {
        return m_damageMult > (m_combo == null ? 1f : m_combo.m_damageMult + 0.001f);
    }

    private bool GetLowSpeed()
    {
        return m_speedMult < (m_combo == null ? 1f : m_combo.m_speedMult - 0.001f);
    }

    private bool GetHighSpeed()
    {
        return m_speedMult > (m_combo == null ? 1f : m_combo.m_speedMult + 0.001f);
    }

    #endregion
}
