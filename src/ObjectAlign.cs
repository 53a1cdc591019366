using UnityEngine;

/// <summary>
/// Keeps the object at a point of another object's drawn bounds: m_anchor runs from -1 to 1 across
/// each axis of the bounds (0 is the centre), then m_offset is added. An axis that is not aligned
/// is left alone. It aligns every frame while enabled.
/// </summary>
public class ObjectAlign : MonoBehaviour
{
    [SerializeField] GameObject m_target = null;
    [SerializeField] Vector2 m_anchor = Vector2.zero;
    [SerializeField] Vector2 m_offset = Vector2.zero;
    [SerializeField] bool m_alignX = true;
    [SerializeField] bool m_alignY = true;

    // Interface
    public void ForceUpdate()
    {
        Align();
    }

    // Unity
    void LateUpdate()
    {
        Align();
    }

    // Local
    void Align()
    {
        if (m_target == null || m_target.GetComponent<Renderer>() == null)
        {
            return;
        }

        Bounds bounds = m_target.GetComponent<Renderer>().bounds;
        Vector3 pos = transform.position;
        if (m_alignX)
        {
            pos.x = bounds.center.x + bounds.extents.x * m_anchor.x + m_offset.x;
        }
        if (m_alignY)
        {
            pos.y = bounds.center.y + bounds.extents.y * m_anchor.y + m_offset.y;
        }
        transform.position = pos;
    }
}
