/*
 * Moves a particle or projectile in 2D by its own velocity, with optional acceleration up to a
 * speed limit, snapping to zero, trail drops and raycast bouncing. Its heading starts from the
 * Effect's original rotation, or from the transform's rotation flipped by negative x scale. Update
 * integrates velocity, drops trail objects and despawns when far from the camera. FixedUpdate
 * sweeps the path moved since the last step. After a random notice delay it registers with the bot
 * system as an avoidable hazard, and it unregisters when disabled, recycled or destroyed.
 */
using UnityEngine;

public class ParticleMotion : MonoBehaviour
{
	[SerializeField] private MinMaxRange m_speed = new MinMaxRange(150);
	[SerializeField] private MinMaxRange m_speedMax = new MinMaxRange(0);
	[SerializeField] private float m_accelleration = 0;
	[SerializeField] private float m_speedSnapToZero = 0;
	[SerializeField] private GameObject m_trailObject;
	[SerializeField] private MinMaxRange m_trailDropDistance = new MinMaxRange(50);
	[SerializeField] private MinMaxRange m_trailDropTime = new MinMaxRange(0);
	[SerializeField] private bool m_destroyWhenOffScreen = true;

	[SerializeField] private bool m_collide = false;
	[SerializeField] private float m_collisionRadius = 0;
	[SerializeField] private float m_bounce = 0;
	[SerializeField] private LayerMask m_layerMask;

	// Bot data for dealing with damaging effects.
	[SerializeField][Tooltip("Used to determine width of DFX so bot can avoid running into it stupidly. Set to approx thickness of damage effect collision")] private float m_botAvoidRadius = 0.0f;
	public float GetBotAvoidRadius(){ return m_botAvoidRadius; }
	[Tooltip("Should bot get out of the way of incoming projectile? Either way he'll avoid running right into it")][SerializeField] private bool m_botEscapeIncoming = false;
	public bool GetBotEscapeIncoming(){ return m_botEscapeIncoming; }
	[Tooltip("If false, bots will continue to attack through the damage. Set true if it's avoid at all costs.")][SerializeField] private bool m_botHighPriorityAvoid = false;
	public bool GetBotHighPriorityAvoid(){ return m_botHighPriorityAvoid; }

	private Transform m_transform;

	private Vector2 m_velocity;
	private Vector2 m_direction;

	private float m_dropTimer;
	private Vector2 m_lastDropPos;

	private static readonly float MAX_RANGE_SQR = 160000f;

	private Vector2 m_lastPos;

	private Effect m_effect;

	private float m_botNoticeTimer = -1;

	public System.Action<GameObject> CallbackOnSpawnParticle;

	public Vector2 GetVelocity()
	{
		return m_velocity;
	}

	public Vector2 GetDirection()
	{
		return m_direction;
	}

	public void SetDirection(Vector2 direction)
	{
		m_direction = direction;
		if(m_effect){
			m_effect.OnDirectionChange(m_direction);
		}

		// Only with zero acceleration does a new heading replace the velocity at full speed;
		// otherwise acceleration turns the existing velocity gradually.
		if(m_accelleration == 0) // For use with an accelleration>0, consider using a continuous force.
		{
			m_velocity = m_direction * m_speed;
		}
	}

    public Vector2 SetDirection()
    {
        return m_direction;
    }

    public void ClearTrail(){
        m_lastPos = transform.position;
        m_lastDropPos = m_lastPos;
    }

	void Awake()
	{
		m_transform = transform;
	}

	void Start()
	{
		m_effect = this.GetComponent<Effect>();
		OnSpawn();
	}

	void OnSpawn()
	{
		if (m_effect)
		{
			m_direction = m_effect.GetOriginalRotation() * Vector3.right;
		}
		else {
			m_direction = m_transform.rotation * (m_transform.localScale.x > 0f ? Vector3.right : Vector3.left);
		}

		m_velocity = m_direction * m_speed;
		m_lastPos = m_transform.position;

		if(m_trailObject != null)
		{
			m_lastDropPos = m_lastPos;
			m_dropTimer = m_trailDropTime.GetRandom();
		}
        // With an avoid radius, a notice delay of zero or less registers at once, and a longer one
        // lets Update register later; without a radius it never registers.
        if(m_botAvoidRadius > Mathf.Epsilon){
            m_botNoticeTimer = SystemBot.Data.m_noticeDamageEffectTime.GetRandom();
            if(m_botNoticeTimer <= 0){
                SystemBot.AddAvoidableProjectile(this);
            }
        }
        else {
            m_botNoticeTimer = 0;
        }
       
	}

	void OnEnable(){
		m_lastPos = m_transform.position;
		m_lastDropPos = m_lastPos;
	}
	void OnDisable(){
        if(m_botAvoidRadius > Mathf.Epsilon){
            SystemBot.RemoveAvoidableProjectile(this);
        }
	}

	void Recycle(GameObject prefab)
	{
		OnDestroy();
	}

	void OnDestroy(){

        if(SystemMain.GetDeloadInProgress ()){
            return;
        }
        if(m_botAvoidRadius > Mathf.Epsilon){
            SystemBot.RemoveAvoidableProjectile(this);
        }
	}

