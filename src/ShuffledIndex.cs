using UnityEngine;

/// <summary>
/// Walks the indices 0 to count-1 in a shuffled order. The index converts to int as the current
/// entry; Next returns the current entry and moves on, so a fresh index hands out every entry once
/// before any repeats. At the end of the order a new one is shuffled, never starting with the entry
/// that ended the last.
/// </summary>
public class ShuffledIndex
{
    private int[] m_order;
    private int m_position = 0;

    public ShuffledIndex(int count)
    {
        m_order = new int[Mathf.Max(count, 0)];
        for (int i = 0; i < m_order.Length; ++i)
        {
            m_order[i] = i;
        }
        m_order.Shuffle();
    }

    // Interface
    public static implicit operator int(ShuffledIndex index)
    {
        return index.m_order.Length > 0 ? index.m_order[index.m_position] : 0;
    }

    public int Next()
    {
        int current = this;
        if (m_order.Length == 0)
        {
            return current;
        }

        m_position++;
        if (m_position >= m_order.Length)
        {
            m_position = 0;
            m_order.Shuffle();
            if (m_order.Length > 1 && m_order[0] == current)
            {
                Utils.Swap(ref m_order[0], ref m_order[m_order.Length - 1]);
            }
        }
        return current;
    }

    /// <summary>
    /// Keeps the order and the position under the key. A loaded order of another length is ignored.
    /// </summary>
    public void Sync(string key, SaveHelper save)
    {
        int[] order = m_order;
        int position = m_position;
        save.Sync(key + ".order", ref order);
        save.Sync(key + ".pos", ref position);

        if (save.GetLoading() && order != null && order.Length == m_order.Length && position >= 0 && position < order.Length)
        {
            m_order = order;
            m_position = position;
        }
    }
}
