/*
 * Runs one owner's attacks: it picks the next attack index, plays that attack's sprite animation,
 * sets the cooldown, and spawns pooled damage-effect objects, either at once or after a delay.
 * Initialise must run first, and the owner must call Update every frame to tick the timers, move
 * attached effects and update the direction indicator. A typical cycle is OnEnterAttackState (or
 * OnEnterAttackStateSpecial), then StartAttack for each effect id, then OnExitState or
 * OnExitAttackState. The current attack index and a random per-play id are shared across these
 * calls, and OnAttackContact uses them to react only to hits from the attack now playing.
 */
using UnityEngine;
using ex;
using System.Collections.Generic;

/// <summary>
/// A plain class with no MonoBehaviour base, so nothing runs on its own: the owner drives Update
/// and the state-change calls.
/// </summary>
public class Attacks
{
    /// <summary>
    /// A struct, so assigning it copies the fields, but m_attacks and m_attackDamageEffects still
    /// point to the caller's lists; SetSpecialAttack and RemoveSpecialAttack change that shared
    /// attack list.
    /// </summary>
    public struct PlayerAttacksData
    {
        /// <summary>
        /// Index into m_attacks of the special attack, or negative for none; GetNextAttackId steps
        /// past this index so regular attacks skip it.
        /// </summary>
        public int m_specialAttackId;
        public eAttackOrderType m_attackOrderType;
        public float m_attackSpeed;
        /// <summary>
        /// Copied into m_comboResetTimer when an attack ends in Combo mode; while that timer is
        /// above zero, the next attack continues the chain instead of restarting at index 0.
        /// </summary>
        public float m_comboResetTime;
        /// <summary>
        /// Added to the cooldown of the attack whose next index wraps to 0, which is the last step
        /// of a combo.
        /// </summary>
        public float m_comboCooldown;
        public List<AttackData> m_attacks;
        public List<DamageEffectData> m_attackDamageEffects;
        public bool m_showDirectionIndicator;
        /// <summary>
        /// When false, a special attack started after an effect has spawned and while cooldown
        /// remains adds that leftover cooldown to its own.
        /// </summary>
        public bool m_specialCancelsCooldown;
    }
    
    public enum eAttackOrderType
    {
        InOrder = 0,
        Randomised = 1,
        Combo = 2
    }

    /// <summary>
    /// Supplies spawners, flip state, facing rotation and modifier stacks; a null value means
    /// Initialise has not run yet.
    /// </summary>
    IAttacksOwner m_owner = null;

    PlayerAttacksData m_data;
    /// <summary>
    /// Index of the attack now playing or last played; -1 before any attack and after a special
    /// attack ends.
    /// </summary>
    int m_attackId = -1;
    /// <summary>
    /// New random value on each attack start; it is stamped into every DamageSource spawned, so
    /// contacts from earlier plays of the same attack index are ignored.
    /// </summary>
    int m_attackUId = -1;

    exSpriteAnimation m_spriteAnimation = null;
    PlayerMovement m_playerMovement = null;

    /// <summary>
    /// Full cooldown set by the latest attack start; read by the cooldown effect's minimum-time
    /// check and exposed through GetCooldownTime.
    /// </summary>
    float m_attackCooldownTotal = 0f;
    /// <summary>
    /// Counts down in Update and goes below zero; attacks are allowed once it is zero or less.
    /// </summary>
    float m_attackCooldown = 0f;
    /// <summary>
    /// While true, Update stops counting down both the cooldown and the combo timer.
    /// </summary>
    bool m_attackCooldownOverride = false;
    float m_comboResetTimer = 0f;

    /// <summary>
    /// Effect id waiting for m_attackEffectDelayTimer to run out; -1 when no delayed effect is
    /// pending.
    /// </summary>
    int m_attackEffectDelayId = -1;
    float m_attackEffectDelayTimer = 0f;

    /// <summary>
    /// Effects that follow their spawner each frame; stays null until Initialise, and Update
    /// returns early while it is null.
    /// </summary>
    List<tAttachedObject> m_attackAttachedEffects = null;
    bool m_attacking = false;
    /// <summary>
    /// Critical-hit status passed to every effect spawned by the current attack; cleared for
    /// specific and special attacks.
    /// </summary>
    Status m_currentAttackCritStatus;

    GameObject m_directionIndicator = null;
    /// <summary>
    /// Set from outside; lets the indicator show only while the cooldown has run out.
    /// </summary>
    bool m_allowDirectionIndicator = false;
    /// <summary>
    /// Forces the indicator on regardless of the data setting or cooldown; cleared by
    /// EndStateCleanup.
    /// </summary>
    bool m_directionIndicatorOverride = false;
    /// <summary>
    /// Copy of the data's m_showDirectionIndicator setting.
    /// </summary>
    bool m_directionIndicatorEnabled = false;
    /// <summary>
    /// While zero or more, this index replaces the order-based choice in GetNextAttackId; only
    /// SetNextAttackOverride changes it.
    /// </summary>
    int m_nextAttackIdOverride = -1;
    /// <summary>
    /// True after SetSpecialAttack; makes the current special attack use m_specialDamageEffects
    /// instead of the data's effect list.
    /// </summary>
    bool m_specialAttackOverride = false;
    public List<DamageEffectData> m_specialDamageEffects;

    /// <summary>
    /// Set by SpawnEffect and cleared by StartAttackAnim, so it tells whether the current attack
    /// has spawned anything yet.
    /// </summary>
    bool m_attackEffectSpawned = false;

    private bool m_attackPaused = false;

    static readonly string MSG_SPAWNONDESTROY = "MsgSpawnOnDestroy";

    public bool GetInitialised()
    {
        // Initialise is the only method that assigns m_owner, so a non-null owner means setup has
        // run.
        return m_owner != null;
    }

