/*
 * Holds one user's achievement instances and the list of unlocked names, and forwards game events
 * only to instances that are still locked. Initialise builds one instance per data asset by
 * deriving a class name from the data type. Update, OnSystemLevelStart, OnPlayersConfirmed and
 * Check all skip unlocked instances. Sync saves or loads the unlocked names, then each instance's
 * state under the prefix extended with that instance's name. GetRequiresSave reports whether any
 * instance is dirty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementProfile
{
    private static readonly string ACHIEVEMENT_CLASS_PREFIX = "Achievement";
    private static readonly string ACHIEVEMENT_DATA_CLASS_PREFIX = "AchievementData";
    private static readonly int ACHIEVEMENT_DATA_CLASS_PREFIX_LEN = ACHIEVEMENT_DATA_CLASS_PREFIX.Length;

    private string m_userId = string.Empty;
    private List<string> m_unlocked = new List<string>();
    private List<AchievementBase> m_achievements = new List<AchievementBase>();

    /// <summary>
    /// The user id is stored before instances are created so that each new instance receives it.
    /// </summary>
    public void Initialise(string userId, List<AchievementData> dataList)
    {
        m_userId = userId;

        foreach (AchievementData data in dataList)
        {
            AchievementBase newAchievement = CreateAchievementObject(data);

            if (newAchievement != null)
                m_achievements.Add(newAchievement);
        }
    }

    public void Cleanup()
    {
        foreach (AchievementBase achievement in m_achievements)
            achievement.Cleanup();
    }

    public string GetUserId()
    {
        return m_userId;
    }

    public void Unlock(string name)
    {
        // The name is recorded even when no instance matches it, and a repeated unlock appends a
        // duplicate entry.
        m_unlocked.Add(name);

        AchievementBase achievement = GetAchievement(name);

        if (achievement != null)
            achievement.SetUnlocked(true);
    }

    public bool GetAchievementUnlocked(string name)
    {
        return m_unlocked.Exists(item => item == name);
    }

    public List<string> GetUnlockedList()
    {
        return m_unlocked;
    }

    public List<AchievementBase> GetAchievements()
    {
        return m_achievements;
    }

    public AchievementBase GetAchievement(string name)
    {
        return m_achievements.Find(item => item.GetData().m_name == name);
    }

    public float GetAchievementProgress(string name)
    {
        AchievementBase achievement = m_achievements.Find(item => item.GetData().m_name == name);

        if (achievement != null)
            return achievement.GetProgressSanitised();
        else
            return 0f;
    }

    public void Update()
    {
        foreach (AchievementBase achievement in m_achievements)
        {
            if (!achievement.GetUnlocked())
                achievement.Update();
        }
    }

    public void OnSystemLevelStart()
    {
        m_achievements.ForEach(item =>
        {
            if (!item.GetUnlocked())
                item.OnSystemLevelStart();
        });
    }

    public void OnPlayersConfirmed()
    {
        m_achievements.ForEach(item =>
        {
            if (!item.GetUnlocked())
                item.OnPlayersConfirmed();
        });
    }

    public void Sync(SaveHelper save, string prefix)
    {
        string[] unlockedArray = m_unlocked.ToArray();
        save.Sync(prefix + "ul", ref unlockedArray);

        // When loading, the list is replaced by the stored names. When saving, the copied array is
        // only written.
        if (save.GetLoading())
            m_unlocked = new List<string>(unlockedArray);

        m_achievements.ForEach(item =>
        {
            item.SyncAchievement(save, prefix + item.GetData().m_name);
        });
    }

    public void Check()
    {
        foreach (AchievementBase achievement in m_achievements)
        {
            if (!achievement.GetUnlocked())
                achievement.Check();
        }
    }

    public bool GetRequiresSave()
    {
        return m_achievements.Exists(item => item.GetDirty());
    }

    private AchievementBase CreateAchievementObject(AchievementData data)
    {
        // For example, AchievementDataVault loses its 15-character prefix to leave Vault, which
        // then becomes AchievementVault.
        string achievementClassName = ACHIEVEMENT_CLASS_PREFIX + data.GetType().ToString().Substring(ACHIEVEMENT_DATA_CLASS_PREFIX_LEN);
        AchievementBase achievementClass = null;

        //http://stackoverflow.com/questions/540749/instantiate-class-from-string-in-c-sharp
        try
        {
            // A name with no matching type, or a type that is not an AchievementBase, throws here.
            // The catch leaves the result null, so Initialise skips that data asset.
            achievementClass = (AchievementBase)Activator.CreateInstance(Type.GetType(achievementClassName));
        }
        catch { }

        if (achievementClass != null)
        {
            achievementClass.SetUserId(m_userId);
            achievementClass.SetData(data);
        }

        return achievementClass;
    }
}
