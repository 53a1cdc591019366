using UnityEngine;

//Note: can't be a generic because the serialized value needs attributes
public class AchievementDataTombstone : AchievementData
{
    /// <summary>
    /// Each entry the player holds counts once toward m_numRequiredPowerups.
    /// </summary>
    public Powerup[] m_tombstonePowerups;

    [Header("Achievement Specific Data")]
    public int m_numRequiredPowerups = 2;
}
