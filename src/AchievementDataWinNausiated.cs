using UnityEngine;

//Note: can't be a generic because the serialized value needs attributes
public class AchievementDataWinNausiated : AchievementData
{
    /// <summary>
    /// Holding this powerup at the boss kill also unlocks.
    /// </summary>
    public Powerup m_requiredPowerupPrefab;

    /// <summary>
    /// Status class looked up on the hero at the boss kill.
    /// </summary>
    [Header("Achievement Specific Data")]
    public string m_requiredStatusClass = "Nausea";
}
