/*
 * Each frame, keeps this object m_height below its root's x/y position while keeping its own z.
 * The damage event handlers do nothing.
 */
using UnityEngine;

public class EffectShadow : MonoBehaviour
{
    //CACHE
    private Transform m_transform = null;

    //VARIABLES
    [SerializeField] private float m_height = 10f;

    //UNITY FUNCTIONS
    void Awake()
    {
        m_transform = transform;
    }

    // Update is called once per frame
    void Update()
    {
        m_transform.position = new Vector3(m_transform.root.position.x, m_transform.root.position.y - m_height, m_transform.position.z);
    }

    void AnimDamageOn()
    {
        
    }

    void AnimDamageOff()
    {
        
    }
}
