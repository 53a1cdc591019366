/*
 * Sets text, character size and colour on a TextMesh and FontColor found in child objects. It
 * looks these up lazily, so the setters work even if called before Start. Text is word-wrapped
 * first only when m_wrapWidth is positive.
 */
using UnityEngine;

public class EffectText : MonoBehaviour
{
	[SerializeField] private float m_wrapWidth;

	private TextMesh m_mesh;
	private FontColor m_colour;
	private TextWrapper m_textWrapper;

	public void SetText(string text)
	{
		// Lazy lookup so the setter also works when called before Start.
		if (m_mesh == null)
		{
			m_mesh = GetComponentInChildren<TextMesh>();
		}

		if (m_mesh != null)
		{
			// m_textWrapper is normally created in Start, so create it here if this runs
			// before Start with a positive wrap width.
			if (m_wrapWidth > 0)
			{
				if (m_textWrapper == null)
				{
					m_textWrapper = new TextWrapper(m_mesh);
				}
				text = m_textWrapper.WrapText(text, m_wrapWidth);
			}

			m_mesh.text = text;
		}
	}

	public void SetFontScale(float scale)
	{
		if (m_mesh == null)
		{
			m_mesh = GetComponentInChildren<TextMesh>();
		}

		if (m_mesh != null)
		{
			m_mesh.characterSize = scale;
		}
	}

	public void SetColour(Color colour)
	{
		// Looked up on demand, as for the mesh, so colour can be set before Start.
		if (m_colour == null)
		{
			m_colour = GetComponentInChildren<FontColor>();
		}

		if (m_colour != null)
		{
			m_colour.Colour = colour;
		}
	}

	void Start()
	{
		m_mesh = GetComponentInChildren<TextMesh>();
		m_colour = GetComponentInChildren<FontColor>();

		if (m_wrapWidth > 0)
		{
			m_textWrapper = new TextWrapper(m_mesh);
		}
	}
}
