using UnityEngine;

//Note: can't be a generic because the serialized value needs attributes
public class AchievementDataMonsterKills : AchievementData
{
    /// <summary>
    /// When false, kills flagged as fodder are not counted.
    /// </summary>
    public bool m_includeFodder;

    [Header("Achievement Specific Data")]
    public int m_totalMonsterKillsRequired = 5;
}
