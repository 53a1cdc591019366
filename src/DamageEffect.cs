/*
 * Applies contact damage from an effect object. Collision and trigger callbacks all go through
 * OnColliding, which records pending collidees for each matching ContactData entry. FixedUpdate
 * then looks for a DamageNullifier among them, damages the rest that are not blocked, spawns hit
 * objects, and either nullifies or despawns the effect. A TimedList of colliders already hit stops
 * repeat hits, and m_damageOn gates collection; animation events, the spawner message and
 * nullification toggle it. The DamageSource received through MsgSetSpawner sets ownership and
 * friendliness, and is what spawned children are given.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DamageEffect : MonoBehaviour 
{
	[SerializeField] private bool m_collisionOnAtStart = true;
	[SerializeField] private float m_damage = 1.0f;
	/// <summary>
	/// Time passed to the TimedList when a collider is hit; a value above zero makes GetRepeating
	/// report true.
	/// </summary>
	[SerializeField] private float m_damageRate = 0;
	/// <summary>
	/// Inspector defaults; Recycle copies them into m_statusFinal and m_statusChanceFinal, which
	/// MsgSetCrit can later override.
	/// </summary>
	[SerializeField] private Status m_status = null;
	[SerializeField] private float m_statusChance = 1.0f;
	[SerializeField] private float m_knockbackMultiplier = 1.0f;
	[SerializeField] private float m_stunTime = 0.0f;
    [SerializeField]
    [Tooltip("If false, bots will continue to attack through the damage")]
    private bool m_botHighPriorityAvoid = false;
	/// <summary>
	/// Checked in both FixedUpdate loops: once something has been hit this step and this is set,
	/// scanning stops. Despawning itself is driven by the per-entry ContactData flag.
	/// </summary>
	[HideInInspector] public bool m_destroyOnHit = false;
	[HideInInspector] public GameObject m_spawnOnHit;
	[SerializeField] private bool m_nullifyable = true;

    /// <summary>
    /// One entry per kind of contact. Its index is also the bit tested in m_ignoredContactData.
    /// </summary>
    public List<ContactData> m_contactData = new List<ContactData>(1);

    /// <summary>
    /// A contact gathered by OnColliding and held until the next FixedUpdate, which consumes it and
    /// clears the list.
    /// </summary>
    private class TempCollidees
    {
        public Collider collider;
        public ContactPoint[] contacts;
        public Vector2 contactPoint;
        public ContactData data;
        public GameObject rootObject;
    }

    /// <summary>
    /// Colliders already hit. OnColliding ignores any collider still in this list.
    /// </summary>
    private TimedList<Collider> m_colliderList = new TimedList<Collider>();
    /// <summary>
    /// Rebuilt every physics step, because FixedUpdate clears it after processing.
    /// </summary>
    private List<TempCollidees> m_collidees = new List<TempCollidees>();
    /// <summary>
    /// Root objects registered through MsgRegisterStayCallback; OnColliding sends them the
    /// damage-stay message while they touch the effect.
    /// </summary>
    private List<GameObject> m_collideCallbacks = new List<GameObject>();
	private bool m_collidedThisUpdate = false;
	private bool m_damageOn = false;
	/// <summary>
	/// Probability compared against Random.value when building DamageInfo; MsgSetCrit forces it to
	/// 1.
	/// </summary>
	private float m_statusChanceFinal = 1.0f;

	private Vector3 m_localPositionInitial;
	private Quaternion m_localRotationInitial;
	private Vector3 m_localScaleInitial;

	private DamageSource m_source;
	private Status m_statusFinal;
    /// <summary>
    /// Bit i set means m_contactData[i] is skipped in OnColliding.
    /// </summary>
    private BitMask m_ignoredContactData = new BitMask();

    /// <summary>
    /// Starts at -1 so the effect counts as visible to bots until OnSpawn draws a real delay.
    /// </summary>
    private float m_botNoticeTimer = -1;

    public bool GetRepeating()
    {
        return m_damageRate > 0;
    }

	public void AnimDamageOn()
	{
		m_damageOn = true;
	}

	public void AnimDamageOff()
	{
		// Clearing the hit list lets colliders that were hit earlier be hit again the next time
		// damage is switched on.
		m_damageOn = false;
        m_colliderList.Clear();
	}

	public DamageSource GetSource()
	{
		return m_source;
	}

    public bool IsVisibleToBot()
    {
        return m_botNoticeTimer <= 0;
    }

    /// <summary>
    /// The collider is added to the hit list without a rate and its pending contacts are dropped,
    /// so it is neither damaged this step nor collected again while it stays listed.
    /// </summary>
    public void IgnoreCollider(Collider collider)
    {
        m_colliderList.Add(collider);
        m_collidees.RemoveAll(col => col.collider == collider);
    }

    public void IgnoreContactDataType(int type)
    {
        m_ignoredContactData.SetAt(type);
    }

    public void UnignoreContactDataType(int type)
    {
        m_ignoredContactData.UnsetAt(type);
    }

	/// <summary>
	/// Resets the runtime state first, then OnSpawn captures the transform in Start.
	/// </summary>
	void Awake()
	{
		Recycle(gameObject);
	}

	void Start()
	{
		OnSpawn();
	}

	/// <summary>
	/// Returns the object to its unspawned state: damage off, no source, no pending or remembered
	/// contacts, and the status values copied back from the inspector fields.
	/// </summary>
	void Recycle(GameObject prefab)
	{
		m_collidedThisUpdate = false;
		m_damageOn = false;
		m_source = null;
        m_colliderList.Clear();
        m_collidees.Clear();
        m_collideCallbacks.Clear();

		m_statusFinal = m_status;
		m_statusChanceFinal = m_statusChance;
	}

	/// <summary>
	/// Stores the position offset divided by lossyScale so Update can rescale it. Example:
	/// localPosition (2,0,0) with lossyScale (2,1,1) is stored as (1,0,0).
	/// </summary>
	void OnSpawn()
	{
		m_localPositionInitial = transform.localPosition;
		m_localRotationInitial = transform.localRotation;
		m_localScaleInitial = transform.lossyScale;
		m_localPositionInitial.Scale(new Vector3(1.0f / m_localScaleInitial.x, 1.0f / m_localScaleInitial.y, 1.0f / m_localScaleInitial.z));

        // Delay before bots are told about this effect; IsVisibleToBot turns true once the timer
        // reaches zero.
        m_botNoticeTimer = SystemBot.Data.m_noticeDamageEffectTime.GetRandom();
	}

	void Update()
	{
        m_botNoticeTimer -= Time.deltaTime;

		// While parented, the effect is repositioned from the parent's world position plus the
		// stored offset times the current lossyScale, and takes the parent's rotation times the
		// initial local rotation. The offset is not rotated by the parent.
		if (transform.parent) 
		{
			Vector3 localPosition = m_localPositionInitial;
			localPosition.Scale(transform.lossyScale);

			transform.position = transform.parent.position + localPosition;
			transform.rotation = transform.parent.rotation * m_localRotationInitial;
		}
	}

	/// <summary>
	/// Only effects that are nullifyable and still attached to their source push their owner back.
	/// The push runs opposite to the effect's facing.
	/// </summary>
	void OnEffectNullified(Collider collider, Vector2 contactPoint)
	{
		if (m_source == null || m_source.m_sourceOwner == null)
			return;

		if(m_nullifyable && m_source.m_attached)
        {
            PlayerMovement playerMovement = m_source.m_sourceOwner.GetComponent<PlayerMovement>();

            // Blocked effects push the attacker backwards, away from the block
			if(playerMovement)            
				playerMovement.Push(CalcContactDirection(collider, contactPoint, ContactData.eSpawnDirection.eBackwards) * 140.0f, 0.3f);
        }
	}

    /// <summary>
    /// True when there is no source, or when neither the source's owning player nor the collidee's
    /// root is the hero.
    /// </summary>
    bool IsFriendly(TempCollidees col)
    {
        return m_source == null || (m_source.m_sourceOwnerPlayer != SystemPlayers.GetHeroPlayerData().GameObject && col.rootObject != SystemPlayers.GetHeroPlayerData().GameObject);
    }

    /// <summary>
    /// True when either source is missing, or when the hero owns neither of them.
    /// </summary>
    bool IsFriendly(DamageSource source)
    {
        return m_source == null || source == null || (SystemPlayers.GetHeroPlayerData().GameObject != m_source.m_sourceOwnerPlayer && SystemPlayers.GetHeroPlayerData().GameObject != source.m_sourceOwnerPlayer);
    }

    /// <summary>
    /// Checks this effect's source against the target's allowed-source setting. NonFriendly rejects
    /// only when friendly fire is off and the hero owns neither source. Hero accepts only the
    /// hero's effects, and NonHero accepts only effects the hero does not own. Any other setting,
    /// or a missing own source, accepts.
    /// </summary>
    bool CanHit(DamageSource theirSource, Health otherHealth, bool allowFriendlyFire)
    {
        if (m_source == null)
            return true;

        switch (otherHealth.GetAllowedDamageSource())
        {
            case eAllowedDamageSource.NonFriendly:
                {
                    if (theirSource == null)
                        return true;
                    
                    if (!allowFriendlyFire && SystemPlayers.GetHeroPlayerData().GameObject != m_source.m_sourceOwnerPlayer && SystemPlayers.GetHeroPlayerData().GameObject != theirSource.m_sourceOwnerPlayer)
						return false;
                }
                break;

            case eAllowedDamageSource.Hero:
                {
                    if (SystemPlayers.GetHeroPlayerData().GameObject != m_source.m_sourceOwnerPlayer)
                        return false;
                }
                break;

            case eAllowedDamageSource.NonHero:
                {
                    if (SystemPlayers.GetHeroPlayerData().GameObject == m_source.m_sourceOwnerPlayer)
                        return false;
                }
                break;
        }

        return true;
    }

    public bool GetBotHighPriorityAvoid()
    {
        return m_botHighPriorityAvoid;
    }

    /// <summary>
    /// Runs three phases over the contacts gathered since the last step: drop dead callback
    /// targets, pick at most one nullifier, then damage whatever the nullifier does not shield.
    /// Afterwards it clears the contacts, advances the hit list and, if a nullifier was found, ends
    /// the effect's damage.
    /// </summary>
    void FixedUpdate()
    {
        bool canNullify = false;
        Vector2 nullifierPos = Vector2.zero;
        bool blockFromAttacker = false;

        // Get rid of callback callers if their collider dies
        for (int i = m_collideCallbacks.Count - 1; i >= 0; i--)
        {
            if (m_collideCallbacks[i] == null)
            {
                m_collideCallbacks.RemoveAt(i);
            }
        }

        DamageNullifier damageNullifier = null;
        TempCollidees nullifierCollidee = null;

        // Check collidees for a nullifier
        for (int i = m_collidees.Count - 1; i >= 0; i--)
        {
            TempCollidees col = m_collidees[i];

            if (col == null)
                break;

            if (m_collidedThisUpdate && m_destroyOnHit)
                break;

            if (col.collider == null)
                break;

            damageNullifier = col.collider.transform.GetComponent<DamageNullifier>();
            if (damageNullifier == null && col.collider.transform.parent != null)
                damageNullifier = col.collider.transform.parent.GetComponent<DamageNullifier>();

            if (damageNullifier != null)
            {
                // Is the effect nullifiable AND the nullifier WILLING to block it?
                if (m_nullifyable && damageNullifier.CanNullify(this))
                {
                    // Nullifiers should always be able to block friendlies, unless the effect is friendly and not yours
                    if (ShouldCollideeHitFriendly(col) || !IsFriendly(damageNullifier.GetSource()))
                    {
                        // Angle check
                        if (damageNullifier.GetRequiredAttackAngle() > 0 && m_source != null && m_source.m_sourceOwner != null)
                        {
                            Vector2 nullifierPlayerDiff = damageNullifier.GetNullifierPosition(col.collider) - (Vector2)m_source.m_sourceOwner.transform.position;
                            // Facing of the effect, reversed when it is mirrored through a
                            // negative x scale.
                            Vector2 direction = transform.rotation * Vector2.right;

                            if (transform.localScale.x < 0)
                            {
                                direction.x = -direction.x;
                                direction.y = -direction.y;
                            }

                            // Example: a required angle of 45 gives a threshold of about 0.707. A
                            // nullifier 60 degrees off the facing gives a dot of 0.5 and is
                            // rejected.
                            if (Vector2.Dot(nullifierPlayerDiff.normalized, direction) < Mathf.Cos(Mathf.Deg2Rad * damageNullifier.GetRequiredAttackAngle()))
                            {
                                // Angle fail, this nullifier is useless for this effect, look for another damagenullifier
                                m_collidees.RemoveAt(i);
                                continue;
                            }
                        }

                        // This collidee stays in the list, so the damage pass below also visits
                        // it.
                        nullifierCollidee = col;
                        canNullify = true;
                        nullifierPos = damageNullifier.GetNullifierPosition(col.collider);
                        blockFromAttacker = damageNullifier.GetNullifyFromAttackerPos();
                        break;
                    }
                }

                // Cant nullify? Can't care less, onto the next one
                m_collidees.RemoveAt(i);
                continue;
            }
        }

        // didn't nullify, then damage
        bool destroyedSelf = false;
        for (int i = 0; i < m_collidees.Count; i++)
        {
            TempCollidees col = m_collidees[i];

            if (col == null)
                break;

            if (col.collider == null)
                break;

            if (m_collidedThisUpdate && m_destroyOnHit)
                break;

            // Health is looked up on the root object first, then on the collider itself, then in
            // its parents.
            Health theirHealth = col.collider.transform.root.GetComponent<Health>();
            if (theirHealth == null)
            {
                theirHealth = col.collider.transform.GetComponent<Health>();
            }

            if (theirHealth == null) 
            {
                theirHealth = col.collider.gameObject.GetComponentInParents<Health>();
            }

            // Check if nullifier is in the way, if this effect wants to check sub-hitboxes too, check them blindly
            // unless the hitbox (which is attached to the effect) is in the way
            if (canNullify)
            {
                // Only hit if this is in front of the nullifier point (physically)
                if (theirHealth == null)
                    continue;

                // Line of attack starts at the owner when the nullifier blocks from the attacker's
                // position, otherwise at the effect.
                Vector2 pos = (blockFromAttacker && m_source != null && m_source.m_sourceOwner != null) ? (Vector2)m_source.m_sourceOwner.transform.position : (Vector2)transform.position;
                Vector2 nullifierHitboxDir = (Vector2)col.collider.transform.position - pos;
                float lenHitboxCalc = Utils.NormalizeMag(ref nullifierHitboxDir);

                // Projects the collider's offset from the nullifier point onto nullifierHitboxDir.
                // A result between 0 and lenHitboxCalc skips the hit. Example: start (0,0),
                // collider (10,0) and nullifier (4,0) give a direction of (1,0), a length of 10
                // and a projection of 6, so the hit is skipped. A nullifier at (12,0) projects to
                // -2 and the hit goes through.
                float projOntoNullifer = Vector2.Dot(nullifierHitboxDir, (Vector2)col.collider.transform.position - nullifierPos);
                if (projOntoNullifer >= 0 && projOntoNullifer <= lenHitboxCalc)
                    continue;
            }

            // Don't hit something more than once
            m_colliderList.Add(col.collider, m_damageRate);

            // Don't let things die twice loops
            if (!col.data.m_hitCorpses && theirHealth != null && !theirHealth.IsAlive())
                continue;

            // Colliders without Health, and entries allowed to hit friendlies, always count as
            // targets; everything else defers to the target's CanDamage.
            if ((ShouldCollideeHitFriendly(col) || theirHealth == null) || theirHealth.CanDamage(m_source, ShouldCollideeHitFriendly(col), false))
            {
                // Found valid target
                m_collidedThisUpdate = true;

                bool hitTarget = true;

                // Damage
                if(theirHealth)
                {
                    // Knockback is applied opposite to the computed contact direction.
                    Vector2 direction = CalcContactDirection(col.collider, col.contactPoint, col.data.m_knockbackDirection);

                    DamageInfo info = new DamageInfo(m_damage, m_knockbackMultiplier, m_stunTime, -direction, m_source);
                    info.m_animOnContact = col.data.m_animOnContact;
                    info.m_animOnContactVictim = col.data.m_animOnContactVictim;
                    info.m_victim =  theirHealth.gameObject;

                    // Random.value is in [0,1], so a chance of 1 always applies the status. A
                    // chance of 0.25 applies it about a quarter of the time.
                    info.m_status = m_statusChanceFinal >= UnityEngine.Random.value ? m_statusFinal : null;

                    // Without Health, hitTarget stays true, so spawns and self-destruct still
                    // happen.
                    hitTarget &= theirHealth.Damage(info, ShouldCollideeHitFriendly(col));
                }

                // Attach
                if(hitTarget)
                {
                    // Create attach object
                    if (col.data.m_spawnOnHit != null && !destroyedSelf)
                    {
                        Vector2 direction = CalcContactDirection(col.collider, col.contactPoint, col.data.m_spawnDirection);

                        Vector3 attachPoint = transform.root.position;

                        // Only collisions carry contacts. Triggers spawn at the root position,
                        // while collisions use the collider position with y, and x unless
                        // m_spawnAtMiddle is set, taken from the contact point.
                        if (col.contacts != null)
                        {
                            attachPoint = col.collider.transform.position;

                            if (!col.data.m_spawnAtMiddle)
                            {
                                attachPoint.x = col.contactPoint.x;
                            }

                            attachPoint.y = col.contactPoint.y;
                        }

                        GameObject newObj = ExtentionsMethodsPool.SpawnBegin(col.data.m_spawnOnHit, (Vector2)attachPoint, Utils.GetDirectionRotation(direction));
                        // The spawned object gets this effect's source before it is finalized.
                        newObj.SendMessage(Constants.MSG_SETSPAWNER, m_source, SendMessageOptions.DontRequireReceiver);
                        ExtentionsMethodsPool.SpawnFinalize(newObj);
                    }

                    // Self destruct
                    if (col.data.m_destroyOnHit)
                    {
						ExtentionsMethodsPool.Despawn(gameObject);
                        destroyedSelf = true;
                    }
                }
            }
        }

        // Pending contacts last only one step; OnColliding refills the list from the next physics
        // callbacks.
        m_collidees.Clear();

        m_colliderList.Update();

        if (canNullify)
        {
			// The nullifier reacts only when nothing was damaged this step.
			if (!m_collidedThisUpdate)
			{
				damageNullifier.Nullify(this, -CalcContactDirection(nullifierCollidee.collider, nullifierCollidee.contactPoint, 
                                                                    nullifierCollidee.data.m_knockbackDirection), m_knockbackMultiplier);
				OnEffectNullified(nullifierCollidee.collider, nullifierCollidee.contactPoint);
			}

            // Damage stops once a nullifier has been found. Effects not attached to a source are
            // also despawned.
            m_damageOn = false;

            if(m_source == null || !m_source.m_attached)
            {
				ExtentionsMethodsPool.Despawn(gameObject);
            }
        }

        m_collidedThisUpdate = false;
    }

    /// <summary>
    /// Collects contacts for FixedUpdate. Touches on the owner, on anything the owner is parented
    /// under, or on the owning player count as friendly; they are neither damaged nor sent bot
    /// callbacks.
    /// </summary>
    void OnColliding(Collider collider, ContactPoint[] contacts)
	{
        // Don't damge things the source owner has
        if (!m_damageOn)
            return;

        bool friendly = false;

		if (m_source != null)
		{
			if (m_source.m_sourceOwner != null)
			{
                friendly = collider.transform.IsChildOf(m_source.m_sourceOwner.transform);

                if(!friendly)
                    friendly = m_source.m_sourceOwner.transform.IsChildOf(collider.transform);
			}

			if (!friendly && m_source.m_sourceOwnerPlayer != null)
			{
                friendly = collider.transform.IsChildOf(m_source.m_sourceOwnerPlayer.transform);
			}
		}

        GameObject rootObject = collider.transform.root.gameObject;

        // Callback to bots if this is a mine or something
        if(!friendly && (m_collideCallbacks.Exists(x => x == rootObject)) && IsVisibleToBot())
        {
            rootObject.SendMessageUpwards(Constants.MSG_ONDAMAGESTAY, gameObject);
        }

        Collider compoundColliderBase = null;

        // Child colliders of one Rigidbody collapse to the body's own Collider, so a compound
        // object is tracked and hit as one entry.
        var rigidBody = collider.GetComponentInParent<Rigidbody>();
        if(rigidBody != null)
        {
            compoundColliderBase = rigidBody.GetComponent<Collider>();
        }

        if(compoundColliderBase == null)
            compoundColliderBase = collider;

        if (m_colliderList.Contains(compoundColliderBase))
            return;

        // Looked up once before the data loop. When several data entries match a new collider,
        // each of them adds its own entry.
        TempCollidees dupl = m_collidees.Find(item => item.collider == compoundColliderBase);

        if (!friendly)
        {
            for(int dataIdx = 0; dataIdx < m_contactData.Count; ++dataIdx)
            {
                if(m_ignoredContactData.IsSet(dataIdx))
                    continue;

                ContactData data = m_contactData[dataIdx];

                bool hit = false;

				float closestDistance = Single.MaxValue;
                Vector2 contactPoint = new Vector2();

                if (contacts != null)
                {
                    // Keeps the contact that lies farthest back along the effect's unmirrored
                    // facing. For an existing entry, its stored point is the starting bound and
                    // the index starts at -1. That way the old point survives unless a new
                    // qualifying contact is at least as far back.
                    int closestContactIndex = 0;

                    // Keep the closest contact point
                    if (dupl != null)
                    {
						Vector2 direction = transform.rotation * Vector2.right;

                        closestDistance = Vector2.Dot(direction, dupl.contactPoint - (Vector2)transform.position);
                        closestContactIndex = -1;
                    }

                    for (int i = 0; i < contacts.Length; ++i)
                    {
                        ContactPoint contact = contacts[i];

                        if (contact.otherCollider.gameObject.IsInLayerMask(data.m_layerMask))
                        {
                            // Specifically for effect being hit (nullifier_tank)
                            if(data.m_collider == null || data.m_collider == contact.thisCollider)
                            {
                                hit = true;
								Vector2 direction = transform.rotation * Vector2.right;

                                float distance = Vector2.Dot(direction, (Vector2)contact.point - (Vector2)transform.position);

                                if (distance <= closestDistance)
                                {
									closestDistance = distance;
                                    closestContactIndex = i;
                                }
                            }
                        }
                    }
                    
                    if(contacts.IsIndexValid(closestContactIndex))
                    {
                        contactPoint = contacts[closestContactIndex].point;
                    }
                    else if(dupl != null)
                    {
                        contactPoint = dupl.contactPoint;
                    }
                }
                else
                {
                    // Triggers have no contacts: only the layer is tested, and the contact point
                    // stays zero.
                    hit = collider.gameObject.IsInLayerMask(data.m_layerMask);
                }

                if (hit)
                {
                    // Found valid target
                    if(dupl != null)
                    {
                        // Only the contact point is updated; the entry keeps its original
                        // ContactData.
                        dupl.contactPoint = contactPoint;
                    }
                    else
                    {

                        m_collidees.Add(new TempCollidees() { collider = compoundColliderBase, contacts = contacts, contactPoint = contactPoint, data = data, rootObject = rootObject });
                    }
                }

            }
        }
    }

    /// <summary>
    /// Collision messages supply contacts; the trigger handlers below pass null instead.
    /// </summary>
    void OnCollisionEnter(Collision collisionInfo)
    {
        OnColliding(collisionInfo.collider, collisionInfo.contacts);
    }

    void OnCollisionStay(Collision collisionInfo)
    {
        OnColliding(collisionInfo.collider, collisionInfo.contacts);
    }

    void CollisionCallback(Collision collisionInfo)
    {
        OnColliding(collisionInfo.collider, collisionInfo.contacts);
    }

    void OnTriggerEnter(Collider other)
    {
        OnColliding(other, null);
    }

    void OnTriggerStay(Collider other)
    {
        OnColliding(other, null);
    }

    /// <summary>
    /// Starts from the effect's facing, reversed when x scale is negative. Example: identity
    /// rotation and x scale -1 give (-1,0), and the default or eBackwards case turns that into
    /// (1,0). Unknown types fall into the backwards case.
    /// </summary>
    Vector2 CalcContactDirection(Collider collider, Vector2 contactPoint, ContactData.eSpawnDirection directionType)
    {
        Vector2 direction = transform.rotation * Vector2.right;

        if (transform.localScale.x < 0)
        {
            direction.x = -direction.x;
            direction.y = -direction.y;
        }

        switch (directionType)
        {
            case ContactData.eSpawnDirection.eBackwards:
            default:
                {
                    direction = -direction;
                }
                break;

            case ContactData.eSpawnDirection.eForwards:
                {
                    // Already done
                }
                break;

            case ContactData.eSpawnDirection.eReceiverToContact:
                {
                    // Points from the receiver's transform toward the contact point.
                    direction = contactPoint - (Vector2)collider.transform.position;
                    direction.Normalize();
                }
                break;

			case ContactData.eSpawnDirection.eContactToAttacker:
				{
					// Aims from the contact point toward the attacker's position, shifted to its
					// sprite's bounds center when it has one.
					exSprite sprite = m_source.m_sourceOwner.GetComponent<exSprite>();
					Vector2 attackerCenter = m_source.m_sourceOwner.transform.position;

					if (sprite)
						attackerCenter += sprite.boundingRect.center;

					direction = attackerCenter - contactPoint;
					direction.Normalize();
				}
				break;

            case ContactData.eSpawnDirection.eEffectToReceiver:
                {
                    // Points from the receiver's root toward the effect.
                    direction = (Vector2)(transform.position - collider.transform.root.position);
                    direction.Normalize();
                }
                break;

            case ContactData.eSpawnDirection.eReceiverToEffect:
                {
                    direction = -(Vector2)(transform.position - collider.transform.root.position);
                    direction.Normalize();
                }
                break;

            case ContactData.eSpawnDirection.eEffectToReceiverCenter:
                {
					Vector3 effectCenter = transform.position;
					exSprite effectSprite = GetComponent<exSprite>();

					if (effectSprite)
						effectCenter += (Vector3)effectSprite.boundingRect.center;

					exSprite colliderSprite = collider.gameObject.GetComponent<exSprite>();
					Vector3 receiverCenter = collider.gameObject.transform.position;

					if (colliderSprite)
						receiverCenter += (Vector3)colliderSprite.boundingRect.center;

					direction = effectCenter - receiverCenter;
                    direction.Normalize();
                }
                break;

            // Computes the same vector as eEffectToReceiverCenter: from the receiver's center
            // toward this effect's center.
            case ContactData.eSpawnDirection.eAttackerToReciever:
                {
                    Vector3 attackerCenter = transform.position;
                    exSprite attackerSprite = GetComponent<exSprite>();

                    if (attackerSprite)
						attackerCenter += (Vector3)attackerSprite.boundingRect.center;

                    exSprite colliderSprite = collider.gameObject.GetComponent<exSprite>();
                    Vector3 receiverCenter = collider.gameObject.transform.position;

                    if (colliderSprite)
                        receiverCenter += (Vector3)colliderSprite.boundingRect.center;

                    direction = attackerCenter - receiverCenter;
                    direction.Normalize();
                }
                break;
        }

		return direction;
    }

    bool ShouldCollideeHitFriendly(TempCollidees col)
    {
        // Per-entry opt-in, or globally on while a hero battle is active.
        return col.data.m_hitFriendly || SystemLevel.GetHeroBattleActive();
    }

    /// <summary>
    /// A null source is ignored, so the effect keeps its previous source and damage state.
    /// Otherwise the shared source is pointed back at this object, and damage starts on only when
    /// m_collisionOnAtStart is set.
    /// </summary>
    public void MsgSetSpawner(DamageSource source)
    {
        if (source == null)
            return;

        m_source = source;
        m_source.m_source = this.gameObject;
        m_damageOn = m_collisionOnAtStart;
    }

    /// <summary>
    /// Gives a spawned object a new DamageSource built from this source's fields, with the final
    /// argument false. Without a source it gets an empty one with -1 ids.
    /// </summary>
    void MsgOnObjectSpawn(GameObject obj)
    {
        if (m_source != null)
        {
            obj.SendMessage(Constants.MSG_SETSPAWNER, new DamageSource(m_source.m_source,
                                                       m_source.m_sourceOwner,
                                                       m_source.m_sourcePlayer,
                                                       m_source.m_sourceAttack,
                                                       m_source.m_sourceAttackUId,
                                                       m_source.m_damageMod,
                                                       false), SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            obj.SendMessage(Constants.MSG_SETSPAWNER, new DamageSource(null, null, null, -1, -1, null, false), SendMessageOptions.DontRequireReceiver);
        }

        // A status is passed on as a crit only when it is guaranteed and carries a non-white tint.
        if (m_statusFinal != null && m_statusChanceFinal >= 1.0f && m_statusFinal.m_damageEffectTintColor != Color.white)
        {
            obj.SendMessage(Constants.MSG_SETCRIT, m_statusFinal, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Makes the status certain and tints every sprite under this object, including inactive ones.
    /// </summary>
    void MsgSetCrit(Status status)
    {
        m_statusFinal = status;
        m_statusChanceFinal = 1.0f;

        exSprite[] sprites = GetComponentsInChildren<exSprite>(true);

        for(int i = 0; i < sprites.Length; ++i)
        {
            sprites[i].color =  status.m_damageEffectTintColor;
        }
    }

    void MsgRegisterStayCallback(GameObject obj)
    {
        if(!m_collideCallbacks.Exists(x => x == obj))
        {
            m_collideCallbacks.Add(obj);
        }
    }

    /// <summary>
    /// Adds a child holding a BoxCollider with the same center and size as this object's
    /// BoxCollider, then reports success.
    /// </summary>
    public bool DBG_BatchProcess()
    {
        bool batchProcessed = false;
        BoxCollider origCol = GetComponent<BoxCollider>();
        GameObject addedChild = new GameObject();
        addedChild.transform.parent = transform;
        // Sets the world position, not the local one.
        addedChild.transform.position = Vector3.zero;
        BoxCollider newCol = addedChild.AddComponent<BoxCollider>();
        newCol.center = origCol.center;
        newCol.size = origCol.size;

        batchProcessed = true;
        return batchProcessed;
    }
}
