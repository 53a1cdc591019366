/*
 * Holds the scene-placed anchor objects for the four kinds of shop item. PowerupRoomManager spawns
 * one purchasable prop at each anchor's position. The getters return the arrays themselves.
 */
using UnityEngine;

public class RoomPowerup : MonoBehaviour 
{
    [SerializeField]
    GameObject[] m_weaponPositions;

    [SerializeField]
    GameObject[] m_spellPositions;

    [SerializeField]
    GameObject[] m_artifactPositions;

    [SerializeField]
    GameObject[] m_potionPositions;

    public GameObject[] GetWeaponPositions()
    {
        return m_weaponPositions;
    }

    public GameObject[] GetSpellPositions()
    {
        return m_spellPositions;
    }

    public GameObject[] GetArtifactPositions()
    {
        return m_artifactPositions;
    }

    public GameObject[] GetPotionPositions()
    {
        return m_potionPositions;
    }
}
