using UnityEngine;

/// <summary>
/// Bobs the object about its starting local position along m_amplitude, m_frequency times a second.
/// Disabling it leaves the object where it is; enabling it again resumes from the start position.
/// </summary>
public class SinMotion : MonoBehaviour
{
    [SerializeField] Vector3 m_amplitude = new Vector3(0f, 1f, 0f);
    [SerializeField] float m_frequency = 1f;

    Vector3 m_origin;
    bool m_originSet = false;
    float m_time = 0f;

    // Unity
    void OnEnable()
    {
        if (!m_originSet)
        {
            m_origin = transform.localPosition;
            m_originSet = true;
        }
        m_time = 0f;
    }

    void Update()
    {
        m_time += Time.deltaTime;
        transform.localPosition = m_origin + m_amplitude * Mathf.Sin(m_time * m_frequency * Mathf.PI * 2f);
    }
}
