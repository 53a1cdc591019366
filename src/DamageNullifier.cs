/*
 * Lets an object block DamageEffects. Start binds it to the DamageEffect on the same object or its
 * parent, and that effect's source decides ownership; every query returns false or null until
 * then. DamageEffect.FixedUpdate asks CanNullify, the required angle and the block position while
 * choosing a nullifier, and calls Nullify when nothing was damaged. Nullify spawns a hit object,
 * may give a status to the attacking player, pushes this nullifier's own owner and plays the
 * bounce animation.
 */
using UnityEngine;

public class DamageNullifier : MonoBehaviour 
{
    [SerializeField] private bool m_nullifyOwnEffects = false;
    [SerializeField] private GameObject m_spawnOnHit;
    [SerializeField] private Status m_statusOnHit;
    [SerializeField] private float m_statusChance;
    [SerializeField] private float m_knockbackMultiplier;
    [SerializeField] [Tooltip("Used to calculate if nullifier is in way of target. Choose between collider position (could be sub collider) or the nullifier's actual transform.")] 
    private eCenterPosition m_blockPositionType;
    [SerializeField] [Tooltip("Used to calculate if nullifier is in way of target. Offset from the collider/nullifier transform position")] 
    private Vector2 m_blockPositionOffset = Vector2.zero;
    /// <summary>
    /// When set, DamageEffect measures blocking from the attacker's position instead of the
    /// effect's.
    /// </summary>
    [SerializeField] private bool m_blockFromAttackerPos = false;
    [SerializeField]
    [Tooltip("If > 0, only attacks with direction towards the nullifier will be blocked (within the angle specified)")]
    private float m_requiredAttackAngle = -1;

    private DamageEffect m_damageEffect;

	void Start () 
    {
        m_damageEffect = this.GetComponent<DamageEffect>();

        if (m_damageEffect == null && transform.parent != null)
            m_damageEffect = transform.parent.GetComponent<DamageEffect>();
	}

    private static readonly string ANIM_HIT_NAME = "AnimHitBounce";

    enum eCenterPosition
    {
        ColliderTransform,
        NullifierTransform,
    }
	
	void Update () 
    {
	
	}

    public DamageSource GetSource()
    {
        if (m_damageEffect != null)
        {
            return m_damageEffect.GetSource();
        }

        return null;
    }

    public bool CanNullify(DamageEffect toNullify)
    {
        if (m_damageEffect == null || toNullify == null)
            return false;

        // Blocks when own effects are allowed, when either side has no source, or when the two
        // sources belong to different players.
        return m_nullifyOwnEffects || (m_damageEffect.GetSource() == null || toNullify.GetSource() == null || m_damageEffect.GetSource().m_sourcePlayer != toNullify.GetSource().m_sourcePlayer);
    }

	public bool CanNullify(PlayerData player)
	{
		if (m_damageEffect == null || player == null)
			return false;

		// Same rule, checked against a player instead of another effect.
		return m_nullifyOwnEffects || (m_damageEffect.GetSource() == null || m_damageEffect.GetSource().m_sourcePlayer != player);
	}

    public bool GetNullifyFromAttackerPos()
    {
        return m_blockFromAttackerPos;
    }

    public float GetRequiredAttackAngle()
    {
        return m_requiredAttackAngle;
    }

    public Vector2 GetNullifierPosition(Collider colliderContacted)
    {
        // Unknown values fall back to the contacted collider's position; either base gets
        // m_blockPositionOffset added.
        switch(m_blockPositionType)
        {
            default:
            case eCenterPosition.ColliderTransform:
                {
                    return (Vector2)colliderContacted.transform.position + m_blockPositionOffset;
                }
            
            case eCenterPosition.NullifierTransform:
                {
                    return (Vector2)transform.position + m_blockPositionOffset;
                }
            
        }
    }

    public bool Nullify(DamageEffect toNullify, Vector2 knockbackDirection, float knockbackMultiplier)
    {
        if (m_damageEffect == null || toNullify == null)
            return false;

        // Repeats the CanNullify rule, so a refused effect causes no spawn, status, knockback or
        // animation, and the call returns false.
        bool nullify = m_nullifyOwnEffects || (m_damageEffect.GetSource() == null || toNullify.GetSource() == null || m_damageEffect.GetSource().m_sourcePlayer != toNullify.GetSource().m_sourcePlayer);

        if (nullify)
        {
            if (m_spawnOnHit != null)
            {
                GameObject newObj = ExtentionsMethodsPool.SpawnBegin(m_spawnOnHit, (Vector2)transform.position, transform.rotation);
                // The spawned object copies this object's rotation and scale, so mirrored
                // nullifiers spawn mirrored hits.
                newObj.transform.localScale = transform.localScale;
                ExtentionsMethodsPool.SpawnFinalize(newObj);
            }

            if (m_statusOnHit && m_statusChance >= UnityEngine.Random.value)
            {
                if(m_damageEffect != null)
                {
                    DamageSource theirSource = toNullify.GetSource();

                    // The status goes to the attacking player only while the attacking effect is
                    // attached to its source.
                    if(theirSource != null && theirSource.m_attached)
                    {
                        GameObject player = theirSource.m_sourceOwnerPlayer;

                        if(player != null)
                        {
                            Player p = player.GetComponent<Player>();

                            if(p != null)
                            {
                                p.AddStatus(m_statusOnHit, m_damageEffect.GetSource(), this.name);
                            }
                        }
                    }
                }
            }

            // Pushes the player who owns this nullifier's effect. The strength is the caller's
            // multiplier times this one; for example, 1.5 and 2 give 3.
            if (m_knockbackMultiplier > 0 && m_damageEffect != null && m_damageEffect.GetSource() != null)
            {
                GameObject otherPlayer = m_damageEffect.GetSource().m_sourceOwnerPlayer;

                if (otherPlayer != null)
                {
                    Player player = otherPlayer.GetComponent<Player>();

                    if (player != null)
                    {
                        player.KnockbackPush(knockbackDirection, knockbackMultiplier * m_knockbackMultiplier);
                    }
                }
            }

            PlayHitAnim();
        }

        return nullify;
	}

    /// <summary>
    /// Restarts the bounce animation when it is already playing, so rapid blocks replay it from the
    /// start.
    /// </summary>
    private void PlayHitAnim()
    {
        Animation anim = this.GetComponent<Animation>();

        if (anim != null)
        {
            if (anim.IsPlaying(ANIM_HIT_NAME))
            {
                anim.Rewind(ANIM_HIT_NAME);
            }
            else
            {
                anim.Play(ANIM_HIT_NAME);
            }
        }
    }
}
