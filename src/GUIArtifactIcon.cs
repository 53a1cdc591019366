using UnityEngine;

/// <summary>
/// One artifact row of the hero stats panel: its animated icon, the planes the panel clips and its
/// name text. GUIHeroStats fills the parts.
/// </summary>
public class GUIArtifactIcon : MonoBehaviour
{
    public exSpriteAnimation m_anim;
    public exSprite m_sprite;
    public exPlane m_plane;
    public exPlane m_planeBack;
    public TextMesh m_text;

    Transform m_transform;

    // Interface
    public Transform GetTransform()
    {
        if (m_transform == null)
        {
            m_transform = transform;
        }
        return m_transform;
    }
}
