/*
 * Colours an object by the player number found through MenuPlayerNumber, using the first of
 * TextMesh, ColorTinterBase or exSprite present on it; ForceSet runs the same logic again on
 * demand.
 */
using UnityEngine;

public class MenuPlayerColour : MonoBehaviour 
{
	[SerializeField] private Color[] m_playerColours = new Color[]
	{
		Color.white,  
		Color.white,  
		Color.white,  
		Color.white  
	};

	public void ForceSet()
	{
		Start();
	}

	void Start () 
	{
		int player = MenuPlayerNumber.GetPlayerNumber(gameObject);
		if( ExtentionMethods.IsIndexValid( m_playerColours, player ) )
		{
			// The checks run in that order and stop at the first component found.
			bool set = false;
			if( !set )
			{
				TextMesh textMesh = GetComponent<TextMesh>();
				if( textMesh != null )
				{
					textMesh.color = m_playerColours[player];
					set = true;
				}
			}
			if( !set )
			{
				ColorTinterBase tinter = GetComponent<ColorTinterBase>();
				if( tinter != null )
				{
					tinter.AddTint( m_playerColours[player] );	
					set = true;
				}
			}
			if( !set )
			{
				exSprite sprite = GetComponent<exSprite>();
				if( sprite != null )
				{
					sprite.color = m_playerColours[player];
					set = true;
				}
			}
		}
	}
}
