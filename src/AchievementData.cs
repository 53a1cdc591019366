/*
 * Inspector-set description shared by every achievement type: identity, display text, icons,
 * platform mask and how progress is shown.
 */
using UnityEngine;

public class AchievementData : MonoBehaviour
{
    [Header("General Data"), Tooltip("Unique name used to identify achievement")]
    public string m_name = string.Empty; //Unique
    public string m_displayName = string.Empty; //Title Displayed to user
    public string m_description = string.Empty; //Achievement detail/description
    /// <summary>
    /// -1 sets every bit, so by default the achievement applies on all platforms.
    /// </summary>
    [BitMask(typeof(ePlatform))] public int m_platforms = -1;
    public int m_PS4TrophyId = -1;
    public bool m_displayProgress = false;
    [Tooltip("eg. if progress is 0.5, and this is 42 it'll display '21/42', if this is set to 0 it'll show '50%'")]public int m_displayProgressMax = 0;
    public exSpriteAnimClip m_iconLocked;
    public exSpriteAnimClip m_iconUnlocked;
    public bool m_hidden;
}
