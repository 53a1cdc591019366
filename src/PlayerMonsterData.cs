/*
 * Tracks a monster's current Player prefab and moves it along that prefab's evolution array. Every
 * query returns null or false while no prefab is held.
 */
using UnityEngine;

// Handles monster data, specifically evolutions
[System.Serializable]
public class PlayerMonsterData
{
	private Player						m_prefab;

	// Functions
	public void							Initialise(GameObject prefab)
	{
		m_prefab					= prefab.GetComponent<Player>();
	}

	public GameObject					GetPrefab()
	{
		if(m_prefab == null)
		{
			return null;
		}
		return m_prefab.gameObject;
	}

	public void							Evolve(Player prefab)
	{
		m_prefab					= prefab;
	}

	public bool							Evolve(int id)
	{
		// If IsIndexValid rejects the id, the prefab stays unchanged and the call returns false.
		if(m_prefab != null && m_prefab.GetEvolveTo().IsIndexValid(id))
		{
			m_prefab				= m_prefab.GetEvolveTo()[id];
			return true;
		}
		return false;
	}

	public bool							GetHasEvolution()
	{
		if(m_prefab == null)
		{
			return false;
		}
		return m_prefab.GetEvolveTo().Length > 0;
	}
	
	public Player[]						GetEvolvedPrefabs()
	{
		if(m_prefab == null)
		{
			return null;
		}
		return m_prefab.GetEvolveTo();
	}
}
