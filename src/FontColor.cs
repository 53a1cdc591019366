using UnityEngine;

/// <summary>
/// One colour for a text object, whichever way it is drawn: a TextMesh takes it as its colour, a
/// sprite font as both gradient colours.
/// </summary>
public class FontColor : MonoBehaviour
{
    [SerializeField] Color m_colour = Color.white;

    // Interface
    public Color Colour
    {
        get { return m_colour; }
        set
        {
            m_colour = value;
            Apply();
        }
    }

    // Unity
    void Start()
    {
        Apply();
    }

    // Local
    void Apply()
    {
        TextMesh mesh = GetComponent<TextMesh>();
        if (mesh != null)
        {
            mesh.color = m_colour;
        }

        exSpriteFont font = GetComponent<exSpriteFont>();
        if (font != null)
        {
            font.topColor = m_colour;
            font.botColor = m_colour;
        }
    }
}
