/*
 * Shared indicator prefabs and their offset and depth, read by PropTrap.
 */
using UnityEngine;

public class PropTrapData : MonoBehaviour
{
	public GameObject	m_actionableIndicator;
	public GameObject	m_directionIndicator;
	public float		m_directionIndicatorOffset = 10;
	public float		m_directionIndicatorDepth = -10;
}
