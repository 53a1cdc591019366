using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads and saves users. Every ISaveable registers here; loading a user reads that user's save and
/// hands each saveable a loading SaveHelper, saving hands each one a saving SaveHelper per loaded user
/// and writes the result. PostSync follows with false after a load and true after a save. Load and
/// SaveAllUsers return the running coroutine, so callers can yield on them.
/// </summary>
public class SystemSave : Singleton<SystemSave>
{
    // Kept static so systems that register in their Awake before this one exists are not lost.
    private static List<ISaveable> m_saveables = new List<ISaveable>();

    private Dictionary<string, ISaveStrategy> m_strategies = new Dictionary<string, ISaveStrategy>();
    private int m_processing = 0;

    // Interface
    public static void RegisterSaveable(ISaveable saveable)
    {
        if (!m_saveables.Contains(saveable))
        {
            m_saveables.Add(saveable);
        }
    }

    public static void UnregisterSaveable(ISaveable saveable)
    {
        m_saveables.Remove(saveable);
    }

    public Coroutine Load(UserData user)
    {
        m_processing++;
        return StartCoroutine(CoroutineLoad(user));
    }

    public Coroutine SaveAllUsers()
    {
        m_processing++;
        return StartCoroutine(CoroutineSaveAllUsers());
    }

    public bool IsProcessing()
    {
        return m_processing > 0;
    }

    /// <summary>
    /// Forgets the saves of every user this run knows, and removes their files.
    /// </summary>
    public void DeleteAll()
    {
        if (SystemUsers.HasInstance())
        {
            foreach (UserData user in Singleton<SystemUsers>.Get.GetUsers())
            {
                GetStrategy(user).DeleteAll();
            }
        }

        foreach (ISaveStrategy strategy in m_strategies.Values)
        {
            strategy.DeleteAll();
        }
        Debug.Log("SystemSave: all save data deleted");
    }

    // Unity
    private void Awake()
    {
        SetSingleton();
    }

    private void OnDestroy()
    {
        foreach (ISaveStrategy strategy in m_strategies.Values)
        {
            strategy.DeregisterCallbacks();
        }
    }

    // Local
    private IEnumerator CoroutineLoad(UserData user)
    {
        if (user)
        {
            ISaveStrategy strategy = GetStrategy(user);
            strategy.Load();
            while (!strategy.GetComplete())
            {
                yield return null;
            }

            if (strategy.GetCorrupt())
            {
                Debug.LogError("SystemSave: save of " + user.GetUid() + " is corrupt, unreadable entries are skipped. " + strategy.GetLog());
            }
            else if (!strategy.GetSuccess())
            {
                Debug.LogError("SystemSave: " + strategy.GetLog());
            }

            SaveHelper helper = new SaveHelper(strategy, user, true);
            foreach (ISaveable saveable in GetSaveables())
            {
                saveable.Sync(helper);
            }

            user.SetState(UserData.State.Active);

            foreach (ISaveable saveable in GetSaveables())
            {
                saveable.PostSync(false);
            }
        }
        else
        {
            Debug.LogError("SystemSave: Load called with no user");
        }

        m_processing--;
    }

    private IEnumerator CoroutineSaveAllUsers()
    {
        if (SystemMenu.HasInstance())
        {
            Singleton<SystemMenu>.Get.OnSaveAllStarted();
        }

        // Users whose save has not been loaded are left alone, so their file is not overwritten with
        // defaults.
        List<UserData> users = SystemUsers.HasInstance() ? new List<UserData>(Singleton<SystemUsers>.Get.GetUsers()) : new List<UserData>();
        foreach (UserData user in users)
        {
            if (user.GetState() != UserData.State.Active)
            {
                continue;
            }

            ISaveStrategy strategy = GetStrategy(user);
            SaveHelper helper = new SaveHelper(strategy, user, false);
            foreach (ISaveable saveable in GetSaveables())
            {
                saveable.Sync(helper);
            }

            strategy.Save();
            while (!strategy.GetComplete())
            {
                yield return null;
            }

            if (!strategy.GetSuccess())
            {
                Debug.LogError("SystemSave: " + strategy.GetLog());
            }
        }

        foreach (ISaveable saveable in GetSaveables())
        {
            saveable.PostSync(true);
        }

        if (SystemMenu.HasInstance())
        {
            Singleton<SystemMenu>.Get.OnSaveAllComplete();
        }

        m_processing--;
    }

    private ISaveStrategy GetStrategy(UserData user)
    {
        ISaveStrategy strategy;
        if (!m_strategies.TryGetValue(user.GetUid(), out strategy))
        {
            strategy = new SaveStrategyFile(user.GetUid());
            strategy.RegisterCallbacks();
            m_strategies[user.GetUid()] = strategy;
        }
        return strategy;
    }

    /// <summary>
    /// A copy of the live saveables: ones destroyed without unregistering are dropped, and a
    /// saveable may register or unregister while being synced.
    /// </summary>
    private static List<ISaveable> GetSaveables()
    {
        m_saveables.RemoveAll(x => x == null || (x is Object && (Object)x == null));
        return new List<ISaveable>(m_saveables);
    }
}
