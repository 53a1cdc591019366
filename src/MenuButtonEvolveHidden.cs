/*
 * A button whose mouse hotspot is a serialized rectangle recentred on the object's position on
 * each call, keeping its size; a yellow gizmo outlines it in the editor.
 */
using UnityEngine;

public class MenuButtonEvolveHidden : MenuButton
{
    [SerializeField]
    private Rect m_mouseHotspot = new Rect();

    public override Rect GetHotspot()
    {
        Rect hotspot = m_mouseHotspot;
        hotspot.center = hotspot.center + (Vector2)transform.position;
        return hotspot;
    }
    /* Debug */
    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Rect r = GetHotspot();
        Gizmos.DrawWireCube(r.center.WithZ(0.0f), new Vector3(r.width,r.height,1.0f));
    }
}