    public void Initialise(IAttacksOwner owner, PlayerAttacksData data)
    {
        m_owner = owner;
        // Both components come from the spawner returned for id -1, the id this class also uses
        // for calls not tied to a specific effect. A missing PlayerMovement is allowed, and later
        // code checks for null.
        m_spriteAnimation = m_owner.GetAttackSpawner(-1).GetComponent<exSpriteAnimation>();
        m_playerMovement = m_owner.GetAttackSpawner(-1).GetComponent<PlayerMovement>();

        m_data = data;

        // Registers every attack's animations with the sprite animation before any attack can play
        // them.
        for (int i = 0; i < m_data.m_attacks.Count; ++i)
        {
            AddAttackAnims(m_data.m_attacks[i]);
        }

        m_attackAttachedEffects = new List<tAttachedObject>();

        // Spawns the indicator from the pool only when the data asks for it; the flag copied next
        // decides whether Update shows it.
        SetUpDirectionIndicator(data.m_showDirectionIndicator);
        m_directionIndicatorEnabled = data.m_showDirectionIndicator;
    }

    public void SetAttackData(PlayerAttacksData data)
    {
        // Cleanup runs before m_data is replaced, so the combo reset time and special-id check use
        // the outgoing data.
        EndAttackCleanup(); // Stop weird interaction where the direction indicator is active on the wrong node

        m_data = data;
        // AddAttackAnims skips names that are already registered, and animations from the previous
        // data are not removed here.
        for (int i = 0; i < m_data.m_attacks.Count; ++i)
        {
            AddAttackAnims(m_data.m_attacks[i]);
        }

        // With the new setting false, an existing indicator is despawned; with it true, one is
        // spawned only if none exists.
        SetUpDirectionIndicator(data.m_showDirectionIndicator);
        m_directionIndicatorEnabled = data.m_showDirectionIndicator;
    }

    public float GetCooldownTime()
    {
        return m_attackCooldownTotal;
    }

    public float GetCooldownTimeRemaining()
    {
        return m_attackCooldown;
    }

    public bool GetHasCurrAttackSpawnedEffect()
    {
        return m_attackEffectSpawned;
    }

    public bool GetInCombo()
    {
        // Example with 4 attacks, special at 3, current index 2: the next index is 3, which is the
        // special, so this returns false even in Combo mode.
        if (m_attackId + 1 >= m_data.m_attacks.Count || m_attackId + 1 == m_data.m_specialAttackId)
            return false;

        return m_data.m_attackOrderType == eAttackOrderType.Combo;
    }

    public bool HasSpecialAttack()
    {
        return m_data.m_specialAttackId >= 0;
    }

    public int GetSpecialAttackId()
    {
        return m_data.m_specialAttackId;
    }

    public void SetSpecialAttack(AttackData attackData, List<DamageEffectData> damageEffectData)
    {
        // Any existing special entry is removed first. If it was not the last entry, RemoveAt
        // shifts the later attacks down by one index.
        if (ExtentionMethods.IsIndexValid(m_data.m_attacks, m_data.m_specialAttackId))
        {
            RemoveAttackAnims(m_data.m_attacks[m_data.m_specialAttackId]);
            
            m_data.m_attacks.RemoveAt(m_data.m_specialAttackId);
            m_data.m_specialAttackId = -1;
        }

        m_specialDamageEffects = damageEffectData;
        // The new special is appended, so its index is always the last one in the list.
        m_data.m_attacks.Add(attackData);
        m_data.m_specialAttackId = m_data.m_attacks.Count - 1;

        // This flag makes StartAttack and SpawnDamageEffect take effects from
        // m_specialDamageEffects while the special attack is current.
        m_specialAttackOverride = true;

        AddAttackAnims(attackData);
    }

    public void RemoveSpecialAttack()
    {
        // Only checks for a non-negative index, so the special id must still point at a valid
        // entry before this is called.
        if (m_data.m_specialAttackId >= 0)
        {
            RemoveAttackAnims(m_data.m_attacks[m_data.m_specialAttackId]);
            
            m_data.m_attacks.RemoveAt(m_data.m_specialAttackId);
            m_data.m_specialAttackId = -1;
        }

        m_specialDamageEffects = null;
        m_specialAttackOverride = false;
    }

    public void AttachEffect(GameObject obj, Vector2 offset)
    {
        // Entries added here have no effect data, so Update only moves them with the spawner and
        // EndStateCleanup leaves them; they stay until the object is destroyed or goes inactive.
        tAttachedObject attachedObject = new tAttachedObject();
        attachedObject.m_object = obj;
        attachedObject.m_offset = offset;
        attachedObject.m_effectId = -1;
        attachedObject.m_initialRotation = -1;

        m_attackAttachedEffects.Add(attachedObject);
    }

    public bool GetAttackPaused()
    {
        return m_attackPaused;
    }

    public void PauseAttack()
    {
        // Pauses only during an attack whose animation reports playing; the paused flag then also
        // stops the cooldown and combo timers in Update.
        if (GetAttacking() && m_spriteAnimation.IsPlaying(string.Empty))
        {
            m_spriteAnimation.Pause();
            m_attackPaused = true;
        }
    }

    public void ResumeAttack()
    {
        if (GetAttacking() && m_attackPaused)
        {
            m_spriteAnimation.Resume();
            m_attackPaused = false;
            // After the animation resumes, the movement component's animation input is turned off.
            if (m_playerMovement != null)
                m_playerMovement.AnimInputOff();
        }
    }

    public bool GetRotatableAttackActive()
    {
        // True while any attached effect rotates toward the facing direction, meaning it has
        // effect data with a positive rotate speed.
        return m_attackAttachedEffects.Exists(
            (item) => { return item.m_effectData != null && item.m_effectData.m_rotateSpeed > 0f;}
            );
    }

