/*
 * Tracks one achievement: an unlocked flag, a dirty flag and a user id, with subclasses supplying
 * the data asset, progress and unlock test through the virtual hooks. Check and Unlock push
 * results to SystemAchievements, and SyncAchievement lets a save helper read or write subclass
 * fields. SetData and SetUserId must come first, because Check and Unlock both read GetData and
 * m_userId.
 */
using UnityEngine;

public abstract class AchievementBase
{
    private bool m_unlocked = false;
    private bool m_dirty = false;
    private string m_userId = string.Empty;
    private static readonly string STR_CLONE = "(Cl";

    public bool GetUnlocked() { return m_unlocked; }

    public void SetUnlocked(bool unlocked)
    {
        if( m_unlocked != unlocked)
        {
            m_unlocked = unlocked;
            SetDirty();
        }
    }

    public void Check()
    {
        // An already unlocked achievement skips ShouldUnlock and, when its data shows progress,
        // reports 1.0 through GetProgressSanitised.
        if (!m_unlocked && ShouldUnlock())
        {
            Unlock();
        }
        else if (GetData().m_displayProgress)
        {
            Singleton<SystemAchievements>.Get.SetProgress(GetData(), m_userId, GetProgressSanitised());
        }
    }

    public bool GetDirty() { return m_dirty; }

    public void SyncAchievement(SaveHelper save, string prefix)
    {
        // Loading leaves the dirty flag as it is; only a save clears it, before the subclass
        // writes its fields.
        if (save.GetSaving())
        {
            m_dirty = false;
        }

        Sync(save, prefix);
    }

    public abstract AchievementData GetData();
    public abstract void SetData(AchievementData data);

    public SystemLibrary.LibraryEntry ToLibraryEntry(bool unlocked)
    {
        var dat = GetData();
        var entry = new SystemLibrary.LibraryEntry();
        entry.m_name = dat.m_displayName;
        entry.m_description = dat.m_description;
        entry.m_portrait = unlocked ? dat.m_iconUnlocked : dat.m_iconLocked;
        entry.m_prefab = dat.gameObject;
        var user = Singleton<SystemUsers>.Get.GetPrimaryUser();
        if (user)
        {
            entry.CreateSyncData(user.GetUid());
            entry.m_usersSyncData[user.GetUid()].m_found = unlocked;
            entry.m_usersSyncData[user.GetUid()].m_new = false;
        }
        return entry;
    }

    public float GetProgressSanitised()
    {
        if(m_unlocked) { return 1.0f; }
        // Clamping keeps counters that pass their target in range, e.g. 7 gold of 5 gives 1.4,
        // reported as 1.
        return Mathf.Clamp01(GetProgress());
    }

    public virtual float GetProgress() { return m_unlocked ? 1 : 0; }
    public void SetUserId(string userId) { m_userId = userId; }
    protected virtual void Sync(SaveHelper save, string prefix) { }
    public virtual void OnSystemLevelStart() { }
    public virtual void Cleanup() { }
    protected virtual bool ShouldUnlock() { return false; }
    public virtual void OnPlayersConfirmed() { }
    public virtual void Update() { }

    protected string GetUserId() { return m_userId; }
    protected void SetDirty() { m_dirty = true; }

    protected void Unlock()
    {
        if (!m_unlocked)
        {
            m_unlocked = true;
            SetDirty();
            Singleton<SystemAchievements>.Get.Unlock(GetData(), m_userId);
        }
    }

    /// <summary>
    /// Returns true when achievements are off: always without a level, never with the debug
    /// override, and, when require3HardBots is set, unless there are at least four active players,
    /// at most one human and Hard bot difficulty.
    /// </summary>
    protected bool GetMatchAchivementsDisabled(bool require3HardBots=false)
    {
        if (!Singleton<SystemLevel>.HasInstance() )
        {
            return true;
        }
        if (SystemDebug.Enabled && Singleton<SystemDebug>.Get.m_achievementPlayerReqDisabled)
        {
            return false;
        }

        if (require3HardBots)
        {
            if (SystemPlayers.GetNumActivePlayers() < 4 ||
                SystemPlayers.GetNumHumanPlayers() > 1 ||
                Singleton<SystemBot>.Get.GetDifficulty() != SystemBot.eDifficulty.Hard)
            {
                return true;
            }
        }
        return false;
    }

    protected bool GetPlayerAchievementsDisabled(PlayerData data)
    {
        return data == null || !data.IsHuman;
    }

    protected bool GetPlayerAchievementsEnabled(PlayerData data)
    {
        return data != null && data.IsHuman;
    }

    protected static string StripClone(string name)
    {
        // Cuts the name at the clone marker Unity appends to instantiated objects, e.g.
        // "Bolt(Clone)" becomes "Bolt"; a marker at index 0, or none, leaves the name unchanged.
        var index = name.IndexOf(STR_CLONE);
        if (index > 0)
        {
            return name.Substring(0, index);
        }
        return name;
    }
}

public abstract class AchievementGenericBase<T> : AchievementBase where T : AchievementData
{
    protected T m_data = null;

    public override void SetData(AchievementData data)
    {
        // The cast throws InvalidCastException for a data asset of another AchievementData type;
        // null passes through.
        m_data = (T)data;
    }

    public override AchievementData GetData()
    {
        return m_data;
    }
}
