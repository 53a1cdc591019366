using UnityEngine;

//Note: can't be a generic because the serialized value needs attributes
public class AchievementDataTEMPLATE : AchievementData
{
    /// <summary>
    /// Threshold for m_someStat, and also the progress divisor.
    /// </summary>
    [Header("Achievement Specific Data")]
    public int m_someRequiredStat = 5;
}
