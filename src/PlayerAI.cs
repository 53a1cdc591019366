/*
 * Drives an AI body relative to the hero player. Each frame, Update measures the distance to the
 * hero's object and decides whether to chase, using separate start and stop radius ranges. It then
 * picks the highest-priority attack that is in range and off cooldown; with no chase and no
 * attack, it alternates random pauses and wall-checked random walks. Results come out through
 * GetFaceDirection, GetMoveRatio and GetAttackToStart. The caller must call OnAttack when an
 * attack begins so the cooldown timing restarts.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerAI : MonoBehaviour
{
    /// <summary>
    /// When true, a chase can only begin or continue while at least one attack's cooldown has
    /// elapsed.
    /// </summary>
    [SerializeField]
    bool m_onlyChaseWhenAttackReady = false;

    public Vector2 GetFaceDirection() {
        return m_faceDirection;
    }

    public float GetMoveRatio() {
        return m_moveRatio;
    }

    /// <summary>
    /// Returns the attack picked by the latest Update, or -1 when none qualifies; OnAttack clears
    /// it until the next Update.
    /// </summary>
    public virtual int GetAttackToStart() {
        if (m_currentAttack != null) {
            return m_currentAttack.m_attackId;
        } else {
            return -1;
        }
    }

    /// <summary>
    /// One m_timeSinceAttack is shared by every attack, so resetting it restarts all cooldown
    /// checks; only the used attack's cooldown is re-rolled.
    /// </summary>
    public virtual void OnAttack() {
        if (m_currentAttack != null) {
            m_timeSinceAttack = 0;
            m_currentAttack.m_attackCooldown.Randomise();
        }
        m_currentAttack = null;
    }

    [SerializeField]
    MinMaxRange m_randomMoveTime = new MinMaxRange(0.5f, 1f);            //time to move random-wise

    [SerializeField]
    float m_randomMoveMultiplier = 1f;                                  // normal speed

    [SerializeField]
    MinMaxRange m_randomPauseTime = new MinMaxRange(0.0f, 1f);           //time to sit and wait random-wise

    [SerializeField]
    MinMaxRange m_chaseStartRadius = new MinMaxRange(30, 35);            // Player detection radius

    [SerializeField]
    MinMaxRange m_chaseStopRadius = new MinMaxRange(5, 10);              // Player lose radius

    [SerializeField]
    float m_chaseMoveMultiplier = 1f;

    [System.Serializable]
    class Attack
    {
        public int m_attackId;
        public int m_attackPriority;
        public float m_attackRadius = 10;       //this should be radius + fodder attack range.
        public MinMaxRange m_attackCooldown = new MinMaxRange(1);
        public bool m_facePlayer = true;
    }

    [SerializeField]
    List<Attack> m_attacks = new List<Attack>();

    private bool m_chasing = false;
    private float m_randomMoveTimer = 1f;
    private float m_randomPauseTimer = 1f;
    private Vector2 m_faceDirection = Vector2.right;
    private float m_timeSinceAttack = 0f;
    private float m_moveRatio = 0f;
    /// <summary>
    /// Used here only to size the wall raycast for a random walk.
    /// </summary>
    private float m_speedMax = 100;
    private Attack m_currentAttack = null;

    float m_rayTimer = 0f;

    protected void Start()
    {
        m_randomMoveTimer = m_randomMoveTime.GetRandom();
        m_randomPauseTimer = m_randomPauseTime.GetRandom();
    }

    // Update is called once per frame
    protected void Update()
    {
        // With no hero object the target stays at the origin.
        Vector2 playerPos = Vector2.zero;
        if (SystemPlayers.GetHeroPlayerData() != null && SystemPlayers.GetHeroPlayerData().GameObject != null)
            playerPos = SystemPlayers.GetHeroPlayerData().GameObject.transform.position;

        Vector2 diff = playerPos - (Vector2)transform.position;
        float mag = diff.magnitude;
        diff.Normalize();
        bool canAttack = (!m_onlyChaseWhenAttackReady) || m_attacks.Exists(attack => (m_timeSinceAttack > attack.m_attackCooldown));

        // Hysteresis: with the defaults, a chase starts at 10 < distance < 30 and stops past 35 or
        // under 5. A target at 32 keeps an existing chase but never starts one.
        if (!m_chasing && canAttack && mag < m_chaseStartRadius.Min && mag > m_chaseStopRadius.Max) {
            m_rayTimer -= Time.deltaTime;
            if (m_rayTimer < 0f) {
                m_rayTimer = 0.25f;
            }
            m_chasing = true;
        } else if (m_chasing) {
            if (!canAttack || mag > m_chaseStartRadius.Max || mag < m_chaseStopRadius.Min) {
                m_chasing = false;
                // Tiny timers make the wander cycle pick a new direction on the next frame.
                m_randomMoveTimer = 0.01f;
                m_randomPauseTimer = 0.01f;
            }
        }

        bool tooClose = mag < m_chaseStopRadius.Max;
        bool hasRotated = false;

        // Update attack
        m_timeSinceAttack += Time.deltaTime;
        m_currentAttack = null;
        // A strictly higher priority is needed to replace a pick, so equal priorities keep the
        // earlier entry. Example: priority 1 (radius 10) and priority 2 (radius 5) at distance 7
        // give priority 1, and at distance 3 give priority 2.
        foreach (Attack attack in m_attacks) {
            if (m_currentAttack == null || attack.m_attackPriority > m_currentAttack.m_attackPriority) {
                if (mag < attack.m_attackRadius && m_timeSinceAttack >= attack.m_attackCooldown) {
                    m_currentAttack = attack;
                }
            }
        }
        // A chosen attack blocks wandering this frame; unless tooClose, m_moveRatio keeps its
        // previous value.
        if (m_currentAttack != null) {
            hasRotated = true;
            if (m_currentAttack.m_facePlayer) {
                m_faceDirection = diff;
            }
            if (tooClose) {
                m_moveRatio = 0;
            }
        }

        // Update chasing
        if (m_chasing) {
            m_faceDirection = diff;
            if (tooClose) {
                m_moveRatio = 0;
            } else {
                m_moveRatio = m_chaseMoveMultiplier;
            }
        } else if (!hasRotated) {
            // Update random movement
            if (m_randomPauseTimer > 0f) {
                m_randomPauseTimer -= Time.deltaTime;

                if (m_randomPauseTimer <= 0f) {
                    m_randomMoveTimer = m_randomMoveTime.GetRandom();
                    Vector2 newDir = Quaternion.Euler(new Vector3(0, 0, Random.Range(0f, 360f))) * Vector2.right;

					// The ray spans the whole planned walk, e.g. 100 × 1 × 0.75 s = 75 units.
					float newDis = m_speedMax * m_randomMoveMultiplier * m_randomMoveTimer;

					RaycastHit hit;
					if (Physics.Raycast(transform.position, newDir, out hit, newDis, Constants.COL_MASK_WALLS | 65536 | 
						4194304 | 16)) {
						// A blocked direction re-enters a short pause so another angle is tried
						// next.
						m_randomPauseTimer = 0.05f;      // try again
					} else {
						m_faceDirection = newDir;
						m_moveRatio = m_randomMoveMultiplier;
					}
                }
            } else if (m_randomMoveTimer > 0f) {
                m_randomMoveTimer -= Time.deltaTime;
                if (m_randomMoveTimer <= 0f) {
                    m_randomPauseTimer = m_randomPauseTime.GetRandom();
                    m_moveRatio = 0f;
                }
            }
        }
    }

    public void SetMaxSpeed(float speed) {
        m_speedMax = speed;
    }
}
