/// <summary>
/// Wraps one int as 32 flags. Instance methods change the stored value, while static methods take
/// an int mask and return a new one. BitMask&lt;T&gt; does the same for enum-like indices,
/// converted through IConvertible.ToInt32. Both types convert implicitly to int for storage or
/// comparison.
/// </summary>
public struct BitMask
{
    public BitMask(int mask)
    {
        m_value = mask;
    }

    public BitMask(params int[] bitsSet)
    {
        m_value = 0;
        for (int i = 0; i < bitsSet.Length; i++)
        {
            // A repeated bit number sets the same bit again, so new BitMask(0, 3, 3) gives 9.
            m_value |= (1 << (bitsSet[i] & 31));
        }
    }

    public int Value
    {
        set { m_value = value; }
        get { return m_value; }
    }

    public void SetAt(int index)
    {
        m_value |= (1 << (index & 31));
    }

    public void UnsetAt(int index)
    {
        m_value &= ~(1 << (index & 31));
    }

    public bool IsSet(int index)
    {
        // C# uses only the low five bits of an int shift count, so leaving out & 31 here gives the
        // same result as SetAt; index 33 tests bit 1.
        return (m_value & (1 << index)) != 0;
    }

    public void Clear()
    {
        m_value = 0;
    }

    public static int SetAt(int mask, int index)
    {
        return mask | (1 << index);
    }

    public static int UnsetAt(int mask, int index)
    {
        return mask & ~(1 << index);
    }

    public static bool IsSet(int mask, int index)
    {
        return (mask & (1 << index)) != 0;
    }

    public static int SetAt<T>(int mask, T index) where T : struct, System.IConvertible
    {
        // ToInt32(null) reads the value with no format provider; for an enum argument this yields
        // its underlying number.
        return mask | (1 << index.ToInt32(null));
    }

    public static int UnsetAt<T>(int mask, T index) where T : struct, System.IConvertible
    {
        return mask & ~(1 << index.ToInt32(null));
    }

    public static bool IsSet<T>(int mask, T index) where T : struct, System.IConvertible
    {
        return (mask & (1 << index.ToInt32(null))) != 0;
    }

    public static implicit operator int(BitMask m)
    {
        return m.m_value;
    }

    private int m_value;
}

public struct BitMask<T> where T : struct, System.IConvertible
{
    public BitMask(int mask)
    {
        m_value = mask;
    }

    public BitMask(params T[] bitsSet)
    {
        m_value = 0;
        for (int i = 0; i < bitsSet.Length; i++)
        {
            m_value |= (1 << (bitsSet[i].ToInt32(null) & 31));
        }
    }

    public int Value
    {
        set { m_value = value; }
        get { return m_value; }
    }

    public void SetAt(T index)
    {
        m_value |= (1 << (index.ToInt32(null) & 31));
    }

    public void UnsetAt(T index)
    {
        m_value &= ~(1 << (index.ToInt32(null) & 31));
    }

    public bool IsSet(T index)
    {
        return (m_value & (1 << index.ToInt32(null))) != 0;
    }

    public void Clear()
    {
        m_value = 0;
    }

    public static implicit operator int(BitMask<T> m)
    {
        return m.m_value;
    }

    private int m_value;
}
