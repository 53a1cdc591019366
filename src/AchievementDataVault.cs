using UnityEngine;

//Note: can't be a generic because the serialized value needs attributes
public class AchievementDataVault : AchievementData
{
    /// <summary>
    /// Library completion fraction that must be reached. It is also the progress divisor.
    /// </summary>
    [Header("Achievement Specific Data")]
    [Range(0f, 1f)] public float m_vaultCompletionRequired = 1.0f;
}
