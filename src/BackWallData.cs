/*
 * Serializable record pairing a back-wall sprite with a split flag and a door value.
 */
using UnityEngine;

[System.Serializable]
public class BackWallData {
	public exSprite m_sprite;
	public bool m_split;
	public int m_door;
}