    public void SetAttackCooldownOverride(bool forceCooldown )
    {
        m_attackCooldownOverride = forceCooldown;

        // While the override is on, Update does not count the cooldown down, so a forced cooldown
        // of 1 stays at 1 until the override is cleared.
        m_attackCooldown = forceCooldown ? 1f : 0f;
        // Set this to 2 so it doesn't make the "spawn cooldown effect" large
        m_attackCooldownTotal = 2;
    }

    // Update is called once per frame
    public void Update()
    {
        if (m_owner == null || m_attackAttachedEffects == null)
            return;

        // Stored before the countdown so the cooldown effect can fire only on the frame the
        // cooldown crosses the lookahead threshold.
        var prevCooldown = m_attackCooldown;
        // The effect-delay timer further down is ticked outside this check, so a delayed effect
        // still spawns while the attack is paused.
        if (!m_attackPaused && !m_attackCooldownOverride)
        {
            m_attackCooldown -= Time.deltaTime;
            m_comboResetTimer -= Time.deltaTime;
        }

        // tAttachedObject is a class, so changing m_offset through the loop variable updates the
        // stored entry.
        foreach (tAttachedObject attachedObject in m_attackAttachedEffects)
        {
            if (attachedObject.m_object && attachedObject.m_object.activeSelf)
            {
                // Moves the effect to its spawner's position plus its stored offset every frame.
                attachedObject.m_object.transform.position = m_owner.GetAttackSpawner(attachedObject.m_effectId).transform.position + (Vector3)attachedObject.m_offset;

                if (attachedObject.m_effectData != null && attachedObject.m_effectData.m_rotateSpeed > 0f && m_owner.GetAllowEffectRotate(attachedObject.m_effectId))
                {
                    // A negative x scale in the hierarchy counts as flipped; it sets the sign of
                    // the offset handling below and the rotation step.
                    var flipped = (attachedObject.m_object.transform.lossyScale.x < 0);

                    // Account for -180 rotation being calculated around -180 rather than 180 whereas GetAttackSpawnNode is around 180
                    // ...BUT ONLY WHEN FLIPPED
                    if (flipped)
                        attachedObject.m_offset += CalculateEffectOffset(attachedObject.m_effectData, attachedObject.m_effectId, attachedObject.m_object.transform.rotation, flipped).WithZ(0f);
                    else
                        attachedObject.m_offset -= CalculateEffectOffset(attachedObject.m_effectData, attachedObject.m_effectId, attachedObject.m_object.transform.rotation, flipped).WithZ(0f);

                    // The step is rate times frame time; its sign follows the x scale, so a
                    // flipped effect steps with the opposite sign.
                    attachedObject.m_object.transform.rotation = Quaternion.RotateTowards( 
                                            attachedObject.m_object.transform.rotation, 
                                            m_owner.GetFaceRotation(attachedObject.m_effectId), 
                                            attachedObject.m_effectData.m_rotateSpeed * Time.deltaTime * Mathf.Sign(attachedObject.m_object.transform.lossyScale.x));
                                            
                    // Keeps the rotation within the rotate limit on each side of the spawn
                    // rotation, shifted 180 degrees when flipped. Example: a spawn rotation of 30,
                    // a limit of 45 and no flip gives a range of -15 to 75.
                    if (attachedObject.m_effectData.m_rotateLimit > 0f)
                    {
                        var startRot = attachedObject.m_initialRotation + (flipped ? 180f : 0f);
                        attachedObject.m_object.transform.rotation = Quaternion.Euler(0f, 0f, Utils.ClampAngle(attachedObject.m_object.transform.rotation.eulerAngles.z, startRot - attachedObject.m_effectData.m_rotateLimit, startRot + attachedObject.m_effectData.m_rotateLimit));
                    }
                    
                    // Together with the adjustment before the rotation, this takes out the offset
                    // for the old rotation and puts in the offset for the new one, so the stored
                    // offset follows the turn.
                    if (flipped)
                        attachedObject.m_offset -= CalculateEffectOffset(attachedObject.m_effectData, attachedObject.m_effectId, attachedObject.m_object.transform.rotation, flipped).WithZ(0f);
                    else
                        attachedObject.m_offset += CalculateEffectOffset(attachedObject.m_effectData, attachedObject.m_effectId, attachedObject.m_object.transform.rotation, flipped).WithZ(0f);
                }
            }
            else
            {
                // Changing the list breaks the foreach enumerator, so the loop ends at once. Only
                // one dead entry is removed per frame, and entries after it are not moved this
                // frame.
                m_attackAttachedEffects.Remove(attachedObject);
                break;
            }
        }

        // Example: a 0.3 s delay counts down each frame and spawns the effect on the first frame
        // the timer drops below zero; the id is then reset so it spawns only once.
        if (m_attackEffectDelayTimer > 0f && m_attackEffectDelayId >= 0)
        {
            m_attackEffectDelayTimer -= Time.deltaTime;
            if (m_attackEffectDelayTimer < 0f)
            {
                SpawnDamageEffect(m_attackEffectDelayId);
                m_attackEffectDelayId = -1;
            }
        }

        // Spawns the cooldown effect once per attack, on the frame the cooldown crosses the
        // lookahead value. Example: with a lookahead of 0.2, a previous value of 0.25 and a
        // current value of 0.18, it fires; attacks whose total cooldown is not above the minimum
        // time never fire it.
        if (m_owner.GetSpawnCooldownEffect() && Singleton<Constants>.Get.m_attackCooldownEffect != null)
        {
            if (m_playerMovement != null)
            {
                if (m_attackCooldownTotal > Singleton<Constants>.Get.m_attackCooldownEffectMinTime &&
                    prevCooldown > Singleton<Constants>.Get.m_attackCooldownEffectLookahead &&
                    m_attackCooldown <= Singleton<Constants>.Get.m_attackCooldownEffectLookahead)
                {
                    // Rotated 180 degrees when the owner is flipped, then attached with no offset
                    // so it follows the movement object's spawner.
                    AttachEffect(ExtentionsMethodsPool.Spawn(Singleton<Constants>.Get.m_attackCooldownEffect, m_playerMovement.transform.position, m_owner.GetFlipped(-1) ? Quaternion.Euler(0f, 0f, 180f) : Quaternion.identity), Vector2.zero);
                }
            }
        }

        // When the data enables it, the indicator shows while forced or while allowed with the
        // cooldown run out. When the data disables it, only the force flag can show it.
        if (m_directionIndicator != null)
        {
            if (m_directionIndicatorEnabled)
            {
                if (m_directionIndicatorOverride || (m_allowDirectionIndicator && m_attackCooldown <= 0f))
                {
                    if (!m_directionIndicator.activeSelf)
                        m_directionIndicator.SetActive(true);
                }
                else
                {
                    if (m_directionIndicator.activeSelf)
                        m_directionIndicator.SetActive(false);
                }
            }
            else if (m_directionIndicatorOverride)
            {
                if (!m_directionIndicator.activeSelf)
                    m_directionIndicator.SetActive(true);
            }
            else
            {
                if (m_directionIndicator.activeSelf)
                    m_directionIndicator.SetActive(false);
            }

            // Placed at the spawn node offset from the default spawner and turned to the owner's
            // facing rotation every frame, whether or not it is visible.
            m_directionIndicator.transform.position = m_owner.GetAttackSpawnNode(-1) + (Vector2)m_owner.GetAttackSpawner(-1).transform.position;
            m_directionIndicator.transform.rotation = m_owner.GetFaceRotation(-1);
        }
    }

