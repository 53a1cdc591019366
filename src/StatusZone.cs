/*
 * A Unity trigger zone that gives a Status to Players standing in it and, if set to, takes it away
 * when they leave. The trigger callbacks gather overlapping Players into m_playersInZone.
 * FixedUpdate compares that set with the set from the step before (m_playersInZoneCached), adds
 * the status to newcomers and removes it from those who left, then swaps and clears the sets. When
 * m_inZoneCollisionScale exceeds 1, the zone grows while occupied and shrinks when empty, with the
 * sprite and collider centre counter-scaled. m_damageOn gates all collection and is set by spawn,
 * MsgSetSpawner and the Anim callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatusZone : MonoBehaviour
{
    private static readonly string STRING_SOURCE_NAME = "{0}zn";
    private static readonly string STR_MSGENTERSTATUSZONE = "MsgEnterStatusZone";
    /// <summary>
    /// Shared by every zone and raised on each OnSpawn, so each spawn gets its own source name; the
    /// third spawn, for example, formats to "3zn".
    /// </summary>
    private static int s_uid;
    [SerializeField]
    private Status m_status;
    [SerializeField]
    private bool m_collisionOnAtStart = true;
    [SerializeField]
    private bool m_removeStatusOnExit = true;
    [SerializeField]
    private bool m_hitsFriendly;
    [SerializeField]
    private bool m_hitsSelf;
    [SerializeField]
    private bool m_hitsHero = true;
    [SerializeField]
    private bool m_hitsMonster = true;
    [SerializeField]
    private string m_specificTargetName = string.Empty;
    [SerializeField]
    private bool m_botMonstersTarget;
    [SerializeField]
    private float m_inZoneCollisionScale;
    [TooltipAttribute("If false, bots will continue to attack through the damage")]
    [SerializeField]
    private bool m_botHighPriorityAvoid;
    [SerializeField]
    private LayerMask m_layerMask = -1;
    /// <summary>
    /// Players seen by trigger callbacks since the last FixedUpdate; m_playersInZoneCached holds
    /// the set from the step before.
    /// </summary>
    private HashSet<Player> m_playersInZone = new HashSet<Player>();
    private HashSet<Player> m_playersInZoneCached = new HashSet<Player>();
    private bool m_damageOn;
    private DamageSource m_damageSource;
    private string m_sourceName;
    private exSprite m_sprite;
    /// <summary>
    /// Starts at -1, so IsVisibleToBot is true until OnSpawn sets a random countdown, which
    /// FixedUpdate then lowers each physics step.
    /// </summary>
    private float m_botNoticeTimer = -1f;
    private List<GameObject> m_collideCallbacks = new List<GameObject>();

    public Status GetStatus()
    {
        return this.m_status;
    }

    public bool GetBotHighPriorityAvoid()
    {
        return this.m_botHighPriorityAvoid;
    }

    /// <summary>
    /// Resets the zone for reuse. An occupied, scaled-up zone is scaled down first, so the collider
    /// centre and sprite offset get back their unscaled values before the scales are reset.
    /// </summary>
    private void Recycle(GameObject prefab)
    {
        if (this.m_botMonstersTarget)
        {
            SystemBot.RegisterMonsterTargetZone(this);
        }
        if ((this.m_inZoneCollisionScale > 1f))
        {
            if (this.m_playersInZoneCached.Count > 0)
            {
                this.ScaleDownZone();
            }
            base.transform.localScale = Vector3.one;
            this.m_sprite.scale = Vector2.one;
        }
        this.m_damageOn = false;
        this.m_damageSource = null;
        this.m_playersInZone.Clear();
        this.m_playersInZoneCached.Clear();
    }

    private void Start()
    {
        this.m_sprite = base.GetComponent<exSprite>();
        this.OnSpawn();
    }

    private void OnSpawn()
    {
        this.m_damageOn = this.m_collisionOnAtStart;
        s_uid++;
        this.m_sourceName = string.Format(STRING_SOURCE_NAME, s_uid);
        if (this.m_botMonstersTarget)
        {
            SystemBot.RegisterMonsterTargetZone(this);
        }
        // Bots only notice the zone (IsVisibleToBot) once this random delay has run down in
        // FixedUpdate.
        this.m_botNoticeTimer = SystemBot.Data.m_noticeDamageEffectTime.GetRandom();
    }

    public DamageSource GetSource()
    {
        return this.m_damageSource;
    }

    public bool IsVisibleToBot()
    {
        return (this.m_botNoticeTimer <= 0f);
    }

    /// <summary>
    /// Links the damage source back to this zone's object and sets m_damageOn back to its starting
    /// value.
    /// </summary>
    public void MsgSetSpawner(DamageSource source)
    {
        this.m_damageSource = source;
        this.m_damageSource.m_source = base.gameObject;
        this.m_damageOn = this.m_collisionOnAtStart;
    }

    public void AnimDamageOn()
    {
        this.m_damageOn = true;
    }

    public void AnimDamageOff()
    {
        this.m_damageOn = false;
        // Turning damage off also strips the status from current occupants, as far as
        // m_removeStatusOnExit allows.
        this.ClearStatuses();
    }

    private void ClearStatuses()
    {
        // If statuses are kept after exit, this returns before the sets are cleared or the zone is
        // scaled down.
        if (!this.m_removeStatusOnExit)
        {
            return;
        }
        foreach (Player p in this.m_playersInZoneCached)
        {
            if (p != null)
            {
                p.RemoveStatus(this.m_sourceName);
            }
        }
        // A non-empty cached set means the last FixedUpdate scaled the zone up, so it is scaled
        // back down before that set is cleared.
        if ((this.m_inZoneCollisionScale > 1f))
        {
            if (this.m_playersInZoneCached.Count > 0)
            {
                this.ScaleDownZone();
            }
        }
        this.m_playersInZoneCached.Clear();
        this.m_playersInZone.Clear();
    }

    private void OnDisable()
    {
        this.ClearStatuses();
    }

    private void OnDestroy()
    {
        this.ClearStatuses();
        if (this.m_botMonstersTarget)
        {
            SystemBot.DeregisterMonsterTargetZone(this);
        }
    }

    private void FixedUpdate()
    {
        this.m_botNoticeTimer -= Time.fixedDeltaTime;
        foreach (Player player in this.m_playersInZone)
        {
            // Only Players missing from the previous step's set are handled, so a Player who stays
            // receives the status once on entry and not every step.
            if ((player != null) && !this.m_playersInZoneCached.Contains(player))
            {
                Health loop = player.GetHealthComponent();
                if ((player.GetIsHero() && this.m_hitsHero) || (!player.GetIsHero() && this.m_hitsMonster))
                {

                    if ((loop != null) && loop.CanDamage(this.m_damageSource, this.m_hitsFriendly, this.m_hitsSelf))
                    {
                        // If a target name is set, only the object with exactly that name is
                        // affected.
                        if (!string.IsNullOrEmpty(this.m_specificTargetName) && player.gameObject.name != this.m_specificTargetName)
                            continue;
                        player.AddStatus(this.m_status, this.m_damageSource, this.m_sourceName);
                        if (this.m_damageSource != null)
                        {
                            player.gameObject.SendMessage(STR_MSGENTERSTATUSZONE, this.m_damageSource, SendMessageOptions.DontRequireReceiver);
                        }
                    }
                }
            }
        }
        // A Player in last step's set who is missing from this one has left and loses the status
        // tagged with this zone's source name.
        if (this.m_removeStatusOnExit)
        {
            foreach (Player player2 in this.m_playersInZoneCached)
            {
                if ((player2 != null) && !this.m_playersInZone.Contains(player2))
                {
                    player2.RemoveStatus(this.m_sourceName);
                }
            }
        }
        // The zone scales only on transitions: up when it goes from empty to occupied, and down
        // when it goes from occupied to empty. Steps with no change leave the scale alone.
        if ((this.m_inZoneCollisionScale > 1f))
        {
            if (((this.m_playersInZoneCached.Count == 0) && (this.m_playersInZone.Count > 0)))
            {
                this.ScaleUpZone();
            }
            else if (((this.m_playersInZoneCached.Count > 0) && (this.m_playersInZone.Count == 0)))
            {
                this.ScaleDownZone();
            }
        }
        // The current set becomes the cached set. The old cached set is cleared and reused for
        // collecting the next step, so no new set is allocated.
        Utils.Swap<HashSet<Player>>(ref this.m_playersInZone, ref this.m_playersInZoneCached);
        this.m_playersInZone.Clear();
        // Goes backwards so RemoveAt does not shift entries that are still to be checked; this
        // drops registered callback objects that have been destroyed.
        for (int i = (this.m_collideCallbacks.Count - 1); i >= 0; i--)
        {
            if (this.m_collideCallbacks[i] == null)
            {
                this.m_collideCallbacks.RemoveAt(i);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        this.OnColliding(other);
    }

    private void OnTriggerStay(Collider other)
    {
        this.OnColliding(other);
    }

    private void OnColliding(Collider other)
    {
        if (!this.m_damageOn)
        {
            return;
        }
        if (other.gameObject == null)
        {
            return;
        }
        if (!other.gameObject.IsInLayerMask(this.m_layerMask))
        {
            return;
        }
        // Unless self-hits are allowed, colliders whose root object is the source's owner, owner
        // player or source player are ignored.
        if (this.m_damageSource != null && this.m_hitsSelf == false)
        {
            var otherRootGO = other.transform.root.gameObject;
            if (otherRootGO == m_damageSource.m_sourceOwner || otherRootGO == m_damageSource.m_sourceOwnerPlayer)
                return;

            if (this.m_damageSource.m_sourcePlayer != null && otherRootGO == m_damageSource.m_sourcePlayer.GameObject)
                return;
        }
        // Only looks for a Player on the collider's own object, not on its parents.
        Player a = other.gameObject.GetComponent<Player>();
        if (a != null)
        {
            this.m_playersInZone.Add(a);
        }
        // Registered objects get a stay message each contact, but only on zones that are not
        // monster targets and only after the bot notice delay has passed.
        if (!this.m_botMonstersTarget && m_collideCallbacks.Exists(x => x == other.gameObject) && IsVisibleToBot())
        {
            other.gameObject.SendMessageUpwards(Constants.MSG_ONDAMAGESTAY, base.gameObject);
        }
    }

    /// <summary>
    /// Adds each object only once, so the stay message is not sent twice per contact.
    /// </summary>
    private void MsgRegisterStayCallback(GameObject obj)
    {
        if (!m_collideCallbacks.Exists(x => x == obj))
            this.m_collideCallbacks.Add(obj);
    }

    /// <summary>
    /// Scales the transform by s and keeps the sign of x for mirroring. The sprite scale, collider
    /// centre and sprite offset are multiplied by 1/s so that they look and sit as before. With s =
    /// 2, a centre of (0,1,0) becomes (0,0.5,0), which is still 1 unit up in world space.
    /// </summary>
    private void ScaleUpZone()
    {
        base.transform.localScale = new Vector3((this.m_inZoneCollisionScale * Mathf.Sign(base.transform.localScale.x)), this.m_inZoneCollisionScale, this.m_inZoneCollisionScale);
        Vector3 vector = (Vector3.one * (1f / this.m_inZoneCollisionScale));
        this.m_sprite.scale = vector;
        this.ScaleColliderOffset<Collider>(base.GetComponent<Collider>(), vector);
        Vector2 offset = this.m_sprite.offset;
        offset.Scale(vector);
        this.m_sprite.offset = offset;
    }

    private void ScaleDownZone()
    {
        // Undoes ScaleUpZone: the centre and offset are multiplied back by s, and the scale is
        // reset to 1 with the x sign kept.
        Vector3 vector = Vector3.one * this.m_inZoneCollisionScale;
        this.ScaleColliderOffset<Collider>(base.GetComponent<Collider>(), vector);
        Vector2 offset = this.m_sprite.offset;
        offset.Scale(vector);
        this.m_sprite.offset = offset;
        base.transform.localScale = Vector3.one.WithX(Mathf.Sign(this.transform.localScale.x));
        this.m_sprite.scale = Vector2.one;
    }

    /// <summary>
    /// Only the centre is adjusted, because the collider's size already follows the transform
    /// scale. Collider types other than capsule, box and sphere are left alone and only logged.
    /// </summary>
    private void ScaleColliderOffset<T>(T col, Vector3 scale) where T : Collider
    {
        if (col is CapsuleCollider)
        {
            Vector3 center = (col as CapsuleCollider).center;
            center.Scale(scale);
            (col as CapsuleCollider).center = center;
        }
        else if (col is BoxCollider)
        {
            Vector3 c = (col as BoxCollider).center;
            c.Scale(scale);
            (col as BoxCollider).center = c;
        }
        else if (col is SphereCollider)
        {
            Vector3 c = (col as SphereCollider).center;
            c.Scale(scale);
            (col as SphereCollider).center = c;
        }
        else if (SystemDebug.ErrorsEnabled)
        {
            Debug.LogError("Invalid StatusZone collision used");
        }
    }
}
