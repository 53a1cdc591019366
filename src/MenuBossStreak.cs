/*
 * Shows a streak count: nothing for 0, one spawned icon per point for 1 to 4, and a single icon
 * with the number as text for anything else, negative values included. Spawned icons are kept in
 * m_icons between calls, so a new streak only adds or removes the difference.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuBossStreak : MonoBehaviour
{
	[SerializeField]
	private GameObject	m_icon;
	[SerializeField]
	private TextMesh	m_text;
	private Transform	m_iconContainer;	// Created as needed

	[SerializeField]
	private float m_iconWidth = 6.0f;
	private List<GameObject> m_icons = new List<GameObject>();

	public void SetStreak( int streak )
	{
		// The container is created on the first call, parented to this transform at the same
		// position.
		if( m_iconContainer == null )
		{
			GameObject containerObject = new GameObject( "IconContainer" );
			m_iconContainer = containerObject.transform;

			m_iconContainer.parent = transform;
			m_iconContainer.position = transform.position;
			m_iconContainer.localScale = Vector3.one;
		}

		switch( streak )
		{
		case 0:
			m_icon.SetActive( false );
			m_text.gameObject.SetActive( false );
			m_iconContainer.gameObject.SetActive( false );
			break;

		case 1:
		case 2:
		case 3:
		case 4:
			m_icon.SetActive( false );
			m_text.gameObject.SetActive( false );
			m_iconContainer.gameObject.SetActive( true );

			// Spawns only the icons beyond those already kept, each one m_iconWidth further right.
			// The while loop below despawns extras from the end when the streak drops.
			for( int i = m_icons.Count; i < streak; i++ )
			{
				GameObject obj = m_icon.Spawn( m_iconContainer.position + new Vector3(m_iconWidth * i, 0.0f, 0.0f), Quaternion.identity, m_iconContainer );

				obj.transform.localScale = m_icon.transform.localScale;
				obj.SetActive( true );

				m_icons.Add( obj );
			}

			while( streak < m_icons.Count )
			{
				m_icons[m_icons.Count-1].Despawn();
				m_icons.RemoveAt(m_icons.Count-1);
			}

			// Centres the row. For example, streak 3 with width 6 gives x = -2 * 3 = -6, so with
			// unit scale the icons at 0, 6 and 12 end up at -6, 0 and 6.
			m_iconContainer.localPosition = new Vector3( (-streak+1) * (m_iconWidth*0.5f), 0.0f, 0.0f );
			break;

		default:
			m_icon.SetActive( true );
			m_text.gameObject.SetActive( true );

			m_text.text = streak.ToString();

			m_iconContainer.gameObject.SetActive( false );
			break;
		}
	}

	void Start () 
	{

	}

	void Update () 
	{

	}
}
