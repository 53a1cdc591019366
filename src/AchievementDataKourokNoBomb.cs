/*
 * Data asset type with no fields beyond the shared achievement data.
 */
using UnityEngine;

public class AchievementDataKourokNoBomb : AchievementData { }
