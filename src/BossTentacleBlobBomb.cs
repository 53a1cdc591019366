/*
 * Drives a bomb enemy's AI: it counts down a random lifetime, then starts attack 0 once and
 * despawns after that attack's combo ends. When the hero damages it, it spawns a hit effect named
 * STR_BOMB, aimed along the hero's facing and nudged toward a target point found in Start, then
 * despawns.
 */
using UnityEngine;
using System;
using UnityEngine.Scripting;

public class BossTentacleBlobBomb : PlayerAI
{
	public static readonly String	STR_BOMB					= "Bomb";
	
	[SerializeField]
	private MinMaxRange     m_explodeTime;
	[SerializeField]
	private GameObject      m_hitEffect;
    [SerializeField]
    private Vector2         m_bossMouthRoomOffset       = Vector2.zero;
	[SerializeField]
	private float			m_mouthWidth				= 10.0f;
    [SerializeField]
    private float			m_mouthCorrectMax			= 10.0f;
	private Vector2			m_bombTargetPos				= Vector2.zero;
	
    private float           m_lifeTime                  = 0;
    private bool            m_hasAttacked               = false;

    public override int GetAttackToStart()
    {
        // Attack 0 is requested only after the lifetime drops below zero, and only until OnAttack
        // records it.
        if (m_lifeTime < 0 && m_hasAttacked == false) { return 0; }
        return -1;
    }
    public override void OnAttack()
    {
        m_hasAttacked = true;
    }

    public Vector2 GetBombTarget()
    {
		return m_bombTargetPos;
    }

    private void Start()
    {
        base.Start();
        m_lifeTime = (float)m_explodeTime;

        GetComponent<Player>().InitAsAI(null);

		if (SystemLevel.GetCurrentRoom() != null)
		{
			BossDestructableDoor doorTarget = SystemLevel.GetCurrentRoom().GetComponentInChildren<BossDestructableDoor>();
			if (doorTarget != null)
			{
				// A BossDestructableDoor in the current room takes priority as the target;
				// otherwise the room position plus m_bossMouthRoomOffset is used, and with no
				// current room the target stays at zero.
				m_bombTargetPos = (Vector2)doorTarget.transform.position;
			}
			else
			{
				m_bombTargetPos = (Vector2)SystemLevel.GetCurrentRoom().transform.position + m_bossMouthRoomOffset;
			}
		}
    }
    private void Update()
    {
        if (m_hasAttacked == false)
        {
            // Base AI stops after the attack, but the lifetime keeps counting so the despawn check
            // below can pass.
            base.Update();
        }

        m_lifeTime -= Time.deltaTime;

        if (m_lifeTime <= 0.0f && m_hasAttacked && GetComponent<Player>().GetAttackComponent().IsComboing() == false)
        {
            ExtentionsMethodsPool.Despawn(gameObject);
        }
    }
    private void OnDamaged(DamageInfo info)
    {
        // Zero or negative damage and damage with no source player are ignored; damage from
        // non-hero players, or with no hit effect set, leaves the bomb alive.
        if (info.m_amount <= 0.0f) { return; }
        if (info.m_source.m_sourcePlayer == null) { return; }
        
        if (info.m_source.m_sourcePlayer.IsHero && m_hitEffect != null)
        {
             Quaternion	r = info.m_source.m_sourcePlayer.GameObject.GetComponent<Player>().GetFaceRotation(info.m_source.m_sourceAttackUId);
			 
			// The gun animations contain a little random deviation up and down to dash the shot to hit multiple boss targets - make sure these
			// extra shots still go in the mouth
			Vector2	dir = r * Vector2.right;
			Vector2	mouth = GetBombTarget();
			Vector2	toMouth = mouth - (Vector2)transform.position;
			if (dir.y > 0.0f)
			{
				// x is how far right of the target the shot passes at the target's height; only
				// upward shots are corrected, which also keeps dir.y nonzero. With width 10 and
				// correction 10, x = 15 is re-aimed at the right edge, while 5 or 25 keeps its
				// aim.
				float	x = transform.position.x + ((dir.x / dir.y) * toMouth.y) - mouth.x;
				
				if ((x > m_mouthWidth) && (x < m_mouthWidth + m_mouthCorrectMax))
				{
					r = Utils.GetDirectionRotation(new Vector2(mouth.x + m_mouthWidth, mouth.y) - (Vector2)transform.position);
				}
				else if ((x < -m_mouthWidth) && (x > -(m_mouthWidth + m_mouthCorrectMax)))
				{
					r = Utils.GetDirectionRotation(new Vector2(mouth.x - m_mouthWidth, mouth.y) - (Vector2)transform.position);
				}
			}
			
            GameObject	hit = ExtentionsMethodsPool.Spawn(m_hitEffect, (Vector2)transform.position, r);
			// The name lets BossTentacleBlob.OnMouthCollision recognise the effect as a bomb.
			hit.name = STR_BOMB;
            
            ExtentionsMethodsPool.Despawn(gameObject);
        }
    }
    private void OnKilled(DamageInfo info)
    {
        ExtentionsMethodsPool.Despawn(gameObject);
    }
    
    private void OnDestroy()
    {
        if (Singleton<SystemLevel>.HasInstance())
        {
            // The despawn is reported only while a SystemLevel instance still exists.
            Singleton<SystemLevel>.Get.OnMonsterDespawned(this.gameObject);
        }
    }
}
