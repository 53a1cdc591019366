/*
 * Each frame this reads the hero's Health and draws one heart sprite per unit of rounded maximum
 * health, laid out in a row to the right of this object. Hearts are spawned lazily as maximum
 * health grows, and surplus hearts are hidden rather than destroyed. Start must turn the sprite
 * names into atlas indices, using this object's own exSprite, before Update can set the hearts.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIHealth : MonoBehaviour {

	public GameObject m_prefabHeart;

	public float m_heartSpace = 6.0f;

	public string m_heartSpriteOn = string.Empty;
	public string m_heartSpriteOff = string.Empty;
	public string m_heartSpriteHalf = string.Empty;

	private List<GameObject> m_hearts = new List<GameObject>();
	private int m_heartSpriteOnId;
	private int m_heartSpriteOffId;
	private int m_heartSpriteHalfId;
	private exSprite m_sprite;

	private void Start()
	{
		m_sprite = GetComponent<exSprite>();
		m_heartSpriteOnId = m_sprite.atlas.GetIndexByName( m_heartSpriteOn );
		m_heartSpriteOffId = m_sprite.atlas.GetIndexByName( m_heartSpriteOff );
		m_heartSpriteHalfId = m_sprite.atlas.GetIndexByName( m_heartSpriteHalf );
	}

	private void Update()
	{
		if( SystemLevel.GetHeroObject() != null )
		{
			Health health = SystemLevel.GetHeroObject().GetComponent<Health>();
			if( health )
			{
				int numHearts = Mathf.RoundToInt( health.GetHealthMax() ); 
				float healthCurr = health.GetHealthCurrent();

				// Runs to the larger of the heart count and numHearts, so surplus hearts are
				// hidden and missing hearts are added in one pass.
				for( int ii = 0; ii < m_hearts.Count || ii < numHearts; ++ii )
				{
					if( ii >= numHearts )
					{
						m_hearts[ii].SetActive( false );
					}
					else
					{
						// ii rises one at a time and AddHeart appends, so the new heart lands
						// exactly at index ii.
						if( ii >= m_hearts.Count )
						{
							AddHeart();
						}

						m_hearts[ii].SetActive( true );

						// Example: with health 2.6, hearts 0 and 1 are full, and FloorToInt(3.1) =
						// 3 makes heart 2 half, with the rest empty; with 2.4, FloorToInt(2.9) =
						// 2, so heart 2 is empty.
						if( ii < Mathf.FloorToInt( healthCurr ) )
						{
							m_hearts[ii].GetComponent<exSprite>().SetSprite( m_sprite.atlas, m_heartSpriteOnId, false );
						}
						else if( ii < Mathf.FloorToInt( healthCurr + 0.5f ) )
						{
							m_hearts[ii].GetComponent<exSprite>().SetSprite( m_sprite.atlas, m_heartSpriteHalfId, false );
						}
						else
						{
							m_hearts[ii].GetComponent<exSprite>().SetSprite( m_sprite.atlas, m_heartSpriteOffId, false );
						}
					}
				}
			}
		}
	}

	private void AddHeart()
	{
		int heartIndex = m_hearts.Count;

		Vector3 pos = transform.position;
		// Heart n sits n * m_heartSpace to the right of this object, so heart 0 is at its
		// position.
		pos.x += heartIndex * m_heartSpace;

		GameObject heart = m_prefabHeart.Spawn( pos, Quaternion.identity, transform );
		m_hearts.Add( heart );
	}
}
