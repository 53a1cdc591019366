/*
 * Steers an object toward the nearest PropSpawner that can spawn and despawns it once it is within
 * 5 units. Start, rerun by OnSpawn, caches the ParticleMotion, seeds the heading and extra
 * velocity, and picks the target. Update turns toward the target and feeds that direction to
 * ParticleMotion.
 */
using UnityEngine;

public class ParticleMotionSeekSpawner : MonoBehaviour {

	[SerializeField] private float m_turnRate = 0;
	[Tooltip("Adds extra movement in start direction unaffected by particle motion speeds/accelleration")]
	[SerializeField] private float m_extraStartingSpeed = 0;
	[Tooltip("Time before extra movement is reduced to zero")]
	[SerializeField] private float m_extraStartingSpeedFalloffTime = 0;

	private ParticleMotion m_particleMotion;
	private Vector2 m_extraVelocity = Vector2.zero;
	private float m_extraVelocityTimer = 0;
	private Vector2 m_targetPosition = Vector2.zero;

	private float m_angleOld = 0;

	private void Start(){
		m_particleMotion = GetComponent<ParticleMotion>();
		// With no falloff time the extra velocity stays zero, and Update never applies it.
		if(m_extraStartingSpeedFalloffTime > 0){
			m_extraVelocity = m_particleMotion.GetDirection() * m_extraStartingSpeed;
		}
		m_angleOld = m_particleMotion.GetDirection().GetDirectionAngle();
		
		PropSpawner[] spawners = SystemBot.GetSpawners();
		float closest = 0;
		PropSpawner selected = null;
		for(int i = 0; i < spawners.Length; i++){
			PropSpawner spawner = spawners[i];
			if(spawner.CanSpawn()){
				Vector2 pos = spawner.transform.position;
				float distSQ = ((Vector2)transform.position - pos).sqrMagnitude;
				// The selected == null check accepts the first candidate, because closest starts
				// at 0 and no distance falls below it.
				if(distSQ < closest || selected == null){
					closest = distSQ;
					selected = spawner;
					m_targetPosition = pos;
				}
			}
		}
	}

	private void OnSpawn(){
		m_extraVelocityTimer = 0;
		Start();
	}

	private void Update () {
		float dist = 0;
		Vector2 dir = m_targetPosition - (Vector2)transform.position;
		dist = Utils.NormalizeMag(ref dir);
		if(dist < 5){
			ExtentionsMethodsPool.Despawn(gameObject);
			return;
		} else if(m_turnRate > 0){
			float angleNew = dir.GetDirectionAngle();

			// Turning is capped per frame, e.g. m_turnRate 90 at 60 fps allows 1.5 degrees.
			angleNew = Mathf.MoveTowardsAngle(m_angleOld, angleNew, m_turnRate * Time.deltaTime);
			dir = Quaternion.Euler(0, 0, angleNew) * Vector2.right;
			m_angleOld = angleNew;
		}
		
		m_particleMotion.SetDirection(dir);
		
		if(m_extraVelocityTimer < m_extraStartingSpeedFalloffTime){
			m_extraVelocityTimer += Time.deltaTime;
			// The extra speed fades linearly to zero over the falloff time.
			transform.Translate(Vector2.Lerp(m_extraVelocity, Vector2.zero, m_extraVelocityTimer / m_extraStartingSpeedFalloffTime) * Time.deltaTime, Space.World);
		}
	}
}