    /// <summary>
    /// The index is not range-checked here, and StartAttackAnim reads the attack list at it
    /// directly, so the caller must pass a valid index.
    /// </summary>
    public void OnEnterAttackState(int specificAttack)
    {
        if (m_data.m_attacks.Count == 0)
            return;

        m_attackId = specificAttack;
        m_currentAttackCritStatus = null;

        StartAttackAnim();
    }

    /// <summary>
    /// Picks the next attack from the order rules, overrides and combo state, and carries the given
    /// crit status into every effect this attack spawns.
    /// </summary>
    public void OnEnterAttackState(bool alreadyAttacking, bool forceComboEnd, Status criticalHitStatus)
    {
        if (m_data.m_attacks.Count == 0)
            return;

        m_currentAttackCritStatus = criticalHitStatus;


        m_attackId = GetNextAttackId(alreadyAttacking, forceComboEnd);

        StartAttackAnim();
    }

    public void SetNextAttackOverride(int attackId)
    {
        // Pass a negative value to go back to order-based selection.
        m_nextAttackIdOverride = attackId;
    }

    public int GetCurrAttackId()
    {
        return m_attackId;
    }

    public int GetNextAttackId(bool alreadyAttacking, bool forceComboEnd = false)
    {
        // Starts from the current index, so with no attacks and no override the current index is
        // returned unless the special skip below changes it.
        int attackId = m_attackId;
        if ( m_nextAttackIdOverride >= 0 )
        {
            attackId = m_nextAttackIdOverride;
        }
        else if (m_data.m_attacks.Count > 0)
        {
            if (m_data.m_attackOrderType == eAttackOrderType.Randomised)
            {
                // The integer Range excludes its upper bound, so any index from 0 to count minus 1
                // can come out, including the special, which the skip below then steps past.
                attackId = UnityEngine.Random.Range(0, m_data.m_attacks.Count);
            }
            else if (m_data.m_attackOrderType == eAttackOrderType.Combo && ((m_comboResetTimer <= 0f && !alreadyAttacking) || forceComboEnd))
            {
                attackId = 0;
            }
            else
            {
                // Example with 3 attacks: index 2 steps to 3, which wraps to 0. After a special
                // ends, the index is -1, so this gives 0.
                attackId++;
                
                if (attackId >= m_data.m_attacks.Count)
                {
                    attackId = 0;
                }
            }
        }

        // The special is skipped only once. Example with 3 attacks and special at 2: index 1 steps
        // to 2, hits the special, steps to 3 and wraps to 0.
        if (attackId == m_data.m_specialAttackId)
        {
            attackId++;

            if (attackId >= m_data.m_attacks.Count)
            {
                attackId = 0;
            }
        }

        return attackId;
    }

    public AttackData GetCurrAttackData()
    {
        if (m_data.m_attacks.IsIndexValid(m_attackId))
            return m_data.m_attacks[m_attackId];

        return null;
    }

    public AttackData GetNextAttackData(bool alreadyAttacking, bool forceComboEnd = false)
    {
        // In Randomised mode each call draws a new value, so this preview may not match the attack
        // that actually plays.
        int attackId = GetNextAttackId(alreadyAttacking, forceComboEnd);
        if (m_data.m_attacks.IsIndexValid(attackId))
            return m_data.m_attacks[attackId];

        return null;
    }

    public AttackData GetSpecialAttackData()
    {
        if (m_data.m_attacks.IsIndexValid(m_data.m_specialAttackId))
            return m_data.m_attacks[m_data.m_specialAttackId];

        return null;
    }

    public void OnEnterAttackStateSpecial()
    {
        // Cleared before the early returns, so a failed special entry still drops any stale crit
        // status.
        m_currentAttackCritStatus = null;

        if (m_data.m_attacks.Count == 0)
            return;

        if (m_data.m_specialAttackId < 0)
            return;

        m_attackId = m_data.m_specialAttackId;

        StartAttackAnim();
    }

    public void OnExitState()
    {
        // Ends the state without the combo-timer reset or special-id clearing that
        // OnExitAttackState also does.
        EndStateCleanup();
    }

    public void OnExitAttackState()
    {
        EndStateCleanup();

        EndAttackCleanup();
    }

