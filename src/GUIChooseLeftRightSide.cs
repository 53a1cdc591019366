/*
 * Every 0.25 s, checks which side of the camera view this object is on, toggles m_objectLeft and
 * m_objectRight, and can move itself to a side offset. The first check splits at the middle of the
 * screen. After that the side changes only beyond 20% or 80% of the width, so an object near the
 * centre does not keep switching.
 */
using UnityEngine;
using System.Collections;

public class GUIChooseLeftRightSide : MonoBehaviour
{
    [SerializeField] GameObject m_objectLeft;
    [SerializeField] GameObject m_objectRight;

    [SerializeField] float m_offsetLeft = 0.0f;
    [SerializeField] float m_offsetRight = 0.0f;
    
    bool m_set = false;
    bool m_onLeft = false;

    void Start()
    {
        OnSpawn();
    }
    
    void OnSpawn()
    {
        m_set = false;

        StartCoroutine(CoroutineUpdate());
    }

    IEnumerator CoroutineUpdate ()
    {
        while (true)
        {
            float viewportX = SystemLevel.GetCamera().GetComponent<Camera>().WorldToViewportPoint(transform.position).x;

            if (!m_set)
            {
                // Example: viewport x 0.45 picks left, and the object then stays on the left until
                // x passes 0.8.
                m_onLeft = viewportX < 0.5f;
                
                m_set = true;
            }
            else
            {
                if (viewportX < 0.2f)
                {
                    m_onLeft = true;
                }
                else if (viewportX > 0.8f)
                {
                    m_onLeft = false;
                }
            }

            // Being on the left shows the right object and hides the left one.
            if(m_objectLeft) m_objectLeft.SetActive(!m_onLeft);
            if(m_objectRight) m_objectRight.SetActive(m_onLeft);
            // Offsets apply only when both are non-zero; the left side uses m_offsetRight.
            if (m_offsetLeft != 0.0f && m_offsetRight != 0.0f)
            {
                transform.localPosition = new Vector3 (m_onLeft ? m_offsetRight : m_offsetLeft, transform.localPosition.y, transform.localPosition.z);
            }

            yield return new WaitForSeconds (0.25f);
        }
    }


}
