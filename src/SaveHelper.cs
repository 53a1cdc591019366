/// <summary>
/// Handed to every ISaveable, once per user, while SystemSave loads or saves that user. Sync reads the
/// key into the value when loading and writes the value under the key when saving, so one Sync method
/// serves both directions. A key missing from the save leaves the value as it was, and saving a null
/// string or array removes the key.
/// </summary>
public class SaveHelper
{
    private ISaveStrategy m_strategy;
    private UserData m_userData;
    private bool m_loading;

    public SaveHelper(ISaveStrategy strategy, UserData userData, bool loading)
    {
        m_strategy = strategy;
        m_userData = userData;
        m_loading = loading;
    }

    // Interface
    public bool GetLoading()
    {
        return m_loading;
    }

    public bool GetSaving()
    {
        return !m_loading;
    }

    public UserData GetUserData()
    {
        return m_userData;
    }

    public bool IsPrimaryUser()
    {
        return m_userData != null && m_userData.IsPrimaryUser();
    }

    public void Sync(string key, ref bool value)
    {
        if (m_loading)
        {
            if (m_strategy.HasKey(key))
            {
                value = m_strategy.GetInt(key) != 0;
            }
        }
        else
        {
            m_strategy.SetInt(key, value ? 1 : 0);
        }
    }

    public void Sync(string key, ref int value)
    {
        if (m_loading)
        {
            if (m_strategy.HasKey(key))
            {
                value = m_strategy.GetInt(key);
            }
        }
        else
        {
            m_strategy.SetInt(key, value);
        }
    }

    public void Sync(string key, ref float value)
    {
        if (m_loading)
        {
            if (m_strategy.HasKey(key))
            {
                value = m_strategy.GetFloat(key);
            }
        }
        else
        {
            m_strategy.SetFloat(key, value);
        }
    }

    public void Sync(string key, ref string value)
    {
        if (m_loading)
        {
            if (m_strategy.HasKey(key))
            {
                value = m_strategy.GetString(key);
            }
        }
        else if (value != null)
        {
            m_strategy.SetString(key, value);
        }
        else
        {
            m_strategy.DeleteKey(key);
        }
    }

    /// <summary>
    /// The length is kept under the key and each element under key[i]; a loaded array replaces the
    /// old one whole.
    /// </summary>
    public void Sync(string key, ref int[] value)
    {
        if (m_loading)
        {
            if (m_strategy.HasKey(key))
            {
                value = new int[m_strategy.GetInt(key)];
                for (int i = 0; i < value.Length; ++i)
                {
                    value[i] = m_strategy.GetInt(ElementKey(key, i));
                }
            }
        }
        else if (value != null)
        {
            DeleteElements(key);
            m_strategy.SetInt(key, value.Length);
            for (int i = 0; i < value.Length; ++i)
            {
                m_strategy.SetInt(ElementKey(key, i), value[i]);
            }
        }
        else
        {
            DeleteElements(key);
        }
    }

    public void Sync(string key, ref string[] value)
    {
        if (m_loading)
        {
            if (m_strategy.HasKey(key))
            {
                value = new string[m_strategy.GetInt(key)];
                for (int i = 0; i < value.Length; ++i)
                {
                    value[i] = m_strategy.GetString(ElementKey(key, i));
                }
            }
        }
        else if (value != null)
        {
            DeleteElements(key);
            m_strategy.SetInt(key, value.Length);
            for (int i = 0; i < value.Length; ++i)
            {
                m_strategy.SetString(ElementKey(key, i), value[i]);
            }
        }
        else
        {
            DeleteElements(key);
        }
    }

    // Local
    private static string ElementKey(string key, int index)
    {
        return key + "[" + index + "]";
    }

    /// <summary>
    /// Removes an array saved earlier under the key, so a shorter array leaves no stale elements.
    /// </summary>
    private void DeleteElements(string key)
    {
        if (m_strategy.HasKey(key))
        {
            int count = m_strategy.GetInt(key);
            for (int i = 0; i < count; ++i)
            {
                m_strategy.DeleteKey(ElementKey(key, i));
            }
            m_strategy.DeleteKey(key);
        }
    }
}
