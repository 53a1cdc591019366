/*
 * Holds the monster prefab, weapon-and-combo and damage-effect filters checked when a listed
 * monster dies. An empty combo string on a weapon entry matches any combo.
 */
using UnityEngine;

public class AchievementDataMonsterWep : AchievementData
{
    [Header("Achievement Specific Data")]
    public GameObject[] m_monsterToKill;
    public WeaponDefinition[] m_withWeapon;
    public DamageEffect[] m_withDamageEffect;

    [System.Serializable]
    public class WeaponDefinition
    {
        public Weapon m_weapon;
        public string m_combo = string.Empty;
    }
}
