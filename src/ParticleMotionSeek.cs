/*
 * Steers a sibling ParticleMotion toward the hero every frame, optionally at a limited turn rate,
 * and adds a fading push along the start direction. It does nothing while there is no hero.
 */
using UnityEngine;

public class ParticleMotionSeek : MonoBehaviour
{
	[SerializeField] private float m_turnRate;
	[SerializeField] [Tooltip("Adds extra movement in start direction unaffected by particle motion speeds/accelleration")] private float m_extraStartingSpeed;
	[SerializeField] [Tooltip("Time before extra movement is reduced to zero")] private float m_extraStartingSpeedFalloffTime;

	ParticleMotion m_particleMotion;
	float m_extraVelocityTimer;
	Vector2 m_extraVelocity = Vector2.zero;
	float m_angleOld;

	void Start()
	{
		m_particleMotion = GetComponent<ParticleMotion>();

		if(m_extraStartingSpeedFalloffTime > 0f)
		{
			m_extraVelocity = m_particleMotion.GetDirection() * m_extraStartingSpeed;
		}

		m_angleOld = m_particleMotion.GetDirection().GetDirectionAngle();
	}

	void Update()
	{
		GameObject target = SystemLevel.GetHeroObject();

		if(target == null)
			return;

		Player targetPlayer = target.GetComponent<Player>();
		Vector2 targetPos = target.transform.position;

		if(targetPlayer != null)
		{
			// Aims at 80% of the height to the target's attack spawn node, or else to its
			// renderer's bounds centre.
			targetPos.y += targetPlayer.GetAttackSpawnNode().y * 0.8f;
		}
		else if(target.GetComponent<Renderer>() != null)
		{
			targetPos.y += (target.GetComponent<Renderer>().bounds.center.y - target.transform.position.y) * 0.8f;
		}

		Vector2 direction = (targetPos - (Vector2)transform.position).normalized;

		if (m_turnRate > 0f)
		{
			float angle = direction.GetDirectionAngle();
			// Turns at most m_turnRate degrees per second: at 90, a 0.1 second frame turns 9
			// degrees.
			angle = Mathf.MoveTowardsAngle(m_angleOld, angle, m_turnRate * Time.deltaTime);
			direction = Quaternion.Euler(0f, 0f, angle) * Vector2.right;
			m_angleOld = angle;
		}

		m_particleMotion.SetDirection(direction);

		if(m_extraVelocityTimer < m_extraStartingSpeedFalloffTime)
		{
			m_extraVelocityTimer += Time.deltaTime;
			// The push moves the transform directly and fades linearly to zero over the falloff
			// time; a zero falloff time applies no push.
			transform.Translate((Vector3)Vector2.Lerp(m_extraVelocity, Vector2.zero, m_extraVelocityTimer / m_extraStartingSpeedFalloffTime) * Time.deltaTime, Space.World);
		}
	}
}
