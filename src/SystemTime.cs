using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the engine's Time.timeScale. Pausing stops game time (scale 0); pauses nest, so the game runs
/// again only when every PauseGame has had its UnPauseGame. Slow motion is a set of named entries
/// (usually keyed by the object that asked for it): the slowest entry wins, and an entry begun with
/// a duration ends by itself after that many real seconds. The debug multiplier scales the result.
/// </summary>
public class SystemTime : Singleton<SystemTime>
{
    private class SlowMo
    {
        public float m_speed;
        public float m_timeRemaining;   // real seconds; infinite when begun without a duration
    }

    private Dictionary<string, SlowMo> m_slowMos = new Dictionary<string, SlowMo>();
    private float m_debugTimeMultiplier = 1f;
    private float m_timeScale = 1f;
    private int m_pauseCount = 0;
    private bool m_unpausing = false;

    private System.Action m_onPause = null;
    private System.Action m_onUnpause = null;

    // Interface
    public static bool Paused
    {
        get { return HasInstance() && m_instance.m_pauseCount > 0; }
    }

    /// <summary>
    /// True only while UnPauseGame is resuming the game and running the unpause callbacks, so objects
    /// enabled by it can tell a resume from a fresh start.
    /// </summary>
    public static bool Unpausing
    {
        get { return HasInstance() && m_instance.m_unpausing; }
    }

    public static void PauseGame()
    {
        if (!HasInstance())
            return;

        m_instance.m_pauseCount++;
        if (m_instance.m_pauseCount == 1)
        {
            m_instance.ApplyTimeScale();
            if (m_instance.m_onPause != null)
            {
                m_instance.m_onPause();
            }
        }
    }

    public static void UnPauseGame()
    {
        if (!HasInstance() || m_instance.m_pauseCount == 0)
            return;

        m_instance.m_pauseCount--;
        if (m_instance.m_pauseCount == 0)
        {
            m_instance.m_unpausing = true;
            m_instance.ApplyTimeScale();
            if (m_instance.m_onUnpause != null)
            {
                m_instance.m_onUnpause();
            }
            m_instance.m_unpausing = false;
        }
    }

    /// <summary>
    /// The game speed set by slow motion and the debug multiplier; it stays above zero while paused.
    /// </summary>
    public static float GetTimeScale()
    {
        return HasInstance() ? m_instance.m_timeScale : 1f;
    }

    public static float GetUnscaledDeltaTime()
    {
        return Time.unscaledDeltaTime;
    }

    public static float GetDebugTimeMultiplier()
    {
        return HasInstance() ? m_instance.m_debugTimeMultiplier : 1f;
    }

    public static void SetDebugTimeMultiplier(float multiplier)
    {
        if (!HasInstance())
            return;

        m_instance.m_debugTimeMultiplier = multiplier;
        m_instance.ApplyTimeScale();
    }

    /// <summary>
    /// Begins or changes the named slow motion. With a duration it ends by itself after that many
    /// real seconds; without one it lasts until SlowMoEnd.
    /// </summary>
    public static void SlowMoBegin(string name, float speed, float duration = -1f)
    {
        if (!HasInstance())
            return;

        SlowMo slowMo;
        if (!m_instance.m_slowMos.TryGetValue(name, out slowMo))
        {
            slowMo = new SlowMo();
            m_instance.m_slowMos[name] = slowMo;
        }
        slowMo.m_speed = Mathf.Max(0f, speed);
        slowMo.m_timeRemaining = duration > 0f ? duration : float.PositiveInfinity;
        m_instance.ApplyTimeScale();
    }

    public static void SlowMoEnd(string name)
    {
        if (!HasInstance())
            return;

        if (m_instance.m_slowMos.Remove(name))
        {
            m_instance.ApplyTimeScale();
        }
    }

    /// <summary>
    /// Stops game time under this name for the given real seconds (a hit pause).
    /// </summary>
    public static void SlowMoPause(string name, float time)
    {
        SlowMoBegin(name, 0f, time);
    }

    /// <summary>
    /// Ends every slow motion and resets the debug multiplier; the pause is kept.
    /// </summary>
    public static void SlowMoClear()
    {
        if (!HasInstance())
            return;

        m_instance.m_slowMos.Clear();
        m_instance.m_debugTimeMultiplier = 1f;
        m_instance.ApplyTimeScale();
    }

    /// <summary>
    /// True on the frame game time crosses a multiple of the interval, so everyone asking with the
    /// same interval gets true on the same frames.
    /// </summary>
    public static bool TimePassed(float interval)
    {
        if (interval <= 0f)
            return true;

        float time = Time.time;
        return Mathf.FloorToInt(time / interval) != Mathf.FloorToInt((time - Time.deltaTime) / interval);
    }

    public void RegisterPauseCallbacks(System.Action onPause, System.Action onUnpause)
    {
        m_onPause += onPause;
        m_onUnpause += onUnpause;
    }

    public void UnregisterPauseCallbacks(System.Action onPause, System.Action onUnpause)
    {
        m_onPause -= onPause;
        m_onUnpause -= onUnpause;
    }

    /// <summary>
    /// Removes every pause callback the owner registered.
    /// </summary>
    public void UnregisterPauseCallbacks(MonoBehaviour owner)
    {
        m_onPause = RemoveTarget(m_onPause, owner);
        m_onUnpause = RemoveTarget(m_onUnpause, owner);
    }

    // Unity
    private void Awake()
    {
        SetSingleton();
        ApplyTimeScale();
    }

    private void Update()
    {
        // Timed entries run on real time, so a hit pause ends even though game time stands still.
        List<string> ended = null;
        foreach (KeyValuePair<string, SlowMo> pair in m_slowMos)
        {
            if (float.IsPositiveInfinity(pair.Value.m_timeRemaining))
                continue;

            pair.Value.m_timeRemaining -= Time.unscaledDeltaTime;
            if (pair.Value.m_timeRemaining <= 0f)
            {
                if (ended == null)
                {
                    ended = new List<string>();
                }
                ended.Add(pair.Key);
            }
        }

        if (ended != null)
        {
            foreach (string name in ended)
            {
                m_slowMos.Remove(name);
            }
            ApplyTimeScale();
        }
    }

    // Local
    private void ApplyTimeScale()
    {
        float speed = 1f;
        foreach (SlowMo slowMo in m_slowMos.Values)
        {
            speed = Mathf.Min(speed, slowMo.m_speed);
        }
        m_timeScale = speed * m_debugTimeMultiplier;
        Time.timeScale = m_pauseCount > 0 ? 0f : m_timeScale;
    }

    private static System.Action RemoveTarget(System.Action callbacks, MonoBehaviour owner)
    {
        if (callbacks == null)
            return null;

        foreach (System.Delegate callback in callbacks.GetInvocationList())
        {
            if (ReferenceEquals(callback.Target, owner))
            {
                callbacks -= (System.Action)callback;
            }
        }
        return callbacks;
    }
}
