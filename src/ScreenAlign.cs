using UnityEngine;

/// <summary>
/// Keeps the object at a place on the screen: against an edge or the middle of the view of the GUI
/// camera, moved in by a share of the screen (m_offsetRatio) and by world units (m_offset). An axis
/// set to None is left alone. It aligns every frame while enabled.
/// </summary>
public class ScreenAlign : MonoBehaviour
{
    public enum eAlignHorizontal
    {
        None,
        Left,
        Centre,
        Right,
    }

    public enum eAlignVertical
    {
        None,
        Bottom,
        Middle,
        Top,
    }

    public eAlignHorizontal m_horizontal = eAlignHorizontal.None;
    public eAlignVertical m_vertical = eAlignVertical.None;
    public Vector2 m_offset = Vector2.zero;
    public Vector2 m_offsetRatio = Vector2.zero;
    [SerializeField] Camera m_camera = null;

    // Interface
    public void ForceUpdate()
    {
        if (enabled && gameObject.activeInHierarchy)
        {
            Align();
        }
    }

    public void ForceUpdateImmediate()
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
        Camera cam = m_camera != null ? m_camera : SystemLevel.GetCameraGUI();
        if (cam == null)
        {
            return;
        }

        float z = transform.position.z;
        Vector3 min = cam.ViewportToWorldPoint(new Vector3(0f, 0f, z));
        Vector3 max = cam.ViewportToWorldPoint(new Vector3(1f, 1f, z));
        float width = max.x - min.x;
        float height = max.y - min.y;
        Vector3 pos = transform.position;

        switch (m_horizontal)
        {
            case eAlignHorizontal.Left: pos.x = min.x + width * m_offsetRatio.x + m_offset.x; break;
            case eAlignHorizontal.Centre: pos.x = (min.x + max.x) * 0.5f + width * m_offsetRatio.x + m_offset.x; break;
            case eAlignHorizontal.Right: pos.x = max.x - width * m_offsetRatio.x - m_offset.x; break;
        }

        switch (m_vertical)
        {
            case eAlignVertical.Bottom: pos.y = min.y + height * m_offsetRatio.y + m_offset.y; break;
            case eAlignVertical.Middle: pos.y = (min.y + max.y) * 0.5f + height * m_offsetRatio.y + m_offset.y; break;
            case eAlignVertical.Top: pos.y = max.y - height * m_offsetRatio.y - m_offset.y; break;
        }

        transform.position = pos;
    }
}
