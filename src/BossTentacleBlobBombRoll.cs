/*
 * Shows a rolling bomb's sprite and particle motion only during physics steps in which it touches
 * WaterCollision, and turns them off for good after m_stopTime seconds. Hitting static geometry
 * that belongs to the boss or a destructable door drops it 5 units and stops its root sprite
 * animation.
 */
using UnityEngine;
using UnityEngine.Scripting;

public class BossTentacleBlobBombRoll : MonoBehaviour
{
    [SerializeField]
    private ParticleMotion  m_particleMotion;
    [SerializeField]
    private exSprite        m_sprite;

    private bool            m_onWater = false;
    private float           m_timer = 0.0f;
    [SerializeField]
    float                   m_stopTime = 1.0f;

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.name == "WaterCollision")
        {
            m_onWater = true;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {

        if (collision.collider.gameObject.GetComponentInParents<BossTentacleBlob>() != null || collision.collider.gameObject.GetComponentInParents<BossDestructableDoor>() != null)
        {
            if (collision.gameObject.layer == (int)Layer.StaticGeometry)
            {
                transform.position = transform.position + new Vector3(0.0f, -5.0f, 0.0f);
                transform.root.GetComponent<exSpriteAnimation>().Stop();
            }
        }
    }

	private void Start ()
    {
	
	}
	
	private void FixedUpdate ()
    {
        m_timer += Time.fixedDeltaTime;
        // Past m_stopTime the flag is cleared before use, so sprite and motion stay off.
        if(m_timer>m_stopTime)
        {
            m_onWater = false;
        }

        if(m_sprite)
        {
            m_sprite.enabled = m_onWater;
        }
        if(m_particleMotion)
        {
            m_particleMotion.enabled = m_onWater;
        }

        // Cleared every step, so the trigger must set it again; trigger callbacks run after
        // FixedUpdate, so a contact shows on the next step.
        m_onWater = false;
    }
}
