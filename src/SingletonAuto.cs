using UnityEngine;

/// <summary>
/// Singleton base that needs no scene object: the first use of Get makes an object holding the
/// component, kept across scene loads.
/// </summary>
public class SingletonAuto<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T m_instance = null;

    // Interface
    public static T Get
    {
        get
        {
            if (m_instance == null)
            {
                GameObject obj = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(obj);
                m_instance = obj.AddComponent<T>();
            }
            return m_instance;
        }
    }

    public static T Instance
    {
        get { return Get; }
    }

    public static bool HasInstance()
    {
        return m_instance != null;
    }
}