    public bool CanAttack(bool special = false)
    {
        // A special attack may start during cooldown as long as the special is not the attack now
        // playing; anything else waits for the cooldown to run out.
        return (special && m_data.m_specialAttackId != m_attackId) || m_attackCooldown <= 0f;
    }

    public void StartAttack(int effectId)
    {
        // The effect id indexes the regular effect list, or the special list when the current
        // attack is an overridden special.
        List<DamageEffectData> attackDamageEffects = m_data.m_attackDamageEffects;
        // select special damage effects if special attack is being used
        if (m_specialAttackOverride && m_attackId == m_data.m_specialAttackId)
            attackDamageEffects = m_specialDamageEffects;

        // An out-of-range id spawns nothing; the warning is built only in debug builds.
        if (effectId < 0 || effectId >= attackDamageEffects.Count)
        {
            if (Debug.isDebugBuild)
            {
                string debugMessage = (((GameObject)m_owner.GetAttackSpawner(-1)).name != "Hero") ? $"No effect with id {effectId} in player {(m_owner.GetAttackSpawner(-1)).name}" :
                    $"No effect with id {effectId} in player {(m_owner.GetAttackSpawner(-1)).name} with weapon {m_owner.GetAttackSpawnerPlayer().GameData.GetWeaponData().GetDisplayName()} and pup {m_owner.GetAttackSpawnerPlayer().GameData.GetPowerupSwappablePrefab().GetDisplayName()}";

                Debug.LogWarning(debugMessage);
            }
            return;
        }

        // A random delay from the effect's range; zero or less spawns at once, otherwise Update
        // spawns it when the timer runs out.
        float spawnDelay = attackDamageEffects[effectId].m_spawnDelay.GetRandom();

        if (spawnDelay > 0f)
        {
            m_attackEffectDelayId = effectId;
            m_attackEffectDelayTimer = spawnDelay;
        }
        else
        {
            SpawnDamageEffect(effectId);
        }
    }

    // Called when an attack's effects make contact with something
    public void OnAttackContact(DamageInfo damage)
    {
        // Both the attack index and the per-play id must match, so hits from an earlier play of
        // the same attack or from another attack are ignored.
        if (m_attackId >= 0 && damage.m_source.m_sourceAttack == m_attackId && damage.m_source.m_sourceAttackUId == m_attackUId)
        {
            if ( !m_data.m_attacks.IsIndexValid( m_attackId ) )
            {
                if ( SystemDebug.ErrorsEnabled )
                    Debug.LogError( $"OnAttackContact- Attack Id doesn't exist: {m_attackId}, Attack Count: {m_data.m_attacks.Count}, Damage: {damage.m_amount}" );
                return;
            }

            AttackData attackData = m_data.m_attacks[m_attackId];
            if (attackData.m_soundContact != null)
            {
                SystemAudio.Play(attackData.m_soundContact, m_owner.GetAttackSpawner(-1).transform);
            }

            if (m_playerMovement != null)
            {
                if (attackData.m_stopOnContact)
                {
                    m_playerMovement.StopOnAttackContact();
                }

                if (attackData.m_pushOnContact > 0f)
                {
                    // Pushes the owner opposite to the damage direction, scaled by the attack's
                    // push amount, for the attack's push time.
                    m_playerMovement.Push(damage.m_direction * -attackData.m_pushOnContact, attackData.m_pushTime);
                }
            }
        }
    }

    public bool GetAttacking()
    {
        return m_attacking;
    }

    /// <summary>
    /// Counts as comboing during an attack and, in Combo mode, while the reset timer is still
    /// running after it.
    /// </summary>
    public bool IsComboing()
    {
        if (m_attacking)
            return true;

        if (m_data.m_attackOrderType == eAttackOrderType.Combo)
            return m_comboResetTimer > 0f;

        return false;
    }

    public void SetAllowDirectionIndicator(bool allow)
    {
        m_allowDirectionIndicator = allow;
    }

    public void SetDirectionIndicatorEnabled(bool enabled)
    {
        // Enabling spawns the indicator if needed. Disabling does not despawn it; it is only
        // hidden when the data setting is also off.
        if (enabled)
            SetUpDirectionIndicator(enabled);

        m_directionIndicatorOverride = enabled;

        if (m_directionIndicator != null && !m_directionIndicatorEnabled && !m_directionIndicatorOverride && m_directionIndicator.activeSelf)
            m_directionIndicator.SetActive(false);
    }


    public GameObject SpawnEffect(DamageEffectData effectData)
    {
        return SpawnEffect(effectData, -1);
    }

    public void OnOwnerDestroyed()
    {
        // Attack cleanup always runs, but the indicator is not despawned while a deload is in
        // progress.
        EndAttackCleanup();

        if (SystemMain.GetDeloadInProgress())
            return;

        if (m_directionIndicator != null)
            ExtentionsMethodsPool.Despawn(m_directionIndicator);
    }

