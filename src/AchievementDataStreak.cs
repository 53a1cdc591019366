using UnityEngine;

//Note: can't be a generic because the serialized value needs attributes
public class AchievementDataStreak : AchievementData
{
    /// <summary>
    /// Hero monster kills needed, read from the per-life stat.
    /// </summary>
    [Header("Achievement Specific Data")]
    public int m_requiredStreak = 15;
}
