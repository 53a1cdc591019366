/*
 * Serializable pairing of a hero stat type with an integer amount.
 */
using UnityEngine;

[System.Serializable]
public class HeroStatModifier
{
	public eHeroStatTypes		m_type;
	public int					m_amount;
}
