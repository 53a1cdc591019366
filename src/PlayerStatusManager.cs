/*
 * Tracks the statuses active on one object: it applies each status's stat modifiers, tint, colour
 * swap and spawned effects when the status is added, and undoes them when it is removed.
 * Initialise binds the object's components, and AddPart registers extra objects that should share
 * the tint. Update is meant to run every frame. It rebuilds the attack and move locks and the
 * animation overrides from the active statuses, ticks each status's source timers, applies
 * periodic damage or healing, and removes a status once its source list's Update returns false.
 * OnDamaged, OnKilled, OnEncounterEnded and OnDestroy remove statuses by their flags or clear them
 * all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runtime state for one applied Status; AddStatus reuses the same instance when that Status is
/// applied again, so repeats add source entries rather than new instances.
/// </summary>
public class ActiveStatus
{
    public Status m_data;
    public float m_timeActive;
    public GameObject[] m_effects;
    public DamageSource m_damageSource;
    public float m_flashTimer;
    /// <summary>
    /// -1 means no health-changing modifier was registered; AddStatus sets it to the pre-modifier
    /// health only when a modifier targets HeroHealth or MonsterHealth, and RemoveStatus restores
    /// health only when it is above zero.
    /// </summary>
    public float m_prevHealth = -1f;
    /// <summary>
    /// Gets one entry per accepted AddStatus call, keyed by source name and timed by the status
    /// duration; Update keeps the status while this list's Update returns true.
    /// </summary>
    public TimedList<string> m_sources = new TimedList<string>();
}

public class PlayerStatusManager
{
    public Action CallbackOnUnityAnimationStopped;
    public Action<GameObject> CallbackOnEffectSpawn;
    public Action<GameObject> CallbackOnDamageEffectSpawn;

    /// <summary>
    /// Owner key passed to InputOff and InputOn, so all statuses together act as a single
    /// movement-lock owner.
    /// </summary>
    static readonly string STR_STATUS = "Status";
    /// <summary>
    /// Source name used for statuses that arrive with a hit through OnDamaged.
    /// </summary>
    static readonly string STR_STATUS_DAMAGE = "Damage";

    /// <summary>
    /// Holds at most one entry per Status reference, because AddStatus either rejects a repeat or
    /// reuses the existing entry.
    /// </summary>
    List<ActiveStatus> m_statuses = new List<ActiveStatus>();

    private Action m_actionOnAnimationSetChanged;

    private GameObject m_gameObject;
    private Player m_player;
    private PlayerData m_playerData;
    private Attacks m_playerAttacks;
    private Health m_healthComponent;
    private PlayerMovement m_moveComponent;

    /// <summary>
    /// Both flags are recomputed from scratch in every Update; between frames they reflect the
    /// statuses seen in the last Update.
    /// </summary>
    private bool m_preventAttack;
    private bool m_preventMove;

    /// <summary>
    /// Animation overrides picked by priority in Update; null when no active status supplies that
    /// clip.
    /// </summary>
    private exSpriteAnimClip m_runAnim;
    private exSpriteAnimClip m_idleAnim;
    private exSpriteAnimClip m_knockbackAnim;

    private AnimationClip m_unityIdleAnim;
    private AnimationClip m_unityRunAnim;

    /// <summary>
    /// The root object's tinter is added first by Initialise, then one per part; every tint add or
    /// remove is sent to every tinter in the list.
    /// </summary>
    private List<GameObject> m_extraParts = new List<GameObject>();
    private List<ColorTinterBase> m_colorTinter = new List<ColorTinterBase>();

    public bool GetPreventAttack()
    {
        return m_preventAttack;
    }

    public bool GetPreventMove()
    {
        return m_preventMove;
    }

    public exSpriteAnimClip GetIdleAnim()
    {
        return m_idleAnim;
    }

    public exSpriteAnimClip GetRunAnim()
    {
        return m_runAnim;
    }

    public exSpriteAnimClip GetKnockbackAnim()
    {
        return m_knockbackAnim;
    }

    public AnimationClip GetUnityIdleAnim()
    {
        return m_unityIdleAnim;
    }

    public AnimationClip GetUnityRunAnim()
    {
        return m_unityRunAnim;
    }

    /// <summary>
    /// Must run before AddStatus or Update, which read these fields. m_player stays null when the
    /// object has no Player component, and AddStatus then rejects statuses without
    /// m_affectsNonPlayers.
    /// </summary>
    public void Initialise(GameObject gameObject, PlayerData playerData, Attacks playerAttacks, PlayerMovement moveComponent, Health healthComponent, Action actionOnAnimSetChanged = null)
    {
        m_gameObject = gameObject;
        m_player = gameObject.GetComponent<Player>();
        m_playerData = playerData;
        m_playerAttacks = playerAttacks;
        m_healthComponent = healthComponent;
        m_moveComponent = moveComponent;
        m_actionOnAnimationSetChanged = actionOnAnimSetChanged;

        ColorTinterBase colorTinter = m_gameObject.GetComponent<ColorTinterBase>();
        if (colorTinter == null)
        {
            colorTinter = m_gameObject.AddComponent<ColorTinterBase>();
        }

        m_colorTinter.Add(colorTinter);
    }

    /// <summary>
    /// A part added while a tint is active gets no tint until the next AddTint, such as a flash
    /// refresh or a newly added status.
    /// </summary>
    public void AddPart(GameObject partObj)
    {
        m_extraParts.Add(partObj);

        ColorTinterBase colorTinter = partObj.GetComponent<ColorTinterBase>();
        if (colorTinter == null)
        {
            colorTinter = partObj.AddComponent<ColorTinterBase>();
        }

        m_colorTinter.Add(colorTinter);
    }

    public void OnDestroy()
    {
        Clear();
    }

    /// <summary>
    /// Three gates are checked in order: the non-player filter, the non-stacking duplicate check,
    /// and the status's own OnAdd veto. The first application then spawns effects, registers
    /// modifiers, adjusts health and plays the gain animation. Every accepted call, including
    /// repeats of a stacking status, reapplies tint and colour swap and adds a source. For example,
    /// a stacking status added from "A" and then "B" gives one entry with effects spawned once and
    /// two sources.
    /// </summary>
    public void AddStatus(Status status, DamageSource damageSource, string sourceName)
    {
        if (!status.m_affectsNonPlayers && m_player == null)
        {
            return;
        }

        // A non-stacking status that is already active is ignored entirely, so its sources and
        // duration are not refreshed.
        if (!status.m_stacks && m_statuses.Find(p => p.m_data == status) != null)
        {
            return;
        }

        // OnAdd runs before any state changes here, so returning false leaves nothing to undo.
        if (!status.OnAdd(m_gameObject, m_playerData, damageSource))
        {
            return;
        }

        ActiveStatus activeStatus = null;

        foreach (ActiveStatus a in m_statuses)
        {
            if (status == a.m_data)
            {
                activeStatus = a;
                break;
            }
        }

        if (activeStatus == null)
        {
            activeStatus = new ActiveStatus { m_data = status, m_damageSource = damageSource, m_effects = null, m_timeActive = 0f, };

            m_statuses.Add(activeStatus);

            if (status.m_effects != null)
            {
                activeStatus.m_effects = new GameObject[status.m_effects.Length];

                for (int i = 0; i < status.m_effects.Length; i++)
                {
                    activeStatus.m_effects[i] = m_playerAttacks.SpawnEffect(status.m_effects[i]);

                    if (CallbackOnEffectSpawn != null)
                    {
                        CallbackOnEffectSpawn(activeStatus.m_effects[i]);
                    }
                }
            }

            if (m_playerData != null)
            {
                bool affectsHealth = false;
                // Reads current health before any modifier applies; this is the value kept in
                // m_prevHealth.
                float maxHealthBefore = m_healthComponent.GetHealthCurrent();

                foreach (PlayerModifier modifier in status.m_modifiers)
                {
                    // Registered under the status asset's name, which RemoveStatus later passes to
                    // RemoveModifiers to take them all off at once.
                    m_playerData.GameData.AddSpecialModifier(status.name, modifier);

                    affectsHealth |= modifier.m_modify == PlayerModifier.eType.HeroHealth || modifier.m_modify == PlayerModifier.eType.MonsterHealth;
                }

                if (affectsHealth)
                {
                    activeStatus.m_prevHealth = maxHealthBefore;

                    if (m_healthComponent.IsAlive())
                    {
                        // Clamps to the new maximum. For example, health 100 with a modifier
                        // lowering the maximum to 60 sets health to 60 before the snap message is
                        // sent.
                        if (maxHealthBefore > m_healthComponent.GetHealthMax())
                        {
                            m_healthComponent.ChangeHealth(m_healthComponent.GetHealthMax());
                        }

                        m_playerData.GameObject.SendMessage(Constants.MSG_SNAPHEALTH);
                    }
                }
            }

            if (status.m_gainStatusAnim != null && m_gameObject != null && m_player != null)
            {
                m_player.StartStatusAnimation(status.m_gainStatusAnim);
            }
        }

        // Black or fully transparent colours mean no tint. A flashing tint first shows for half
        // its period and Update re-adds it once per period; otherwise the tint runs for the
        // duration, or is added without a duration.
        if (status.m_tintColour != Color.black && status.m_tintColour.a > 0f)
        {
            if (status.m_tintFlashTime > 0f)
            {
                activeStatus.m_flashTimer = status.m_tintFlashTime;
                m_colorTinter.ForEach(item => item.AddTint(status.m_tintColour, activeStatus.m_flashTimer * 0.5f));
            }
            else if (status.m_duration > 0f)
            {
                m_colorTinter.ForEach(item => item.AddTint(status.m_tintColour, status.m_duration));
            }
            else
            {
                m_colorTinter.ForEach(item => item.AddTint(status.m_tintColour));
            }
        }

        // A fresh ColorSwapper is built on each accepted call, so a stacking status reapplies its
        // swap each time it is added.
        if (status.m_colorSwap.Length > 0)
        {
            ColorSwapper colorSwapper = new ColorSwapper(m_gameObject);
            colorSwapper.Swap(status.m_colorSwap);
            colorSwapper.Apply();
        }

        activeStatus.m_sources.Add(sourceName, status.m_duration);
    }

    public void RemoveAllStatuses()
    {
        Clear();
    }

    public void RemoveStatus(Status status)
    {
        // Iterates backwards because removal shrinks the list.
        for (int i = m_statuses.Count - 1; i >= 0; --i)
        {
            ActiveStatus activeStatus = m_statuses[i];
            if (status == activeStatus.m_data)
            {
                RemoveStatus(activeStatus);
            }
        }
    }

    /// <summary>
    /// Does not remove any status directly; a status whose sources all go this way is removed by
    /// Update once its source list's Update returns false.
    /// </summary>
    public void RemoveStatus(string sourceName)
    {
        // Clear removes everything regardless, otherwise remove time from it

        foreach (ActiveStatus a in m_statuses)
        {
            a.m_sources.Remove(sourceName);
        }
    }

    /// <summary>
    /// Returns early if the entry is not in the list, so a second call for the same entry does
    /// nothing.
    /// </summary>
    public void RemoveStatus(ActiveStatus activeStatus)
    {
        if (!m_statuses.Remove(activeStatus))
        {
            return;
        }

        if (m_playerData != null)
        {
            // The maximum is read while the modifiers still apply, before RemoveModifiers changes
            // it.
            float maxHealthBefore = m_healthComponent.GetHealthMax();
            float currentHealthBefore = m_healthComponent.GetHealthCurrent();

            m_playerData.GameData.RemoveModifiers(activeStatus.m_data.name);

            if (activeStatus.m_prevHealth > 0f && m_healthComponent.IsAlive())
            {
                // Damage taken while the status was active is carried over to the restored health.
                // For example, with prevHealth 100, a reduced maximum of 60 and current health 40,
                // damageDone is 20 and health becomes 80. With prevHealth 50, a raised maximum of
                // 150 and current health 120, damageDone is 0 and health becomes 50.
                float damageDone = Mathf.Max(0f, Mathf.Min(activeStatus.m_prevHealth, maxHealthBefore) - currentHealthBefore);
                m_healthComponent.ChangeHealth(activeStatus.m_prevHealth - damageDone);
            }
        }

        // Modifiers and health above are still restored while unloading; only the visual clean-up
        // below is skipped.
        if (!SystemMain.GetDeloadInProgress())
        {
            // FX references will not be destroyed if components destroyed before scene change (avoid errors)

            if (activeStatus.m_effects != null)
            {
                foreach (GameObject fx in activeStatus.m_effects)
                {
                    fx.Despawn();
                }
                activeStatus.m_effects = null;
            }

            if (activeStatus.m_data.m_tintColour != Color.black && activeStatus.m_data.m_tintColour.a > 0f && m_gameObject != null)
            {
                // The tint is cleared from every tinter it was added to, root and parts alike.
                m_colorTinter.ForEach(item => item.RemoveTint(activeStatus.m_data.m_tintColour));
            }

            // The on-remove effect needs PlayerData, so objects without it get no removal effect.
            if (m_playerData != null && activeStatus.m_data.m_effectOnRemove != null && activeStatus.m_data.m_effectOnRemove.m_object != null && m_playerAttacks != null)
            {
                m_playerAttacks.SpawnEffect(activeStatus.m_data.m_effectOnRemove);
            }

            if (activeStatus.m_data.m_colorSwap.Length > 0 && m_gameObject != null)
            {
                ColorSwapper colorSwapper = new ColorSwapper(m_gameObject);
                colorSwapper.UnSwap(activeStatus.m_data.m_colorSwap);
                colorSwapper.Apply();
            }
        }
    }

    public void OnDamaged(DamageInfo info)
    {
        // Backwards loop, since RemoveStatus removes entries from the list.
        for (int i = m_statuses.Count - 1; i >= 0; --i)
        {
            ActiveStatus activeStatus = m_statuses[i];

            if (activeStatus.m_data.m_removeOnDamaged)
            {
                RemoveStatus(activeStatus);
            }
        }

        // A status carried by the hit is added after the remove-on-damage pass, so one flagged
        // that way lasts until the next hit rather than being removed by the hit that applied it.
        if (info.m_status != null && m_healthComponent != null && m_healthComponent.CanDamage(info.m_source))
        {
            AddStatus(info.m_status, info.m_source, STR_STATUS_DAMAGE);
        }
    }

    public void OnKilled()
    {
        Clear();
    }

    /// <summary>
    /// Drops only statuses flagged to last until the next encounter; all others stay.
    /// </summary>
    public void OnEncounterEnded()
    {
        for (int i = m_statuses.Count - 1; i >= 0; --i)
        {
            ActiveStatus activeStatus = m_statuses[i];
            if (activeStatus.m_data.m_nextEncounterOnly)
            {
                RemoveStatus(activeStatus);
            }
        }
    }

    public bool GetBotShouldRunAway()
    {
        return m_statuses.Find(s => s.m_data.m_botShouldRunAway) != null;
    }

    public bool GetHasStatusWithClass(string statusClass)
    {
        return m_statuses.Exists(s => s.m_data.m_class == statusClass);
    }

    /// <summary>
    /// Collects every modifier of the given type from all active statuses into one stack labelled
    /// by status name, then runs the value through it. With no matching modifier, the value comes
    /// back unchanged.
    /// </summary>
    public float ApplyPlayerModifier(PlayerModifier.eType type, float value)
    {
        ValueModifierStack valueModifierStack = null;

        foreach (ActiveStatus a in m_statuses)
        {
            foreach (var modifier in a.m_data.m_modifiers)
            {
                if (modifier.m_modify == type)
                {
                    if (valueModifierStack == null)
                    {
                        valueModifierStack = new ValueModifierStack();
                    }
                    valueModifierStack.Add(a.m_data.name, modifier.m_type, modifier.m_value, modifier.m_priority);
                }
            }
        }

        if (valueModifierStack != null)
        {
            value = valueModifierStack.Modify(value);
        }

        return value;
    }

    public void Update()
    {
        // Reset some values before we collect them again

        m_preventAttack = false;
        // Last frame's move lock, compared after the loop so InputOff and InputOn run only on a
        // change.
        bool preventMove = m_preventMove;
        m_preventMove = false;

        exSpriteAnimClip oldIdleAnim = m_idleAnim;
        exSpriteAnimClip oldRunAnim = m_runAnim;

        m_idleAnim = null;
        m_runAnim = null;
        m_knockbackAnim = null;

        // Remembers whether a Unity idle clip was active so that its end can be reported after the
        // loop.
        bool hasUnityIdleAnim = m_unityIdleAnim != null;
        m_unityIdleAnim = null;
        m_unityRunAnim = null;

        // The idle, run and knockback checks share priorityIdleAnim, so each pick sets the value
        // the next check compares against. A slot that is still empty takes the first clip
        // offered. A tie keeps the clip already chosen, which is the later one in the list because
        // the loop runs backwards.
        int priorityIdleAnim = int.MinValue;
        int priorityUnityAnim = int.MinValue;

        // Parse statuses

        for (int i = m_statuses.Count - 1; i >= 0; --i)
        {
            // Calls made inside the loop, such as damage or removal, can shrink the list by more
            // than one entry, so indices past the end are skipped.
            if (i >= m_statuses.Count)
            {
                continue;
            }

            var status = m_statuses[i];

            // Check status settings

            m_preventAttack |= status.m_data.m_preventAttack;
            m_preventMove |= status.m_data.m_preventMove;

            if (status.m_data.m_idleAnim != null)
            {
                if (m_idleAnim == null || status.m_data.m_animPriority > priorityIdleAnim)
                {
                    m_idleAnim = status.m_data.m_idleAnim;
                    priorityIdleAnim = status.m_data.m_animPriority;
                }
            }

            if (status.m_data.m_runAnim != null)
            {
                if (m_runAnim == null || status.m_data.m_animPriority > priorityIdleAnim)
                {
                    m_runAnim = status.m_data.m_runAnim;
                    priorityIdleAnim = status.m_data.m_animPriority;
                }
            }

            if (status.m_data.m_knockbackAnim != null)
            {
                if (m_knockbackAnim == null || status.m_data.m_animPriority > priorityIdleAnim)
                {
                    m_knockbackAnim = status.m_data.m_knockbackAnim;
                    priorityIdleAnim = status.m_data.m_animPriority;
                }
            }

            if (status.m_data.m_unityIdleAnim != null)
            {
                if (m_unityIdleAnim == null || status.m_data.m_animPriority > priorityUnityAnim)
                {
                    m_unityIdleAnim = status.m_data.m_unityIdleAnim;
                    priorityUnityAnim = status.m_data.m_animPriority;
                }
            }

            if (status.m_data.m_unityRunAnim != null)
            {
                if (m_unityRunAnim == null || status.m_data.m_animPriority > priorityUnityAnim)
                {
                    m_unityRunAnim = status.m_data.m_unityRunAnim;
                    priorityUnityAnim = status.m_data.m_animPriority;
                }
            }

            // Update timer (and for status sources)

            if (status.m_sources.Update())
            {
                if (status.m_data.m_damage != 0f)
                {
                    // Check status damage

                    float timePrev = status.m_timeActive;
                    status.m_timeActive += Time.deltaTime;

                    // A tick fires on the first frame and whenever m_timeActive crosses a multiple
                    // of m_damageRate, detected by the remainder wrapping round. With a rate of 1,
                    // going from 0.98 to 1.01 gives 0.01 <= 0.98, so it ticks; going from 0.50 to
                    // 0.52 does not. At most one tick fires per frame.
                    if (timePrev <= 0f || (status.m_timeActive % status.m_data.m_damageRate) <= (timePrev % status.m_data.m_damageRate))
                    {
                        // A positive m_damage hurts; a negative one heals by its absolute value.
                        if (status.m_data.m_damage > 0f)
                        {
                            if (status.m_damageSource == null)
                            {
                                m_healthComponent.DamageNoSource(status.m_data.m_damage);
                            }
                            else
                            {
                                // The hit is marked as coming from a status, and the original
                                // damage source is kept so the damage is credited to it.
                                m_healthComponent.Damage(new DamageInfo(status.m_data.m_damage, 0f, 0f, Vector2.zero, status.m_damageSource) { m_isDamageFromStatus = true }, true);
                            }

                            if (status.m_data.m_damageEffect != null && status.m_data.m_damageEffect.m_object != null && m_playerAttacks != null)
                            {
                                GameObject fx = m_playerAttacks.SpawnEffect(status.m_data.m_damageEffect);

                                if (fx != null && CallbackOnDamageEffectSpawn != null)
                                {
                                    CallbackOnDamageEffectSpawn(fx);
                                }
                            }
                        }
                        else
                        {
                            m_healthComponent.Heal(-status.m_data.m_damage);

                            if (status.m_data.m_damageEffect != null && status.m_data.m_damageEffect.m_object != null && m_playerAttacks != null)
                            {
                                m_playerAttacks.SpawnEffect(status.m_data.m_damageEffect);
                            }
                        }
                    }
                }

                if (status.m_data.m_bloodPerSecToSource > 0f)
                {
                    if (status.m_damageSource != null && status.m_damageSource.m_sourcePlayer != null && m_playerData != null &&  m_playerData.IsHero)
                    {
                        // Scaled by deltaTime so the amount is credited per second while the
                        // status lasts; this happens only when this object is a hero and the
                        // source has a player.
                        status.m_damageSource.m_sourcePlayer.OnFavourCollected(status.m_data.m_bloodPerSecToSource * Time.deltaTime);
                    }
                }

                if (status.m_data.m_tintFlashTime > 0f)
                {
                    // Check status tint

                    status.m_flashTimer -= Time.deltaTime;
                    if (status.m_flashTimer < 0f)
                    {
                        // Adding the period instead of resetting keeps the overshoot, so flashes
                        // stay on a steady rhythm.
                        status.m_flashTimer += status.m_data.m_tintFlashTime;
                        m_colorTinter.ForEach(item => item.AddTint(status.m_data.m_tintColour, status.m_data.m_tintFlashTime * 0.5f));
                    }
                }

            }
            else
            {
                // The list's Update returned false, so every entry for this Status is removed.
                RemoveStatus(status.m_data);
            }
        }

        // Check movement changes

        if (m_preventMove && !preventMove)
        {
            m_moveComponent.InputOff(STR_STATUS);
        }
        else if (!m_preventMove && preventMove)
        {
            m_moveComponent.InputOn(STR_STATUS);
        }

        // Animation callbacks

        if (CallbackOnUnityAnimationStopped != null && hasUnityIdleAnim && m_unityIdleAnim == null)
        {
            CallbackOnUnityAnimationStopped();
        }

        // Animation set changed callback

        if (m_actionOnAnimationSetChanged != null)
        {
            // Only the idle and run exSprite clips are compared; changes to knockback or Unity
            // clips do not trigger this callback.
            if (oldIdleAnim != m_idleAnim || oldRunAnim != m_runAnim)
            {
                m_actionOnAnimationSetChanged();
            }
        }
    }

    /// <summary>
    /// Removes each entry through RemoveStatus, so modifiers, health, effects, tint and swaps are
    /// all undone; the loop runs backwards because the list shrinks.
    /// </summary>
    private void Clear()
    {
        for (int i = m_statuses.Count - 1; i >= 0; --i)
        {
            ActiveStatus activeStatus = m_statuses[i];
            RemoveStatus(activeStatus);
        }
    }
}
