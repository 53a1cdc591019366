/*
 * Marks a floor area with a surface type, Normal by default.
 */
using UnityEngine;

public class FloorZone : MonoBehaviour
{
	public enum eType
	{
		All = 0,
		Normal = 1,
		Water,
		Blood,
		Vomit,
		Spawner,

		/// <summary>
		/// Count holds the value one past Spawner.
		/// </summary>
		Count,
	}

	public eType m_type = eType.Normal;
}
