/*
 * Holds a player number for an object hierarchy; GetPlayerNumber returns the one found through
 * GetComponentInParents, or -1 when there is none.
 */
using UnityEngine;

public class MenuPlayerNumber : MonoBehaviour 
{
	[SerializeField] private int m_playerNumber = 0;

	public void SetPlayerNumber(int playerNumber)
	{
		this.m_playerNumber = playerNumber;
	}

	public static int GetPlayerNumber(GameObject obj)
	{
		MenuPlayerNumber numberObj = ExtentionMethods.GetComponentInParents<MenuPlayerNumber>(obj);
		if( numberObj )
		{
			return numberObj.m_playerNumber;
		}
		else
		{
			return -1;
		}
	}
}
