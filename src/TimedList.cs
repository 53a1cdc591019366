using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of entries that can each run out. An entry added with a time above zero ends after that
/// much game time (counted by Update); one added without, or with no time, stays until removed.
/// Adding an entry again keeps the longer of its times; AddAdditive adds to its time instead, which
/// also lets the list keep counts.
/// </summary>
public class TimedList<T>
{
    private Dictionary<T, float> m_entries = new Dictionary<T, float>();

    // Interface
    public void Add(T item)
    {
        m_entries[item] = float.PositiveInfinity;
    }

    public void Add(T item, float time)
    {
        if (time <= 0f)
        {
            Add(item);
            return;
        }

        float remaining;
        if (!m_entries.TryGetValue(item, out remaining) || remaining < time)
        {
            m_entries[item] = time;
        }
    }

    public void AddAdditive(T item, float time)
    {
        float remaining;
        m_entries.TryGetValue(item, out remaining);
        m_entries[item] = remaining + time;
    }

    public void Remove(T item)
    {
        m_entries.Remove(item);
    }

    public bool Contains(T item)
    {
        return m_entries.ContainsKey(item);
    }

    public void Clear()
    {
        m_entries.Clear();
    }

    public bool Empty()
    {
        return m_entries.Count == 0;
    }

    /// <summary>
    /// 0 for an entry that is not in the list.
    /// </summary>
    public float GetTimeRemaining(T item)
    {
        float remaining;
        return m_entries.TryGetValue(item, out remaining) ? remaining : 0f;
    }

    /// <summary>
    /// Runs the timers down by this frame's game time and drops the entries that ran out. Returns
    /// whether any entry is left.
    /// </summary>
    public bool Update()
    {
        if (m_entries.Count > 0)
        {
            List<T> items = new List<T>(m_entries.Keys);
            foreach (T item in items)
            {
                float remaining = m_entries[item] - Time.deltaTime;
                if (remaining <= 0f)
                {
                    m_entries.Remove(item);
                }
                else
                {
                    m_entries[item] = remaining;
                }
            }
        }
        return m_entries.Count > 0;
    }
}
