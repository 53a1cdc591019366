/*
 * Holds the settings for one status effect as a component. PlayerStatusManager reads these fields
 * when a status is added, ticked and removed, and calls the virtual OnAdd hook before applying it,
 * letting subclasses run a one-off action or refuse the status.
 */
using System.Collections.Generic;
using UnityEngine;

public class Status : MonoBehaviour
{
    [Header("Status Settings")]
    [Tooltip("Used when checking if a certain type of status is applied (eg: is hero bleeding or poisoned)")]
    public string m_class = string.Empty;

    [Tooltip("If false, time will not be added to status if it's already there. NB: statuses damage and effects are never additive")]
    public bool m_stacks = true;
    /// <summary>
    /// Black, the default, or zero alpha means the status applies no tint.
    /// </summary>
    public Color m_tintColour = Color.black;

    /// <summary>
    /// Used as the time for each source entry, and as the tint length when the tint does not flash.
    /// </summary>
    public float m_duration;

    [Tooltip("If true, status will be removed at the end of the next encounter")]
    public bool m_nextEncounterOnly;

    [Tooltip("If true, status will be removed when player takes damage	")]
    public bool m_removeOnDamaged;

    [Tooltip("If true status will work on bosses + some props")]
    public bool m_affectsNonPlayers;

    /// <summary>
    /// A positive value damages and a negative one heals, once every m_damageRate seconds of active
    /// time.
    /// </summary>
    [Header("Actions/Modifiers")]
    public float m_damage;
    public float m_damageRate;
    public float m_bloodPerSecToSource;
    public DamageEffectData m_damageEffect;
    public bool m_preventAttack;
    public bool m_preventMove;
    /// <summary>
    /// Registered under this object's name while the status is active and removed by that name.
    /// </summary>
    public List<PlayerModifier> m_modifiers;

    [Header("Visual Settings")]
    public DamageEffectData[] m_effects;
    public DamageEffectData m_effectOnRemove;
    public float m_tintFlashTime;
    public exSpriteAnimClip m_gainStatusAnim;
    public exSpriteAnimClip m_idleAnim;
    public exSpriteAnimClip m_runAnim;
    public exSpriteAnimClip m_knockbackAnim;
    public AnimationClip m_unityIdleAnim;
    public AnimationClip m_unityRunAnim;

    [Tooltip("Swaps colours on player with status")]
    public ColorSwap[] m_colorSwap;
    [Tooltip("When multiple statuses have animations, highest priority one is played")]
    public int m_animPriority;

    [Header("Bot Settings")]
    [Tooltip("Set true if bot should stop trying to attack (eg: frogged)")]
    public bool m_botShouldRunAway;

    [Header("Weapon Settings")]

    [Tooltip("Used for weapon descriptions eg: \"Cursed: Wielder is driven insane. 1.5x damage\" or '20% chance of \"freezing enemy\"'")]
    public string m_description = string.Empty;

    [Tooltip("Used for weapons that give status to others via critical hit (eg: Poison Dagger)")]
    public string[] m_weaponNames;

    [Tooltip("Added to weapon cost (multiplied by critical hit chance)")]
    public float m_weaponCost = 100f;

    [Tooltip("Modifies the crit chance set in the weapon")]
    public float m_weaponCritChanceMultiplier = 1f;

    [Tooltip("Tints player weapon swipe")]
    public Color m_damageEffectTintColor = Color.white;

    [Tooltip("Swaps colours on player with weapon")]
    public ColorSwap[] m_weaponColorSwap;

    /// <summary>
    /// Called on every application, including re-applications of a status already active.
    /// </summary>
    public virtual bool OnAdd(GameObject gameObject, PlayerData playerData, DamageSource source)
    {
        // Returns true if status should still be added (false prevents status from being applied)

        return true;
    }
}