    private void StartAttackAnim()
    {
        // Expects m_attackId to be a valid index; every caller checks that the list is not empty,
        // and the entry methods pick or pass the index.
        AttackData attackData = m_data.m_attacks[m_attackId];

        // A new id for this play; spawned effects carry it so OnAttackContact can match hits to
        // this play only.
        m_attackUId = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

        if (m_playerMovement != null)
        {
            m_playerMovement.SetAnimMoveInputRatios(attackData.m_moveInputRatioMin, attackData.m_moveInputRatioMax);

            // Defaults to the front animation; the first angle entry whose range contains the
            // current input angle replaces it.
            string animName = attackData.m_animationFront.name;

            foreach (AttackDataAnimAngle animAngle in attackData.m_animAngles)
            {
                if (animAngle.m_animation && Utils.IsWithinAngle(m_playerMovement.GetInputAngle(), animAngle.m_angleRange.m_min, animAngle.m_angleRange.Max))
                {
                    animName = animAngle.m_animation.name;
                    break;
                }
            }
            
            var atSpd = m_owner.GetAttackSpeedModifierStack(false);
            // The animation speed is the attack speed, run through the owner's attack-speed stack
            // when there is one.
            m_spriteAnimation.GetAnimation(animName).speed = atSpd?.Modify(m_data.m_attackSpeed) ?? m_data.m_attackSpeed;

            m_spriteAnimation.Play(animName);
        }
        else if (attackData.m_animationFront)
        {
            m_spriteAnimation.Play(attackData.m_animationFront.name);
        }

        if (attackData.m_sound)
        {
            SystemAudio.Play(attackData.m_sound, m_owner.GetAttackSpawner(-1).transform);
        }

        m_attacking = true;

        // Example: a 0.5 s attack cooldown in Combo mode whose next index wraps to 0 gets the 0.4
        // s combo cooldown added, giving 0.9; with a modifier stack, the result is Modify(0.9)
        // divided by the attack speed.
        float oldCooldown = m_attackCooldown;
        m_attackCooldown = attackData.m_cooldown;
        if (m_data.m_attackOrderType == eAttackOrderType.Combo && m_attackId != m_data.m_specialAttackId && GetNextAttackId(true, false) == 0)
        {
            m_attackCooldown += m_data.m_comboCooldown;
        }

        var cdMod = m_owner.GetCooldownModifierStack(false);
        if (cdMod != null)
        {
            m_attackCooldown = cdMod.Modify(m_attackCooldown) * (1f / m_data.m_attackSpeed);
        }


        // Stacks the leftover cooldown onto a special when specials don't cancel cooldown and the
        // previous attack had already spawned an effect.
        if (!m_data.m_specialCancelsCooldown && m_attackId == m_data.m_specialAttackId && oldCooldown > 0f && m_attackEffectSpawned)
        {
            m_attackCooldown += oldCooldown;
        }

        // Stores the full value that the cooldown effect's minimum-time check compares against.
        m_attackCooldownTotal = m_attackCooldown;

        // Reset after its value has been used in the special-cooldown check above.
        m_attackEffectSpawned = false;
    }

    Vector2 CalculateEffectOffset(DamageEffectData effectData, int effectId, Quaternion faceRotation, bool flipped)
    {
        // Calculate spawn offset

        Vector2 offset = (effectData.m_spawnPoint == DamageEffectData.eSpawnPoint.Node) ? m_owner.GetAttackSpawnNode(effectId) : Vector2.zero;
        if (m_owner.GetFlipped(effectId)) 
            offset.x = -offset.x;

        if (effectData.m_rotateOffsetX)
        {
            offset += (Vector2)(faceRotation * new Vector2(effectData.m_offsetX.GetRandom(), 0f));
        }
        else
        {
            offset.x += effectData.m_offsetX.GetRandom();
        }

        offset += new Vector2(0f, effectData.m_offsetY.GetRandom());

        // do flip damage too so it can be shot forward backwards, but not for the bullets, flip should not affect the bullets
        if (m_owner.GetFlipped(effectId) && !effectData.m_rotateOffsetX) { offset.x = -offset.x; }

        if (effectData.m_offsetAimUp != Vector2.zero)
        {
            // The weight is 1 when facing straight up (90 degrees), 0.5 at 45 or 135, and 0 at 0
            // or 180 and beyond, so the aim-up offset only grows as the facing nears vertical.
            var aimUp = Vector2.Lerp(Vector2.zero, effectData.m_offsetAimUp, 1f - (Mathf.Clamp01(Mathf.Abs(Mathf.DeltaAngle(90f, faceRotation.eulerAngles.z)) / 90f)));
            if (m_owner.GetFlipped(effectId))
                aimUp.x = -aimUp.x;
            offset += aimUp;
        }

        if (effectData.m_offsetAimDown != Vector2.zero)
        {
            // Works like aim-up but is centred on -90 degrees, so it applies when the effect faces
            // downward.
            var aimDwn = Vector2.Lerp(Vector2.zero,effectData.m_offsetAimDown, 1f - (Mathf.Clamp01(Mathf.Abs(Mathf.DeltaAngle(-90f, faceRotation.eulerAngles.z)) / 90f)));
            if (m_owner.GetFlipped(effectId)) 
                aimDwn.x = -aimDwn.x;
            offset += aimDwn;
        }

        return offset;
    }

