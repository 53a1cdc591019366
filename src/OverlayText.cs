/*
 * Writes one string to up to four text components: the serialized overlay sprite font and text
 * mesh, plus same-type components on this object. It colours the sprite-font pair from a colour
 * set. A single-entry m_colours is shared by everyone. An array of MAX_PLAYERS entries is indexed
 * by this object's player number and falls back to entry zero when that number is not a valid
 * index. Components on this object are fetched lazily, only when the matching serialized field is
 * set.
 */
using UnityEngine;
using System;

public class OverlayText : MonoBehaviour
{
	[SerializeField] private exSpriteFont m_overlay;
	[SerializeField] private TextMesh m_overlayMesh;

	[Serializable]
	public class OverlayColours
	{
		public Color m_top = Color.white;
		public Color m_bottom = Color.white;
		public Color m_backTop = Color.white;
		public Color m_backBottom = Color.white;
		public Color m_frontTop = Color.white;
		public Color m_frontBottom = Color.white;
		public Color m_shadow = Color.white;
	}
	[SerializeField] private OverlayColours[] m_colours;

	private exSpriteFont m_text;
	private TextMesh m_textMesh;

	/// <summary>
	/// Returns null when no overlay font is assigned or the array length is neither one nor
	/// MAX_PLAYERS.
	/// </summary>
	public OverlayColours GetOverlayColours()
	{
		if(m_overlay)
		{
			if(m_colours.Length == 1)
			{
				return m_colours[0];
			}
			else if(m_colours.Length == Constants.MAX_PLAYERS)
			{
				int playerIndex = MenuPlayerNumber.GetPlayerNumber(gameObject);
				
				if(m_colours.IsIndexValid(playerIndex) == false)
				{
					playerIndex = 0;
				}

				return m_colours[playerIndex];
			}
		}

		return null;
	}

	public void SetText(string text)
	{
		LazyGetcomponents();
		if(m_text != null){
			m_text.text = text;
		}
		if(m_overlay != null){
			m_overlay.text = text;
		}
		if(m_textMesh != null){
			m_textMesh.text = text;
		}
		if(m_overlayMesh != null){
			m_overlayMesh.text = text;
		}
	}

	public void UpdateColours()
	{
		LazyGetcomponents();
		if(m_overlay)
		{
			if(m_colours.Length == 1)
			{
				SetColours(m_colours[0]);
			}
			else if(m_colours.Length == Constants.MAX_PLAYERS)
			{
				int playerIndex = MenuPlayerNumber.GetPlayerNumber(gameObject);
				
				if(m_colours.IsIndexValid(playerIndex) == false)
				{
					playerIndex = 0;
				}

				SetColours(m_colours[playerIndex]);
			}
		}
	}

	/// <summary>
	/// Overwrites every channel with one colour until UpdateColours runs again.
	/// </summary>
	public void SetTemporaryColour(Color col)
	{
		LazyGetcomponents();
		if(m_overlay != null && m_text != null){
			m_text.topColor = col;
			m_text.botColor = col;
			m_text.shadowColor = col;
			m_overlay.topColor = col;
			m_overlay.botColor = col;
		}
	}

	private void Start()
	{
		LazyGetcomponents();
		UpdateColours();
	}

	private void SetColours(OverlayColours colours)
	{
		// The component on this object takes the back and shadow colours and the serialized
		// overlay the top and bottom; the front colours are not read.
		if(m_overlay != null && m_text != null){
			
			m_text.topColor = colours.m_backTop;
			m_text.botColor = colours.m_backBottom;
			m_text.shadowColor = colours.m_shadow;
			m_overlay.topColor = colours.m_top;
			m_overlay.botColor = colours.m_bottom;
		}
	}
	void LazyGetcomponents(){
		if(m_overlay && m_text == null){ 
			m_text = GetComponent<exSpriteFont>();
		}
		if(m_overlayMesh && m_textMesh == null){ 
			m_textMesh = GetComponent<TextMesh>();
		}
	}
}
