using UnityEngine;

//Note: can't be a generic because the serialized value needs attributes
public class AchievementDataNeverDie : AchievementData
{

}