    /// <summary>
    /// Checks the effect data and spawner, works out the position and rotation, spawns the object
    /// from the pool, sends it its damage source, crit and attacker, and adds it to the attached
    /// list if it is set to attach.
    /// </summary>
    private GameObject SpawnEffect(DamageEffectData effectData, int effectId)
    {
        {
            if (effectData == null || effectData.m_object == null)
            {
                if (SystemDebug.ErrorsEnabled)
                    Debug.LogWarning("Spawned effect that was null!");
                return null;
            }

            if (m_owner == null)
                return null;

            if (m_owner.GetAttackSpawner(effectId) == null)
            {
                if (SystemDebug.ErrorsEnabled)
                    Debug.LogError("Spawned effect with null attack spawner!");
                return null;
            }

            // Set before any spawn position is chosen, so any call that gets past the checks marks
            // the attack as having spawned an effect.
            m_attackEffectSpawned = true;

            // Calculate scale

            Vector3 scale = Vector3.one;

            // Calculate angle
            
            bool hasAngle = !effectData.m_angle.IsZero();
            // The angle is mirrored when the owner is flipped. Example: 30 becomes 330.
            float angle = hasAngle ? effectData.m_angle.GetRandom() : 0f;
            if (hasAngle && m_owner.GetFlipped(effectId)) 
                angle = 360f - angle;


            // Calculate spawn offset

            Vector2 offset = CalculateEffectOffset(effectData, effectId, m_owner.GetFaceRotation(effectId), m_owner.GetFlipped(effectId));

            // Calculate spawn position

            Vector3 spawnPos = Vector3.zero;

            switch (effectData.m_spawnPoint)
            {
                case DamageEffectData.eSpawnPoint.Node:
                    spawnPos = m_owner.GetAttackSpawner(effectId).transform.position + offset.WithZ(0f);
                    break;

                case DamageEffectData.eSpawnPoint.ClosestEnemy:
                        // With no spawner player, the hero's position is used if the hero is
                        // alive. Otherwise the position stays at the world origin.
                        if (m_owner.GetAttackSpawnerPlayer() == null)
                        {
                            if (SystemDebug.ErrorsEnabled)
                                Debug.Log("Spawned effect on closest enemy with null attack spawner! Assuming it's the boss");

                            if (SystemLevel.GetHeroPlayerData() != null && SystemLevel.GetHeroPlayerData().IsAlive && SystemLevel.GetHeroObject() != null)
                            {
                                spawnPos = SystemLevel.GetHeroObject().transform.position;
                            }
                        }
                        else
                        {
                            // A non-hero spawner targets the hero. A hero spawner searches for the
                            // nearest living non-hero player other than itself.
                            if (!m_owner.GetAttackSpawnerPlayer().IsHero)
                            {
                                if (SystemLevel.GetHeroPlayerData() != null && SystemLevel.GetHeroPlayerData().IsAlive && SystemLevel.GetHeroObject() != null)
                                {
                                    spawnPos = SystemLevel.GetHeroObject().transform.position;
                                }
                            }
                            else
                            {
                                float closestSqrMag = float.MaxValue;
                                // Distances are measured from the spawner, and if no candidate is
                                // found the effect spawns at the spawner.
                                Vector2 closestPos = m_owner.GetAttackSpawner(effectId).transform.position;
                                spawnPos = closestPos;

                                for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
                                {
                                    if (m_owner.GetAttackSpawnerPlayer().Id != i)
                                    {
                                        PlayerData playerData = SystemPlayers.GetPlayer(i);
                                        if (playerData != null && !playerData.IsHero)
                                        {
                                            if (playerData.IsAlive && playerData.GameObject != null)
                                            {
                                                float sqrMag = ((Vector2)playerData.GameObject.transform.position - (Vector2)spawnPos).sqrMagnitude;
                                                if (sqrMag < closestSqrMag)
                                                {
                                                    closestSqrMag = sqrMag;
                                                    closestPos = playerData.GameObject.transform.position;
                                                }
                                            }
                                        }
                                    }
                                }

                                spawnPos = closestPos;
                            }
                        }
                    break;

                case DamageEffectData.eSpawnPoint.RoomCenter:
                    spawnPos = SystemLevel.Get.GetCurrentRoomCenter();
                    break;

                case DamageEffectData.eSpawnPoint.RoomRandom:
                    spawnPos = SystemLevel.Get.CalcRandomPointInCurrentRoom(8.0f);
                    break;

                case DamageEffectData.eSpawnPoint.Position:
                    spawnPos = m_owner.GetAttackSpawner(effectId).transform.position;
                    break;
            }

            // The z value depends on whether the effect prefab has a DepthHandler.
            if (effectData.m_object.GetComponent<DepthHandler>() == null)
                spawnPos.z -= 10f;
            else
                spawnPos.z = 0f;



            // Apply

            scale.x *= effectData.m_scaleX.GetRandom();
            scale.y *= effectData.m_scaleY.GetRandom();

            Quaternion rotation = m_owner.GetFaceRotation(effectId);
            Vector3 eulerRot = rotation.eulerAngles;
            // The final z rotation is the facing angle plus the effect's own angle, and attached
            // effects keep it as their initial rotation for the rotate-limit clamp.
            float rot = eulerRot.z + angle;

            // The messages and the attach registration below happen between SpawnBegin and
            // SpawnFinalize.
            GameObject obj = ExtentionsMethodsPool.SpawnBegin(effectData.m_object, spawnPos, Quaternion.Euler(0f, 0f, rot));

            // The source carries the attack index and per-play id that OnAttackContact checks; the
            // modifier stack is the special one only when the current attack is the special.
            obj.SendMessage(Constants.MSG_SETSPAWNER, new DamageSource(obj, m_owner.GetAttackSpawner(effectId), m_owner.GetAttackSpawnerPlayer(), m_attackId, m_attackUId, m_owner.GetDamageModifierStack(m_data.m_specialAttackId == m_attackId), effectData.m_attach), SendMessageOptions.DontRequireReceiver);
            if (m_currentAttackCritStatus != null)
            {
                obj.SendMessage(Constants.MSG_SETCRIT, m_currentAttackCritStatus, SendMessageOptions.DontRequireReceiver);
            }

            obj.SendMessage(Constants.MSG_SETATTACKER, m_owner, SendMessageOptions.DontRequireReceiver);

            GameObject playerObj = m_owner.GetAttackSpawner(effectId);
            if (playerObj != null)
                playerObj.SendMessage(Constants.MSG_ONOBJECTSPAWN, obj, SendMessageOptions.DontRequireReceiver);

            if (effectData.m_attach)
            {
                // Attached with the offset used to place the effect, so Update keeps the same
                // offset from the spawner.
                m_attackAttachedEffects.Add(new tAttachedObject {m_object = obj, m_offset = offset, m_effectData = effectData, m_effectId = effectId, m_initialRotation = rot});
            }

            ExtentionsMethodsPool.SpawnFinalize(obj);

            return obj;
        }
    }
    
