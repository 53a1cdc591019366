/*
 * Projectile hit filter. For a set time after spawn, the DamageEffect ignores one contact data
 * type. During a boss encounter, hits on layer 9 or 24 objects are dropped when the projectile
 * heads downward, judged against how far the object sits above the boss. Start caches the
 * DamageEffect and ParticleMotion that the timer and OnColliding depend on.
 */
using UnityEngine;

public class BossHydraDFXProjectile : MonoBehaviour {

	[SerializeField] private float m_ignoreContactDataTime;

	private DamageEffect m_damageEffect;
	private ParticleMotion m_particleMotion;
	private float m_ignoreContactDataTimer = 0f;
	[SerializeField] private int m_ignoreContactDataTypeId = -1;

	private static readonly float IGNORE_ANGLE_RANGE_FROM = 60f;
	private static readonly float IGNORE_ANGLE_RANGE_TO = 95f;
	private static readonly float IGNORE_ANGLE_RANGE_INTERP_DIST = 10f;
	private static readonly float IGNORE_COLLIDER_OFFSET_Y = -7f;

	/// <summary>
	/// Direction-y thresholds: -cos(60°) = -0.5 and -cos(95°) ≈ 0.087 are the two ends of the lerp
	/// in OnColliding.
	/// </summary>
	private static readonly float IGNORE_DIR_MAX_Y_FROM = -Mathf.Cos(Mathf.Deg2Rad * IGNORE_ANGLE_RANGE_FROM);
	private static readonly float IGNORE_DIR_MAX_Y_TO = -Mathf.Cos(Mathf.Deg2Rad * IGNORE_ANGLE_RANGE_TO);

	// Use this for initialization
	void Start () {
		m_damageEffect = GetComponent<DamageEffect>();
		m_particleMotion = GetComponent<ParticleMotion>();
		OnSpawn();
	}

	void OnSpawn() {
		m_ignoreContactDataTimer = 0f;
		// A negative type id turns off the ignore window entirely.
		if (m_ignoreContactDataTypeId >= 0) {
			m_damageEffect.IgnoreContactDataType(m_ignoreContactDataTypeId);
		}
	}

	// Update is called once per frame
	void Update () {
		if (m_ignoreContactDataTypeId >= 0 &&
			m_ignoreContactDataTimer < m_ignoreContactDataTime) {
			m_ignoreContactDataTimer += Time.deltaTime;
			// Unignore fires once, on the frame the timer first reaches the limit; after that the
			// outer condition stays false.
			if (m_ignoreContactDataTimer >= m_ignoreContactDataTime) {
				m_damageEffect.UnignoreContactDataType(m_ignoreContactDataTypeId);
			}
		}
	}

	void OnColliding(Collision collisionInfo) {
		if (SystemLevel.GetBossEncounterActive() &&
			SystemLevel.GetBossEncounter().GetBoss() != null) {
			if (collisionInfo.gameObject.layer == 9 ||
				collisionInfo.gameObject.layer == 24) {
				// Height of the object, lowered by 7, above the boss; 0..10 maps the threshold
				// from -0.5 to about 0.087. Example: dirMaxY 5 gives about -0.21, so a direction y
				// of -0.3 is ignored.
				float dirMaxY = collisionInfo.transform.position.y +
					IGNORE_COLLIDER_OFFSET_Y -
					SystemLevel.GetBossEncounter().GetBoss().transform.position.y;
				float ignoreMinDirYClamped = Mathf.Lerp(
					IGNORE_DIR_MAX_Y_FROM,
					IGNORE_DIR_MAX_Y_TO,
					Mathf.Clamp(dirMaxY, 0f, IGNORE_ANGLE_RANGE_INTERP_DIST) /
						IGNORE_ANGLE_RANGE_INTERP_DIST);

				if (m_particleMotion.GetDirection().y < ignoreMinDirYClamped &&
					dirMaxY > 0f) {
					m_damageEffect.IgnoreCollider(collisionInfo.collider);
				}
			}
		}
	}

	void OnCollisionEnter(Collision collisionInfo) {
		OnColliding(collisionInfo);
	}

	void OnCollisionStay(Collision collisionInfo) {
		OnColliding(collisionInfo);
	}
}
