using UnityEngine;

/// <summary>
/// Base of the game's systems (SystemMain, SystemGame, ..., Constants, Colours). Each subclass calls
/// SetSingleton in its Awake. The first instance wins: a later copy leaves the instance alone, and
/// SystemMain destroys such a copy itself. A destroyed instance compares equal to null, so its
/// successor can take its place.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T m_instance = null;

    // Interface
    public static T Get
    {
        get { return m_instance; }
    }

    public static T Instance
    {
        get { return m_instance; }
    }

    public static bool HasInstance()
    {
        return m_instance != null;
    }

    // Local
    protected void SetSingleton()
    {
        if (m_instance == null)
        {
            m_instance = this as T;
        }
    }
}
