/*
 * Inspector settings for the monster-versus-armed-hero achievement: the required monster prefabs,
 * the allowed hero weapons, and the minimum encounter seconds.
 */
using UnityEngine;

public class AchievementDataMonsterBow : AchievementData
{
    [Header("Achievement Specific Data")]
    public GameObject[] m_monsterRequired;
    public AchievementDataMonsterWep.WeaponDefinition[] m_weaponRequired;
    public float m_requiredEncounterTime = 1.0f;
}