	void Update()
	{
		if(m_botNoticeTimer > 0){
			m_botNoticeTimer -= Time.deltaTime;
			if(m_botNoticeTimer <= 0){
				SystemBot.AddAvoidableProjectile(this);
			}
		}
		Vector2 velocityChange = m_direction * m_accelleration * Time.deltaTime;
		m_velocity += velocityChange;
		
		// Speed-proportional drag makes m_speedMax the terminal speed: with acceleration 300 and
		// max 150, drag is 2 per second and at speed 150 removes 300 per second.
		float dampening = m_accelleration == 0 || m_speedMax == 0 ? 0 : m_accelleration / m_speedMax;
		m_velocity += -m_velocity * dampening * Time.deltaTime;

		if(m_speedSnapToZero > 0  && m_velocity.sqrMagnitude < m_speedSnapToZero * m_speedSnapToZero)
			m_velocity.Set(0,0);



		m_transform.position += (Vector3)m_velocity * Time.deltaTime;

		if(m_trailObject != null)
		{
			if(m_trailDropDistance.m_min > 0f)
			{
				// In case we moved, TELEPORT!
				if(((Vector2)m_transform.position - m_lastDropPos).sqrMagnitude > 100 * 100)
				{
					m_lastDropPos = m_transform.position;
				}

				bool spawnedSomething = false;
				// Both factors are truncated to integers before squaring. The loop drops one
				// object per spacing step: a 90 unit move with spacing 40 drops at 40 and 80,
				// leaving 10.
				float effects = (int)m_trailDropDistance * (int)m_trailDropDistance;

				while(((Vector2)m_transform.position - m_lastDropPos).sqrMagnitude > effects)
				{
					Vector2 normalized = ((Vector2)m_transform.position - m_lastDropPos).normalized;
					m_lastDropPos += normalized * m_trailDropDistance;
					Drop(m_lastDropPos);
					spawnedSomething = true;
				}

				if(spawnedSomething)
				{
					m_trailDropDistance.Randomise();
				}
			}

			// Drop re-arms this timer from m_trailDropTime, so a zero range makes no timed drops.
			if(m_dropTimer > 0f)
			{
				m_dropTimer -= Time.deltaTime;
				if(m_dropTimer <= 0f)
				{
					Drop(m_transform.position);
				}
			}
		}

		if(m_destroyWhenOffScreen == true)
		{
			// Squared comparison: objects more than 400 units from the camera are despawned.
			if(((transform.position - SystemLevel.GetCamera().gameObject.transform.position)).sqrMagnitude > MAX_RANGE_SQR)
			{
				gameObject.Despawn();
			}
		}
	}

	void FixedUpdate()
	{
		if(m_collide == true)
		{
			// If we moved..
			if(m_velocity.sqrMagnitude > 1f)
			{
				Vector2 direction = (Vector2)m_transform.position - m_lastPos;
				// The sweep covers the distance moved plus the radius, ignoring zero-distance hits
				// and using the nearest remaining one.
				float dist = Utils.NormalizeMag(ref direction) + m_collisionRadius;

				RaycastHit[] hits = Physics.RaycastAll(m_lastPos, direction, dist, m_layerMask.value);

				int hit = -1;

				for(int i = 0; i < hits.Length; ++i)
				{
					if(hits[i].distance > 0f)
					{
						if(hit < 0 || hits[i].distance < hits[hit].distance)
						{
							hit = i;
						}
					}
				}

				if(hit >= 0)
				{
					// Stops one radius short of the hit, then removes the normal component times 1
					// + m_bounce: velocity (100, -50) off an upward normal becomes (100, 0) with
					// bounce 0, or (100, 50) with bounce 1.
					Vector3 pos = m_lastPos + direction * (hits[hit].distance - m_collisionRadius);
					pos.z = m_transform.position.z;
					m_transform.position = pos;
					m_velocity -= (Vector2)hits[hit].normal * (Vector2.Dot(m_velocity, hits[hit].normal) * (1f + m_bounce));
					m_direction = m_velocity.normalized;
					if(m_effect){
						m_effect.OnDirectionChange(m_direction);
					}
				}
			}

			m_lastPos = m_transform.position;
		}
	}

	void Drop(Vector2 pos)
	{
		GameObject effect = ExtentionsMethodsPool.SpawnBegin(m_trailObject, pos, m_transform.rotation);
		effect.transform.localScale = transform.localScale;
		// Sent between SpawnBegin and SpawnFinalize, so listeners can adjust the new object before
		// it finishes spawning.
		SendMessage(Constants.MSG_ONOBJECTSPAWN, effect, SendMessageOptions.DontRequireReceiver);
		effect.SpawnFinalize();

		m_lastDropPos = pos;
		m_dropTimer = m_trailDropTime.GetRandom();

		if (CallbackOnSpawnParticle != null)
		{
			CallbackOnSpawnParticle(effect);
		}
	}

	void AnimDrop()
	{
		Drop(m_transform.position);
	}
}