    private void SpawnDamageEffect(int effectId)
    {
        // The list is chosen again at spawn time, so a delayed effect uses the attack that is
        // current when the timer runs out.
        List<DamageEffectData> attackDamageEffects = m_data.m_attackDamageEffects;
        // select special damage effects if special attack is being used
        if (m_specialAttackOverride && m_attackId == m_data.m_specialAttackId)
            attackDamageEffects = m_specialDamageEffects;

        if ( !attackDamageEffects.IsIndexValid( effectId ) )
        {
            if ( SystemDebug.ErrorsEnabled )
            {
                string debugMessage = (((GameObject)m_owner.GetAttackSpawner(-1)).name != "Hero") ? $"No effect with id {effectId} in player {((GameObject)m_owner.GetAttackSpawner(-1)).name}" :
                    $"No effect with id {effectId} in player {((GameObject)m_owner.GetAttackSpawner(-1)).name} with weapon {m_owner.GetAttackSpawnerPlayer().GameData.GetWeaponData().GetDisplayName()} and pup {m_owner.GetAttackSpawnerPlayer().GameData.GetPowerupSwappablePrefab().GetDisplayName()}";

                Debug.LogError(debugMessage);
            }
            return;
        }

        SpawnEffect(attackDamageEffects[effectId], effectId);
    }

   
    /// <summary>
    /// Skipped entirely during a deload, including resetting the paused and attacking flags.
    /// </summary>
    private void EndStateCleanup()
    {
        if (SystemMain.GetDeloadInProgress())
            return;

        // Despawn attached objects with 'despawn on anim end'
        if (m_attackAttachedEffects != null)
        {
            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = m_attackAttachedEffects.Count - 1; i >= 0; --i)
            {
                var attachedObject = m_attackAttachedEffects[i];

                if (attachedObject.m_object != null && attachedObject.m_effectData != null)
                {
                    if (attachedObject.m_effectData.m_destroyOnAnimEnd)
                    {
                        // The object is notified before it goes back to the pool.
                        attachedObject.m_object.SendMessage(MSG_SPAWNONDESTROY, SendMessageOptions.DontRequireReceiver);
                        ExtentionsMethodsPool.Despawn(attachedObject.m_object);
                        m_attackAttachedEffects.RemoveAt(i);
                    }
                    else if (attachedObject.m_effectData.m_detatchOnAnimEnd)
                    {
                        // Detaching only stops the effect following the spawner; the object itself
                        // stays alive.
                        m_attackAttachedEffects.RemoveAt(i);
                    }
                }
            }
        }
        
        // Clears the forced indicator; the data-driven indicator is left to Update.
        SetDirectionIndicatorEnabled(false);
        m_attackPaused = false;
        m_attacking = false;
    }

    private void EndAttackCleanup()
    {
        EndStateCleanup();

        if (m_data.m_attackOrderType == eAttackOrderType.Combo)
        {
            // Starts the combo window: the next attack continues the chain if it starts before
            // this runs out.
            m_comboResetTimer = m_data.m_comboResetTime;
        }
        
        // After a special, the index goes back to -1, so in-order selection restarts at 0 and
        // CanAttack allows another special at once.
        if (m_data.m_specialAttackId == m_attackId)
        {
            m_attackId = -1;
        }
    }

    /// <summary>
    /// Adds animations by name only when the sprite animation does not already have one with that
    /// name, so attacks can share animations.
    /// </summary>
    private void AddAttackAnims(AttackData attackData)
    {
        if (attackData.m_animationFront && m_spriteAnimation.GetAnimation(attackData.m_animationFront.name) == null)
        {
            m_spriteAnimation.AddAnimation(attackData.m_animationFront);
        }

        foreach (AttackDataAnimAngle animAngle in attackData.m_animAngles)
        {
            if (animAngle.m_animation && m_spriteAnimation.GetAnimation(animAngle.m_animation.name) == null)
            {
                m_spriteAnimation.AddAnimation(animAngle.m_animation);
            }
        }
    }

    /// <summary>
    /// Removes each animation clip the attack uses, even if another attack registered the same
    /// clip.
    /// </summary>
    private void RemoveAttackAnims(AttackData attackData)
    {
        if (attackData.m_animationFront)
        {
            m_spriteAnimation.RemoveAnimation(attackData.m_animationFront);
        }

        foreach (AttackDataAnimAngle animAngle in attackData.m_animAngles)
        {
            if (animAngle.m_animation)
            {
                m_spriteAnimation.RemoveAnimation(animAngle.m_animation);
            }
        }
    }

    /// <summary>
    /// Spawns the indicator at the spawn node only if none exists; disabling despawns it and clears
    /// the reference.
    /// </summary>
    private void SetUpDirectionIndicator(bool enabled)
    {
        if (enabled)
        {
            if (m_directionIndicator == null)
            {
                Vector3 spawnPos = m_owner.GetAttackSpawnNode(-1) + (Vector2)m_owner.GetAttackSpawner(-1).transform.position;
                spawnPos.z = -20f;

                m_directionIndicator = ExtentionsMethodsPool.Spawn(Singleton<Constants>.Get.m_prefabAttackDirectionIndicator, spawnPos, Quaternion.identity);
            }
        }
        else
        {
            if (m_directionIndicator != null)
            {
                ExtentionsMethodsPool.Despawn(m_directionIndicator);
                m_directionIndicator = null;
            }
        }
    }

    /// <summary>
    /// A reference type, so the list entries can be changed in place while the list is being
    /// walked.
    /// </summary>
    private class tAttachedObject
    {
        public GameObject m_object = null;
        /// <summary>
        /// The z value is dropped when it is added to the offset in Update, and the rotation code
        /// changes it through 2D vectors.
        /// </summary>
        public Vector3 m_offset = Vector3.zero;
        public DamageEffectData m_effectData = null;
        public int m_effectId = -1;

        /// <summary>
        /// Read only for entries with effect data and a rotate limit, so the -1 default in
        /// AttachEffect entries is never used in the clamp.
        /// </summary>
        public float m_initialRotation = -1f;
    }
}
