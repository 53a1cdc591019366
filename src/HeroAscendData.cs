/*
 * Holds tunable timings and a game speed for a hero ascend sequence. The class has no methods, and
 * its public fields are serialized so each instance can be set in the Unity inspector.
 */
using UnityEngine;

/*============================================================================*/
/*                                   Code                                     */
/*============================================================================*/
/** 
 * @ingroup MenuGUI
 * @brief Hero Ascend control
 */
[System.Serializable]
public class HeroAscendData
{
    public float    m_waitTimeEffect = 1.5f;
    public float    m_waitTimeAscend = 0.2f;
    public float    m_waitTimeHeroChange = 0.2f;
    public float    m_waitTimeEnd = 0.6f;
    public float    m_ascendGameSpeed = 0.65f;
}
